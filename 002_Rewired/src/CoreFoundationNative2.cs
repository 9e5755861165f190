using System;
using System.Runtime.InteropServices;

/// <summary>
/// Releases a CoreFoundation object reference.
/// </summary>
internal static class CoreFoundationNative2
{
    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease")]
    internal static extern void CFRelease(IntPtr p0);
}
