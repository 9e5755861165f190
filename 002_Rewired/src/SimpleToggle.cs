/// <summary>
/// Two-state on/off value stored as a 32-bit integer, with Off as zero and On as one.
/// </summary>
internal enum SimpleToggle : int
{
    Off = 0,
    On = 1,
}
