/*
 * Wraps one IOKit HID device for Rewired. The private constructor retains the service, creates the
 * device ref, and reads its properties and element tree into managed collections. For one
 * particular vendor, product, location and manufacturer combination, it rewrites the identifying
 * properties when the product name ends in a slot number. It then hashes the identifiers into
 * stable GUIDs. Start opens the device and, depending on Mode, feeds element changes through a
 * value queue or raw reports through an input reader to the driver and events. Stop and Dispose
 * undo this in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using Rewired;
using Rewired.HID;
using Rewired.HID.Drivers;
using Rewired.Utils;

    /// <summary>
    /// IOHIDDevice device wrapper class.
    /// Handles all communication with the device.
    /// </summary>
    sealed class HidDevice : IDisposable, IUpdateLoopHandler {

        /// <summary>
        /// Normal delivers per-element value changes through a HidValueQueue. Raw delivers whole
        /// input reports to the driver and is also required for writing output reports.
        /// </summary>
        public enum DeviceMode {
            Normal,
            Raw
        }

        /// <summary>
        /// These are backing fields for the ElementValueChanged and InputReported events. They are
        /// replaced as a whole by the compare-exchange loops in the event accessors.
        /// </summary>
        private Action<HidValueQueue> _elementValueChanged;
        private Action _inputReported;
        /// <summary>
        /// The IOKit service handle passed to the constructor. Dispose releases it only when
        /// _isIOObjectRetained shows the retain call completed.
        /// </summary>
        private uint _deviceService;
        private int _logicalIndex;
        private int _slotIndex;
        private bool _isIOObjectRetained;
        private IntPtr _deviceRef;
        private IntPtr _nativeRef;
        private bool _seizeDevice;
        /// <summary>
        /// This is non-null only between OpenValueQueue and CloseValueQueue, in Normal mode with
        /// async updates enabled.
        /// </summary>
        private HidValueQueue _valueQueue;
        private int _pendingValueCount;
        /// <summary>
        /// This keeps its default value unless the constructor's special case parses a slot number
        /// from the product name. Compare uses it as the third sort key.
        /// </summary>
        private HatPart _controllerKind;
        private Dictionary<string, object> _properties;
        private Guid _productGuid;
        private Guid _deviceGuid;
        private DeviceMode _mode;
        private bool _isStarted;
        private bool _isOpen;
        private int _elementCount;
        private List<HidElement> _elements;
        /// <summary>
        /// When this is set, PublishPendingElements hands this list to the value queue instead of
        /// every element.
        /// </summary>
        private List<HidElement> _pendingElements;
        private Rewired.HID.HidOutputReportHandler _outputReportHandler;
        private Rewired.HID.Drivers.HIDDeviceDriver _driver;
        private Rewired.Controller.Extension _controllerExtension;
        private Rewired.HID.DeviceConnectionType _connectionType;
        private HidUsage _usage;
        /// <summary>
        /// Maps each element cookie to its element, including nested children. It is filled by
        /// AddElementsByCookie.
        /// </summary>
        private Dictionary<uint, HidElement> _elementsByCookie;
        private HidDeviceInputReader _inputReader;
        private bool isDisposed;

        /// <summary>
        /// Any exception from construction is swallowed here, so callers must check for null rather
        /// than catch.
        /// </summary>
        public static HidDevice Create(uint deviceSvc, int logicalDeviceIndex) {
            try {
                return new HidDevice(deviceSvc, logicalDeviceIndex);
            } catch {
                return null;
            }
        }

        /// <summary>
        /// The service is retained before the device is created, so Dispose releases it only when
        /// _isIOObjectRetained is true. On any failure, Dispose releases whatever was acquired and
        /// the exception goes on to Create, which returns null.
        /// </summary>
        private HidDevice(uint deviceSvc, int logicalDeviceIndex) {
            // A slot of -1 means no slot number was parsed. Compare sorts such devices after those
            // with a slot.
            _slotIndex = -1;

            _deviceService = deviceSvc;
            _logicalIndex = logicalDeviceIndex;
            try {
                // The flag is set only after the retain call returns. If that call throws, Dispose
                // will not release a service it never retained.
                IOKitNative.IOObjectRetain(deviceSvc);
                _isIOObjectRetained = true;

                _deviceRef = HidNative.IOHIDDeviceCreate(CoreFoundationNative.Null, deviceSvc);
                // Throwing here sends control to the catch below. It disposes whatever was
                // acquired so far and rethrows to Create.
                if(_deviceRef == System.IntPtr.Zero) throw new Exception();
                if(!InitializeProperties()) throw new Exception(); 
                DetermineConnectionType();
            } catch {
                Logger.LogWarning("Error creating HID device!");
                Dispose();
                throw;
            }
            // These lines are reached only when the native device and its properties were set up
            // successfully.
            _seizeDevice = false;
            _valueQueue = null;
            _pendingValueCount = 0;
            HatPart specialType;
            // This is the special case. The location ID must be 0, the vendor and product IDs must
            // match, and the manufacturer string must compare equal ignoring case. Only then is
            // the product name inspected for a slot suffix.
            if(LocationId == 0L && VendorId == 0x045E && ProductId == 0x028E && string.Equals(Manufacturer, "Microsoft", StringComparison.OrdinalIgnoreCase)) {
                specialType = HatPart.None;
                if(Product.StartsWith("GamePad-", StringComparison.OrdinalIgnoreCase)) {
                    specialType = HatPart.GamePad;
                } else if(Product.StartsWith("StreamingGamePad-", StringComparison.OrdinalIgnoreCase)) {
                    specialType = HatPart.StreamingGamePad;
                }
                int steamControllerID;
                // The suffix follows "GamePad-" (8 characters) or "StreamingGamePad-" (17), so
                // "GamePad-3" gives slot 3. If the suffix does not parse, the slot stays -1 and
                // the properties are left as reported.
                if(specialType != HatPart.None && Int32.TryParse(Product.Substring(specialType == HatPart.GamePad ? 8 : 17), out steamControllerID)) { // parse ID value
                    _slotIndex = steamControllerID;
                    
                    _controllerKind = specialType;

                    // Set the emuluated identifiers to the Steam Controller
                    if(_properties.ContainsKey("Product")) _properties.Remove("Product");
                    _properties.Add("Product", "Steam Controller " + steamControllerID);

                    if(_properties.ContainsKey("VendorID")) _properties.Remove("VendorID");
                    _properties.Add("VendorID", (long)0x28de);

                    if(_properties.ContainsKey("ProductID")) _properties.Remove("ProductID");
                    _properties.Add("ProductID", (long)0x11fc);

                    if(_properties.ContainsKey("Manufacturer")) _properties.Remove("Manufacturer");
                    _properties.Add("Manufacturer", "Valve Corporation");
                }
            }

            // Create instance GUID from all available device info to ensure consistency
            _productGuid = MiscTools.CreateHIDProductGuid(VendorId, ProductId);
            string manufacturer = Manufacturer ?? string.Empty;
            string product = Product ?? string.Empty;
            string serialNumber = SerialNumber ?? string.Empty;
            string transport = Transport ?? string.Empty;
            // The fields are concatenated without separators, and missing strings are treated as
            // empty. Including logicalDeviceIndex keeps two identical devices without serial
            // numbers apart. For example, index 0 and index 1 give different hashes.
            _deviceGuid = MiscTools.CreateGuidHashSHA1(manufacturer + product + VendorId + ProductId + serialNumber + VersionNumber.ToString() + transport + logicalDeviceIndex);
        }

        public HatPart ControllerKind {
            get { return _controllerKind; }
        }

        public int SlotIndex {
            get { return _slotIndex; }
        }

        public DeviceMode Mode {
            get {
                return _mode;
            }
            // A mode change is refused while the device is started or open, because Start and
            // Stop choose the queue or reader from the current mode. A change in between would
            // stop the wrong one.
            set {
                if(_mode == value) return;
                if(_isStarted || _isOpen) {
                    Logger.LogWarning("Mode cannot be changed while device is open!");
                    return;
                }
                _mode = value;
            }
        }

        public int ElementCount {
            get { return _elementCount; }
        }

        public int LogicalIndex {
            get { return _logicalIndex; }
        }

        /// <summary>
        /// This reads the value reported in the device properties. A missing or non-positive value
        /// falls back to 512, while a reported 64 is returned as 64.
        /// </summary>
        public int MaxInputReportSize {
            get {
                int value = (int)CollectionTools.GetDictionaryValueSafe<long>(_properties, "MaxInputReportSize");
                return value > 0 ? value : 512;
            }
        }
        
        public int MaxOutputReportSize {
            get { 
                int value = (int)CollectionTools.GetDictionaryValueSafe<long>(_properties, "MaxOutputReportSize");
                return value > 0 ? value : 512;
            }
        }

        public int MaxFeatureReportSize {
            get {
                int value = (int)CollectionTools.GetDictionaryValueSafe<long>(_properties, "MaxFeatureReportSize");
                return value > 0 ? value : 512;
            }
        }

        public List<HidElement> Elements {
            get { return _elements ; }
        }

        /// <summary>
        /// Gets a value indicating whether this device has elements.
        /// This will be <c>false</c> if no elements were able to be parsed.
        /// </summary>
        public bool HasElements {
            get {
                if(isDisposed) return false;
                return (_elements != null && _elements.Count > 0);
            }
        }

        /// <summary>
        /// This reads the element's current value straight from the device. The native status code
        /// is ignored. A null element or any exception gives 0, so a real value of 0 cannot be told
        /// apart from a failure.
        /// </summary>
        public int GetElementValue(HidElement element) {
            if(element == null) return default(int);

            try {
                IntPtr valueRef;
                HidNative.IOHIDDeviceGetValue(_deviceRef, element.ElementRef, out valueRef);
                return (int)HidNative.IOHIDValueGetIntegerValue(valueRef);
            } catch {
                // ignore;
            }
            return 0;
        }

        public void SetPendingElements(List<HidElement> value) {
            _pendingElements = value;
        }

        /// <summary>
        /// This does nothing unless async updates are on and a value queue exists. It is also
        /// called from OpenValueQueue, so pending elements set before Start are applied when the
        /// queue opens.
        /// </summary>
        public void PublishPendingElements() {
            if(!HidJoystickManager.AsyncUpdates) return;
            if(_valueQueue == null) return;
            if(_pendingElements != null) {
                _valueQueue.AddElements(_pendingElements);
            } else {
                _valueQueue.AddElements(Elements, true);
            }
        }

        /// <summary>
        /// drv must not be null, because its controller extension is created immediately. The
        /// driver later receives Update calls and raw input reports.
        /// </summary>
        public void SetDriver(Rewired.HID.HidOutputReportHandler rpt, Rewired.HID.Drivers.HIDDeviceDriver drv) {
            _outputReportHandler = rpt;
            _driver = drv;
            _controllerExtension = drv.CreateControllerExtension();
        }

        /// <summary>
        /// Reads a report from the device into the buffer.
        /// Opens the device for the duration of the call if it is not open.
        /// </summary>
        /// <returns>The number of bytes read, or 0 on failure.</returns>
        /// <param name="rpt">The report type.</param>
        public int GetReport(HidDeviceInfo.ConnectionState rpt, int reportId, IntPtr buffer, int bufferLength) {
            // A null buffer returns 0 at once, without opening the device.
            if(buffer == IntPtr.Zero) return 0;

            bool closeAfter = false;
            // If the device is closed, it is opened only for this call. The finally block closes
            // it again on every exit path, including exceptions.
            if(!_isOpen) {
                if(OpenDevice()) {
                    closeAfter = true;
                } else {
                    return 0;
                }
            }

            // length goes in as the buffer capacity and comes back from the native call as the
            // number of bytes actually read. That count is returned only when the status is 0.
            CFIndex length = (CFIndex)bufferLength;
            try {
                int result = HidNative.IOHIDDeviceGetReport(_deviceRef, rpt, (CFIndex)reportId, buffer, ref length);
                return result == 0 ? (int)length : 0;
            } catch {
                // ignore
            } finally {
                if(closeAfter) CloseDevice();
            }
            return 0;
        }

        public void Update() {
            Update(Rewired.ReInput.currentUpdateLoop);
        }

        /// <summary>
        /// Subscribing uses a lock-free loop. It builds the combined delegate from a snapshot and
        /// swaps it in only if the field still holds that snapshot, and otherwise retries with the
        /// newer value, so concurrent adds or removes are not lost.
        /// </summary>
        public event Action<HidValueQueue> ElementValueChanged {
            add {
                Action<HidValueQueue> current = _elementValueChanged;
                Action<HidValueQueue> comparand;
                do {
                    comparand = current;
                    Action<HidValueQueue> value2 = (Action<HidValueQueue>)Delegate.Combine(comparand, value);
                    current = Interlocked.CompareExchange(ref _elementValueChanged, value2, comparand);
                }
                while(current != comparand);
            }
            remove {
                Action<HidValueQueue> current = _elementValueChanged;
                Action<HidValueQueue> comparand;
                do {
                    comparand = current;
                    Action<HidValueQueue> value2 = (Action<HidValueQueue>)Delegate.Remove(comparand, value);
                    current = Interlocked.CompareExchange(ref _elementValueChanged, value2, comparand);
                }
                while(current != comparand);
            }
        }

        public event Action InputReported {
            add {
                Action current = _inputReported;
                Action comparand;
                do {
                    comparand = current;
                    Action value2 = (Action)Delegate.Combine(comparand, value);
                    current = Interlocked.CompareExchange(ref _inputReported, value2, comparand);
                }
                while(current != comparand);
            }
            remove {
                Action current = _inputReported;
                Action comparand;
                do {
                    comparand = current;
                    Action value2 = (Action)Delegate.Remove(comparand, value);
                    current = Interlocked.CompareExchange(ref _inputReported, value2, comparand);
                }
                while(current != comparand);
            }
        }

        /// <summary>
        /// The driver is updated first. Then the input reader, if one exists, has Initialize called
        /// on every update.
        /// </summary>
        public void Update(Rewired.UpdateLoopType loopType) {
            if(_driver != null) _driver.Update(loopType);
            if(_inputReader != null) _inputReader.Initialize();
        }

        public void ClearWasTrueThisFrame() {
        }

        /// <summary>
        /// The order is: open the device, start the mode-specific receiver, then set _isStarted.
        /// OpenValueQueue and StartInputReader both return early if _isStarted is already true,
        /// which is why the flag is set last.
        /// </summary>
        public void Start() {
            if(_isStarted) return;

            // The seize choice is computed here, but the OpenDevice overload does not pass it on
            // to the native open.
            uint holdClaimed = _seizeDevice ? 1u : 0u;

            if(!OpenDevice(holdClaimed)) {
                Logger.LogError("Error opening HID device! This device will not function.");
                return;
            }

            // The mode is fixed at this point, because the Mode setter refuses changes while
            // started or open. Stop will then pick the same branch.
            switch(_mode) {
                case DeviceMode.Normal:
                    OpenValueQueue();
                    break;
                case DeviceMode.Raw:
                    StartInputReader();
                    break;
            }

            _isStarted = true;
        }

        /// <summary>
        /// This is the reverse of Start. The queue or reader stops before the device closes, and
        /// the mode chosen at start decides which of them is stopped.
        /// </summary>
        public void Stop() {
            if(!_isStarted) return;

            switch(_mode) {
                case DeviceMode.Normal:
                    CloseValueQueue();
                    break;
                case DeviceMode.Raw:
                    StopInputReader();
                    break;
            }

            CloseDevice();

            _isStarted = false;
        }

        /// <summary>
        /// Initializes the device properties dictionary and its elements.
        /// 
        /// Performs no read or write operations.
        /// </summary>
        /// <returns>Returns <c>true</c> if initialization was successful, <c>false</c> otherwise.</returns>
        bool InitializeProperties()  {
            // This runs only from the constructor. A false result there turns into an exception,
            // so Create returns null.
            bool result = false;
            try {
                _properties = new Dictionary<string, object>();
                HidDeviceReader.AddDeviceProperties(_deviceRef, _properties);

                Int32 numElements;
                // Passing a null matching dictionary asks for every element of the device.
                IntPtr elementsArrayRef = HidNative.IOHIDDeviceCopyMatchingElements(_deviceRef, IntPtr.Zero, 0);
                if(elementsArrayRef == IntPtr.Zero) throw new Exception("Error creating all device elements array!");
                // The result is checked to be a CFArray before any array calls are made on it.
                if((int)CoreFoundationNative.CFGetTypeID(elementsArrayRef) != IoHidElementTypeIds.GetArrayTypeID()) throw new Exception("Error creating all device elements array!");
                numElements = (int)CoreFoundationNative.CFArrayGetCount(elementsArrayRef);
                IntPtr[] elementsRefsArray = new IntPtr[numElements];

                Int32 i = 0;
                // The element refs are copied into a managed array before the CFArray is released,
                // so later code works from the copy.
                while(i < numElements) {
                    elementsRefsArray[i] = CoreFoundationNative.CFArrayGetValueAtIndex(elementsArrayRef, (CFIndex)i);
                    i++;
                }
                CoreFoundationNative.CFRelease(elementsArrayRef);

                // A null list is treated as a failure, which makes the whole device fail to
                // initialize.
                List<object> elementList = HidDeviceReader.CollectElements(elementsRefsArray, true);
                if(elementList == null) throw new Exception("No elements found in device.");

                _elements = HidElement.CreateChildElements(elementList);
                _elementCount = _elements.Count;

                // These use the indexer and direct casts instead of the safe lookup. A missing key
                // or a non-long value throws and is logged by the catch, and the method then
                // returns false.
                ushort usagePage = (ushort)(long)_properties["PrimaryUsagePage"];
                ushort usage =  (ushort)(long)_properties["PrimaryUsage"];
                _usage = new HidUsage(usagePage, usage);

                // The cookie map is rebuilt from scratch each time, so it always matches the
                // element tree just created.
                _elementsByCookie = new Dictionary<UInt32, HidElement>();
                AddElementsByCookie(_elements);

                result = true;
            } catch(Exception e) {
                string errorStr = "An exception was thrown while trying to communicate with HID devices.\n";
                errorStr += "If this is a Mac App Store application, you must request the correct entitlements to allow the application to communicate with HID devices. See Troubleshooting in the documentation for more information.\n\n";
                errorStr += e.ToString();
                Logger.LogError(errorStr);
            }
            return result;
        }

        /// <summary>
        /// This walks the tree depth-first. If two elements share a cookie, the one visited later
        /// replaces the earlier entry.
        /// </summary>
        void AddElementsByCookie(List<HidElement> elements) {
            List<HidElement> subElements;
            for(int i = 0; i < elements.Count; i++) {
                HidElement element = elements[i];
                _elementsByCookie[element.Cookie] = element;

                subElements = element.Children;
                if(subElements != null) AddElementsByCookie(subElements);
            }
        }
    
        /// <summary>
        /// It is used only in Normal mode and only when async updates are on. Otherwise no queue is
        /// created, and element values are read through GetElementValue.
        /// </summary>
        void OpenValueQueue() {
            if(_isStarted) return;
            if(!HidJoystickManager.AsyncUpdates) return;
            // 10 is the depth passed to the queue.
            _valueQueue = CreateValueQueue(10u);
            if(_valueQueue == null) {
                // If the queue cannot be created, the device is closed again. Start still marks
                // the device as started afterward.
                CloseDevice();
                return;
            }
            // The callback and the elements are set before the queue is scheduled on the current
            // run loop.
            _valueQueue.SetValueCallback(OnElementValueChanged);
            PublishPendingElements();
            _valueQueue.ScheduleOnCurrentRunLoop();
        }

        void CloseValueQueue() {
            if(!_isStarted) return;
            if(!HidJoystickManager.AsyncUpdates) return;
            if(_valueQueue == null) return;
            _valueQueue.Dispose();
            _valueQueue = null;
        }

        /// <summary>
        /// Creates and starts the raw input report reader and subscribes
        /// to the input reports it receives.
        /// </summary>
        void StartInputReader() {
            // The reader is created only once, sized by MaxInputReportSize. A failure to create or
            // start it returns silently, leaving the device open with no receiver.
            if(_isStarted) return;

            if(_inputReader == null) {
                try {
                    _inputReader = new HidDeviceInputReader(_deviceRef, MaxInputReportSize);
                } catch {
                    return;
                }
            }

            try {
                _inputReader.Start();
            } catch {
                return;
            }

            // The handler is attached only after Start succeeds, so a failed start leaves no
            // subscription behind.
            _inputReader.InputReportReceived += OnInputReport;
            _isStarted = true;
        }

        /// <summary>
        /// Stops the raw input report reader and releases it.
        /// </summary>
        void StopInputReader() {
            if(!_isStarted) return;

            // The field is copied to a local so the steps below all act on the same reader
            // instance.
            HidDeviceInputReader runLoop = _inputReader;
            if(runLoop == null) return;

            try {
                runLoop.Stop();
            } catch {}
            
            // The handler is detached before disposal, so a disposed reader keeps no reference to
            // this device.
            runLoop.InputReportReceived -= OnInputReport;
            
            try {
                runLoop.Dispose();
            } catch {}

            // The field is cleared, so the next StartInputReader builds a new reader.
            _inputReader = null;
            _isStarted = false;
        }

        public Rewired.HID.DeviceConnectionType ConnectionType {
            get { return _connectionType; }
        }

        /// <summary>
        /// Sets an output report on the device.
        /// Opens the device for the duration of the call if it is not open.
        /// </summary>
        /// <returns><c>true</c>, if device output report was set, <c>false</c> otherwise.</returns>
        /// <param name="rpt">The output report.</param>
        public bool WriteOutputReport(Rewired.HID.OutputReport rpt) {
            // Writing needs Raw mode. The device is opened only for this call when it is not
            // already open, and a failed open returns false.
            if(_mode != DeviceMode.Raw) {
                Logger.LogWarning("Cannot write output report in the current device mode.");
                return false;
            }
            bool closeAfter = false;
            if(!_isOpen) {
                if(OpenDevice()) closeAfter = true;
            }
            if(!_isOpen) return false;

            bool result = SetOutputReport(ref rpt);
            if(closeAfter) CloseDevice();
            return result;
        }

        bool SetOutputReport(ref Rewired.HID.OutputReport rpt) {
            if(!rpt.IsValid) return false;
            if(_mode != DeviceMode.Raw) return false;
            if(!_isOpen) return false;

            // The first buffer byte is read as the report ID.
            byte reportId = Marshal.ReadByte(rpt.buffer, 0);
            IntPtr buffer;
            int length;
            // A report ID of 0 means the device uses unnumbered reports, so that byte is not sent.
            // For example, a 65-byte report whose first byte is 0 sends 64 bytes starting at
            // offset 1. A report ID of 5 sends all 65 bytes.
            if(reportId == 0) {
                buffer = NativeTools.OffsetIntPtr(rpt.buffer, 1);
                length = rpt.reportLength - 1;
            } else {
                buffer = rpt.buffer;
                length = rpt.reportLength;
            }

            try {
                // A native status of 0 counts as success. Any other status or an exception gives
                // false.
                int result = HidNative.IOHIDDeviceSetReport(_deviceRef, HidDeviceInfo.ConnectionState.Output, (CFIndex)(int)reportId, buffer, (CFIndex)length);
                return result == 0;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// The comparison ignores case. Both Bluetooth transport names map to Bluetooth, and any
        /// other string maps to Unknown.
        /// </summary>
        void DetermineConnectionType() {
            string transport = Transport;
            if(transport.Equals("USB", StringComparison.OrdinalIgnoreCase)) {
                _connectionType = Rewired.HID.DeviceConnectionType.USB;
            } else if(transport.Equals("Bluetooth", StringComparison.OrdinalIgnoreCase) || transport.Equals("BluetoothLowEnergy", StringComparison.OrdinalIgnoreCase)) {
                _connectionType = Rewired.HID.DeviceConnectionType.Bluetooth;
            } else {
                _connectionType = Rewired.HID.DeviceConnectionType.Unknown;
            }
        }

        bool OpenDevice() {
            return OpenDevice(0u);
        }

        /// <summary>
        /// The options value, including the seize flag passed by Start, is not forwarded. The
        /// device is always opened with 0.
        /// </summary>
        bool OpenDevice(uint options) {
            // An already open device returns true without a second native open. This lets
            // GetReport and WriteOutputReport use the same check to decide whether they must close
            // afterward.
            if(_isOpen) return true;
            bool result;
            try {
                int ret = HidNative.IOHIDDeviceOpen(_deviceRef, 0u);
                if(ret == 0) {
                    _isOpen = true;
                    result = true;
                } else {
                    result = false;
                }
            } catch {
                result = false;
            }
            return result;
        }

        void CloseDevice() {
            if(!_isOpen) return;
            try {
                // The close happens only if the ref still has the IOHIDDevice type ID. _isOpen is
                // cleared even when the close throws, so the next open is attempted from scratch.
                if((int)HidNative.IOHIDDeviceGetTypeID() == (int)CoreFoundationNative.CFGetTypeID(_deviceRef)) {
                    HidNative.IOHIDDeviceClose(_deviceRef, 0u);
                }
            } catch {}
            _isOpen = false;
        }

        HidValueQueue CreateValueQueue(uint depth) {
            return HidValueQueue.Create(_deviceRef, depth);
        }

        /// <summary>
        /// Gets the product name.
        /// </summary>
        /// <value>The product name.</value>
        public string Product {
            // Every identity property reads the dictionary filled at construction, including any
            // values the special case substituted. A missing string comes back as whatever the
            // sanitizer returns for null.
            get {
                string value = CollectionTools.GetDictionaryValueSafe<string>(_properties, "Product");
                return StringTools.SanitizeDeviceString(value);
            }
        }

        /// <summary>
        /// Gets the manufacturer.
        /// </summary>
        /// <value>The manufacturer.</value>
        public string Manufacturer {
            get { return StringTools.SanitizeDeviceString(CollectionTools.GetDictionaryValueSafe<string>(_properties, "Manufacturer")); }
        }

        /// <summary>
        /// Gets the vendor identifier.
        /// </summary>
        /// <value>The vendor identifier.</value>
        public int VendorId {
            // A missing numeric property reads as 0 through the safe lookup. The special case
            // depends on this, since it tests LocationId against 0.
            get { return (int)CollectionTools.GetDictionaryValueSafe<long>(_properties, "VendorID"); }
        }

        /// <summary>
        /// Gets the product identifier.
        /// </summary>
        /// <value>The product identifier.</value>
        public int ProductId {
            get { return (int)CollectionTools.GetDictionaryValueSafe<long>(_properties, "ProductID"); }
        }

        /// <summary>
        /// Gets the location identifier.
        /// </summary>
        /// <value>The location identifier.</value>
        public long LocationId {
            get { return CollectionTools.GetDictionaryValueSafe<long>(_properties, "LocationID"); }
        }

        /// <summary>
        /// Gets the device GUID.
        /// </summary>
        /// <value>The device GUID.</value>
        public Guid DeviceGuid {
            get { return _deviceGuid; }
        }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber {
            get { return StringTools.SanitizeDeviceString(CollectionTools.GetDictionaryValueSafe<string>(_properties, "SerialNumber")); }
        }

        /// <summary>
        /// Gets the transport.
        /// </summary>
        /// <value>The transport.</value>
        public string Transport {
            get { return StringTools.SanitizeDeviceString(CollectionTools.GetDictionaryValueSafe<string>(_properties, "Transport")); }
        }

        public long VersionNumber {
            get { return CollectionTools.GetDictionaryValueSafe<long>(_properties, "VersionNumber"); }
        }

        public ushort PrimaryUsagePage {
            get { return (ushort)CollectionTools.GetDictionaryValueSafe<long>(_properties, "PrimaryUsagePage"); }
        }

        public ushort PrimaryUsage {
            get { return (ushort)CollectionTools.GetDictionaryValueSafe<long>(_properties, "PrimaryUsage"); }
        }

        public Rewired.HID.Drivers.HIDDeviceDriver Driver {
            get {
                return _driver;
            }
        }

        public Rewired.Controller.Extension ControllerExtension {
            get {
                return _controllerExtension;
            }
        }

        public uint IoService {
            get { return _deviceService; }
        }

        /// <summary>
        /// This forwards the queue itself to subscribers, so they can drain its values.
        /// </summary>
        void OnElementValueChanged(HidValueQueue queue) {
            if(_elementValueChanged != null) _elementValueChanged(queue);
        }

        /// <summary>
        /// The driver parses each raw report before subscribers are notified, so an InputReported
        /// handler sees state that is already parsed. The report ID argument is not used here.
        /// </summary>
        void OnInputReport(uint reportId, IntPtr buffer, int reportSize, double ts) {
            if(_driver != null) _driver.ParseInputReport(buffer, reportSize, ts);
            if(_inputReported != null) _inputReported();
        }

        /// <summary>
        /// The sort key is location ID, then logical index, then kind, then slot. For example,
        /// locations 5 and 9 order by location alone. Two devices of one kind with location 0 and
        /// logical index 0 whose slots are 2 and -1 put slot 2 first. The result is 0 whenever
        /// both kinds are None.
        /// </summary>
        public static int Compare(HidDevice a, HidDevice b) {
            if(a.LocationId > b.LocationId) return 1;
            if(a.LocationId < b.LocationId) return -1;
            if(a.LogicalIndex > b.LogicalIndex) return 1;
            if(a.LogicalIndex < b.LogicalIndex) return -1;
            // From here on, both devices share location and logical index. Of two kinds, the
            // higher sorts first, so a Steam pad comes before a device of kind None.
            if(a.ControllerKind != b.ControllerKind) return ((int)b.ControllerKind).CompareTo((int)a.ControllerKind);
            if(a.ControllerKind == HatPart.None) return 0;
            if(a.SlotIndex >= 0 && b.SlotIndex < 0) return -1;
            if(a.SlotIndex < 0 && b.SlotIndex >= 0) return 1;
            return a.SlotIndex.CompareTo(b.SlotIndex);
        }

        /// <summary>
        /// The finalizer path only marks the object as disposed and touches no other objects.
        /// </summary>
        ~HidDevice() {
            Dispose(false);
        }

        /// <summary>
        /// GC.SuppressFinalize runs after full cleanup, so the finalizer never runs a second pass.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void IDisposable.Dispose() {
            Dispose();
        }

        /// <summary>
        /// Driver and output handler are disposed before Stop, then native refs are released. Only
        /// the finalizer path skips managed cleanup. A second call does nothing.
        /// </summary>
        void Dispose(bool disposing) {
            if(isDisposed) return;
            if(disposing) {
                if(_driver != null) {
                    _driver.Dispose();
                }
                if(_outputReportHandler != null) {
                    _outputReportHandler.Dispose();
                }
                // Stop runs before the device ref is released, because CloseValueQueue,
                // StopInputReader and CloseDevice all still need a valid _deviceRef.
                Stop();
                if(_deviceRef != IntPtr.Zero) {
                    CoreFoundationNative.CFRelease(_deviceRef);
                    _deviceRef = IntPtr.Zero;
                }
                // The service is released only if the constructor's retain call completed. It is
                // then zeroed so it cannot be released twice.
                if(_deviceService != 0 && _isIOObjectRetained) {
                    IOKitNative.IOObjectRelease(_deviceService);
                    _deviceService = 0;
                }
                if(_nativeRef != IntPtr.Zero) {
                    CoreFoundationNative.CFRelease(_nativeRef);
                    _nativeRef = IntPtr.Zero;
                }
                // After this, the property getters read from a null dictionary, and HasElements
                // reports false because of the flag.
                _properties = null;
            }
            isDisposed = true;
        }
    }
