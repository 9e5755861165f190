/*
 * Wraps a HID device whose layout comes from a custom driver as a Rewired joystick. TryCreate
 * builds it through the private constructor, which attaches the driver, sizes button, axis, hat
 * and sensor state from the driver's counts, and only then subscribes to the device's input
 * reports. Each report copies the driver's current button, axis and hat values into this object's
 * state. The public getters read that state under the same locks the report handler writes under.
 * Update selects the active update loop for buttons and gyroscopes, and ClearWasTrueThisFrame
 * resets per-frame button flags.
 */
using System;

using Rewired;
using Rewired.HID;
using Rewired.HID.Drivers;

using Rewired.Utils;

#region SystemDeviceType_Custom
internal sealed class CustomHidJoystick : HidJoystickBase, System.IDisposable, IUpdateLoopHandler, IJoystick {

    /// <summary>
    /// Counts are copied once from the driver during construction and bound every index check in
    /// the getters and update methods.
    /// </summary>
    private int buttonCount;
    private int axisCount;
    private int hatCount;
    private int accelerometerCount;
    private int gyroscopeCount;
    private int touchpadCount;
    /// <summary>
    /// Holds button state per update loop and is also the lock object for every button read and
    /// write.
    /// </summary>
    private ButtonLoopSet buttonLoop;
    private HidAxisItem[] axisStates;
    private HidHatSwitchItem[] hatStates;
    /// <summary>
    /// Decoded value of each hat, refreshed from hatStates on every report; it is also the hat
    /// lock.
    /// </summary>
    private int[] hatValues;
    private HIDAccelerometer[] accelerometers;
    private HIDGyroscope[] gyroscopes;
    private HIDTouchpad[] touchpads;
    private IJoystickElementHandler inputHandler;
    // Its own flag: the base's Dispose returns early on the base's flag, so sharing one would
    // keep the device from being disposed.
    private bool isDisposed;

    private HidDevice rawDevice { get { return device; } }

    public int[] HatValues { get { return hatValues; } }
    public int GyroscopeCount { get { return gyroscopeCount; } }
    public int AccelerometerCount { get { return accelerometerCount; } }
    public int TouchpadCount { get { return touchpadCount; } }
    public HIDGyroscope[] Gyroscopes { get { return gyroscopes; } }
    public HIDAccelerometer[] Accelerometers { get { return accelerometers; } }
    public HIDTouchpad[] Touchpads { get { return touchpads; } }
    /// <summary>
    /// Out-of-range ids return false rather than throwing, just as the axis getters return 0 and
    /// the hat getter returns -1.
    /// </summary>
    public bool GetButtonById(int id) {
        if (id < 0 || id >= buttonCount) return false;
        lock(buttonLoop) { return buttonLoop.Current.effectiveValue[id]; }
    }
    /// <summary>
    /// Scales the stored value through GetAxisValue, while GetAxisRawById returns it unscaled under
    /// the same lock.
    /// </summary>
    public float GetAxisById(int id) {
        if(id < 0 || id >= axisCount) return 0.0f;
        lock (axisStates) { return GetAxisValue(axisStates[id].Value); }
    }
    public float GetAxisRawById(int id) {
        if(id < 0 || id >= axisCount) return 0.0f;
        lock (axisStates) { return axisStates[id].Value; }
    }
    public int GetHatById(int id) {
        // -1 means both an out-of-range id and a hat with no report yet, since hatValues starts
        // filled with -1.
        if(id < 0 || id >= hatCount) return -1;
        lock(hatValues) { return hatValues[id]; }
    }

    /// <summary>
    /// Private so callers go through TryCreate, which turns any failure into null instead of a
    /// throw.
    /// </summary>
    private CustomHidJoystick(HidDevice hidDevice, HIDDeviceDriver driver, HidOutputReportHandler hidOutputReportHandler) : base(hidDevice) {
        try {
            // Throwing here lands in the catch below, which disposes the device before the
            // exception leaves.
            if(driver == null) throw new System.ArgumentNullException("driver");
            hidDevice.SetDriver(hidOutputReportHandler, driver);
            // Must run after SetDriver, because it reads every count and element list from
            // rawDevice.Driver.
            SpawnHIDJoystickElementsForInit(); // once report ids are in memory, init
            // Subscribed last, so no report reaches InputReportReceived before the state arrays
            // exist.
            hidDevice.InputReported += InputReportReceived;
        } catch {
            Rewired.Logger.LogWarning("Error creating Custom HID joystick!");
            // On failure the device is disposed before rethrowing, so no half-built joystick keeps
            // running.
            Dispose();
            throw; // then rethrow
        }
    }

