using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Rewired;
using Rewired.HID;
using Rewired.HID.Drivers;

/// <summary>
/// Handles HID OS routines.
/// </summary>
internal sealed partial class JoystickManager : IDisposable, IJoystickElementHandler {

    int deviceCount;
    readonly bool useCustomDrivers;
    JoystickElementChangedHandler elementChangedCallback;
    SimpleCallback attachedCallback;
    UpdateCallback detachedCallback;
    bool isDisposed;
    HidJoystickBase[] devices;

    public HidJoystickBase[] Devices {
        get { return devices; }
    }

    public int DeviceCount {
        get { return deviceCount; }
    }

    public JoystickManager(bool useCustomDrivers, JoystickElementChangedHandler joystickElementChangedCallback, SimpleCallback joystickAttachedCallback, UpdateCallback joystickDetachedCallback) {
        this.useCustomDrivers = useCustomDrivers;
        elementChangedCallback = joystickElementChangedCallback;
        attachedCallback = joystickAttachedCallback;
        detachedCallback = joystickDetachedCallback;
    }

    /// <summary>
    /// Dispose
    /// </summary>
    ~JoystickManager() {
        Dispose(false);
    }

    /// <summary>
    /// Dispose
    /// </summary>
    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose
    /// </summary>
    /// <param name="disposing">Disposing flag</param>
    void Dispose(bool disposing) {
        // Repeated Dispose calls are no-ops.
        if (isDisposed) return;
        // Devices are only disposed on the explicit Dispose path. From the finalizer they are left
        // to their own finalization.
        if (disposing) ClearDevices();
        isDisposed = true;
    }

    /// <summary>
    /// Refreshes the joystick list.
    /// </summary>
    public void RefreshJoysticks() {

        try {

            List<HidJoystickBase> connectedSticks = GetConnectedJoysticks();

            // Rebuild joystick list

            HidJoystickBase[] oldSticks = (devices != null) ? devices : new HidJoystickBase[0];
            // Entries in newSticks are compared by reference against oldSticks. Sticks carried
            // over from GetConnectedJoysticks are the same objects, so they are not started twice.
            var newSticks = new List<HidJoystickBase>();

            // Add all connected sticks

            for (int i = 0; i < connectedSticks.Count; i++) {
                HidJoystickBase s = connectedSticks[i];
                newSticks.Add(s);

                // Skip previously acquired sticks
                bool isNewStick = true;
                int oldIndex = 0;
                while (oldIndex < oldSticks.Length) {
                    HidJoystickBase ns = oldSticks[oldIndex];
                    if (s == ns) {
                        isNewStick = false;
                        break;
                    }
                    oldIndex++;
                }
                if (!isNewStick) continue;

                // Only sticks not present in the previous array are registered and started,
                // exactly once per stick.
                s.RegisterHandler(this);
                s.Start();
            }

            // Dispose unused sticks
            for (int i = 0; i < oldSticks.Length; i++) {
                HidJoystickBase s = oldSticks[i];
                if (s == null) continue;

                bool stillConnected = false;
                foreach (HidJoystickBase ss in newSticks) {
                    if (ss == s) {
                        stillConnected = true;
                        break;
                    }
                }
                if (stillConnected) continue;
                s.Dispose();
            }

            // Sort the connected sticks

            newSticks.Sort(HidJoystickBase.CompareDevices);

            // Convert to array
            SetDevices(newSticks.ToArray());
        } catch (Exception ex) {
            // On any exception the previous device array is left in place, because SetDevices is
            // not reached.
            Logger.LogError("Encountered an exception during joystick refresh!\n" + ex);
        }
    }

    /// <summary>
    /// Updates the values of all devices.
    /// </summary>
    public void PollDevices() {

        // Entries may be null; they are skipped rather than polled.
        for (int i = 0; i < deviceCount; i++) {
            HidJoystickBase s = devices[i];
            if (s == null) continue;
            s.Poll();
        }
    }

    /// <summary>
    /// Calls the joystick attached callback.
    /// </summary>
    public void OnJoystickAttached() {
        if (attachedCallback != null) attachedCallback();
    }

    /// <summary>
    /// Calls the joystick detached callback.
    /// </summary>
    public void OnJoystickDetached() {
        if (detachedCallback != null) detachedCallback();
    }

