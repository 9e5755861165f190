using System;

/// <summary>
/// Owns one CFString made from a managed string, released on Dispose, and reads CFStrings back into
/// managed strings.
/// </summary>
internal sealed class CoreFoundationString : IDisposable
{
    private IntPtr handle;

    public CoreFoundationString(string value)
    {
        if (value == null) throw new ArgumentNullException("value");
        handle = CoreFoundationNative.CFStringCreateWithCharacters(CoreFoundationNative.Null, value, (CFIndex)value.Length);
    }

    public bool IsDisposed
    {
        get { return handle == IntPtr.Zero; }
    }

    /// <summary>
    /// The CFStringRef, zero once disposed.
    /// </summary>
    public IntPtr Handle
    {
        get { return handle; }
    }

    public static explicit operator IntPtr(CoreFoundationString value)
    {
        return value.handle;
    }

    public void Dispose()
    {
        if (handle == IntPtr.Zero) return;
        CoreFoundationNative.CFRelease(handle);
        handle = IntPtr.Zero;
    }

    public static int GetTypeID()
    {
        return CoreFoundationNative.CFStringGetTypeID();
    }

    /// <summary>
    /// The characters of a CFStringRef; empty for a zero reference.
    /// </summary>
    public static string GetString(IntPtr cfString)
    {
        if (cfString == IntPtr.Zero) return string.Empty;
        int length = (int)CoreFoundationNative.CFStringGetLength(cfString);
        char[] characters = new char[length];
        CoreFoundationNative.CFRange range;
        range.location = (CFIndex)0;
        range.length = (CFIndex)length;
        CoreFoundationNative.CFStringGetCharacters(cfString, range, characters);
        return new string(characters);
    }
}
