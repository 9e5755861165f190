/*
 * Discovers joysticks, gamepads and multi-axis controllers through the macOS IOKit HID manager and
 * passes connect and remove events to a JoystickManager that holds the device list. The
 * constructor registers the instance with ObjectInstanceTracker and builds the JoystickManager.
 * Initialize then creates the HID manager, installs a matching array of three usage dictionaries,
 * registers two static callbacks, schedules the manager on the calling thread's run loop and opens
 * it. The native callbacks receive only the tracker id as context, so they look the instance up
 * again before using its JoystickManager. Dispose undoes this once, guarded by a flag.
 */
using System;
using System.Runtime.InteropServices;
using Rewired;
using Rewired.Utils.Attributes;

internal sealed class HidJoystickManager : IDisposable {

    #region Marshalling

    /// <summary>
    /// Cdecl signature of an IOHID device callback; the first argument receives the context pointer
    /// given at registration, here the tracker id.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void DeviceMatchedCallback(IntPtr inContext, int inResult, IntPtr inSender, IntPtr inIOHIDDeviceRef);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void DeviceRemovedCallback(IntPtr inContext, int inResult, IntPtr inSender, IntPtr inIOHIDDeviceRef);

    #endregion

    #region Constants

    /// <summary>
    /// HID usage page and usage values written into each matching dictionary; kCFNumberIntType
    /// tells CFNumberCreate to read a C int through the pointer it is given.
    /// </summary>
    private const uint kHIDPage_GenericDesktop = 1;
    private const uint kHIDUsage_GD_Joystick = 4;
    private const uint kHIDUsage_GD_GamePad = 5;
    private const uint kHIDUsage_GD_MultiAxisController = 8;
    private const int kCFNumberIntType = 9;

    #endregion

    #region Static Properties

    /// <summary>
    /// Static, so every instance shares it and the most recently constructed instance decides its
    /// value.
    /// </summary>
    private static bool asyncUpdates;
    public static bool AsyncUpdates { get { return asyncUpdates; } }

    #endregion

    #region Static Functions

    public static bool Is64Bit {
        get {
            return IntPtr.Size == 8;
        }
    }

    #endregion

    #region Private Properties

    private bool isDisposed = false;
    private bool initialized;
    private JoystickManager joysticks;

    private readonly bool useCustomDrivers;
    /// <summary>
    /// Id from ObjectInstanceTracker, handed to the native callbacks as their context so the static
    /// handlers can find this instance again.
    /// </summary>
    private readonly uint objectId;

    private IntPtr hidManager = IntPtr.Zero;
    private IntPtr runLoop = IntPtr.Zero;

    /// <summary>
    /// Kept in fields so the delegates stay reachable while native code holds their function
    /// pointers; a collected delegate would leave the HID manager calling into freed code.
    /// </summary>
    private DeviceMatchedCallback deviceMatchedCallback;
    private DeviceRemovedCallback deviceRemovedCallback;

    #endregion

    #region Constructors

    public HidJoystickManager(bool updateAsync, bool useCustomDrivers, JoystickElementChangedHandler elementChangedCallback, SimpleCallback attachedCallback, UpdateCallback detachedCallback) {
        // Registration comes first because Initialize passes objectId to the native callbacks.
        this.objectId = Rewired.Utils.Classes.Utility.ObjectInstanceTracker.Default.Register(this);
        this.useCustomDrivers = useCustomDrivers;

        asyncUpdates = updateAsync;

        // Built before Initialize because the connect and remove handlers call into joysticks.
        this.joysticks = new JoystickManager(this.useCustomDrivers, elementChangedCallback, attachedCallback, detachedCallback);
        this.Initialize();
    }

    #endregion

    #region Disposal

