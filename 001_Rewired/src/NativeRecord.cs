using System;
using System.Runtime.InteropServices;

/// <summary>
/// Six consecutive 32-bit ints read from native memory, 24 bytes in all, in field order at offsets
/// 0 to 20.
/// </summary>
internal class NativeRecord {
    public int Version;
    public int MinX;
    public int MaxX;
    public int MinY;
    public int MaxY;
    public int Extra;

    public NativeRecord() {
    }

    public NativeRecord(IntPtr ptr) {
        this.ReadFrom(ptr);
    }

    /// <summary>
    /// The pointer must address at least 24 readable bytes; values are copied, so later native
    /// changes need another read.
    /// </summary>
    public void ReadFrom(IntPtr ptr) {
        this.Version = Marshal.ReadInt32(ptr);
        this.MinX = Marshal.ReadInt32(ptr, 4);
        this.MaxX = Marshal.ReadInt32(ptr, 8);
        this.MinY = Marshal.ReadInt32(ptr, 12);
        this.MaxY = Marshal.ReadInt32(ptr, 16);
        this.Extra = Marshal.ReadInt32(ptr, 20);
    }
}