    /// <summary>
    /// Calls the joystick element changed callback.
    /// </summary>
    /// <param name="joystick">Joystick</param>
    /// <param name="stickIndex">Stick index</param>
    /// <param name="value">X-axis value</param>
    public void NotifyStickXChanged(IJoystick joystick, int stickIndex, int value) {
        // The second argument encodes the element kind: 0 stick X, 1 stick Y, 2 other stick axis,
        // 3 hat, 4 button.
        if (elementChangedCallback != null) elementChangedCallback(joystick, 0, stickIndex, 0, value);
    }

    /// <summary>
    /// Calls the joystick element changed callback.
    /// </summary>
    /// <param name="joystick">Joystick</param>
    /// <param name="stickIndex">Stick index</param>
    /// <param name="value">Y-axis value</param>
    public void NotifyStickYChanged(IJoystick joystick, int stickIndex, int value) {
        if (elementChangedCallback != null) elementChangedCallback(joystick, 1, stickIndex, 0, value);
    }

    /// <summary>
    /// Calls the joystick element changed callback.
    /// </summary>
    /// <param name="joystick">Joystick</param>
    /// <param name="stickIndex">Stick index</param>
    /// <param name="axisIndex">Index of the axis among the stick's axes other than X and Y</param>
    /// <param name="value">Axis value</param>
    public void NotifyStickAxisChanged(IJoystick joystick, int stickIndex, int axisIndex, int value) {
        if (elementChangedCallback != null) elementChangedCallback(joystick, 2, stickIndex, axisIndex, value);
    }

    /// <summary>
    /// Calls the joystick element changed callback.
    /// </summary>
    /// <param name="joystick">Joystick</param>
    /// <param name="stickIndex">Stick index</param>
    /// <param name="hatIndex">Index of the hat switch on the stick</param>
    /// <param name="angle">The hat's angle in hundredths of a degree, -1 when centered</param>
    public void NotifyStickHatChanged(IJoystick joystick, int stickIndex, int hatIndex, int angle) {
        if (elementChangedCallback != null) elementChangedCallback(joystick, 3, stickIndex, hatIndex, angle);
    }

    /// <summary>
    /// Calls the joystick element changed callback.
    /// </summary>
    /// <param name="joystick">Joystick</param>
    /// <param name="buttonIndex">Button index</param>
    /// <param name="value">Button value</param>
    public void NotifyButtonChanged(IJoystick joystick, int buttonIndex, int value) {
        // Buttons are not tied to a stick, so the stick index is passed as 0 and the button index
        // goes in the element slot.
        if (elementChangedCallback != null) elementChangedCallback(joystick, 4, 0, buttonIndex, value);
    }

    void IJoystickElementHandler.SetStickX(IJoystick joystick, int stickIndex, int value) {
        NotifyStickXChanged(joystick, stickIndex, value);
    }

    void IJoystickElementHandler.SetStickY(IJoystick joystick, int stickIndex, int value) {
        NotifyStickYChanged(joystick, stickIndex, value);
    }

    void IJoystickElementHandler.SetStickAxis(IJoystick joystick, int stickIndex, int axisIndex, int value) {
        NotifyStickAxisChanged(joystick, stickIndex, axisIndex, value);
    }

    void IJoystickElementHandler.SetStickHat(IJoystick joystick, int stickIndex, int hatIndex, int angle) {
        NotifyStickHatChanged(joystick, stickIndex, hatIndex, angle);
    }

    void IJoystickElementHandler.SetButton(IJoystick joystick, int buttonIndex, int value) {
        NotifyButtonChanged(joystick, buttonIndex, value);
    }

