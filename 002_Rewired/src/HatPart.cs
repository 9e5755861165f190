/// <summary>
/// The kind of Steam virtual gamepad a device is, by its product name prefix. None means
/// no such pad.
/// </summary>
internal enum HatPart
{
    None = 0,
    GamePad = 1,
    StreamingGamePad = 2,
}
