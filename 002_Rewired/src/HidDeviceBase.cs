/*
 * Base class for a native device handle that holds one float value per motor. Subclasses write
 * into values and set isActive. The next Update call then pushes the values through FlushValues,
 * whose base version only clears the flag. Disposal releases the handle once, from either Dispose
 * or the finalizer.
 */
using System;

internal abstract class HidDeviceBase : IDisposable, IUpdatableDisposable {

    protected IntPtr deviceRef; // the device ref
    protected FFDeviceCapabilities capabilities; // device capabilities
    protected float[] values;
    protected bool isActive = false;
    private bool m_Disposed = false; // has Dispose been called already

    protected bool IsOpen { get { return deviceRef != IntPtr.Zero; } }
    public int MotorCount { get { return (int)capabilities.MotorCount; } }

    public HidDeviceBase(IntPtr deviceRef, FFDeviceCapabilities capabilities) {
        this.deviceRef = deviceRef;
        this.capabilities = capabilities;
        // Array length is taken from MotorCount, which must not be negative once cast to int.
        values = new float[(int)capabilities.MotorCount];
    }
    
    public virtual void Update() {
        if(isActive) FlushValues();
    }

    protected virtual void FlushValues() {
        isActive = false;
    }

    /// <summary>
    /// deviceRef is cleared in the finally block whether the native release succeeds, fails or
    /// throws, so IsOpen becomes false in every case; any exception makes this return false.
    /// </summary>
    protected virtual bool ReleaseDevice() {
        try {
            return (ForceFeedbackNative.FFReleaseDevice(deviceRef) == ForceFeedbackResult.Success);
        } catch { } finally {
            deviceRef = IntPtr.Zero;
        }
        return false;
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~HidDeviceBase() {
        Dispose(false);
    }

    protected virtual void Dispose(bool disposing) {
        if(m_Disposed) return;
        ReleaseDevice();
        m_Disposed = true;
    }
}
