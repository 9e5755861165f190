/*
 * Wraps a joystick monitor as an input source. The constructor creates the monitor, subscribes to
 * its device-change notification and takes an initial joystick list. Update lets the monitor
 * process pending events, which can run OnDeviceChanged to re-fetch the list and then raise
 * DeviceChangedEvent. UpdateDevices and UpdateFinished walk the current list, casting each entry
 * to HidJoystickDevice, and Dispose releases the monitor.
 */
using System;
using System.Collections.Generic;
using Rewired.Interfaces;
using Rewired.Utils;
using Rewired.Config;

internal class DeviceInputSource : IDisposable, IInputSource {

	private JoystickMonitor joystickDevices;
	private List<Joystick> platformJoysticks;

	private Action _deviceChangedEvent;

	private bool disposed;

	public DeviceInputSource(
		UpdateLoopSetting updateLoopSetting, 
		bool handleJoysticks, 
		bool handleUnifiedMouse, 
		bool handleUnifiedKeyboard, 
		bool useCustomDrivers
	) {
		try {
			this.joystickDevices = new JoystickMonitor();
		} catch(Exception e) {
			// If construction fails, joystickDevices is still null, so Dispose skips it, marks the
			// object disposed and suppresses finalization before the exception is rethrown.
			Dispose();
			throw e;
		}

		this.joystickDevices.DevicesChanged += OnDeviceChanged;

        this.Refresh_PlatformInput_DevicesList();
    }

    #region IInputSource

    public event Action DeviceChangedEvent {
        add {
            _deviceChangedEvent += value;
        }
        remove {
            _deviceChangedEvent -= value;
        }
    }

    public void Update() {
        this.joystickDevices.ProcessPendingEvents();
    }

    public void UpdateDevices(Rewired.UpdateLoopType updateLoop) {
		for(int i = 0; i < platformJoysticks.Count; i++) {
			var device = (HidJoystickDevice)platformJoysticks[i];
			device.Update(updateLoop);
		}
	}

    public void UpdateFinished() {
		for(int i = 0; i < this.platformJoysticks.Count; i++) {
			var joystick = this.platformJoysticks[i];
			if(joystick == null) continue;
			((HidJoystickDevice)joystick).UpdateFinished();
		}
    }

    public IList<T> GetJoysticks<T>() where T : class {
        // The as conversion gives null when the list is not an IList<T>, so an unrelated T returns
        // null rather than throwing.
        return this.platformJoysticks as IList<T>;
    }

    #endregion

    private void Refresh_PlatformInput_DevicesList() {
        this.platformJoysticks = this.joystickDevices.GetJoysticks();
	}

    private void OnDeviceChanged() {
        // The list is replaced before subscribers run, so a handler calling GetJoysticks sees the
        // new devices.
        Refresh_PlatformInput_DevicesList();
		if(_deviceChangedEvent != null) _deviceChangedEvent();
    }

    #region IDisposable implementation
    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~DeviceInputSource() {
        Dispose(false);
    }

    // dispose-pattern
    protected virtual void Dispose(bool disposing) {
        if(disposed) return;

        if(disposing) {
            if(this.joystickDevices != null) this.joystickDevices.Dispose();
        }

        this.disposed = true;
    }
    #endregion
}
