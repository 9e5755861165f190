using System;
using System.Runtime.InteropServices;

/// <summary>
/// An absolute axis's info (struct input_absinfo): six consecutive 32-bit ints read from native
/// memory, 24 bytes in all, in field order at offsets 0 to 20.
/// </summary>
internal class NativeRecord {
    public int Value;
    public int Minimum;
    public int Maximum;
    public int Fuzz;
    public int Flat;
    public int Resolution;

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
        this.Value = Marshal.ReadInt32(ptr);
        this.Minimum = Marshal.ReadInt32(ptr, 4);
        this.Maximum = Marshal.ReadInt32(ptr, 8);
        this.Fuzz = Marshal.ReadInt32(ptr, 12);
        this.Flat = Marshal.ReadInt32(ptr, 16);
        this.Resolution = Marshal.ReadInt32(ptr, 20);
    }
}