    List<HidJoystickBase> GetConnectedJoysticks() {

        List<HidDevice> hidList = FindHidDevices();
        List<HidJoystickBase> sticks = new List<HidJoystickBase>();

        // Walks backwards so that RemoveAt(i) only shifts entries already visited. Each entry ends
        // up either owned by a stick in the result or disposed.
        for (int i = hidList.Count - 1; i >= 0; i--) {

            HidDevice p = hidList[i];
            if (p == null) continue;

            // Check if currently acquired
            int existingStickIndex = FindJoystickIndex(devices, p.DeviceGuid, p.LocationId);
            // Already wrapped by a stick from the last refresh. The freshly opened HidDevice is
            // dropped and the existing stick is reused, so its state and registration carry over.
            // A non-negative index implies devices is non-null.
            if (existingStickIndex >= 0) {
                // Already acquired - add to list
                p.Dispose();
                hidList.RemoveAt(i);
                sticks.Add(devices[existingStickIndex]);
                continue;
            }

            HidJoystickBase s = CreateJoystick(p);
            if (s == null) {
                p.Dispose();
                hidList.RemoveAt(i);
                continue;
            }

            // Unique stick
            sticks.Add(s);
        }

        // Sort
        sticks.Sort(HidJoystickBase.CompareDevices);
        return sticks;
    }

    List<HidDevice> FindHidDevices() {

        GamepadDeviceFilter.EnsureInitialized();

        // Find all devices currently connected (generic desktop page: joystick, gamepad, multi-axis)
        List<HidDevice> joysticks = FindDevicesWithUsage(1u, 4u, false);
        List<HidDevice> gamepads = FindDevicesWithUsage(1u, 5u, false);
        List<HidDevice> multiAxis = FindDevicesWithUsage(1u, 8u, false);

        // Exclude any duplicates
        var sticksToAdd = new List<DeviceKey>();
        // Joysticks are processed first, then gamepads, then multi-axis. A device matching several
        // usages keeps its joystick entry.
        RemoveDuplicates(joysticks, sticksToAdd);
        RemoveDuplicates(gamepads, sticksToAdd);
        RemoveDuplicates(multiAxis, sticksToAdd);

        // Add all
        List<HidDevice> allJoysticks = new List<HidDevice>(joysticks.Count + gamepads.Count + multiAxis.Count);
        for (int i = 0; i < joysticks.Count; i++) {
            if (joysticks[i] != null) allJoysticks.Add(joysticks[i]);
        }
        for (int i = 0; i < gamepads.Count; i++) {
            if (gamepads[i] != null) allJoysticks.Add(gamepads[i]);
        }
        for (int i = 0; i < multiAxis.Count; i++) {
            if (multiAxis[i] != null) allJoysticks.Add(multiAxis[i]);
        }

        // Sort
        allJoysticks.Sort(HidDevice.Compare);
        return allJoysticks;
    }

    /// <summary>
    /// The same key list is passed for all three usage lists, so a device reported under several
    /// usages is kept only in the first list processed. Callers decide which usage wins by the
    /// order of their calls.
    /// </summary>
    static void RemoveDuplicates(List<HidDevice> hidDeviceList, List<DeviceKey> sticksToAdd) {

        // Loop through all available sticks
        for (int i = hidDeviceList.Count - 1; i >= 0; i--) {
            if (hidDeviceList[i] == null) continue;

            // Check if already processed
            if (sticksToAdd.FindIndex(delegate (DeviceKey d) { return d.DeviceService == hidDeviceList[i].IoService && d.LogicalIndex == hidDeviceList[i].LogicalIndex; }) >= 0) {
                hidDeviceList[i].Dispose();
                hidDeviceList.RemoveAt(i);
                continue;
            }

            // Must be unique; add
            sticksToAdd.Add(new DeviceKey(hidDeviceList[i].IoService, hidDeviceList[i].LogicalIndex));
        }
    }

    /// <summary>
    /// Finds all HID devices on the system that have the specified usage page and usage.
    /// </summary>
    List<HidDevice> FindDevicesWithUsage(uint usagePage, uint usage, bool filterKbMouseTouch) {
        return FindDevices(IOKitNative.IOServiceMatching("IOHIDDevice"), usage, usagePage, filterKbMouseTouch);
    }

