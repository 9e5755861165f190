/*
 * Keeps a list of joystick controllers on Linux by calling libudev through LibudevBackendRouter.
 * The constructor creates a udev context, enables a monitor on the "input" subsystem, enumerates
 * the current event devices into _devices and starts a background thread that every 250 ms drains
 * monitor events into _pendingEvents under that queue's lock. The owner calls
 * ProcessPendingEvents, where any arrived event, whatever its action, causes one full
 * re-enumeration and a DevicesChanged notice. GetJoysticks copies the list under the _devices
 * lock, and Dispose stops the thread before releasing devices and the context.
 */
using System;
using System.Collections.Generic;
using System.Threading;

internal class JoystickMonitor : IDisposable
{
    private Thread _pollThread;
    /// <summary>
    /// Written by StopThread on the caller's thread and read by the poll loop once per iteration,
    /// hence volatile.
    /// </summary>
    private volatile bool _stopRequested;
    private volatile IntPtr _udev;
    private volatile int _monitorFd;
    private volatile IntPtr _monitor;
    /// <summary>
    /// Doubles as the lock shared by the poll thread, which fills it, and ProcessPendingEvents,
    /// which empties it.
    /// </summary>
    private volatile Queue<DeviceEventInfo> _pendingEvents;
    /// <summary>
    /// Only ProcessPendingEvents touches this queue, so it is drained outside any lock.
    /// </summary>
    private volatile Queue<DeviceEventInfo> _eventsToProcess;
    private volatile List<HidJoystickDevice> _devices;
    /// <summary>
    /// Native fd_set and timeval buffers passed to select in PollMonitor.
    /// </summary>
    private Rewired.Utils.Classes.Data.NativeBuffer _readFds;
    private Rewired.Utils.Classes.Data.NativeBuffer _timeout;
    private bool _disposed;

    public event Action DevicesChanged;

    public JoystickMonitor()
    {
        _pendingEvents = new Queue<DeviceEventInfo>();
        _eventsToProcess = new Queue<DeviceEventInfo>();
        _devices = new List<HidJoystickDevice>();

        try
        {
            _udev = LibudevBackendRouter.CreateContext();

            // On a zero context the constructor returns with no monitor, no devices and no thread,
            // so GetJoysticks yields an empty list and StopThread returns at once.
            if (_udev == IntPtr.Zero)
                return;
        }
        catch (Exception ex)
        {
            throw ex;
        }

        // The monitor is enabled before the scan, so a device that changes during enumeration is
        // still reported by the monitor afterwards.
        InitializeMonitor(_udev);
        EnumerateDevices(_udev);

        // A background thread, so an application that never disposes the monitor can still exit.
        _pollThread = new Thread(PollThreadLoop);
        _pollThread.IsBackground = true;
        _pollThread.Start();

        // Spins until the thread is running, so the constructor returns only once polling has
        // begun.
        while (!_pollThread.IsAlive)
            ;
    }

    public void ProcessPendingEvents()
    {
        // The lock is held just long enough to move events across, keeping the poll thread's wait
        // short.
        lock (_pendingEvents)
        {
            while (_pendingEvents.Count > 0)
                _eventsToProcess.Enqueue(_pendingEvents.Dequeue());
        }

        bool hadEvents = false;

        // Events are discarded unread; one event or fifty lead to a single RefreshDevices call.
        while (_eventsToProcess.Count > 0)
        {
            _eventsToProcess.Dequeue();

            hadEvents = true;
        }

        if (hadEvents)
            RefreshDevices();
    }

    public List<Joystick> GetJoysticks()
    {
        List<Joystick> joysticks = new List<Joystick>();

        // Returns a new list, so callers can iterate it while the poll-driven refresh replaces
        // _devices.
        lock (_devices)
        {
            for (int i = 0; i < _devices.Count; i++)
            {
                if (_devices[i] is Joystick)
                    joysticks.Add(_devices[i] as Joystick);
            }
        }

        return joysticks;
    }

    private void InitializeMonitor(IntPtr udev)
    {
        _readFds = EventBufferNative.CreateFdSet();

        _timeout = new Rewired.Utils.Classes.Data.NativeBuffer(HidReportDefinitions.TimeValue.Size);
        // Passing "input" with a null devtype filters on subsystem alone; the fd read next is what
        // select waits on.
        _monitor = LibudevBackendRouter.CreateMonitor(udev, "udev");
        LibudevBackendRouter.AddMonitorFilter(_monitor, "input", null);
        LibudevBackendRouter.EnableMonitorReceiving(_monitor);
        _monitorFd = LibudevBackendRouter.GetMonitorFd(_monitor);
    }

