/*
 * Binds IOKit HID device, element, manager, queue and value functions from the system framework
 * through P/Invoke, and adds helpers that set integer or pointer-valued device properties and read
 * element cookies. Each property helper copies the value into a short-lived unmanaged buffer,
 * wraps it in a CoreFoundation number, sets it on the device and releases the number.
 * SetPointerProperty and GetElementCookie both branch on HidJoystickManager.Is64Bit to pick a 32-
 * or 64-bit path. The joystick interfaces at the end define polling, force and vibration control,
 * and the per-element callbacks a handler receives.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Every binding loads from the absolute IOKit framework path with the Cdecl convention, so it
/// resolves only on macOS. Handles are plain nint values. Under the CoreFoundation create rule,
/// results of Create and Copy functions are owned by the caller and need a release, while Get
/// functions return borrowed references.
/// </summary>
internal static class HidNative
{
	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceGetTypeID")]
	public static extern CFTypeId IOHIDDeviceGetTypeID();

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceCreate")]
	public static extern nint IOHIDDeviceCreate(nint allocator, uint service);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceOpen")]
	public static extern int IOHIDDeviceOpen(nint device, uint options);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceClose")]
	public static extern int IOHIDDeviceClose(nint device, uint options);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceGetProperty")]
	public static extern nint IOHIDDeviceGetProperty(nint device, nint key);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceSetProperty")]
	public static extern bool IOHIDDeviceSetProperty(nint device, nint key, nint property);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceCopyMatchingElements")]
	public static extern nint IOHIDDeviceCopyMatchingElements(nint device, nint matching, uint options);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceScheduleWithRunLoop")]
	public static extern void IOHIDDeviceScheduleWithRunLoop(nint device, nint runLoop, nint runLoopMode);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceUnscheduleFromRunLoop")]
	public static extern void IOHIDDeviceUnscheduleFromRunLoop(nint device, nint runLoop, nint runLoopMode);

	/// <summary>
	/// The delegate is marshaled to a native function pointer, and native code keeps only that
	/// pointer. The caller must therefore keep the delegate instance referenced for as long as it
	/// stays registered. The report buffer and its length describe memory that IOKit writes each
	/// incoming report into.
	/// </summary>
	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceRegisterInputReportCallback")]
	public static extern void IOHIDDeviceRegisterInputReportCallback(nint device, nint report, CFIndex reportLength, InputReportCallback callback, nint context);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceGetValue")]
	public static extern int IOHIDDeviceGetValue(nint device, nint element, out nint pValue);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceSetReport")]
	public static extern int IOHIDDeviceSetReport(nint device, HidDeviceInfo.ConnectionState reportType, CFIndex reportID, nint report, CFIndex reportLength);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceGetReport")]
	public static extern int IOHIDDeviceGetReport(nint device, HidDeviceInfo.ConnectionState reportType, CFIndex reportID, nint report, ref CFIndex pReportLength);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetTypeID")]
	public static extern CFTypeId IOHIDElementGetTypeID();

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetParent")]
	public static extern nint IOHIDElementGetParent(nint element);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetChildren")]
	public static extern nint IOHIDElementGetChildren(nint element);

	/// <summary>
	/// This and the next declaration bind the same export with different return types;
	/// GetElementCookie decides which one is called.
	/// </summary>
	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetCookie")]
	private static extern nint IOHIDElementGetCookiePtr(nint element);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetCookie")]
	private static extern uint IOHIDElementGetCookieUInt(nint element);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetType")]
	public static extern HidDeviceInfo.ReportType IOHIDElementGetType(nint element);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetUsagePage")]
	public static extern uint IOHIDElementGetUsagePage(nint element);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetUsage")]
	public static extern uint IOHIDElementGetUsage(nint element);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementIsRelative")]
	public static extern bool IOHIDElementIsRelative(nint element);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementIsWrapping")]
	public static extern bool IOHIDElementIsWrapping(nint element);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementIsArray")]
	public static extern bool IOHIDElementIsArray(nint element);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementHasNullState")]
	public static extern bool IOHIDElementHasNullState(nint element);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetName")]
	public static extern nint IOHIDElementGetName(nint element);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetReportSize")]
	public static extern uint IOHIDElementGetReportSize(nint element);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetLogicalMin")]
	public static extern CFIndex IOHIDElementGetLogicalMin(nint element);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetLogicalMax")]
	public static extern CFIndex IOHIDElementGetLogicalMax(nint element);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerCreate")]
	public static extern nint IOHIDManagerCreate(nint allocator, uint options);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerSetDeviceMatchingMultiple")]
	public static extern void IOHIDManagerSetDeviceMatchingMultiple(nint manager, nint multiple);

	/// <summary>
	/// Unlike the input-report binding, this callback is a raw function pointer, so the caller
	/// creates it and keeps whatever backs it alive while registered.
	/// </summary>
	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerRegisterDeviceMatchingCallback")]
	public static extern void IOHIDManagerRegisterDeviceMatchingCallback(nint manager, nint callback, nint context);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerRegisterDeviceRemovalCallback")]
	public static extern void IOHIDManagerRegisterDeviceRemovalCallback(nint manager, nint callback, nint context);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerScheduleWithRunLoop")]
	public static extern void IOHIDManagerScheduleWithRunLoop(nint manager, nint runLoop, nint runLoopMode);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerUnscheduleFromRunLoop")]
	public static extern void IOHIDManagerUnscheduleFromRunLoop(nint manager, nint runLoop, nint runLoopMode);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerOpen")]
	public static extern int IOHIDManagerOpen(nint manager, uint options);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerClose")]
	public static extern int IOHIDManagerClose(nint manager, uint options);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueCreate")]
	public static extern nint IOHIDQueueCreate(nint allocator, nint device, CFIndex depth, uint options);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueRegisterValueAvailableCallback")]
	public static extern void IOHIDQueueRegisterValueAvailableCallback(nint queue, nint callback, nint context);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueStart")]
	public static extern void IOHIDQueueStart(nint queue);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueStop")]
	public static extern void IOHIDQueueStop(nint queue);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueScheduleWithRunLoop")]
	public static extern void IOHIDQueueScheduleWithRunLoop(nint queue, nint runLoop, nint runLoopMode);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueUnscheduleFromRunLoop")]
	public static extern void IOHIDQueueUnscheduleFromRunLoop(nint queue, nint runLoop, nint runLoopMode);

	/// <summary>
	/// Follows the copy rule, so a nonzero returned value must be released by the caller; the
	/// timeout is a CFTimeInterval in seconds.
	/// </summary>
	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueCopyNextValueWithTimeout")]
	public static extern nint IOHIDQueueCopyNextValueWithTimeout(nint queue, double timeout);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueAddElement")]
	public static extern void IOHIDQueueAddElement(nint queue, nint element);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDValueGetIntegerValue")]
	public static extern CFIndex IOHIDValueGetIntegerValue(nint value);

	[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDValueGetElement")]
	public static extern nint IOHIDValueGetElement(nint value);

	/// <summary>
	/// Parameter order and types must match the native report callback exactly, because the
	/// marshaler builds the native signature from this declaration.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void InputReportCallback(nint context, int result, nint sender, HidDeviceInfo.ConnectionState type, uint reportID, nint report, CFIndex reportLength);

	/// <summary>
	/// Wraps value in a CFNumber and sets it as the device property named by key; nothing is set if
	/// the number cannot be created.
	/// </summary>
	public static void SetUInt32Property(nint device, nint key, uint value)
	{
		// BitConverter yields the bytes in host order, which matches what CFNumberCreate reads
		// back from the buffer.
		nint buffer = Marshal.AllocHGlobal(4);
		Marshal.Copy(BitConverter.GetBytes(value), 0, buffer, 4);
		// The numeric type code 3 tells CFNumberCreate how to read the four bytes; it must stay
		// consistent with the buffer size.
		nint number = CoreFoundationNative.CFNumberCreate(CoreFoundationNative.Null, 3, buffer);
		// Freed before the zero check so the buffer is released on both the success and the
		// failure path.
		Marshal.FreeHGlobal(buffer);
		if (number != IntPtr.Zero)
		{
			IOHIDDeviceSetProperty(device, key, number);
			// Balances the Create call; the property setter is not relied on to take over this
			// reference.
			CoreFoundationNative.CFRelease(number);
		}
	}

	/// <summary>
	/// Same steps as SetUInt32Property but with an 8-byte buffer and type code 4; changing one
	/// helper's buffer size requires the matching type code.
	/// </summary>
	public static void SetInt64Property(nint device, nint key, long value)
	{
		nint buffer = Marshal.AllocHGlobal(8);
		Marshal.Copy(BitConverter.GetBytes(value), 0, buffer, 8);
		nint number = CoreFoundationNative.CFNumberCreate(CoreFoundationNative.Null, 4, buffer);
		Marshal.FreeHGlobal(buffer);
		if (number != IntPtr.Zero)
		{
			IOHIDDeviceSetProperty(device, key, number);
			CoreFoundationNative.CFRelease(number);
		}
	}

	/// <summary>
	/// Stores a pointer value under the fixed key "DeviceQueueRef", using a 64-bit number on 64-bit
	/// processes and a 32-bit number otherwise.
	/// </summary>
	public static void SetPointerProperty(nint device, nint value)
	{
		CoreFoundationString key = new CoreFoundationString("DeviceQueueRef");
		if (HidJoystickManager.Is64Bit)
		{
			SetInt64Property(device, key.Handle, (long)value);
		}
		else
		{
			// On a 32-bit process the pointer fits in int; in an unchecked context the cast to
			// uint keeps its bits, so a handle of 0x80000000 goes from int -2147483648 to uint
			// 2147483648.
			SetUInt32Property(device, key.Handle, (uint)(int)value);
		}
		// Keeps key reachable until the native calls that used key.Handle have returned, so it
		// cannot be finalized while its handle is still in use.
		GC.KeepAlive(key);
		key.Dispose();
		key = null;
	}

	/// <summary>
	/// On 64-bit processes the cookie is read as a 32-bit integer. Otherwise the pointer-sized
	/// result goes through the IntPtr constructor of ElementCookie, which maps zero to 0.
	/// </summary>
	public static ElementCookie GetElementCookie(nint element)
	{
		if (HidJoystickManager.Is64Bit)
		{
			return new ElementCookie(IOHIDElementGetCookieUInt(element));
		}
		return new ElementCookie(IOHIDElementGetCookiePtr(element));
	}
}

/// <summary>
/// Holds an element cookie as a 32-bit value. Equals and GetHashCode both compare only that value,
/// so cookies from separate reads of the same element are equal and usable as dictionary keys.
/// </summary>
internal struct ElementCookie
{
	private uint cookie;

	public uint Value => cookie;

	public ElementCookie(uint cookieUInt)
	{
		cookie = cookieUInt;
	}

	/// <summary>
	/// A zero pointer gives cookie 0. Any other value is truncated through ToInt32 and
	/// reinterpreted as uint.
	/// </summary>
	public ElementCookie(IntPtr cookie_ptr)
	{
		if (cookie_ptr == IntPtr.Zero)
		{
			cookie = 0u;
		}
		else
		{
			cookie = (uint)cookie_ptr.ToInt32();
		}
	}

	public override string ToString()
	{
		return cookie.ToString();
	}

	/// <summary>
	/// Returns false for null or any other type, since boxed null is not an ElementCookie; no ==
	/// operator is defined, so comparisons need Equals.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (!(obj is ElementCookie))
		{
			return false;
		}
		return cookie == ((ElementCookie)obj).cookie;
	}

	public override int GetHashCode()
	{
		return cookie.GetHashCode();
	}

	/// <summary>
	/// Lets a cookie be passed wherever a uint is expected without reading Value.
	/// </summary>
	public static implicit operator uint(ElementCookie cookie)
	{
		return cookie.cookie;
	}
}

/// <summary>
/// Identifies a change by joystick, an element type, the stick index, the element index within it,
/// and the new value.
/// </summary>
internal delegate void JoystickElementChangedHandler(IJoystick joystick, int elementType, int stickIndex, int elementIndex, int value);

internal delegate void SimpleCallback();

/// <summary>
/// Besides the update-loop contract it inherits, a joystick can be polled, driven by force or
/// vibration, and given handlers for its element changes.
/// </summary>
internal interface IJoystick : IUpdateLoopHandler
{
    void Poll();

    /// <summary>
    /// Sets the force at index to value; enabled is passed along with it.
    /// </summary>
    void SetForce(int index, float value, bool enabled);

    void RegisterHandler(IJoystickElementHandler handler);

    void StopVibration();
}

/// <summary>
/// Each callback names the joystick it came from, so one handler can serve several joysticks.
/// Sticks and their parts are addressed by zero-or-more indices rather than by element handles.
/// </summary>
internal interface IJoystickElementHandler
{
    void SetStickX(IJoystick joystick, int stickIndex, int value);

    void SetStickY(IJoystick joystick, int stickIndex, int value);

    void SetButton(IJoystick joystick, int buttonIndex, int value);

    /// <summary>
    /// The axis index counts the stick's axes other than X and Y.
    /// </summary>
    void SetStickAxis(IJoystick joystick, int stickIndex, int axisIndex, int value);

    /// <summary>
    /// Reports a hat on the given stick as an angle rather than as separate directional buttons.
    /// </summary>
    void SetStickHat(IJoystick joystick, int stickIndex, int hatIndex, int angle);
}
