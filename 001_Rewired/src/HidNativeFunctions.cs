/*
 * Calls libc ioctl through P/Invoke and builds the request codes it takes. InvokeIoctl picks the
 * 64-bit or 32-bit request parameter from SystemInfo.is64Bit, and on 32-bit truncates the code to
 * uint, which loses nothing for codes from EncodeIoctl since it returns uint.
 */
using System;
using System.Runtime.InteropServices;
using Rewired.Utils;

internal class HidNativeFunctions {

    [DllImport("libc.so.6", EntryPoint = "ioctl")]
    static extern int ioctl(int fd, UInt64 request, IntPtr ptr);

    [DllImport("libc.so.6", EntryPoint = "ioctl")]
    static extern int ioctl32(int fd, UInt32 request, IntPtr ptr);

    [DllImport("libc.so.6", EntryPoint = "ioctl")]
    static extern int ioctl(int fd, UInt64 request, out long value);

    [DllImport("libc.so.6", EntryPoint = "ioctl")]
    static extern int ioctl32(int fd, UInt32 request, out long value);

    public static int InvokeIoctl(int fd, ulong request, IntPtr ptr) {
        if(SystemInfo.is64Bit) {
            return ioctl(fd, request, ptr);
        } else {
            return ioctl32(fd, (uint)request, ptr);
        }
    }

    public static int InvokeIoctl(int fd, ulong request, out long value) {
        if(SystemInfo.is64Bit) {
            return ioctl(fd, request, out value);
        } else {
            return ioctl32(fd, (uint)request, out value);
        }
    }

    public static uint EncodeIoctl(uint dir, byte type, int nr, int size) {
        // Direction goes in bits 30-31, size in 16-29, type in 8-15 and number in 0-7, unmasked,
        // so a number above 0xFF or a size above 14 bits spills into the neighbouring field.
        // Example: EncodeReadRequest('E', 0x84, 4) gives 0x80000000 | 0x40000 | 0x4500 | 0x84 =
        // 0x80044584.
        uint result = (uint)((dir   << 30) | 
                    (type  << 8)         |
                    (nr)               |
                    (size  << 16));
        return result;
    }

    public static uint EncodeReadRequest(byte type, Int32 number, Int32 size) { return EncodeIoctl(2u, type, number, size); }
}