    private void EnumerateDevices(IntPtr udev)
    {
        IntPtr enumerator = IntPtr.Zero;

        List<DeviceInfo> deviceInfos = new List<DeviceInfo>();

        GamepadDeviceFilter.EnsureInitialized();

        try
        {
            enumerator = LibudevBackendRouter.CreateEnumerator(udev);

            LibudevBackendRouter.AddMatchSubsystem(enumerator, "input");
            // Matches eventN nodes; their parent inputN node carries the name, ids and capability
            // attributes read below.
            LibudevBackendRouter.AddMatchSysname(enumerator, "event*");
            LibudevBackendRouter.ScanDevices(enumerator);

            IntPtr entry = LibudevBackendRouter.GetFirstListEntry(enumerator);

            while (entry != IntPtr.Zero)
            {
                string path = (string)LibudevBackendRouter.GetListEntryName(entry);

                IntPtr device = IntPtr.Zero;

                try
                {
                    // A continue inside this try still runs the finally, which releases the device
                    // and advances entry, so skipped entries never stall the loop.
                    device = LibudevBackendRouter.GetDeviceFromSyspath(udev, path);

                    if (device == IntPtr.Zero)
                        continue;

                    IntPtr inputDevice = LibudevBackendRouter.GetParentDevice(device);

                    if (inputDevice == IntPtr.Zero)
                        continue;

                    Utf8Pointer sysName = LibudevBackendRouter.GetDeviceSysname(inputDevice);
                    string sysNameString = sysName.ToString();

                    // Only parents named inputN are accepted, so event nodes hanging off other
                    // parents are skipped.
                    if (!sysNameString.StartsWith("input"))
                        continue;

                    if (!IsJoystickDevice(inputDevice))
                        continue;

                    DeviceInfo info = new DeviceInfo();

                    IntPtr bluetoothLink = LibudevBackendRouter.FindDeviceBySubsystem(device, "bluetooth", "link");
                    info.IsBluetooth = bluetoothLink != IntPtr.Zero;

                    info.InputSysPath = (string)LibudevBackendRouter.GetDeviceSyspath(inputDevice);

                    info.ProductName = Rewired.Utils.StringTools.SanitizeDeviceString((string)LibudevBackendRouter.GetDeviceAttribute(inputDevice, "name"));

                    try
                    {
                        // Sysfs ids are hex text, so "045e" parses to 1118; a parse failure is
                        // swallowed and VendorId keeps its prior value.
                        info.VendorId = Convert.ToInt32((string)LibudevBackendRouter.GetDeviceAttribute(inputDevice, "id/vendor"), 16);
                    }
                    catch
                    {
                    }

                    try
                    {
                        info.ProductId = Convert.ToInt32((string)LibudevBackendRouter.GetDeviceAttribute(inputDevice, "id/product"), 16);
                    }
                    catch
                    {
                    }

                    // Ids are cut to 16 bits for the ignore list; a device listed there is dropped
                    // before it is queued.
                    if (GamepadDeviceFilter.IsIgnoredDevice((ushort)info.VendorId, (ushort)info.ProductId))
                        continue;

                    // Queued before the remaining fields are filled; they are set on the same
                    // instance, so the queued entry still receives them.
                    deviceInfos.Add(info);

                    info.BusType = (string)LibudevBackendRouter.GetDeviceAttribute(inputDevice, "id/bustype");
                    info.Version = (string)LibudevBackendRouter.GetDeviceAttribute(inputDevice, "id/version");

                    // A Bluetooth link supplies the address and reuses the input name as
                    // description; otherwise the USB ancestor, if any, supplies manufacturer,
                    // product and serial.
                    if (info.IsBluetooth)
                    {
                        info.BluetoothAddress = (string)LibudevBackendRouter.GetDeviceAttribute(bluetoothLink, "address");

                        info.Description = info.ProductName;
                    }
                    else
                    {
                        IntPtr usbDevice = LibudevBackendRouter.FindDeviceBySubsystem(device, "usb", "usb_device");

                        if (usbDevice != IntPtr.Zero)
                        {
                            info.Manufacturer = Rewired.Utils.StringTools.SanitizeDeviceString((string)LibudevBackendRouter.GetDeviceAttribute(usbDevice, "manufacturer"));
                            info.Description = Rewired.Utils.StringTools.SanitizeDeviceString((string)LibudevBackendRouter.GetDeviceAttribute(usbDevice, "product"));
                            info.SerialNumber = Rewired.Utils.StringTools.SanitizeDeviceString((string)LibudevBackendRouter.GetDeviceAttribute(usbDevice, "serial"));
                        }
                        else
                            info.Description = info.ProductName;
                    }

                    // Each capability attribute is the kernel's bitmask text for that event type,
                    // copied as a string.
                    info.Names.Abs = (string)LibudevBackendRouter.GetDeviceAttribute(inputDevice, "capabilities/abs");
                    info.Names.Ev = (string)LibudevBackendRouter.GetDeviceAttribute(inputDevice, "capabilities/ev");
                    info.Names.Ff = (string)LibudevBackendRouter.GetDeviceAttribute(inputDevice, "capabilities/ff");
                    info.Names.Key = (string)LibudevBackendRouter.GetDeviceAttribute(inputDevice, "capabilities/key");
                    info.Names.Led = (string)LibudevBackendRouter.GetDeviceAttribute(inputDevice, "capabilities/led");
                    info.Names.Msc = (string)LibudevBackendRouter.GetDeviceAttribute(inputDevice, "capabilities/msc");
                    info.Names.Rel = (string)LibudevBackendRouter.GetDeviceAttribute(inputDevice, "capabilities/rel");
                    info.Names.Snd = (string)LibudevBackendRouter.GetDeviceAttribute(inputDevice, "capabilities/snd");
                    info.Names.Sw = (string)LibudevBackendRouter.GetDeviceAttribute(inputDevice, "capabilities/sw");

                    info.SysPath = (string)LibudevBackendRouter.GetDeviceSyspath(device);
                    info.SysName = (string)LibudevBackendRouter.GetDeviceSysname(device);

                    info.SysNum = (string)LibudevBackendRouter.GetDeviceSysnum(device);
                    info.DevNode = (string)LibudevBackendRouter.GetDeviceNode(device);

                    info.BaseKey = (string)LibudevBackendRouter.GetDeviceNode(device);
                    info.DevType = (string)LibudevBackendRouter.GetDeviceDevtype(device);
                    info.IsInitialized = LibudevBackendRouter.GetDeviceIsInitialized(device) == 1;

                    // Computed last so the guid sees every field filled above.
                    info.ComputeInstanceGuid();
                }
                finally
                {
                    if (device != IntPtr.Zero)
                        LibudevBackendRouter.ReleaseDevice(device);

                    // Advancing here rather than at the loop end keeps every continue path moving
                    // to the next entry.
                    entry = LibudevBackendRouter.GetNextListEntry(entry);
                }
            }
        }
        catch
        {
        }
        finally
        {
            if (enumerator != IntPtr.Zero)
                LibudevBackendRouter.ReleaseEnumerator(enumerator);
        }

        UpdateDevices(deviceInfos);
    }

