/*
 * Turns a raw pointer to zero-terminated UTF-8 bytes into a managed string, with an empty string
 * for null or zero-length data. Decoding copies the bytes into one static buffer shared by every
 * instance, then decodes from it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

internal struct Utf8Pointer {
    private static byte[] buffer;
    private static object bufferLock;
    private unsafe void* pointer;

    static Utf8Pointer() {
        bufferLock = new object();
        buffer = new byte[255];
    }

    public unsafe Utf8Pointer(void* ptr) {
        this.pointer = ptr;
    }

    public static unsafe implicit operator Utf8Pointer(void* ptr) {
        return new Utf8Pointer(ptr);
    }

    public static implicit operator string(Utf8Pointer value) {
        return value.ToString();
    }

    public override unsafe string ToString() {
        if (this.pointer == null) {
            return string.Empty;
        }
        return Decode(this.pointer);
    }

    private static unsafe string Decode(void* ptr) {
        if (ptr == null) {
            return string.Empty;
        }
        byte* bytes = (byte*)ptr;
        int length = 0;
        // The pointer must reach a zero byte, because this scan has no upper bound.
        while (bytes[length] != 0) {
            length++;
        }
        if (length == 0) {
            return string.Empty;
        }
        // The lock keeps concurrent decodes from overwriting or replacing the shared buffer during
        // another copy.
        lock (bufferLock) {
            if (buffer.Length < length) {
                EnsureCapacity(length);
            }
            Marshal.Copy((IntPtr)ptr, buffer, 0, length);
            return Encoding.UTF8.GetString(buffer, 0, length);
        }
    }

    private static void EnsureCapacity(int required) {
        int size = buffer.Length;
        while (size < required) {
            // Growth goes in 100-byte steps: 255 bytes with 400 required becomes 355, then 455.
            size += 100;
        }
        buffer = new byte[size];
    }
}
