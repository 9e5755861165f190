/*
 * P/Invoke bindings to IOKit at its fixed macOS framework path, all cdecl, with IOKit object
 * handles passed as uint. IOServiceMatching builds a matching dictionary,
 * IOServiceGetMatchingServices turns it into an iterator, and IOIteratorNext walks that iterator
 * until it returns 0. IOObjectRelease drops a reference to each object and to the iterator, and
 * IOObjectRetain adds one.
 */
using System;
using System.Runtime.InteropServices;

internal static class IOKitNative
{
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOObjectRetain", CallingConvention = CallingConvention.Cdecl)]
    public static extern int IOObjectRetain(uint obj);

    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOObjectRelease", CallingConvention = CallingConvention.Cdecl)]
    public static extern int IOObjectRelease(uint obj);

    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOServiceMatching", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr IOServiceMatching([MarshalAs(UnmanagedType.LPStr)] string c_StringName);

    /// <summary>
    /// IOKit consumes one reference to the matching dictionary, so the caller must not release it
    /// afterwards; the iterator comes back through existing.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOServiceGetMatchingServices", CallingConvention = CallingConvention.Cdecl)]
    public static extern int IOServiceGetMatchingServices([In] uint masterPort, [In] IntPtr matching, out uint existing);

    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOIteratorNext", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint IOIteratorNext(uint iterator);

    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOObjectConformsTo", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool IOObjectConformsTo(uint @object, [MarshalAs(UnmanagedType.LPStr)] string className);
}