    public void Dispose() {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// d is true from Dispose and false from the finalizer, and only the explicit path unregisters
    /// from the tracker. The device list is disposed before the HID manager is torn down, and
    /// isDisposed makes any repeat call return at once.
    /// </summary>
    private void Dispose(bool d) {
        if (this.isDisposed)
            return;

        if (d) {
            Rewired.Utils.Classes.Utility.ObjectInstanceTracker.Default.Unregister(this.objectId);
        }

        // Free any allocated resources here
        if (this.joysticks != null) {
            this.joysticks.Dispose(); this.joysticks = null;
        }
        this.DeInitialize();

        this.isDisposed = true;
    }

    ~HidJoystickManager() {
        this.Dispose(false);
    }

    #endregion

    #region Hardware Drivers

    /// <summary>
    /// Has JoystickManager rebuild its device list before reading the count. GetJoystickCount, by
    /// contrast, returns the current count, or 0 once joysticks has been cleared by Dispose.
    /// </summary>
    public int GetJoystickCountRefreshed() {
        this.joysticks.RefreshJoysticks();
        return this.GetJoystickCount();
    }

    public int GetJoystickCount() {
        if (this.joysticks == null) return 0;
        return this.joysticks.DeviceCount;
    }

    /// <summary>
    /// Returns an empty array rather than null when the manager has no device list.
    /// </summary>
    public HidJoystickBase[] GetJoysticks() { return this.joysticks.Devices ?? new HidJoystickBase[0]; }

    /// <summary>
    /// In asynchronous mode this returns without polling.
    /// </summary>
    public void PollJoysticksIfSync() {
        if (!AsyncUpdates) PollJoysticks();
    }

    public void PollJoysticks() {
        this.joysticks.PollDevices();
    }

    #endregion

    #region Internal Methods

    private void Initialize() {
        if (this.initialized)
            return;

        // Create the HID Manager
        this.hidManager = HidNative.IOHIDManagerCreate(CoreFoundationNative.Null, 0u);
        // The CFArray is needed only until the manager takes its matching criteria, so it is
        // released right after the set call.
        IntPtr dict = CreateDeviceMatchingArray();

        HidNative.IOHIDManagerSetDeviceMatchingMultiple(this.hidManager, dict);
        GC.KeepAlive(dict);
        CoreFoundationNative.CFRelease(dict);

        this.deviceMatchedCallback = new DeviceMatchedCallback(OnDeviceConnect);
        this.deviceRemovedCallback = new DeviceRemovedCallback(OnDeviceRemoved);

        // you'll want to store the delegates as class fields to prevent GC
        HidNative.IOHIDManagerRegisterDeviceMatchingCallback(this.hidManager, Marshal.GetFunctionPointerForDelegate(this.deviceMatchedCallback), new IntPtr((int)this.objectId));
        HidNative.IOHIDManagerRegisterDeviceRemovalCallback(this.hidManager, Marshal.GetFunctionPointerForDelegate(this.deviceRemovedCallback), new IntPtr((int)this.objectId));
        // NOTE: Per Apple documentation we'll need to remove the callbacks when finished.

        this.runLoop = CoreFoundationNative.CFRetain(CoreFoundationNative.CFRunLoopGetCurrent());
        HidNative.IOHIDManagerScheduleWithRunLoop(this.hidManager, this.runLoop, CoreFoundationNative.DefaultRunLoopMode);
        // Opening comes last, after the matching criteria and both callbacks are in place.
        HidNative.IOHIDManagerOpen(this.hidManager, 0u);

        this.initialized = true;
    }

    /// <summary>
    /// Static and marked for native callback so it can be invoked from unmanaged code. If the id no
    /// longer maps to a live instance, as after Dispose unregisters it, the event is dropped; the
    /// device ref itself is not used, only the notification is passed on.
    /// </summary>
    [MonoPInvokeCallback(typeof(DeviceMatchedCallback))]
    private static void OnDeviceConnect(IntPtr context, int result, IntPtr sender, IntPtr device) {
        HidJoystickManager manager;
        if (!Rewired.Utils.Classes.Utility.ObjectInstanceTracker.Default.TryGetInstance<HidJoystickManager>((uint)context.ToInt32(), out manager))
            return;
        manager.joysticks.OnJoystickAttached();
    }

    [MonoPInvokeCallback(typeof(DeviceRemovedCallback))]
    private static void OnDeviceRemoved(IntPtr context, int result, IntPtr sender, IntPtr device) {
        HidJoystickManager manager;
        if (!Rewired.Utils.Classes.Utility.ObjectInstanceTracker.Default.TryGetInstance<HidJoystickManager>((uint)context.ToInt32(), out manager))
            return;
        manager.joysticks.OnJoystickDetached();
    }

    /// <summary>
    /// Undoes Initialize: closes the manager, clears both callbacks, unschedules it from the
    /// retained run loop, then releases the run loop and the manager. The callbacks are cleared
    /// before the release so native code no longer holds the delegate pointers.
    /// </summary>
    private void DeInitialize() {
        if (!this.initialized)
            return;

        HidNative.IOHIDManagerClose(this.hidManager, 0u);
        HidNative.IOHIDManagerRegisterDeviceMatchingCallback(this.hidManager, IntPtr.Zero, IntPtr.Zero);
        HidNative.IOHIDManagerRegisterDeviceRemovalCallback(this.hidManager, IntPtr.Zero, IntPtr.Zero);
        HidNative.IOHIDManagerUnscheduleFromRunLoop(this.hidManager, this.runLoop, CoreFoundationNative.DefaultRunLoopMode);

        CoreFoundationNative.CFRelease(this.runLoop);
        CoreFoundationNative.CFRelease(this.hidManager);
        this.hidManager = IntPtr.Zero;

        this.initialized = false;
    }

    /// <summary>
    /// A dictionary that fails to build is logged and skipped, so the array can hold fewer than
    /// three entries. Each dictionary is released right after it is appended, leaving the array's
    /// reference as the one that keeps it.
    /// </summary>
    private IntPtr CreateDeviceMatchingArray() {
        // We create CFArray objects via CoreFoundation's C API.

        // In short we create an array via CoreFoundation. Contained in it are
        // dictionary objects created via a CoreFoundation call too. Within the dictionary objects
        // are CFNumber objects, which serve as the container
        // for our 32-bit integer values.

        IntPtr array = CoreFoundationNative.CFArrayCreateMutable(CoreFoundationNative.Null, (CFIndex)0, CoreFoundationNative.ArrayCallBacks);
        if (array == IntPtr.Zero) {
            Logger.LogError("Failed to create array.");
            return IntPtr.Zero;
        }

        // joysticks
        IntPtr dict = CreateDeviceMatchingDictionary(kHIDPage_GenericDesktop, kHIDUsage_GD_Joystick);
        if (dict == IntPtr.Zero) {
            Logger.LogError("Failed to create joystick dictionary.");
        } else {
            CoreFoundationNative.CFArrayAppendValue(array, dict);
            CoreFoundationNative.CFRelease(dict);
        }

        // gamepads
        dict = CreateDeviceMatchingDictionary(kHIDPage_GenericDesktop, kHIDUsage_GD_GamePad);
        if (dict == IntPtr.Zero) {
            Logger.LogError("Failed to create gamepad dictionary.");
        } else {
            CoreFoundationNative.CFArrayAppendValue(array, dict);
            CoreFoundationNative.CFRelease(dict);
        }

        // multi-axis controllers
        dict = CreateDeviceMatchingDictionary(kHIDPage_GenericDesktop, kHIDUsage_GD_MultiAxisController);
        if (dict == IntPtr.Zero) {
            Logger.LogError("Failed to create multi-axis controller dictionary.");
        } else {
            CoreFoundationNative.CFArrayAppendValue(array, dict);
            CoreFoundationNative.CFRelease(dict);
        }

        return array;
    }

    private IntPtr CreateDeviceMatchingDictionary(uint usagePage, uint usage) {
        // usagePage and usage are pinned so CFNumberCreate can read them through raw pointers.
        GCHandle pGC = default(GCHandle);
        GCHandle uGC = default(GCHandle);

        IntPtr usagePagePtr = IntPtr.Zero;
        IntPtr usagePtr = IntPtr.Zero;

        IntPtr dict = CoreFoundationNative.CFDictionaryCreateMutable(CoreFoundationNative.Null, (CFIndex)0, CoreFoundationNative.DictionaryKeyCallBacks, CoreFoundationNative.DictionaryValueCallBacks);
        // do/while(false) serves as a block that break can leave early, so the cleanup after it
        // runs on every path.
        do {
            pGC = GCHandle.Alloc(usagePage, GCHandleType.Pinned);
            uGC = GCHandle.Alloc(usage, GCHandleType.Pinned);
            usagePagePtr = pGC.AddrOfPinnedObject();
            usagePtr = uGC.AddrOfPinnedObject();
            if (dict == IntPtr.Zero) { Logger.LogError("CFDictionaryCreateMutable failed."); break; }
            // A zero usage page leaves the dictionary empty, and a zero usage leaves only the page
            // key; for example (1, 5) gives page 1 and usage 5, which matches gamepads.
            if (usagePage > 0)
            {
                IntPtr usagePageRef = CoreFoundationNative.CFNumberCreate(CoreFoundationNative.Null, kCFNumberIntType, usagePagePtr);
                if (usagePageRef == IntPtr.Zero) { Logger.LogError("CFNumberCreate(usage page) failed."); break; }
                CoreFoundationNative.CFDictionarySetValue(dict, (IntPtr)HidDeviceInfo.DeviceUsagePage, usagePageRef);
                // The local number reference is released once the dictionary holds the value.
                CoreFoundationNative.CFRelease(usagePageRef);
                if (usage > 0)
                {
                    IntPtr usageRef = CoreFoundationNative.CFNumberCreate(CoreFoundationNative.Null, kCFNumberIntType, usagePtr);
                    if (usageRef == IntPtr.Zero) { Logger.LogError("CFNumberCreate(usage) failed."); break; }
                    CoreFoundationNative.CFDictionarySetValue(dict, (IntPtr)HidDeviceInfo.DeviceUsage, usageRef);
                    CoreFoundationNative.CFRelease(usageRef);
                }
            }
        } while (false);
        // Both handles are allocated before any break, so freeing them here is valid on every
        // path; when a CFNumberCreate fails, the partly filled dictionary is still returned, and
        // zero is returned if the dictionary was never created.
        pGC.Free();
        uGC.Free();
        GC.KeepAlive(usagePagePtr);
        GC.KeepAlive(usagePtr);
        usagePagePtr = IntPtr.Zero;
        usagePtr = IntPtr.Zero;
        return dict;
    }

    #endregion
}
