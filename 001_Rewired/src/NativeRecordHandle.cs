/*
 * Owns a 24-byte unmanaged block for native calls to fill, plus a managed NativeRecord copy of it.
 * Callers pass the object where an IntPtr is expected, then call Refresh before reading Value,
 * Minimum, Maximum or Flat, which otherwise return the previous copy. The finalizer frees the
 * block.
 */
using System;
using System.Runtime.InteropServices;

internal class NativeRecordHandle {
    private NativeRecord record;
    private IntPtr handle;

    public IntPtr Handle {
        get {
            return this.handle;
        }
    }

    public int Value {
        get {
            return this.record.Value;
        }
    }

    public int Minimum {
        get {
            return this.record.Minimum;
        }
    }

    public int Maximum {
        get {
            return this.record.Maximum;
        }
    }

    public int Flat {
        get {
            return this.record.Flat;
        }
    }

    public NativeRecordHandle() {
        // The size matches the six 32-bit ints that NativeRecord.ReadFrom reads, and the block is
        // not zeroed until native code writes it.
        this.handle = Marshal.AllocHGlobal(24);
        this.record = new NativeRecord();
    }

    ~NativeRecordHandle() {
        if (this.handle != IntPtr.Zero) {
            Marshal.FreeHGlobal(this.handle);
        }
    }

    public void Refresh() {
        // Copies all 24 bytes, so these getters only change when this runs.
        this.record.ReadFrom(this.handle);
    }

    /// <summary>
    /// A null handle converts to IntPtr.Zero rather than throwing.
    /// </summary>
    public static implicit operator IntPtr(NativeRecordHandle obj) {
        if (obj == null) {
            return IntPtr.Zero;
        }
        return obj.Handle;
    }

    public static implicit operator NativeRecord(NativeRecordHandle obj) {
        if (obj == null) {
            return null;
        }
        return obj.record;
    }
}
