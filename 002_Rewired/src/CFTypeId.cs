/*
 * Wraps a CoreFoundation type identifier so that type IDs compare by their raw value and convert
 * implicitly to int.
 */
using System;

internal struct CFTypeId
{
    IntPtr value;
    public static implicit operator int(CFTypeId index)
    {
        // On a 64-bit process ToInt32 throws OverflowException if the value doesn't fit in an int.
        return index.value.ToInt32();
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        if (!(obj is CFTypeId))
        {
            return false;
        }

        CFTypeId other = (CFTypeId)obj;
        return this.value == other.value;
    }

    public override int GetHashCode()
    {
        return value.GetHashCode();
    }
}
