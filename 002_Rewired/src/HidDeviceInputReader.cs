/*
 * Delivers raw HID input reports from one native device to managed subscribers. Start allocates a
 * native report buffer and a callback delegate, registers them with the device, then schedules the
 * device on the calling thread's run loop. Stop undoes these steps in reverse order, and the
 * reader counts as running only after all three steps succeed. Because the native callback is
 * static, it finds the instance through an id from ObjectInstanceTracker that travels as the
 * callback context; reports arriving after Dispose unregisters that id are dropped.
 */
using System;
using System.Threading;
using Rewired.Utils.Classes.Data;

internal sealed class HidDeviceInputReader : IDisposable
{
    readonly IntPtr deviceRef;
    readonly int maxInputReportSize;
    /// <summary>
    /// Tracker id passed to native code as the callback context; OnInputReport turns it back into
    /// this instance.
    /// </summary>
    readonly uint instanceId;
    /// <summary>
    /// Run loop retained during scheduling and released during unscheduling, so Stop uses the same
    /// loop even when called from another thread.
    /// </summary>
    IntPtr runLoop;
    NativeBuffer reportBuffer;
    /// <summary>
    /// Held in a field so the delegate isn't garbage collected while native code still holds its
    /// function pointer.
    /// </summary>
    global::HidNative.InputReportCallback inputReportCallback;
    bool isRunning;
    InputReportHandler inputReportReceived;
    bool isDisposed;

	public event InputReportHandler InputReportReceived
	{
			   add
		  {
					InputReportHandler local;
                    // Lock-free add: if another thread changes the field between the read and
                    // CompareExchange, the loop retries on the newer value.
                    InputReportHandler current = inputReportReceived;
					do
					{
						local = current;
						InputReportHandler updated = (InputReportHandler)Delegate.Combine(local, value);
						current = Interlocked.CompareExchange<InputReportHandler>(ref inputReportReceived, updated, local);
					}
					while (current != local);
		  }
		remove
	    {
					InputReportHandler local;
					// Same compare-and-swap retry loop as add, but removing the handler.
					InputReportHandler current = inputReportReceived;
					do
					{
						  local = current;
						  InputReportHandler updated = (InputReportHandler)Delegate.Remove(local, value);
						  current = Interlocked.CompareExchange<InputReportHandler>(ref inputReportReceived, updated, local);
					}
					while (current != local);
		  }
	}

