/*
 * Pairs a native address with the name it was looked up by, converting implicitly to nint.
 */
using System;

internal struct LibraryHandle
{
    private nint handle;
    private string name;

    public LibraryHandle(nint handle, string name)
    {
        this.handle = handle;
        this.name = name;
    }

    public static implicit operator nint(LibraryHandle obj)
    {
        return obj.handle;
    }
}