    public static CustomHidJoystick TryCreate(HidDevice device, HIDDeviceDriver driver, HidOutputReportHandler hidOutputReportHandler) {
        // Null arguments and any exception from construction both give null, so callers test for
        // null.
        if (device == null) return null;
        if (driver == null) return null;
        try {
            return new CustomHidJoystick(device, driver, hidOutputReportHandler);
        } catch {
            return null;
        }
    }

    /// <summary>
    /// Once disposed, the joystick reports inactive even if the base still says active.
    /// </summary>
    public override bool IsActive { get { return base.IsActive && !isDisposed; } }

    public override bool IsSameDevice(HidJoystickBase other, bool isPotentialMatch) {
        // Matches only when the base agrees and the other joystick is also a CustomHidJoystick.
        if (!base.IsSameDevice(other, isPotentialMatch)) return false;
        var joystick = other as CustomHidJoystick;
        if (joystick == null) return false;
        return true;
    }

    public override void RegisterHandler(IJoystickElementHandler handler) {
        inputHandler = handler;
    }

    /// <summary>
    /// Returns false for every index: no button of a custom-driver joystick is pressure-sensitive.
    /// </summary>
    public override bool IsButtonPressureSensitive(int id) {
        if(id >= 0) {
            if(id < buttonCount) return false;
        }
        return false;
    }

    public override void Update(Rewired.UpdateLoopType updateLoop) {
        base.Update(updateLoop);
        // Selects the running update loop under the same lock that report writes take.
        lock(buttonLoop) {
            buttonLoop.SetUpdateLoop(updateLoop);
        }
        // Only gyroscopes get a per-loop update here; accelerometers and touchpads are not
        // touched.
        for(int i = 0; i < gyroscopeCount; i++) {
            ((HIDControllerElementWithDataSet)gyroscopes[i]).Update(updateLoop);
        }
    }

    public override void ClearWasTrueThisFrame() {
        base.ClearWasTrueThisFrame();
        lock(buttonLoop) {
            // Clears per-frame "was true" flags so a press seen in an earlier frame is not
            // reported as this frame's.
            buttonLoop.Current.ClearWasTrueThisFrame();
        }
    }

    public override SimpleToggle DeviceCategory { get { return SimpleToggle.On; } }

    public override InputSource InputSourceType { get { return Rewired.InputSource.HID; } }

    public override int ButtonCount { get { return buttonCount; } }
    public override int AxisCount { get { return axisCount; } }
    public override int HatCount { get { return hatCount; } }

    /// <summary>
    /// Read from the driver on each call rather than cached at construction.
    /// </summary>
    public override bool HasVibrationMotors { get { return rawDevice.Driver.VibrationMotorCount > 0; } }
    public override int VibrationMotorCount { get { return rawDevice.Driver.VibrationMotorCount; } }
    public override void SetForce (int motorIndex, float power, bool autoUpdate) {
    }
    public override void StopVibration() {
    }

    #region Private Methods

    /// <summary>
    /// Divides the magnitude by 65535, restores the sign and clamps: 32768 gives about 0.5, and
    /// -70000 gives about -1.068, clamped to -1. Zero returns early as exactly 0.
    /// </summary>
    private float GetAxisValue(int rawValue) {
        if(rawValue == 0) return 0.0f;

        return MathTools.Clamp(MathTools.Abs(rawValue) / 65535.0f * MathTools.Sign(rawValue), -1.0f, 1.0f);
    }

