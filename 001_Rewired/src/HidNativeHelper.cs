using System;
using System.Runtime.InteropServices;

/// <summary>
/// Kernel bitmaps, which are arrays of C longs: one word is a pointer's size on Linux.
/// </summary>
internal static class HidNativeHelper {

    public static int WordSize {
        get { return IntPtr.Size; }
    }

    public static int BitsPerWord {
        get { return WordSize * 8; }
    }

    /// <summary>
    /// The words needed to hold bits 0 to maxBit; for example 767 needs 12 words of 64 bits.
    /// </summary>
    public static int GetWordCount(int maxBit) {
        return maxBit / BitsPerWord + 1;
    }

    public static bool TestBit(int bit, IntPtr mask) {
        int index = bit / BitsPerWord;
        long word = WordSize == 8 ? Marshal.ReadInt64(mask, index * 8) : Marshal.ReadInt32(mask, index * 4);
        return ((word >> (bit % BitsPerWord)) & 1) != 0;
    }
}
