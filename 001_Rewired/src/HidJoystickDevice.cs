/// <summary>
/// A system joystick device as the input manager and the input source drive it.
/// </summary>
internal interface HidJoystickDevice : System.IDisposable {
    System.Guid deviceGuid { get; }
    string productName { get; }
    string systemDeviceName { get; }
    Rewired.PidVid pidVid { get; }
    int productId { get; }
    int productVersion { get; }
    ControllerLayout controllerLayout { get; }
    bool isBluetooth { get; }
    bool supportsVibration { get; }
    int vibrationMotorCount { get; }
    Rewired.Controller.Extension extension { get; }

    void Initialize();
    /// <summary>
    /// The element identifier calls Update with ReInput.currentUpdateLoop on every device before it
    /// reads any values. It calls UpdateFinished on each device after all reads in the same frame,
    /// so the two calls bracket one frame's reads.
    /// </summary>
    void Update(Rewired.UpdateLoopType updateLoop);
    void UpdateFinished();
    void OnDestroy();
    void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors);
    void StopVibration();
}

/// <summary>
/// The layout a device reports for itself.
/// </summary>
internal enum ControllerLayout {
    Gamepad = 0,
    Joystick = 1,
    Wheel = 2,
    ControlPad = 3,
}

internal abstract partial class ControllerBase {

    #region HidJoystickDevice

    /// <summary>
    /// Each member forwards to the controller's own property. Some map across names, such as
    /// systemDeviceName to Description and supportsVibration to HasRumble.
    /// </summary>
    System.Guid HidJoystickDevice.deviceGuid { get { return InstanceGuid; } }
    string HidJoystickDevice.productName { get { return ProductName; } }
    string HidJoystickDevice.systemDeviceName { get { return Description; } }
    Rewired.PidVid HidJoystickDevice.pidVid { get { return VendorProductId; } }
    int HidJoystickDevice.productId { get { return ProductId; } }
    ControllerLayout HidJoystickDevice.controllerLayout { get { return Layout; } }
    bool HidJoystickDevice.isBluetooth { get { return IsBluetooth; } }
    bool HidJoystickDevice.supportsVibration { get { return HasRumble; } }
    int HidJoystickDevice.vibrationMotorCount { get { return RumbleMotorCount; } }
    Rewired.Controller.Extension HidJoystickDevice.extension { get { return Extension; } }

    /// <summary>
    /// The device's id/version, which the monitor keeps as a hex string in Version; 0 if absent.
    /// </summary>
    int HidJoystickDevice.productVersion {
        // Version is parsed as hex, so "0111" gives 273. A null, empty or non-hex string fails
        // TryParse and gives 0.
        get {
            int version;
            if(int.TryParse(_deviceInfo.Version, System.Globalization.NumberStyles.HexNumber, null, out version)) return version;
            return 0;
        }
    }

    /// <summary>
    /// The lifecycle calls map onto the controller's own methods: Initialize runs OnConnect,
    /// OnDestroy runs OnDisconnect, UpdateFinished runs Start and StopVibration runs Stop.
    /// </summary>
    void HidJoystickDevice.Initialize() { OnConnect(); }
    void HidJoystickDevice.UpdateFinished() { Start(); }
    void HidJoystickDevice.OnDestroy() { OnDisconnect(); }
    void HidJoystickDevice.StopVibration() { Stop(); }

    #endregion
}
