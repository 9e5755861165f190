using System;
using System.Runtime.InteropServices;

internal static class HidReportDefinitions {

    /// <summary>
    /// struct timeval: seconds and microseconds, each a C long.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TimeValue {
        public IntPtr Seconds;
        public IntPtr Microseconds;

        public static int Size {
            get { return Marshal.SizeOf(typeof(TimeValue)); }
        }
    }
}
