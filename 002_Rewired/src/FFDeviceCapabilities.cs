/*
 * Capability record filled by FFDeviceGetForceFeedbackCapabilities, so its field order and sizes
 * set the marshalled layout and must stay as they are.
 */
using System.Runtime.InteropServices;

internal struct FFDeviceCapabilities
{
    public StructLayouts.ByteQuad ReportVersion;

    public ForceFeedbackFlags SupportedEffects;

    public ForceFeedbackFlags SupportedFeatures;

    public DeviceShareMode DeviceShareMode;

    public uint MotorCount;

    /// <summary>
    /// Marshalled inline as exactly 32 single bytes; changing SizeConst would shift every later
    /// field.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.U1)]
    public byte[] ReservedBytes;

    public uint MinDuration;

    public uint MaxDuration;

    public StructLayouts.ByteQuad ProductVersion;

    public StructLayouts.ByteQuad FirmwareVersion;

    public StructLayouts.ByteQuad DriverVersion;
}
