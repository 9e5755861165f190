using System;
using System.Runtime.InteropServices;

/// <summary>
/// read(2) and write(2) on an open device handle. Each returns the byte count, or -1 on failure
/// (a non-blocking handle with nothing to read also gives -1).
/// </summary>
internal static class HidNativeReader {

    [DllImport("libc.so.6", EntryPoint = "read")]
    static extern IntPtr read(int fd, IntPtr buffer, UIntPtr count);

    [DllImport("libc.so.6", EntryPoint = "write")]
    static extern IntPtr write(int fd, IntPtr buffer, UIntPtr count);

    public static int Read(int fd, IntPtr buffer, int count) {
        return (int)read(fd, buffer, (UIntPtr)(uint)count);
    }

    public static int Write(int fd, IntPtr buffer, int count) {
        return (int)write(fd, buffer, (UIntPtr)(uint)count);
    }
}
