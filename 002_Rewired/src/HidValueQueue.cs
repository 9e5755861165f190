/*
 * Wraps a native HID value queue attached to one device. Elements are added, the queue is
 * scheduled on a run loop, and when the native side signals new values the registered Action runs
 * and can drain them with TryDequeue. The native callback finds this instance through an integer
 * ID from ObjectInstanceTracker, which is passed as the callback context. Scheduling retains the
 * run loop, and Unschedule or Dispose reverses that. Create is the entry point and returns null
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Rewired;
using Rewired.Utils.Attributes;
using Rewired.Utils.Classes.Utility;

internal sealed class HidValueQueue : IDisposable {

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ValueAvailableCallback(IntPtr context, int result, IntPtr sender);

    private IntPtr ptr = IntPtr.Zero;
    private IntPtr rlref = IntPtr.Zero;
    private bool isScheduled = false;
    private Action<HidValueQueue> callback = null;
    /// <summary>
    /// Tracker ID handed to native code as the callback context and resolved back to this instance
    /// in OnValueAvailable.
    /// </summary>
    private readonly uint objID;
    /// <summary>
    /// Held in a field so the delegate is not collected while native code holds its function
    /// pointer.
    /// </summary>
    private ValueAvailableCallback callbackDelegate = null;
    private bool isDisposed = false;

    /// <summary>
    /// Any failure, including the null check below, is logged, any partly created state is
    /// disposed, and the exception is rethrown so Create can turn it into null.
    /// </summary>
    private HidValueQueue(IntPtr hidDeviceRef, uint size) {
        
        // Very important that we get our handle first because the callback delegate will need it
        objID = ObjectInstanceTracker.Default.Register(this);

        try {
            if(hidDeviceRef == IntPtr.Zero) throw new ArgumentNullException("hidDeviceRef");
            ptr = HidNative.IOHIDQueueCreate(CoreFoundationNative.Null, hidDeviceRef, (CFIndex)(int)size, 0u);
            if(ptr != IntPtr.Zero) HidNative.SetPointerProperty(hidDeviceRef, ptr);
            
        } catch {
            Logger.LogWarning("Error creating HID queue!");
            Dispose();
            throw;
        }
    }

    ~HidValueQueue() {
        Dispose(false);
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Native handles and the tracker entry are released only on the explicit Dispose path; the
    /// finalizer path only marks the object as disposed.
    /// </summary>
    private void Dispose(bool disposing) {
        if(isDisposed) return;

        if(disposing) {
            Unschedule();
            if(ptr != IntPtr.Zero) CoreFoundationNative.CFRelease(ptr);
            ptr = IntPtr.Zero;
            ObjectInstanceTracker.Default.Unregister(objID);
        }

        isDisposed = true;
    }

    public static HidValueQueue Create(IntPtr hidDeviceRef, uint size) {
        if(hidDeviceRef == IntPtr.Zero) return null;
        try {
            return new HidValueQueue(hidDeviceRef, size);
        } catch {
            return null;
        }
    }

    // Add HidElements to the queue
    public void AddElement(HidElement d) {
        if(d == null) return;
        if(d.ElementRef == IntPtr.Zero) return;
        try {
            HidNative.IOHIDQueueAddElement(ptr, d.ElementRef);
        } catch { }
    }
    
    public void AddElements(List<HidElement> d) {
        AddElements(d, false);
    }

    // Add HidElements to the queue, optionally with their children
    public void AddElements(List<HidElement> d, bool includeContainerElements) {
        if(d == null) return;
        for(int i = 0; i < d.Count; i++) {
            HidElement element = d[i];
            AddElement(element);
            if(!includeContainerElements) continue;
            // This calls the one-argument overload, which passes false, so each element's direct
            // children are added but their own children are not.
            AddElements(element.Children);
        }
    }

    // Sets the callback
    public void SetValueCallback(Action<HidValueQueue> callback) {
        this.callback = callback;
    }

    // Schedules to the current runloop
    public void ScheduleOnCurrentRunLoop() {
        try {
            ScheduleOnRunLoop(CoreFoundationNative.CFRunLoopGetCurrent());
        } catch { }
    }

    // Schedules to a runloop on another thread
    public void ScheduleOnRunLoop(IntPtr runLoopRef) {
        
        if(isScheduled) return;

        // get a retained reference to the runloop
        try {
            rlref = CoreFoundationNative.CFRetain(runLoopRef);
        } catch {
            return;
        }

        if(callbackDelegate == null) {
            callbackDelegate = new ValueAvailableCallback(OnValueAvailable);
        }

        // Schedule the queue
        try {
            // The callback and its context ID are registered before the queue joins the run loop
            // and starts, so the first signal already finds a handler. If any step throws, the
            // retained run loop is released and isScheduled stays false.
            HidNative.IOHIDQueueRegisterValueAvailableCallback(ptr, Marshal.GetFunctionPointerForDelegate(callbackDelegate), new IntPtr((int)objID));            
            HidNative.IOHIDQueueScheduleWithRunLoop(ptr, rlref, CoreFoundationNative.DefaultRunLoopMode);
            HidNative.IOHIDQueueStart(ptr);
        } catch {
            if(rlref != IntPtr.Zero) CoreFoundationNative.CFRelease(rlref);
            return;
        }

        isScheduled = true;
        
    }

    // Removes the queue from the runloop
    public void Unschedule() {
        if(!isScheduled) return;

        try {
            // Reverses scheduling: the queue is detached from the run loop, stopped, and the run
            // loop retain is dropped. The fields are reset even if a native call throws.
            HidNative.IOHIDQueueUnscheduleFromRunLoop(ptr, rlref, CoreFoundationNative.DefaultRunLoopMode);
            HidNative.IOHIDQueueStop(ptr);
            CoreFoundationNative.CFRelease(rlref);
        } catch { }

        rlref = IntPtr.Zero;

        isScheduled = false;
        
    }

    [MonoPInvokeCallback(typeof(ValueAvailableCallback))]
    private static void OnValueAvailable(IntPtr context, int result, IntPtr sender) {
        HidValueQueue queue;
        if(ObjectInstanceTracker.Default.TryGetInstance((uint)context.ToInt32(), out queue)) {
            queue.callback(queue);
        }
    }

    // Pops the next value from the queue
    public bool TryDequeue(ref HidElementValue value) {
        IntPtr ptr;
        try {
            // A zero timeout makes this non-blocking: a null result means the queue is empty, and
            // exceptions are also reported as false.
            ptr = HidNative.IOHIDQueueCopyNextValueWithTimeout(this.ptr, 0.0);
        } catch {
            return false;
        }
        if(ptr == IntPtr.Zero) return false;
        value.Load(ptr);
        return true;
    }
}
