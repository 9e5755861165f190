using System;
using System.Runtime.InteropServices;

/// <summary>
/// Opens a native library by path, finds its exported symbols and closes it again. Failures return
/// a zero handle or address instead of throwing.
/// </summary>
internal static class NativeLibraryApi
{
    /// <summary>
    /// The flags are dlopen's mode. They are not passed on: the runtime's loader picks a mode that
    /// works on every system (glibc refuses mode 0).
    /// </summary>
    public static IntPtr OpenLibrary(string path, int flags)
    {
        IntPtr handle;
        if (!NativeLibrary.TryLoad(path, typeof(NativeLibraryApi).Assembly, null, out handle)) return IntPtr.Zero;
        return handle;
    }

    /// <summary>
    /// The address of the exported symbol, such as a callbacks structure.
    /// </summary>
    public static IntPtr GetSymbol(IntPtr handle, string name)
    {
        IntPtr address;
        if (handle == IntPtr.Zero || !NativeLibrary.TryGetExport(handle, name, out address)) return IntPtr.Zero;
        return address;
    }

    /// <summary>
    /// The pointer an exported pointer variable holds, such as a CFStringRef constant.
    /// </summary>
    public static IntPtr LookupSymbol(IntPtr handle, string name)
    {
        IntPtr address = GetSymbol(handle, name);
        if (address == IntPtr.Zero) return IntPtr.Zero;
        return Marshal.ReadIntPtr(address);
    }

    public static void CloseLibrary(IntPtr handle)
    {
        if (handle != IntPtr.Zero) NativeLibrary.Free(handle);
    }
}