    /// <summary>
    /// Finds all devices on the system that match the specified description and have the specified usage.
    /// </summary>
    List<HidDevice> FindDevices(nint deviceTypeDesc, uint usage, uint usagePage, bool filterKbMouseTouch) {

        List<HidDevice> list = new List<HidDevice>();

        uint outIterator = 0;
        try {
            IOKitNative.IOServiceGetMatchingServices(0, deviceTypeDesc, out outIterator);
            // No iterator was produced, so there is nothing to release; the finally block skips
            // the release for a zero iterator.
            if (outIterator == 0) return new List<HidDevice>();

            // Loop through all devices and store info for devices of the requested usage and page
            // We will remove duplicates later.

            uint currentDevice;
            // IOIteratorNext returns 0 when the iterator is exhausted. Every object it hands out
            // is released in the finally block, even when AddMatchingDevices throws.
            while ((currentDevice = IOKitNative.IOIteratorNext(outIterator)) != 0) {
                try {
                    AddMatchingDevices(currentDevice, usage, usagePage, filterKbMouseTouch, list);
                } catch {
                    // Catch exceptions in case an unplugging device crashes the app or causes corruption
                } finally {
                    IOKitNative.IOObjectRelease(currentDevice);
                }
            }

            // Sort
            list.Sort(HidDevice.Compare);
        } finally {
            if (outIterator != 0) IOKitNative.IOObjectRelease(outIterator);
        }

        return list;
    }

    void AddMatchingDevices(uint device, uint usage, uint usagePage, bool filterKBMouseTouch, List<HidDevice> deviceInfo) {

        if (deviceInfo == null) deviceInfo = new List<HidDevice>();

        // Index -1 opens the device as a whole, as opposed to one of its logical devices. It is
        // used only to read identity and elements, and it is always disposed in the finally block.
        HidDevice info = HidDevice.Create(device, -1);
        if (info == null) return;

        try {

            // The location and ignore-list filters apply only to devices with no ControllerKind.
            // Devices with a known kind bypass them.
            if (info.ControllerKind == HatPart.None) {

                // Skip devices without a location when filtering
                if (filterKBMouseTouch && info.LocationId == 0) return;

                // Ignoring the device if it is on the ignore list
                if (GamepadDeviceFilter.IsIgnoredDevice((ushort)info.VendorId, (ushort)info.ProductId)) return;
            }

            // Look for specific usages exact match
            var hadMatch = false;
            var miscUsages = new List<HidDevice>();
            for (int i = 0; i < info.ElementCount; i++) {

                HidElement n = info.Elements[i];
                if (n.Usage.Id != usage || n.Usage.Page != usagePage) continue;

                // Each element whose usage matches opens a separate logical device at that
                // element's index.
                HidDevice info2 = HidDevice.Create(device, i);
                if (info2 == null) continue;

                // Found a match
                miscUsages.Add(info2);
                hadMatch |= info2.HasElements;
            }

            // Logical devices are kept only if at least one of them has elements. Those without
            // elements are disposed, and when none qualify all of them are disposed.
            if (hadMatch) {

                // Found at least 1 exact usage match - use these and dispose others
                foreach (HidDevice match in miscUsages) {
                    if (match.HasElements) deviceInfo.Add(match);
                    else match.Dispose();
                }

            } else {

                // No exact match
                foreach (HidDevice match in miscUsages) match.Dispose();
            }

        } finally {
            info.Dispose();
        }
    }

