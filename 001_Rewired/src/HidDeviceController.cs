/*
 * Drives a joystick read from a Linux input-event device handle: it finds the device's buttons,
 * axes and hat switches, turns incoming events into element state, and sends rumble. OnReady
 * allocates the native buffers, calls InitializeElements to query the device's capability bitmaps,
 * then builds code-keyed maps over the resulting arrays. Each Update drains waiting events through
 * ReadInput and DispatchEvent into those maps, then sends any staged rumble. SetVibration,
 * SetRumble and Stop only stage magnitudes in rumbleReport and raise IsActive, so nothing reaches
 * the device until the next Update. Maps and arrays come from OnReady, so it must run before
 * Update reads input.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Rewired;
using Rewired.Utils;
using Rewired.Utils.Classes.Data;
using AxisInput = LinuxJoystickDataSource_Axis;

internal partial class HidDeviceController : ControllerBase, IDisposable, HidJoystickDevice, Joystick
{
    /// <summary>
    /// Taken once from the static counter at construction, so controllers get 0, 1, 2 and so on in
    /// the order they are built.
    /// </summary>
    private int instanceId;
    /// <summary>
    /// Set only when all three capability queries in InitializeElements succeed; IsConfigured and
    /// so OnReady's map building depend on it.
    /// </summary>
    private bool initialized;
    private int buttonCount;
    private int axisCount;
    private int hatCount;
    /// <summary>
    /// Either 0 or 1: 1 when the device reports relative code 0 or 1.
    /// </summary>
    private int defaultAxisCount;
    private AxisInput[] axes;
    private ButtonInput[] buttons;
    private DirectionalPad[] hats;
    private DefaultAxis defaultAxis;
    /// <summary>
    /// Keys are the code for absolute axes and its complement for relative ones. For example,
    /// relative code 1 is stored under -2 and absolute code 1 under 1.
    /// </summary>
    private Dictionary<int, AxisInput> axisMap;
    private Dictionary<int, ButtonInput> buttonMap;
    private Dictionary<int, DirectionalPad> hatMap;
    /// <summary>
    /// Latches once HasReceivedInput finds any held element, after which later calls skip the scan;
    /// nothing in this class clears it.
    /// </summary>
    private bool anyPressed;
    /// <summary>
    /// Scratch record shared by every ReadAbsInfo call, so each read overwrites the previous
    /// result.
    /// </summary>
    private NativeRecordHandle record;
    /// <summary>
    /// Key state bitmask read by GetBit. Code n is bit n % 8 of byte n / 8, so 768 bytes cover
    /// every scanned key code.
    /// </summary>
    private NativeBuffer keyStateBuffer;
    /// <summary>
    /// ReadInput reads up to 32 events per native read into this pinned array.
    /// </summary>
    private HidNativeInterop.InputEventRecord[] eventRecords;
    private int eventBufferSize;
    private int eventRecordSize;
    private NativeBuffer rumbleBuffer;
    private ReportBuffer rumbleReport;
    private static int instanceCounter;
    private bool disposed;

    /// <summary>
    /// True only when the capability queries succeeded and at least one button, axis or hat was
    /// found.
    /// </summary>
    public bool IsConfigured
    {
        get
        {
            if (!initialized) { return false; }
            if (HasElements) { return true; }
            return false;
        }
    }
    public int ButtonCount { get { return buttonCount; } }
    public int AxisCount { get { return axisCount; } }
    public int HatCount { get { return hatCount; } }
    public override ControllerLayout Layout { get { return ControllerLayout.Joystick; } }
    /// <summary>
    /// Post-increments, so the first call returns 0.
    /// </summary>
    private static int NextInstanceId { get { return instanceCounter++; } }

    public HidDeviceController(DeviceInfo deviceInfo)
        : base(deviceInfo)
    {
        instanceId = NextInstanceId;
    }

    /// <summary>
    /// The buffers are allocated before InitializeElements because it reads key state into
    /// keyStateBuffer and abs info into record. When the device is not configured the method
    /// returns early, leaving the maps and the rumble objects null.
    /// </summary>
    protected override void OnReady()
    {
        record = new NativeRecordHandle();
        keyStateBuffer = new NativeBuffer(768);
        eventRecords = new HidNativeInterop.InputEventRecord[32];
        eventBufferSize = eventRecords.Length * Marshal.SizeOf(typeof(HidNativeInterop.InputEventRecord));
        eventRecordSize = Marshal.SizeOf(typeof(HidNativeInterop.InputEventRecord));

        InitializeElements();
        if (!IsConfigured) { return; }

        #region Controller Elements

        if (buttonCount > 0)
        {
            buttonMap = new Dictionary<int, ButtonInput>();
            for (int i = 0; i < buttonCount; i++)
            {
                // Dictionary.Add throws on a duplicate key. Button codes stay unique because the
                // three scan loops cover disjoint ranges.
                buttonMap.Add(buttons[i].KeyCode, buttons[i]);
            }
        }

        if (axisCount > 0)
        {
            axisMap = new Dictionary<int, AxisInput>();
            for (int i = 0; i < axisCount; i++)
            {
                // An absolute and a relative axis can share a code (both X axes are 0), so a
                // relative axis is keyed by the complement of its code.
                axisMap.Add(axes[i].calibration.IsAbsolute ? axes[i].KeyCode : ~axes[i].KeyCode, axes[i]);
            }
        }

        if (hatCount > 0)
        {
            hatMap = new Dictionary<int, DirectionalPad>();
            for (int i = 0; i < hatCount; i++)
            {
                // Each hat is keyed by its even X code; DispatchEvent folds the odd Y code onto
                // it.
                hatMap.Add(hats[i].KeyCode, hats[i]);
            }
        }

        #endregion

        #region Force Feedback

        // The rumble report and buffer exist only when HasRumble is true. Every rumble path
        // checks it before touching them.
        if (HasRumble)
        {
            rumbleReport = new ReportBuffer();
            rumbleBuffer = new NativeBuffer(Marshal.SizeOf(typeof(HidNativeInterop.InputEventRecord)));
        }

        #endregion
    }

    public override void Update(UpdateLoopType updateLoop)
    {
        for (int i = 0; i < buttonCount; i++)
        {
            // Buttons learn the current loop before ReadInput refreshes them.
            buttons[i].SetUpdateLoop(updateLoop);
        }

        ReadInput();

        // IsActive is raised by the rumble setters and cleared after one send, so a staged change
        // goes out once.
        if (IsActive)
        {
            SendRumble();
            IsActive = false;
        }
    }

    public override void Start()
    {
        for (int i = 0; i < buttonCount; i++)
        {
            buttons[i].ClearPressedFlag();
        }
    }

    public override void SetVibration(int motorIndex, float motorLevel, bool stopPrevious)
    {
        // Out-of-range motor indexes are ignored silently, and so is every call on a device
        // without rumble.
        if (motorIndex < 0 || motorIndex >= RumbleMotorCount) { return; }
        if (!HasRumble) { return; }

        // With stopPrevious, both magnitudes are zeroed first, so setting motor 0 this way also
        // silences motor 1.
        if (stopPrevious)
        {
            rumbleReport.WeakMagnitude = 0;
            rumbleReport.StrongMagnitude = 0;
        }

        // Clamp01 keeps the level between 0 and 1, and the cast truncates. For example, 0.5 gives
        // 32767.5, stored as 32767, while 1.5 clamps to 65535.
        ushort level = (ushort)(MathTools.Clamp01(motorLevel) * 65535f);
        switch (motorIndex)
        {
            case 0:
            {
                rumbleReport.StrongMagnitude = level;
                break;
            }
            case 1:
            {
                rumbleReport.WeakMagnitude = level;
                break;
            }
            // An index of 2 or more that is still under RumbleMotorCount changes no magnitude but
            // still marks rumble to be sent.
            default:
            {
                break;
            }
        }
        IsActive = true;
    }

    public void SetRumble(float leftMotorLevel, float rightMotorLevel)
    {
        if (!HasRumble) { return; }

        // The right motor level goes into the strong magnitude and the left into the weak one,
        // matching motor indexes 0 and 1 in SetVibration.
        rumbleReport.StrongMagnitude = (ushort)(MathTools.Clamp01(rightMotorLevel) * 65535f);
        rumbleReport.WeakMagnitude = (ushort)(MathTools.Clamp01(leftMotorLevel) * 65535f);

        IsActive = true;
    }

    /// <summary>
    /// Zero magnitudes are only staged here; the device stops at the next Update.
    /// </summary>
    public override void Stop()
    {
        SetRumble(0f, 0f);
    }

    /// <summary>
    /// PlayEffect reads report.EffectId, so it runs after UploadEffect has passed the report to the
    /// device.
    /// </summary>
    private void SendRumble()
    {
        if (!IsReady) { return; }

        UploadEffect(rumbleReport);
        PlayEffect(rumbleReport);
    }

    private void UploadEffect(HeaderBuffer report)
    {
        if (report == null) return;

        HidNativeFunctions.InvokeIoctl(Handle, (ulong)HidNativeInterop.BuildUploadEffectRequest(), (IntPtr)report);
    }

    private void PlayEffect(HeaderBuffer report)
    {
        // Fills the one-record rumbleBuffer with three fields after the time value, at offsets
        // TimeValue.Size, +2 and +4, then writes the whole buffer to the handle as a single
        // record.
        int addr = HidReportDefinitions.TimeValue.Size;
        rumbleBuffer.Write((ushort)21, addr);

        addr += 2;
        rumbleBuffer.Write((ushort)report.EffectId, addr);

        addr += 2;
        rumbleBuffer.Write(1, addr);

        HidNativeReader.Write(Handle, (IntPtr)rumbleBuffer, rumbleBuffer.Length);
    }

    public int InstanceId { get { return instanceId; } }

    public bool HasElements { get { if (buttonCount > 0) { return true; } if (axisCount > 0) { return true; } if (hatCount > 0) { return true; } return false; } }

    public InputSource InputSource { get { return InputSource.Linux; } }

    /// <summary>
    /// Scans axes, then buttons, then hats, and stops at the first held element.
    /// </summary>
    public bool HasReceivedInput
    {
        get
        {
            if (anyPressed) { return true; }

            // axes
            for (int i = 0; i < axisCount; i++)
            {
                if (axes[i].HeldState)
                {
                    anyPressed = true;
                    return true;
                }
            }
            // buttons
            for (int i = 0; i < buttonCount; i++)
            {
                if (buttons[i].HeldState)
                {
                    anyPressed = true;
                    return true;
                }
            }
            // hat switches
            for (int i = 0; i < hatCount; i++)
            {
                if (hats[i].HeldState)
                {
                    anyPressed = true;
                    return true;
                }
            }
            return false;
        }
    }

    public float GetAxisValue(int index)
    {
        // Out-of-range indexes read as 0 instead of throwing; GetAxisRawValue does the same.
        if (index < 0 || index >= axisCount) { return 0.0f; }

        return axes[index].Value;
    }

    public int GetAxisRawValue(int index)
    {
        if (index < 0 || index >= axisCount) { return 0; }

        return axes[index].CurrentPosition;
    }

    public bool IsButtonPressed(int index)
    {
        if (index >= 0 && index < buttonCount) { return buttons[index].Value; }
        return false;
    }

    public int GetHatValue(int index)
    {
        if (index >= 0 && index < hatCount) { return hats[index].Angle; }
        // An out-of-range index returns -1.
        return -1;
    }

    /// <summary>
    /// Sizes the capability bitmaps from the highest code scanned for each event type (767, 63 and
    /// 15), fills them by ioctl and turns each set bit into an element. The unmanaged bitmaps are
    /// freed in finally.
    /// </summary>
    private void InitializeElements()
    {
        int keyWords = HidNativeHelper.GetWordCount(767);
        int absWords = HidNativeHelper.GetWordCount(63);
        int relWords = HidNativeHelper.GetWordCount(15);
        int keysSize = keyWords * HidNativeHelper.WordSize;
        int absSize = absWords * HidNativeHelper.WordSize;
        int relSize = relWords * HidNativeHelper.WordSize;

        IntPtr keysPtr = Marshal.AllocHGlobal(keysSize);
        IntPtr absPtr = Marshal.AllocHGlobal(absSize);
        IntPtr relPtr = Marshal.AllocHGlobal(relSize);

        var axisElements = new List<AxisInput>();
        var buttonElements = new List<ButtonInput>();
        var hatSwitchElements = new List<DirectionalPad>();

        // Read before the scan so that each ButtonInput starts from the device's current pressed
        // bit.
        ReadKeyState(keyStateBuffer);

        try
        {
            // The && chain stops at the first failing query. Any failure leaves initialized false
            // and all three lists empty.
            if (HidNativeFunctions.InvokeIoctl(Handle, (ulong)HidNativeInterop.BuildEventBitsRequest(1, keysSize), keysPtr) >= 0 &&
                HidNativeFunctions.InvokeIoctl(Handle, (ulong)HidNativeInterop.BuildEventBitsRequest(3, absSize), absPtr) >= 0 &&
                HidNativeFunctions.InvokeIoctl(Handle, (ulong)HidNativeInterop.BuildEventBitsRequest(2, relSize), relPtr) >= 0)
            {
                // Buttons
                for (int code = 288; code <= 767; code++)
                {
                    // Button indexes follow scan order: codes 288-767 first, then 256-287, then
                    // 0-255. A device with codes 1 and 304 gets 304 as button 0.
                    if (!HidNativeHelper.TestBit(code, keysPtr)) continue;
                    buttonElements.Add(new ButtonInput(code, GetBit(code, keyStateBuffer)));
                }

                for (int code = 256; code < 288; code++)
                {
                    if (!HidNativeHelper.TestBit(code, keysPtr)) continue;
                    buttonElements.Add(new ButtonInput(code, GetBit(code, keyStateBuffer)));
                }

                for (int code = 0; code < 256; code++)
                {
                    if (!HidNativeHelper.TestBit(code, keysPtr)) continue;
                    buttonElements.Add(new ButtonInput(code, GetBit(code, keyStateBuffer)));
                }

                // Absolute axes (hat switch codes are handled below)
                for (int code = 0; code <= 46; code++)
                {
                    // At 16 the loop jumps to 23 and continue then moves it to 24, so the hat
                    // codes 16-23 never become axes.
                    if (code == 16)
                    {
                        code = 23;
                        continue;
                    }
                    // An axis needs both its capability bit and a successful abs info read; its
                    // record holds that read's result.
                    if (!HidNativeHelper.TestBit(code, absPtr) || !ReadAbsInfo(code, record)) continue;
                    axisElements.Add(AxisInput.CreateAbsolute(code, (NativeRecord)record));
                }

                // Relative axes
                for (int code = 0; code <= 15; code++)
                {
                    if (!HidNativeHelper.TestBit(code, relPtr)) continue;
                    axisElements.Add(CreateRelativeAxis(code));
                }

                // Hat switches
                for (int code = 16; code <= 23; code += 2)
                {
                    // A hat is kept when either its X or Y bit is set, but both abs info reads
                    // must succeed.
                    if (!HidNativeHelper.TestBit(code, absPtr) && !HidNativeHelper.TestBit(code + 1, absPtr)) continue;
                    if (!ReadAbsInfo(code, record)) continue;
                    // first is built from record before the Y read reuses the same record.
                    NativeRecord first = new NativeRecord((IntPtr)record);
                    if (!ReadAbsInfo(code + 1, record)) continue;
                    hatSwitchElements.Add(new DirectionalPad(code, code + 1, first, (NativeRecord)record));
                }

                // Relative code 0 or 1 is enough to create the default axis.
                if (HidNativeHelper.TestBit(0, relPtr) || HidNativeHelper.TestBit(1, relPtr))
                {
                    defaultAxis = new DefaultAxis();
                }

                initialized = true;
            }
        }
        finally
        {
            // Runs even if a query throws, so the three allocations are always released.
            if (keysPtr != IntPtr.Zero) Marshal.FreeHGlobal(keysPtr);
            if (absPtr != IntPtr.Zero) Marshal.FreeHGlobal(absPtr);
            if (relPtr != IntPtr.Zero) Marshal.FreeHGlobal(relPtr);
        }

        // Controller Elements
        buttons = buttonElements.ToArray();
        // When the queries failed, these arrays are empty and every count becomes 0.
        axes = axisElements.ToArray();
        hats = hatSwitchElements.ToArray();
        buttonCount = buttons.Length;
        axisCount = axes.Length;
        hatCount = hats.Length;
        defaultAxisCount = defaultAxis == null ? 0 : 1;
    }

    /// <summary>
    /// Reads the input events waiting on the non-blocking handle and applies each to its element
    /// through the maps OnReady built: keys to buttons, absolute codes to axes or hats, relative
    /// codes to relative axes.
    /// </summary>
    private unsafe void ReadInput()
    {
        if (!IsAttached) return;
        // Every event drained in this call shares one timestamp.
        double now = ReInput.realTime;
        while (true)
        {
            int bytesRead;
            fixed (HidNativeInterop.InputEventRecord* buffer = eventRecords)
            {
                // The fixed statement pins the managed array while the native read writes into it.
                bytesRead = HidNativeReader.Read(Handle, (IntPtr)buffer, eventBufferSize);
            }
            // Nothing waiting (-1 with EAGAIN), or the device is gone.
            if (bytesRead < eventRecordSize) return;
            // Integer division drops any trailing partial record.
            int count = bytesRead / eventRecordSize;
            for (int i = 0; i < count; i++)
            {
                DispatchEvent(eventRecords[i].Type, eventRecords[i].Code, eventRecords[i].Value, now);
            }
            // A short read means the queue is empty. A full one, 32 records, may have left more,
            // so the loop reads again.
            if (bytesRead < eventBufferSize) return;
        }
    }

    private void DispatchEvent(int type, int code, int value, double timestamp)
    {
        ButtonInput button;
        AxisInput axis;
        DirectionalPad hat;
        switch (type)
        {
            case 1: // EV_KEY
                if (buttonMap != null && buttonMap.TryGetValue(code, out button)) button.Refresh(value, timestamp);
                break;
            case 2: // EV_REL
                // The complement matches how OnReady keyed relative axes; for example, code 1 is
                // looked up as -2.
                if (axisMap != null && axisMap.TryGetValue(~code, out axis) && !axis.calibration.IsAbsolute) axis.AddDelta(value, timestamp);
                break;
            case 3: // EV_ABS; codes 16-23 are the hat pairs, X even and Y odd
                if (code >= 16 && code <= 23)
                {
                    // code & ~1 selects the pair, and code & 1 selects X (0) or Y (1). For
                    // example, code 19 updates the hat keyed 18 on its Y axis.
                    if (hatMap != null && hatMap.TryGetValue(code & ~1, out hat)) hat.UpdateAxis(value, code & 1, timestamp);
                }
                else if (axisMap != null && axisMap.TryGetValue(code, out axis) && axis.calibration.IsAbsolute) axis.Refresh(value, timestamp);
                break;
        }
    }

    /// <summary>
    /// Reads current state directly by ioctl instead of from queued events: absolute axes and both
    /// halves of each hat from abs info, buttons from a fresh key state read. All of them are
    /// stamped with the same time.
    /// </summary>
    private void PollState()
    {
        double now = ReInput.realTime;
        for (int p = 0; p < axisCount; p++)
        {
            if (!axes[p].calibration.IsAbsolute) continue;
            if (!ReadAbsInfo(axes[p].KeyCode, record)) continue;
            record.Refresh();
            axes[p].Refresh(record.Value, now);
        }

        for (int p = 0; p < hatCount; p++)
        {
            if (ReadAbsInfo(hats[p].KeyCode, record))
            {
                record.Refresh();
                hats[p].UpdateAxis(record.Value, 0, now);
            }
            if (ReadAbsInfo(hats[p].SecondKeyCode, record))
            {
                hats[p].UpdateAxis(record.Value, 1, now);
            }
        }

        ReadKeyState(keyStateBuffer);
        for (int p = 0; p < buttonCount; p++)
        {
            buttons[p].Refresh(GetBit(buttons[p].KeyCode, keyStateBuffer), now);
        }
    }

    /// <summary>
    /// target is refreshed even when the ioctl fails, so callers check the result before using it.
    /// </summary>
    private bool ReadAbsInfo(int code, NativeRecordHandle target)
    {
        int result = HidNativeFunctions.InvokeIoctl(Handle, (ulong)HidNativeInterop.BuildAbsInfoRequest(code), (IntPtr)target);
        target.Refresh();
        return result >= 0;
    }

    private bool ReadKeyState(NativeBuffer buffer)
    {
        int result = HidNativeFunctions.InvokeIoctl(Handle, (ulong)HidNativeInterop.BuildKeyStateRequest(buffer.Length), (IntPtr)buffer);
        return result >= 0;
    }

    private int GetBit(int code, NativeBuffer buffer)
    {
        // For example, code 289 gives byte 36, bit 1.
        int byteIndex = code / 8;
        int bitIndex = code % 8;

        if ((buffer[byteIndex] & (1 << bitIndex)) > 0) return 1;

        return 0;
    }

    /// <summary>
    /// Devices on the special list get a relative axis that is turned into an absolute range using
    /// the device's logical and physical ranges and an event timeout; all other devices get a plain
    /// relative axis.
    /// </summary>
    private AxisInput CreateRelativeAxis(int index)
    {
        if (
            Rewired.HID.SpecialDevices.RequiresRelativeToAbsoluteAxisConversion((ushort)VendorId, (ushort)ProductId, null) &&
            index >= 0 &&
            index <= 15
        )
        {
            float timeout = Rewired.HID.SpecialDevices.GetRelativeToAbsoluteAxisEventTimeout((ushort)VendorId, (ushort)ProductId, null);

            int minLogicalValue;
            int maxLogicalValue;
            int physicalValueRange;

            Rewired.HID.SpecialDevices.GetRelativeAxisRanges((ushort)VendorId, (ushort)ProductId, out minLogicalValue, out maxLogicalValue, out physicalValueRange);

            return AxisInput.CreateRelative(index, new TimedRange(minLogicalValue, maxLogicalValue, physicalValueRange, timeout));
        }

        return AxisInput.Create(index);
    }

    ~HidDeviceController()
    {
        // The finalizer passes false to show it is not running from an explicit Dispose call.
        DisposeCore(false);
    }

    protected override void DisposeCore(bool disposing)
    {
        // The disposed flag makes repeat calls, including the finalizer's, return at once.
        if (disposed) return;
        base.DisposeCore(disposing);
        disposed = true;
    }

    /// <summary>
    /// Support is decided entirely by the special-device list for the vendor and product pair.
    /// </summary>
    public static bool IsSupportedDevice(ushort vendorId, ushort productId)
    {
        return Rewired.HID.SpecialDevices.IsSupportedSpecialDevice(vendorId, productId, null);
    }
}
