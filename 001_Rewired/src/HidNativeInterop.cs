using System;
using System.Runtime.InteropServices;
using Rewired.Utils;

internal static class HidNativeInterop {

    #region Request builders
    /// <summary>
    /// Each builder makes an ioctl request code of type 'E'; direction 2 reads and direction 1
    /// writes.
    /// </summary>
    public static long BuildKeyStateRequest(Int32 size) {
        return HidNativeFunctions.EncodeIoctl(2u, (byte)'E', 0x18, size);
    }

    public static long BuildEventBitsRequest(Int32 eventType, Int32 size) {
        // The event type is added to 0x20, so it must keep the sum within the 8-bit number field.
        return HidNativeFunctions.EncodeIoctl(2u, (byte)'E', 0x20 + eventType, size);
    }

    public static long BuildAbsInfoRequest(Int32 abs) {
        // The size is AbsInfo's marshalled size, six ints, which is 24 bytes.
        return HidNativeFunctions.EncodeReadRequest((byte)'E', 0x40 + abs, Marshal.SizeOf(typeof(AbsInfo)));
    }

    public static long BuildUploadEffectRequest() {
        return HidNativeFunctions.EncodeIoctl(1u, (byte)'E', 0x80, IoctlRequest.StructSize);
    }

    public static long BuildEffectsRequest() {
        return HidNativeFunctions.EncodeReadRequest((byte)'E', 0x84, 4);
    }
    #endregion

    #region Structs
    public struct IoctlRequest {
        public ushort Type;
        public short Id;
        public ushort Direction;
        public DeviceIdPair Trigger;
        public DeviceIdentity Replay;

        /// <summary>
        /// The struct size differs by pointer size, 44 bytes on 32-bit and 48 on 64-bit, and it is
        /// encoded into the BuildUploadEffectRequest code.
        /// </summary>
        public static int StructSize {
            get {
                if(!SystemInfo.is64Bit) {
                    return 44;
                }
                return 48;
            }
        }
    }

    public struct DeviceIdentity {
        public ushort Length;
        public ushort Delay;
    }

    public struct AbsInfo
    {
        public int Value;
        public int Minimum;
        public int Maximum;
        public int Fuzz;
        public int Flat;
        public int Resolution;
    }

    public struct InputEventRecord
    {
        /// <summary>
        /// The TimeValue layout sets the offsets of the fields that follow, so this struct must
        /// keep this field order.
        /// </summary>
        public HidReportDefinitions.TimeValue Time;
        public ushort Type;
        public ushort Code;
        public int Value;
    }

    public struct DeviceIdPair
    {
        public ushort Button;
        public ushort Interval;
    }
    #endregion
}
