using System;
using System.Runtime.InteropServices;
using Rewired.Utils.Classes.Data;

/// <summary>
/// fd_set helpers and select(2), for polling the udev monitor without blocking.
/// </summary>
internal static class EventBufferNative {

    // FD_SETSIZE is 1024 bits. The set is an array of longs, which on a little-endian machine puts
    // descriptor n in byte n / 8, bit n % 8.
    private const int FdSetBytes = 1024 / 8;

    [DllImport("libc.so.6", EntryPoint = "select")]
    static extern int select(int nfds, IntPtr readfds, IntPtr writefds, IntPtr exceptfds, IntPtr timeout);

    public static NativeBuffer CreateFdSet() {
        return new NativeBuffer(FdSetBytes);
    }

    public static void ClearFdSet(NativeBuffer fdSet) {
        for(int i = 0; i < fdSet.Length; i++) fdSet[i] = 0;
    }

    public static void AddToFdSet(int fd, NativeBuffer fdSet) {
        fdSet[fd / 8] = (byte)(fdSet[fd / 8] | (1 << (fd % 8)));
    }

    public static bool IsInFdSet(int fd, NativeBuffer fdSet) {
        return (fdSet[fd / 8] & (1 << (fd % 8))) != 0;
    }

    /// <summary>
    /// The timeout is a struct timeval; a zeroed one makes this a poll that returns at once.
    /// </summary>
    public static int Select(int nfds, NativeBuffer readfds, IntPtr writefds, IntPtr exceptfds, NativeBuffer timeout) {
        return select(nfds, (IntPtr)readfds, writefds, exceptfds, (IntPtr)timeout);
    }
}