    /// <summary>
    /// Create a Joystick handler based on its type
    /// </summary>
    /// <param name="device">Joystick info source</param>
    /// <returns>Device object for use in Refresh call</returns>
    HidJoystickBase CreateJoystick(HidDevice device) {

        if (device == null) return null;

        // Anything outside usage page 1, or not classed as a joystick usage there, is rejected
        // unless custom drivers may claim it.
        bool isNotJoystick = device.PrimaryUsagePage != 1 || !HidUsageRouter.GenericDesktop.IsJoystick(device.PrimaryUsage);
        if (isNotJoystick && !useCustomDrivers) return null; // not using custom drivers

        try {

            if (useCustomDrivers) {

                // Get the driver type
                HIDDeviceDriver.DriverType driverType = HIDDeviceDriver.FindDriverId(device.VendorId, device.ProductId);

                if (driverType != 0) {

                    // Create the output report handler
                    HidOutputReportHandler outputReportHandler = new HidOutputReportHandler(device.WriteOutputReport);

                    // Raw mode is set before the driver is built. If creation fails afterwards,
                    // the fallback below must restore Normal mode before the generic wrapper is
                    // created.
                    device.Mode = HidDevice.DeviceMode.Raw;

                    // Create the driver instance
                    HIDDeviceDriver driver = HIDDeviceDriver.GetDriver(
                        driverType,
                        new HIDDeviceDriver.InitArgs(
                            ReInput.configVars.updateLoop,
                            device.ConnectionType,
                            0x0000FFFF,
                            -65535,
                            -1,
                            4500,
                            device.MaxInputReportSize,
                            device.MaxOutputReportSize,
                            device.WriteOutputReport,
                            outputReportHandler.WriteReport,
                            delegate (byte reportID) {
                                // The buffer is sized to the device's largest feature report.
                                // GetReport then returns the length actually read, and only that
                                // many bytes are copied out. For example, a buffer of 64 with 7
                                // bytes returned yields a 7-byte array.
                                int bufferSize = device.MaxFeatureReportSize;
                                IntPtr buffer = IntPtr.Zero;
                                try {

                                    buffer = Marshal.AllocHGlobal(bufferSize);
                                    if (buffer == IntPtr.Zero) {
                                        return null;
                                    }

                                    // Retrieve report. Set length to the returned report length.
                                    bufferSize = device.GetReport(HidDeviceInfo.ConnectionState.Feature, reportID, buffer, bufferSize);
                                    // A zero or negative length means no report, so null is
                                    // returned. The finally block frees the unmanaged buffer on
                                    // every path, including early returns and exceptions.
                                    if (bufferSize <= 0) {
                                        return null;
                                    }

                                    byte[] buffer2 = new byte[bufferSize];
                                    Marshal.Copy(buffer, buffer2, 0, bufferSize);
                                    return buffer2;
                                } catch (Exception) {
                                    return null;
                                } finally {
                                    if (buffer != IntPtr.Zero) {
                                        Marshal.FreeHGlobal(buffer);
                                    }
                                }
                            }
                        ));

                    // Create the device wrapper
                    if (driver != null) {
                        CustomHidJoystick joystick = CustomHidJoystick.TryCreate(device, driver, outputReportHandler);
                        // Throwing routes into the catch below, so a failed custom wrapper falls
                        // through to the generic joystick path instead of returning null.
                        if (joystick == null) throw new Exception();
                        return joystick; // created a valid custom driver for this device
                    }
                }

                // couldn't create a custom driver for this device
                if (isNotJoystick) return null;
            }
        } catch (Exception) {
            // ignore
        }

        // Unknown driver
        if (device.Mode != HidDevice.DeviceMode.Normal) device.Mode = HidDevice.DeviceMode.Normal;

        // Use a HID joystick class
        return XboxHidJoystick.TryCreate(device);
    }

    void SetDevices(HidJoystickBase[] newSticks) {
        // deviceCount must always equal devices.Length. PollDevices and ClearDevices iterate by
        // deviceCount, not by the array length.
        if (devices == newSticks) return;
        devices = newSticks;
        deviceCount = Devices.Length;
    }

    /// <summary>
    /// Finds the index of the joystick with the specified guid and location
    /// </summary>
    /// <param name="devices">Joysticks</param>
    /// <param name="instanceGuid">Instance guid</param>
    /// <param name="locationId">Location id</param>
    /// <returns>Index in the joysticks array</returns>
    int FindJoystickIndex(HidJoystickBase[] devices, Guid instanceGuid, long locationId) {
        if (devices == null) return -1;
        for (int i = 0; i < devices.Length; i++) {
            if (devices[i] == null) continue;
            // A stick matches only when both location id and instance guid are equal.
            if (devices[i].LocationId != locationId || devices[i].InstanceGuid != instanceGuid) continue;
            return i;
        }
        return -1; // Could not find joystick
    }

    void ClearDevices() {
        for (int i = 0; i < deviceCount; i++) {
            if (devices[i] == null) continue;
            devices[i].Dispose();
        }
        // Setting the array to null makes the next refresh treat every connected device as new.
        devices = null;
        deviceCount = 0;
    }

    private struct DeviceKey {
        /// <summary>
        /// The Device
        /// </summary>
        public uint DeviceService;
        /// <summary>
        /// The index of the logical device when the physical device being shared by multiple logical devices,
        /// or -1 if it isn’t (that is, an ordinary device).
        /// </summary>
        public int LogicalIndex;

        public DeviceKey(uint deviceSvc, int logicalDeviceIndex) {
            this.DeviceService = deviceSvc;
            this.LogicalIndex = logicalDeviceIndex;
        }
    }
}