    public HidDeviceInputReader(IntPtr deviceRef, int maxInputReportSize)
    {
        this.deviceRef = deviceRef;
        this.maxInputReportSize = maxInputReportSize;
        instanceId = global::Rewired.Utils.Classes.Utility.ObjectInstanceTracker.Default.Register(this);
    }
    public void Initialize()
    {
    }
    public void Start()
    {
        if (deviceRef == IntPtr.Zero) return;
        if (isRunning) return;
        try
        {
            // Each step must succeed before the next; isRunning stays false if any step fails or
            // throws.
            if (!CreateResources()) return;
            if (!RegisterCallback()) return;
            if (!ScheduleWithRunLoop()) return;
        }
        catch (Exception)
        {
            return;
        }
        isRunning = true;
    }
    public void Stop()
    {
        if (deviceRef == IntPtr.Zero) return;
        if (!isRunning) return;
        try
        {
            // The reverse of Start's order: detach from the run loop and the callback before the
            // buffer the device writes into is freed.
            UnscheduleFromRunLoop();
            UnregisterCallback();
            ReleaseResources();
        }
        catch (Exception)
        {
        }
        isRunning = false;
    }
    bool CreateResources()
    {
        try
        {
            if (reportBuffer == null)
            {
                reportBuffer = new NativeBuffer(maxInputReportSize);
            }
            if (inputReportCallback == null)
            {
                inputReportCallback = OnInputReport;
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
    bool ReleaseResources()
    {
        try
        {
            if (reportBuffer != null)
            {
                reportBuffer.Dispose();
                reportBuffer = null;
            }
            if (inputReportCallback != null)
            {
                inputReportCallback = null;
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
    bool RegisterCallback()
    {
        try
        {
            // The device writes reports into reportBuffer, so the buffer must outlive the
            // registration; the instance id is passed as an IntPtr context.
            global::HidNative.IOHIDDeviceRegisterInputReportCallback(deviceRef, (IntPtr)reportBuffer, (CFIndex)reportBuffer.Length, inputReportCallback, new IntPtr((int)instanceId));
            return true;
        }
        catch
        {
            return false;
        }
    }
    bool UnregisterCallback()
    {
        try
        {
            // Registering a null callback with no buffer detaches this reader from the device.
            global::HidNative.IOHIDDeviceRegisterInputReportCallback(deviceRef, IntPtr.Zero, (CFIndex)0, null, IntPtr.Zero);
            return true;
        }
        catch
        {
            return false;
        }
    }
    bool ScheduleWithRunLoop()
    {
        if (deviceRef == IntPtr.Zero) return false;
        IntPtr currentRunLoop;
        try { currentRunLoop = global::CoreFoundationNative.CFRunLoopGetCurrent(); }
        catch { return false; }
        // Retaining keeps the run loop reference valid until UnscheduleFromRunLoop releases it.
        try { runLoop = global::CoreFoundationNative.CFRetain(currentRunLoop); }
        catch { return false; }
        try { global::HidNative.IOHIDDeviceScheduleWithRunLoop(deviceRef, runLoop, global::CoreFoundationNative.DefaultRunLoopMode); }
        catch { if (runLoop != IntPtr.Zero) global::CoreFoundationNative.CFRelease(runLoop); return false; }
        return true;
    }
    bool UnscheduleFromRunLoop()
    {
        if (deviceRef == IntPtr.Zero) return false;
        if (runLoop == IntPtr.Zero) return false;
        try { global::HidNative.IOHIDDeviceUnscheduleFromRunLoop(deviceRef, runLoop, global::CoreFoundationNative.DefaultRunLoopMode); }
        catch { return false; }
        try { global::CoreFoundationNative.CFRelease(runLoop); }
        catch { return false; }
        return true;
    }
    [global::Rewired.Utils.Attributes.MonoPInvokeCallback(typeof(global::HidNative.InputReportCallback))]
    static void OnInputReport(IntPtr context, int result, IntPtr sender, global::HidDeviceInfo.ConnectionState reportType, uint reportId, IntPtr report, CFIndex reportLength)
    {
        // A nonzero result is an IOReturn error; empty or null reports are ignored too.
        if (result != 0) return;
        if ((int)reportLength <= 0) return;
        if (report == IntPtr.Zero) return;
        // Only reports whose type equals the enum's default value are forwarded.
        if (reportType != default(global::HidDeviceInfo.ConnectionState)) return;
        HidDeviceInputReader reader;
        // The context carries the tracker id; if the reader has been unregistered by Dispose, the
        // report is dropped.
        if (!global::Rewired.Utils.Classes.Utility.ObjectInstanceTracker.Default.TryGetInstance<HidDeviceInputReader>((uint)context.ToInt32(), out reader)) return;
        // Copying the handler to a local means a concurrent remove can't null it between the check
        // and the call.
        InputReportHandler handler = reader.inputReportReceived;
        if (handler == null) return;
        // Reports are stamped with ReInput.realTime at the moment of delivery.
        handler(reportId, report, (int)reportLength, global::Rewired.ReInput.realTime);
    }
    ~HidDeviceInputReader()
    {
        Dispose(false);
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    void Dispose(bool disposing)
    {
        if (isDisposed) return;
        // Only an explicit Dispose stops the reader and unregisters it; the finalizer path just
        // marks it disposed.
        if (disposing)
        {
            Stop();
            Rewired.Utils.Classes.Utility.ObjectInstanceTracker.Default.Unregister(instanceId);
        }
        isDisposed = true;
    }

    public delegate void InputReportHandler(uint reportId, IntPtr report, int reportLength, double timestamp);
}