    // Called by Constructor
    private void SpawnHIDJoystickElementsForInit() {
        // Every count and element array here comes from the driver that SetDriver installed.
        buttonCount = rawDevice.Driver.ButtonCount;
        axisCount = rawDevice.Driver.AxisCount;
        hatCount = rawDevice.Driver.HatCount;
        accelerometerCount = rawDevice.Driver.AccelerometerCount;
        gyroscopeCount = rawDevice.Driver.GyroscopeCount;
        touchpadCount = rawDevice.Driver.TouchpadCount;
        buttonLoop = new ButtonLoopSet(ReInput.configVars.updateLoop, buttonCount);
        axisStates = new HidAxisItem[axisCount];
        hatStates = new HidHatSwitchItem[hatCount];
        hatValues = new int[hatCount];
        // Hats start at -1, so reads before the first input report return -1.
        ArrayTools.Fill(hatValues, -1);

        // Sensors
        accelerometers = rawDevice.Driver.accelerometers;
        gyroscopes = rawDevice.Driver.gyroscopes;
        touchpads = rawDevice.Driver.touchpads;

        // Axis and hat items are built from each driver element's HID info, while buttons go
        // straight into ButtonLoopSet.
        for(int i = 0; i < axisCount; i++) {
            axisStates[i] = CreateAxisInfo(rawDevice.Driver.axes[i]);
        }
        for(int i = 0; i < hatCount; i++) {
            hatStates[i] = CreateHatInfo(rawDevice.Driver.hats[i]);
        }
    }

    private void UpdateRawButtons() {
        // Devices without buttons skip taking the lock.
        if(buttonCount == 0) return;

        lock(buttonLoop) {
            var buttons = rawDevice.Driver.buttons;
            for(int i = 0; i < buttonCount; i++) {
                // Each button's raw value and timestamp are copied from the driver into the button
                // set.
                buttonLoop.SetValue(i, buttons[i].rawValue, buttons[i].timestamp);
            }
        }
    }

    private void UpdateHats() {
        if(hatCount == 0) return;

        lock(hatValues) {
            for(int i = 0; i < hatCount; i++) {
                // The raw value is cast to uint before the item decodes it into Value.
                hatStates[i].rawValue = (uint)rawDevice.Driver.hats[i].rawValue;
                hatValues[i] = hatStates[i].Value;
            }
        }
    }

    private void UpdateAxes() {
        if(axisCount == 0) return;

        lock(axisStates) {
            for(int i = 0; i < axisCount; i++) {
                // Only the raw value is stored; scaling happens later, at read time in
                // GetAxisValue.
                axisStates[i].rawValue = (uint)rawDevice.Driver.axes[i].rawValue;
            }
        }
    }

    private HidAxisItem CreateAxisInfo(Rewired.HID.HIDAxis obj) {
        if(obj == null) return null;
        // The last argument marks axes whose usage page and usage HidUsageRouter classifies as a
        // button.
        return new HidAxisItem(
            obj.reportId,
            obj.hidInfo.usagePage,
            obj.hidInfo.usage,
            obj.hidInfo.dataIndex,
            obj.hidInfo.bitSize,
            obj.hidInfo.logicalMin,
            obj.hidInfo.logicalMax,
            obj.hidInfo.physicalMin,
            obj.hidInfo.physicalMax,
            obj.hidInfo.units,
            obj.hidInfo.unitsExp,
            0,
            HidUsageRouter.IsButtonUsage(obj.hidInfo.usagePage, obj.hidInfo.usage)
            );
    }

    private HidHatSwitchItem CreateHatInfo(Rewired.HID.HIDHat obj) {
        if(obj == null) return null;
        return new HidHatSwitchItem(
            obj.reportId,
            obj.hidInfo.usagePage,
            obj.hidInfo.usage,
            obj.hidInfo.dataIndex,
            obj.hidInfo.bitSize,
            obj.hidInfo.logicalMin,
            obj.hidInfo.logicalMax,
            obj.hidInfo.physicalMin,
            obj.hidInfo.physicalMax,
            obj.hidInfo.units,
            obj.hidInfo.unitsExp,
            0
            );
    }

    private void InputReportReceived() {
        // Each update takes its own lock, so a getter running mid-report may see buttons from this
        // report and axes or hats from the previous one.
        UpdateRawButtons();
        UpdateAxes();
        UpdateHats();
    }

    #region Protected Methods

    ~CustomHidJoystick() {
        // The finalizer passes false, so base cleanup runs in its non-disposing mode.
        Dispose(false);
    }

    protected override void Dispose(bool disposing) {
        if(isDisposed) return;
        // Set before base.Dispose, so a second Dispose, or the finalizer after an explicit
        // Dispose, returns at once.
        isDisposed = true;
        base.Dispose(disposing);
    }

    #endregion Protected Methods

    #endregion Private Methods
}
#endregion
