/// <summary>
/// A system joystick's elements as the input manager reads them.
/// </summary>
internal interface Joystick {
    int sortOrder { get; }
    int axisCount { get; }
    int buttonCount { get; }
    int hatCount { get; }
    bool hasReceivedInput { get; }
    Rewired.InputSource inputSourceName { get; }

    float GetAxis(int index);
    bool GetButton(int index);
    int GetHat(int index);
}

internal partial class HidDeviceController {

    #region Joystick

    /// <summary>
    /// Sort order is the controller's InstanceId, so joysticks order by that id.
    /// </summary>
    int Joystick.sortOrder { get { return InstanceId; } }
    int Joystick.axisCount { get { return AxisCount; } }
    int Joystick.buttonCount { get { return ButtonCount; } }
    int Joystick.hatCount { get { return HatCount; } }
    bool Joystick.hasReceivedInput { get { return HasReceivedInput; } }
    Rewired.InputSource Joystick.inputSourceName { get { return InputSource; } }

    /// <summary>
    /// Element reads forward to the controller's accessors. GetAxis returns GetAxisValue, not
    /// GetAxisRawValue; the element identifier shows the raw value beside it in parentheses.
    /// </summary>
    float Joystick.GetAxis(int index) { return GetAxisValue(index); }
    bool Joystick.GetButton(int index) { return IsButtonPressed(index); }
    int Joystick.GetHat(int index) { return GetHatValue(index); }

    #endregion
}