    /// <summary>
    /// Rebuilds the device list so that controllers matching a listed device are kept as the same
    /// object, new ones are added only when configured, and any controller not matched is dropped
    /// from the list and disposed, which closes its device handle.
    /// </summary>
    private void UpdateDevices(List<DeviceInfo> deviceInfos)
    {
        DeviceInfo info = null;
        List<HidJoystickDevice> newDevices = new List<HidJoystickDevice>();

        lock (_devices)
        {
            for (int i = 0; i < deviceInfos.Count; i++)
            {
                info = deviceInfos[i];

                if (info == null)
                    continue;

                // A match keeps the existing object, so its open handle and state survive the
                // refresh.
                ControllerBase existing = FindController(_devices, info);

                if (existing != null)
                {
                    newDevices.Add((HidJoystickDevice)existing);
                    continue;
                }

                HidDeviceController controller = new HidDeviceController(info);

                if (controller.IsConfigured)
                    newDevices.Add(controller);
                else
                    controller.Dispose();
            }

            // With [A, B] listed and infos matching A plus a new configured C, newDevices is [A,
            // C] and only B is disposed.
            for (int i = 0; i < _devices.Count; i++)
                if (!newDevices.Contains(_devices[i]))
                    _devices[i].Dispose();

            _devices.Clear();

            for (int i = 0; i < newDevices.Count; i++)
                _devices.Add(newDevices[i]);
        }
    }

    private void RefreshDevices()
    {
        EnumerateDevices(_udev);

        // Raised on the thread that called ProcessPendingEvents, after _devices has been rebuilt.
        if (DevicesChanged != null)
            DevicesChanged();
    }

