/// <summary>
/// Share mode a force-feedback device reports in its capability record: shared access or exclusive
/// access.
/// </summary>
internal enum DeviceShareMode : uint
{
    Shared = 1u,
    Exclusive = 2u,
}
