internal delegate void JoystickElementChangedHandler(IJoystick joystick, int elementType, int stickIndex, int elementIndex, int value);

internal delegate void SimpleCallback();

/// <summary>
/// Contract for a polled macOS game controller; element changes reach the handler passed to
/// RegisterHandler.
/// </summary>
internal interface IJoystick : IUpdateLoopHandler
{
    void Poll();

    void SetForce(int index, float value, bool enabled);

    void RegisterHandler(IJoystickElementHandler handler);

    void Calibrate();
}

internal interface IJoystickElementHandler
{
    void SetPosition(IJoystick joystick, int elementIndex, int value);

    void SetVelocity(IJoystick joystick, int elementIndex, int value);

    void SetSaturation(IJoystick joystick, int elementIndex, int value);

    /// <summary>
    /// Both bounds are raw integer element values from the device.
    /// </summary>
    void SetAxisRange(IJoystick joystick, int elementIndex, int min, int max);

    void SetDeadZone(IJoystick joystick, int elementIndex, int lower, int upper);
}
