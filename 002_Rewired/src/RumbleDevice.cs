/*
 * Drives a force-feedback device with up to two motors through native escape commands. Callers set
 * per-motor levels in the base class's values array, and Update resends any nonzero levels once
 * the refresh deadline passes. Queued sends go through a threaded message queue whose callback,
 * SendPacket, writes both levels into a shared 2-byte native report buffer and issues an Update
 * escape. Immediate sends skip the queue and write that buffer directly. The report buffer and
 * parameter block are written under writeLock, which Dispose also holds while freeing them.
 */
using System;
using System.Runtime.InteropServices;
using Rewired;
using Rewired.Utils;
using Rewired.Utils.Classes.Data;
using Rewired.Utils.Classes.Utility;

class RumbleDevice : HidDeviceBase, IForceEffectPlayer {
    /// <summary>
    /// Unscaled time after which RefreshMotors resends nonzero levels; each send sets it 1.5
    /// seconds ahead.
    /// </summary>
    private double nextRefreshTime;
    /// <summary>
    /// Real time at which SendPacket next sends Initialize before its update.
    /// </summary>
    private double nextInitializeTime;
    /// <summary>
    /// Monitor locks are reentrant, so SendInitialize and SendCommand can take this lock again
    /// while a caller already holds it.
    /// </summary>
    private object writeLock;
    private NativeBuffer commandParams;
    private NativeBuffer reportBuffer;
    /// <summary>
    /// Packets enqueued by SendMotorValues are delivered to SendPacket as the consumer callback.
    /// </summary>
    private ThreadedMessageQueue<MotorPacket> outputQueue;
    private bool disposed;

    /// <summary>
    /// The escape parameter block points at the 2-byte report buffer, so that buffer must outlive
    /// every command sent; both are freed together under the write lock in Dispose.
    /// </summary>
    public unsafe RumbleDevice(IntPtr deviceRef, FFDeviceCapabilities capabilities) : base(deviceRef, capabilities) {
        writeLock = new object();
        reportBuffer = new NativeBuffer(2);
        commandParams = new NativeBuffer(Marshal.SizeOf(typeof(IoControlBuffers)));
        // The struct size and input pointer are written once here; SendCommand only fills the byte
        // count and command on each call.
        var s = (IoControlBuffers*)commandParams.Pointer;
        s->DwSize = (uint)Marshal.SizeOf(typeof(IoControlBuffers));
        s->LpvInBuffer = (IntPtr)reportBuffer;
        // Initialize goes out at once; SendCommand returns without sending if the device is not
        // open.
        SendInitialize();
        nextInitializeTime = ReInput.realTime + 5.0;
        this.outputQueue = new ThreadedMessageQueue<MotorPacket>(1, 60, 0, false, this.SendPacket);
    }

    /// <summary>
    /// Both levels are already scaled to bytes from 0 to 255.
    /// </summary>
    private struct MotorPacket {
        public byte LeftLevel;
        public byte RightLevel;

        public MotorPacket(byte byte1, byte byte2) {
            this.LeftLevel = byte1;
            this.RightLevel = byte2;
        }
    }

    public override void Update() {
        base.Update();
        this.RefreshMotors();
    }

    protected override void FlushValues() {
        SendMotorValues(true);
        base.FlushValues();
    }

    public void PlayEffect(int motorIndex, float level, bool stopOthers) {
        if (IsOpen && motorIndex >= 0) {
            // Motor indices at or above MotorCount are ignored; a negative index is ignored by
            // the check above.
            if (motorIndex >= MotorCount) {
                return;
            }

            if (stopOthers) {
                // With stopOthers, every motor is zeroed before the one level is set.
                Array.Clear(values, 0, values.Length);
            }

            // A level of 1.7 is stored as 1.0. Nothing is sent here; the level goes out on a later
            // flush.
            values[motorIndex] = MathTools.Clamp01(level);
            isActive = true;
        }
    }

    public void StopEffects() {
        if (this.IsOpen && this.MotorCount != 0) {
            System.Array.Clear(this.values, 0, this.values.Length);
            this.FlushValues();
        }
    }

    public void StopAllImmediate() {
        if (this.IsOpen && this.MotorCount != 0) {
            System.Array.Clear(this.values, 0, this.values.Length);
            object lockObj;
            // Holding the lock across the base flush and the direct send keeps SendPacket from
            // writing the report buffer in between.
            System.Threading.Monitor.Enter(lockObj = this.writeLock);
            try {
                base.FlushValues();
                this.SendMotorValues(false);
            } finally {
                System.Threading.Monitor.Exit(lockObj);
            }
        }
    }

