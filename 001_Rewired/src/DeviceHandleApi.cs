using System.Runtime.InteropServices;

/// <summary>
/// open(2), fcntl(2) and close(2) on a device node. Each returns a negative value on failure.
/// </summary>
internal static class DeviceHandleApi {

    [DllImport("libc.so.6", EntryPoint = "open")]
    static extern int open([MarshalAs(UnmanagedType.LPUTF8Str)] string path, int flags, int mode);

    [DllImport("libc.so.6", EntryPoint = "fcntl")]
    static extern int fcntl(int fd, int cmd, int arg);

    [DllImport("libc.so.6", EntryPoint = "close")]
    static extern int close(int fd);

    public static int Open(string path, int flags, int mode) {
        if(string.IsNullOrEmpty(path)) return -1;
        return open(path, flags, mode);
    }

    public static int SetParameter(int fd, int cmd, int arg) {
        return fcntl(fd, cmd, arg);
    }

    public static int Close(int fd) {
        return close(fd);
    }
}
