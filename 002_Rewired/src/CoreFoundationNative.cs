/*
 * Binds CoreFoundation functions by absolute framework path: reference counting, type IDs,
 * numbers, arrays, dictionaries, strings and the current run loop. Some exports are data symbols
 * rather than functions: the standard array and dictionary callback structures and the default run
 * loop mode. These are resolved by address through the native library loader on first access and
 * cached in static fields. Zero in a cache field means "not yet resolved", so a lookup that yields
 * zero is tried again on the next access. Two helpers copy a CFNumber's value out through a
 * short-lived unmanaged buffer.
 */
using System;
using System.Runtime.InteropServices;

internal static class CoreFoundationNative
{
    /// <summary>
    /// Lazily filled caches for the properties below; each stays IntPtr.Zero until its getter first
    /// resolves the symbol.
    /// </summary>
    static IntPtr arrayCallBacks;
    static IntPtr dictionaryKeyCallBacks;
    static IntPtr dictionaryValueCallBacks;
    static IntPtr defaultRunLoopMode;
    /// <summary>
    /// An object's type ID from here is compared against CFNumberGetTypeID, CFArrayGetTypeID or
    /// CFStringGetTypeID to classify it.
    /// </summary>
    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern CFTypeId CFGetTypeID(IntPtr cf);

    /// <summary>
    /// CFRelease balances CFRetain or a Create call; releasing more often than retaining frees an
    /// object that is still referenced.
    /// </summary>
    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern void CFRelease(IntPtr cf);

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CFRetain(IntPtr cf);

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern CFTypeId CFNumberGetTypeID();

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CFNumberCreate(IntPtr allocator, int theType, IntPtr valuePtr);

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern Boolean CFNumberGetValue(IntPtr number, int theType, IntPtr valuePtr);

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern CFIndex CFNumberGetByteSize(IntPtr number);

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CFRunLoopGetCurrent();

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CFDictionaryCreateMutable(IntPtr allocator, CFIndex capacity, IntPtr keyCallBacks, IntPtr valueCallBacks);

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern void CFDictionarySetValue(IntPtr theDict, IntPtr key, IntPtr value);

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CFArrayCreateMutable(IntPtr allocator, CFIndex capacity, IntPtr callbacks);

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern void CFArrayAppendValue(IntPtr theArray, IntPtr value);

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern CFIndex CFArrayGetCount(IntPtr theArray);

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CFArrayGetValueAtIndex(IntPtr theArray, CFIndex idx);

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern CFTypeId CFArrayGetTypeID();

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern CFTypeId CFStringGetTypeID();

    /// <summary>
    /// CharSet.Unicode marshals the string as UTF-16, so numChars counts UTF-16 units, which is
    /// string.Length; for "abc" that is 3.
    /// </summary>
    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern IntPtr CFStringCreateWithCharacters(IntPtr allocator, string chars, CFIndex numChars);

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern CFIndex CFStringGetLength(IntPtr theString);

    /// <summary>
    /// The caller sizes the buffer to at least range.length chars; [Out] copies the filled
    /// characters back into the managed array.
    /// </summary>
    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern void CFStringGetCharacters(IntPtr theString, CFRange range, [Out] char[] buffer);

    /// <summary>
    /// A span of a CoreFoundation sequence: start and length.
    /// </summary>
    public struct CFRange
    {
        public CFIndex location;
        public CFIndex length;
    }

    public static IntPtr ArrayCallBacks
    {
        get
        {
            // A zero cache means unresolved, so the library is opened and searched only on the
            // first successful access.
            if (arrayCallBacks == IntPtr.Zero)
            {
                IntPtr foundation = NativeLibraryApi.OpenLibrary("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", 0);
                if (foundation == IntPtr.Zero) throw new Exception("Unable to open CoreFoundation");
                try
                {
                    // The result is the address of the exported callback structure, which is the
                    // form the callbacks parameters of the Create functions above take.
                    arrayCallBacks = NativeLibraryApi.GetSymbol(foundation, "kCFTypeArrayCallBacks");
                }
                finally
                {
                    // The library handle is closed in finally even if the lookup throws, while the
                    // resolved address stays cached.
                    NativeLibraryApi.CloseLibrary(foundation);
                }
            }
            return arrayCallBacks;
        }
    }

    public static IntPtr DictionaryKeyCallBacks
    {
        get
        {
            if (dictionaryKeyCallBacks == IntPtr.Zero)
            {
                IntPtr foundation = NativeLibraryApi.OpenLibrary("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", 0);
                try
                {
                    // Same lazy resolve-and-cache pattern as ArrayCallBacks, for the dictionary
                    // key callbacks.
                    dictionaryKeyCallBacks = NativeLibraryApi.GetSymbol(foundation, "kCFTypeDictionaryKeyCallBacks");
                }
                finally
                {
                    NativeLibraryApi.CloseLibrary(foundation);
                }
            }
            return dictionaryKeyCallBacks;
        }
    }

    public static IntPtr DictionaryValueCallBacks
    {
        get
        {
            if (dictionaryValueCallBacks == IntPtr.Zero)
            {
                IntPtr foundation = NativeLibraryApi.OpenLibrary("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", 0);
                try
                {
                    // Same pattern again, for the dictionary value callbacks.
                    dictionaryValueCallBacks = NativeLibraryApi.GetSymbol(foundation, "kCFTypeDictionaryValueCallBacks");
                }
                finally
                {
                    NativeLibraryApi.CloseLibrary(foundation);
                }
            }
            return dictionaryValueCallBacks;
        }
    }

    /// <summary>
    /// The exported mode constant's CFString, passed as the run loop mode when scheduling devices.
    /// </summary>
    public static IntPtr DefaultRunLoopMode
    {
        get
        {
            if (defaultRunLoopMode == IntPtr.Zero)
            {
                // LoadSymbol returns a LibraryHandle, which converts implicitly to nint for
                // storage in the IntPtr field.
                defaultRunLoopMode = NativeSymbolLoader.LoadSymbol("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", "kCFRunLoopDefaultMode");
            }
            return defaultRunLoopMode;
        }
    }

	/// <summary>
	/// Passing Null as an allocator argument makes CoreFoundation use its default allocator.
	/// </summary>
	public static readonly IntPtr Null = IntPtr.Zero;

    public static int ReadCFNumberAsInt(IntPtr valueRef)
    {
        // The 4-byte unmanaged buffer receives the value that CFNumberGetValue writes for the
        // requested type code; ReadInt32 copies it out before the buffer is freed.
        IntPtr buffer = Marshal.AllocHGlobal(4);
        CFNumberGetValue(valueRef, 9, buffer);
        int value = Marshal.ReadInt32(buffer);
        Marshal.FreeHGlobal(buffer);
        return value;
    }

    public static Int64 ReadCFNumberAsLong(IntPtr valueRef)
    {
        // Same steps as ReadCFNumberAsInt, but with an 8-byte buffer and a different type code,
        // read back with ReadInt64.
        IntPtr buffer = Marshal.AllocHGlobal(8);
        CFNumberGetValue(valueRef, 11, buffer);
        Int64 value = Marshal.ReadInt64(buffer);
        Marshal.FreeHGlobal(buffer);
        return value;
    }
}