    private void SendMotorValues(bool queued = true) {
        if (!this.IsOpen || this.MotorCount == 0) {
            return;
        }
        if (queued) {
            // Only the first two motors reach the packet. A level of 0.5 gives (int)127.5 = 127,
            // and -0.2 gives -51, clamped to 0.
            var left = (this.MotorCount > 0) ? this.values[0] : 0.0f;
            var right = (this.MotorCount > 1) ? this.values[1] : 0.0f;
            var packet = new MotorPacket((byte)MathTools.Clamp((int)(left * 255.0f), 0, 255), (byte)MathTools.Clamp((int)(right * 255.0f), 0, 255));
            this.outputQueue.Enqueue(packet);
        } else {
            object lockObj;
            System.Threading.Monitor.Enter(lockObj = this.writeLock);
            try {
                // Initialize sets byte 0 to 1, and the loop below then overwrites it with the
                // first level.
                this.SendInitialize();
                // Writing stops at the report buffer length of 2, so a third motor's level is
                // dropped.
                for (int i = 0; i < this.values.Length; i++) {
                    if (i >= this.reportBuffer.Length) {
                        break;
                    }

                    this.reportBuffer.Write((byte)MathTools.Clamp((int)(this.values[i] * 255.0f), 0, 255), i);
                }

                this.SendCommand(OutputCommand.Update);
            } finally {
                System.Threading.Monitor.Exit(lockObj);
            }
        }
        // Both paths push the refresh deadline back on unscaled time, while Initialize timing uses
        // real time.
        this.nextRefreshTime = ReInput.unscaledTime + 1.5;
    }

    private void SendInitialize() {
        object lockObj;
        System.Threading.Monitor.Enter(lockObj = this.writeLock);
        try {
            this.reportBuffer[0] = 1;
            this.SendCommand(OutputCommand.Initialize);
        } finally
        {
            System.Threading.Monitor.Exit(lockObj);
        }
    }

    private void RefreshMotors() {
        if (!this.IsOpen || this.MotorCount == 0) {
            return;
        }
        if (ReInput.unscaledTime < nextRefreshTime) return;
        bool anyActive = false;
        for (int i = 0; i < this.values.Length; i++) {
            // Negative levels and levels approximately zero count as idle; if all motors are idle,
            // nothing is resent.
            if (this.values[i] < 0f || MathTools.Approximately(this.values[i], 0f)) {
                continue;
            }
            anyActive = true;
            break;
        }
        if (anyActive == false) return;
        // The override of FlushValues queues the current levels before calling the base, so this
        // resends rather than stops.
        FlushValues();
    }


    /// <summary>
    /// The count is how many bytes of the report buffer go with the command: two levels for Update,
    /// one byte for Initialize.
    /// </summary>
    private uint GetInputSize(OutputCommand command) {
        switch (command) {
            case OutputCommand.Initialize: return 1;
            case OutputCommand.Update: return 2;
            case OutputCommand.Pending: return 1;
            case OutputCommand.Idle: return 0;
            default: throw new ArgumentOutOfRangeException("command");
        }
    }

    private void SendPacket(MotorPacket packet) {
        double now = ReInput.realTime;
        object lockObj;
        System.Threading.Monitor.Enter(lockObj = this.writeLock);
        try
        {
            // The time is read before the lock is taken.
            if (now >= nextInitializeTime) {
                SendInitialize();
                nextInitializeTime = now + 5.0;
            }
            // Byte 0 carries the left level and byte 1 the right.
            reportBuffer[0] = packet.LeftLevel;
            reportBuffer[1] = packet.RightLevel;
            SendCommand(OutputCommand.Update);
        } finally {
            System.Threading.Monitor.Exit(lockObj);
        }
    }

    private unsafe void SendCommand(OutputCommand command) {
        // The open check happens before the lock is taken.
        if (!IsOpen) return; // don't send
        IoControlBuffers* escape;
        object lockObj;
        System.Threading.Monitor.Enter(lockObj = this.writeLock);
        try {
            escape = (IoControlBuffers*)commandParams.Pointer;
            escape->CbInBuffer = this.GetInputSize(command);
            escape->DwCommand = (uint)command;
            try {
                // Any exception from the native call is caught and the command is dropped, so
                // callers see no error.
                ForceFeedbackNative.FFDeviceEscape(deviceRef, (IntPtr)commandParams);
            } catch (Exception) {
                return;
            }
        } finally {
            System.Threading.Monitor.Exit(lockObj);
        }
    }

    private enum OutputCommand : uint {
        /// <summary>
        /// The numeric values 0 to 3 are what SendCommand writes as the command code.
        /// </summary>
        Initialize, Update, Pending, Idle
    }

    /// <summary>
    /// Passing false means the native buffers are not freed on this path.
    /// </summary>
    ~RumbleDevice() {
        this.Dispose(false);
    }

    protected override void Dispose(bool disposing) {
        if (this.disposed) return;
        if (disposing) {
            // The queue is disposed before the final stop and before the buffers it writes through
            // SendPacket are freed.
            if (this.outputQueue != null) {
                this.outputQueue.Dispose();
            }
            // Zero levels are sent directly while the native buffers still exist.
            this.StopAllImmediate();
            object lockObj;
            System.Threading.Monitor.Enter(lockObj = this.writeLock);
            try {
                if (this.reportBuffer != null) {
                    this.reportBuffer.Dispose();
                }
                if (this.commandParams != null) {
                    this.commandParams.Dispose();
                }
            } finally
            {
                System.Threading.Monitor.Exit(lockObj);
            }
        }
        // The flag is set on both paths, so a second call returns at once.
        this.disposed = true;
        base.Dispose(disposing);
    }
}
