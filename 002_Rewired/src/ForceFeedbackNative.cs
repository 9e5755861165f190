/*
 * P/Invoke bindings to the macOS ForceFeedback framework at its fixed system path, all cdecl, each
 * returning a ForceFeedbackResult status. FFIsForceFeedback and FFCreateDevice take an IOKit HID
 * service handle as a uint; FFCreateDevice turns it into a device reference, through which
 * capabilities are read and escapes sent, and FFReleaseDevice frees that reference when it is no
 * longer needed.
 */
using System;
using System.Runtime.InteropServices;

internal static class ForceFeedbackNative
{
    /// <summary>
    /// The reference is passed in and out by ref; the framework writes the new device reference
    /// into it.
    /// </summary>
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", EntryPoint = "FFCreateDevice", CallingConvention = CallingConvention.Cdecl)]
    public static extern ForceFeedbackResult FFCreateDevice(uint hidDevice, [In][Out] ref IntPtr pDeviceReference);

    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", EntryPoint = "FFReleaseDevice", CallingConvention = CallingConvention.Cdecl)]
    public static extern ForceFeedbackResult FFReleaseDevice(IntPtr deviceReference);

    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", EntryPoint = "FFIsForceFeedback", CallingConvention = CallingConvention.Cdecl)]
    public static extern ForceFeedbackResult FFIsForceFeedback(uint hidDevice);

    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", EntryPoint = "FFDeviceEscape", CallingConvention = CallingConvention.Cdecl)]
    public static extern ForceFeedbackResult FFDeviceEscape(IntPtr deviceReference, IntPtr pFFEffectEscape);

    /// <summary>
    /// The capability record is marshalled back by value, so FFDeviceCapabilities must match the
    /// native layout exactly.
    /// </summary>
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", EntryPoint = "FFDeviceGetForceFeedbackCapabilities", CallingConvention = CallingConvention.Cdecl)]
    public static extern ForceFeedbackResult FFDeviceGetForceFeedbackCapabilities(IntPtr deviceReference, out FFDeviceCapabilities pFFCapabilities);
}
