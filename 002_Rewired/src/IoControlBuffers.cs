using System;
using System.Runtime.InteropServices;

/// <summary>
/// The ForceFeedback escape block (FFEFFESCAPE): a command with its input and output buffers, in
/// native field order.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct IoControlBuffers
{
    public uint DwSize;

    public uint DwCommand;

    public IntPtr LpvInBuffer;

    public uint CbInBuffer;

    public IntPtr LpvOutBuffer;

    public uint CbOutBuffer;
}
