using System;
using System.Runtime.InteropServices;
using Rewired.Utils;

internal static class HidNativeInterop {

    #region Request builders
    /// <summary>
    /// Each builder makes an ioctl request code of type 'E'; direction 2 reads and direction 1
    /// writes.
    /// </summary>
    public static long BuildBitRequest(Int32 size) {
        return HidNativeFunctions.EncodeIoctl(2u, (byte)'E', 0x18, size);
    }

    public static long BuildAbsRequest(Int32 number, Int32 size) {
        // The number is added to 0x20, so it must keep the sum within the 8-bit number field.
        return HidNativeFunctions.EncodeIoctl(2u, (byte)'E', 0x20 + number, size);
    }

    public static long BuildSizedRequest(Int32 abs) {
        // The size is AbsInfo's marshalled size, six ints, which is 24 bytes.
        return HidNativeFunctions.EncodeReadRequest((byte)'E', 0x40 + abs, Marshal.SizeOf(typeof(AbsInfo)));
    }

    public static long BuildSetRequest() {
        return HidNativeFunctions.EncodeIoctl(1u, (byte)'E', 0x80, IoctlRequest.StructSize);
    }

    public static long BuildEffectsRequest() {
        return HidNativeFunctions.EncodeReadRequest((byte)'E', 0x84, 4);
    }
    #endregion

    #region Structs
    public struct IoctlRequest {
        public ushort Bustype;
        public short Vendor;
        public ushort Product;
        public DeviceIdPair Ids;
        public DeviceIdentity Identity;

        /// <summary>
        /// The struct size differs by pointer size, 44 bytes on 32-bit and 48 on 64-bit, and it is
        /// encoded into the BuildSetRequest code.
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
        public ushort Vendor;
        public ushort Product;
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
        public ushort Major;
        public ushort Minor;
    }
    #endregion
}
