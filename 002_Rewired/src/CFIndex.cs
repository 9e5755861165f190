using System;

/// <summary>
/// CoreFoundation's signed, pointer-sized index and count type. It holds the native value as its
/// only field, so it passes to and from native calls as the C type does.
/// </summary>
internal struct CFIndex
{
    public nint value;

    public static explicit operator CFIndex(int value)
    {
        CFIndex index;
        index.value = value;
        return index;
    }

    public static explicit operator int(CFIndex index)
    {
        return (int)index.value;
    }

    public static explicit operator long(CFIndex index)
    {
        return index.value;
    }
}