    /// <summary>
    /// Returns the first controller whose IsSameDevice accepts info, or null when either argument
    /// is null or nothing matches.
    /// </summary>
    private ControllerBase FindController(List<HidJoystickDevice> devices, DeviceInfo info)
    {
        if (devices != null && info != null)
        {
            for (int i = 0; i < devices.Count; i++)
            {
                if (devices[i] is ControllerBase)
                {
                    ControllerBase controller = devices[i] as ControllerBase;

                    if (controller.IsSameDevice(info))
                        return controller;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Accepts a device on the first of three tests to pass: the udev joystick property, a jsN
    /// node, or a vendor and product id that HidDeviceController supports.
    /// </summary>
    private static bool IsJoystickDevice(IntPtr device)
    {
        if (HasJoystickProperty(device))
            return true;

        // Probes js0 through js31; any non-empty dev attribute means the kernel joystick driver
        // bound to this input device.
        for (int i = 0; i < 32; i++)
        {
            string path = (string)LibudevBackendRouter.GetDeviceAttribute(device, "js" + i + "/dev");

            if (!string.IsNullOrEmpty(path))
                return true;
        }

        try
        {
            ushort vendorId = (ushort)Convert.ToInt32((string)LibudevBackendRouter.GetDeviceAttribute(device, "id/vendor"), 16);
            ushort productId = (ushort)Convert.ToInt32((string)LibudevBackendRouter.GetDeviceAttribute(device, "id/product"), 16);

            if (HidDeviceController.IsSupportedDevice(vendorId, productId))
                return true;
        }
        catch
        {
            // An id that is missing or not hex fails the last test and rejects the device.
            return false;
        }

        return false;
    }

    private static bool HasJoystickProperty(IntPtr device)
    {
        string value = (string)LibudevBackendRouter.GetDeviceProperty(device, "ID_INPUT_JOYSTICK");

        if (string.IsNullOrEmpty(value))
            return false;

        int result;

        // "1" gives true, while "0", a negative or non-numeric text gives false.
        if (!int.TryParse(value, out result))
            return false;

        return (result > 0);
    }

    private void PollThreadLoop()
    {
        // The flag is checked only between passes, so a stop request is seen after the current
        // drain and sleep finish.
        while (!_stopRequested)
        {
            PollMonitor(_monitorFd, _monitor);

            Thread.Sleep(250);
        }
    }

    private void PollMonitor(int fd, IntPtr monitor)
    {
        IntPtr device;

        // The lock is held for the whole drain, so ProcessPendingEvents blocks while monitor
        // events are being read.
        lock (_pendingEvents)
        {
            EventBufferNative.ClearFdSet(_readFds);
            EventBufferNative.AddToFdSet(fd, _readFds);

            // select returns the ready count, zero on timeout or -1 on error; the loop goes on
            // only while the monitor fd stays readable.
            while (EventBufferNative.Select(fd + 1, _readFds, IntPtr.Zero, IntPtr.Zero, _timeout) >= 0 && EventBufferNative.IsInFdSet(fd, _readFds))
            {
                device = LibudevBackendRouter.ReceiveMonitorDevice(monitor);

                if (device == IntPtr.Zero)
                    break;

                DeviceEventInfo eventInfo = new DeviceEventInfo((string)LibudevBackendRouter.GetDeviceNode(device),
                    (string)LibudevBackendRouter.GetDeviceSubsystem(device),
                    (string)LibudevBackendRouter.GetDeviceDevtype(device),
                    (string)LibudevBackendRouter.GetDeviceAction(device)
                );

                _pendingEvents.Enqueue(eventInfo);

                // The strings are copied into eventInfo first, so releasing the device here leaves
                // the queued event intact.
                LibudevBackendRouter.ReleaseDevice(device);
            }
        }
    }

    private void StopThread(bool waitForExit)
    {
        if (_pollThread == null)
            return;

        _stopRequested = true;

        if (waitForExit)
        {
            // Busy-waits until the loop ends, which can take up to a full sleep plus one drain.
            while (_pollThread.IsAlive)
                ;
        }
    }

    public void Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    ~JoystickMonitor()
    {
        Dispose(false);
    }

    /// <summary>
    /// The guard makes repeat calls harmless; only an explicit Dispose releases controllers, while
    /// both paths stop the thread and release the context.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
            return;

        if (disposing)
        {
            for (int i = 0; i < _devices.Count; i++)
                if (_devices[i] != null)
                    _devices[i].Dispose();

            _devices.Clear();
        }

        StopThread(true);

        if (_udev != IntPtr.Zero)
            LibudevBackendRouter.ReleaseContext(_udev);

        _disposed = true;
    }
}
