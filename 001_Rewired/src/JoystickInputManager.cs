/*
 * Bridges a device input source to the controller layer for joystick-type devices. Each frame it
 * polls the source, rebuilds a list of JoystickEntry wrappers when devices appear or vanish, and
 * serves their axis and button values through a cached update delegate. Each entry reads raw axes,
 * buttons and hats from its joystick through a hardware map returned by a callback. On a rebuild,
 * ids are carried over first from the previous list and then from a JoystickRegistry that outlives
 * every rebuild, so a reconnected device can keep its ids; only entries matching neither get new
 * ids. Device events from the source only set a flag, and the rebuild itself happens inside the
 * next Update, after Initialize has created the registry and the first list.
 */
#pragma warning disable 0219
#pragma warning disable 0618
#pragma warning disable 0649

using System;
using System.Collections.Generic;
using Rewired;
using Rewired.Data;
using Rewired.Data.Mapping;
using Rewired.Interfaces;
using Rewired.Utils;

internal class JoystickInputManager : PlatformInputManager
{
    private const InputSource LinuxInputSource = InputSource.Linux;
    private const InputPlatform LinuxPlatform = InputPlatform.Linux;

    /// <summary>
    /// Created in the constructor and disposed in OnDestroy; every use in this class is
    /// null-checked except GetSystemJoysticks.
    /// </summary>
    private IInputSource _source;
    /// <summary>
    /// Rebuilt as a fresh list on every refresh, so the old list can be compared against the new
    /// one for id carry-over and connect or disconnect events. After AssignIds it is sorted by
    /// inputManagerId.
    /// </summary>
    private List<JoystickEntry> _joysticks;
    /// <summary>
    /// Equals the entry count of _joysticks, because RefreshJoysticks adds only non-null entries
    /// and counts each one it adds.
    /// </summary>
    private int _controllerCount;
    /// <summary>
    /// Created only in Initialize when joysticks are handled, and kept for the whole lifetime, so
    /// it remembers devices that have since been unplugged.
    /// </summary>
    private JoystickRegistry _registry;
    /// <summary>
    /// Set by device change notifications and cleared by RefreshJoysticksIfChanged, so several
    /// notifications within one frame cause at most one rebuild.
    /// </summary>
    private bool _callUpdateOnSource;
    /// <summary>
    /// Cached once so GetInputDataUpdateDelegate hands out the same delegate instance on every
    /// call.
    /// </summary>
    private Action<int, ControllerDataUpdater> _updateInputDataDelegate;
    private PlatformInputManager _instance;
    private readonly bool _handleJoysticks;
    private readonly bool _handleUnifiedMouse;
    private readonly bool _handleUnifiedKeyboard;
    private readonly Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> _getHardwareJoystickMap_InputManager;
    private readonly Func<int> _getNewJoystickId;

    public override PlatformInputManager primaryInputManager { get { return _instance; } }
    public override IInputSource inputSource { get { return _source; } }

    public override InputSource inputSourceType { get { return LinuxInputSource; } }

    /// <summary>
    /// Stores the callbacks and flags, then creates the device source and subscribes to its change
    /// event. If any step throws, OnDestroy releases whatever was already built before the
    /// exception is rethrown; that works because OnDestroy null-checks both _joysticks and _source.
    /// </summary>
    public JoystickInputManager(ConfigVars configVars, Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager, Func<int> getNewJoystickId, bool handleJoysticks, bool handleUnifiedMouse, bool handleUnifiedKeyboard, bool useCustomDrivers)
    {
        try
        {
            _getHardwareJoystickMap_InputManager = getHardwareJoystickMap_InputManager;
            _getNewJoystickId = getNewJoystickId;
            _handleJoysticks = handleJoysticks;
            _handleUnifiedMouse = handleUnifiedMouse;
            _handleUnifiedKeyboard = handleUnifiedKeyboard;
            _instance = this;

            _source = new DeviceInputSource(configVars.updateLoop, handleJoysticks, handleUnifiedMouse, handleUnifiedKeyboard, useCustomDrivers);
            _updateInputDataDelegate = UpdateControllerData;

            _source.DeviceChangedEvent += OnDeviceChanged;
        }
        catch (Exception)
        {
            OnDestroy();
            throw;
        }
    }

    /// <summary>
    /// Builds the registry before the first RefreshJoysticks, because AssignIds registers entries
    /// into it. When joysticks are not handled, no list or registry is built, and Update returns
    /// early for that case.
    /// </summary>
    public override void Initialize()
    {
        if (_handleJoysticks)
        {
            _registry = new JoystickRegistry();
            RefreshJoysticks();
        }
    }

    /// <summary>
    /// The order matters: the source updates first, then a pending rebuild runs, then the devices
    /// update, then every entry polls its values, and finally the frame is marked finished. When
    /// joysticks are not handled, only the source's own Update runs, and UpdateFinished is never
    /// called.
    /// </summary>
    public override void Update(UpdateLoopType updateLoop)
    {
        if (_source != null) _source.Update();
        if (!_handleJoysticks) return;
        if (_callUpdateOnSource) RefreshJoysticksIfChanged();
        if (_source != null) _source.UpdateDevices(updateLoop);
        UpdateJoysticks();
        if (_source != null) _source.UpdateFinished();
    }

    /// <summary>
    /// Lets every wrapped device release itself before the source is disposed. Null entries and
    /// entries without a joystick are skipped.
    /// </summary>
    public override void OnDestroy()
    {
        if (_joysticks != null)
        {
            int count = _joysticks.Count;
            for (int i = 0; i < count; i++)
            {
                if (_joysticks[i] == null) continue;
                var j = _joysticks[i].joystick;
                if (j != null)
                {
                    ((HidJoystickDevice)j).OnDestroy();
                }
            }
        }
        if (_source != null)
        {
            ((IDisposable)_source).Dispose();
        }
    }

    public override Action<int, ControllerDataUpdater> GetInputDataUpdateDelegate() { return _updateInputDataDelegate; }

    /// <summary>
    /// Finds the entry whose inputManagerId matches and copies its values into data; if no entry
    /// matches, data is left unchanged. FillData throws when the counts in data differ from the
    /// entry's counts.
    /// </summary>
    public override void UpdateControllerData(int inputManagerId, ControllerDataUpdater data)
    {
        if (!_handleJoysticks) return;
        for (int i = 0; i < _controllerCount; i++)
        {
            if (_joysticks[i].inputManagerId != inputManagerId) continue;
            _joysticks[i].FillData(data);
            return;
        }
    }

    /// <summary>
    /// Only raises a flag; the joystick list is rebuilt on the next Update rather than inside this
    /// notification. The system-connected event is raised even when joysticks are not handled.
    /// </summary>
    public override void SystemDeviceConnected()
    {
        if (_handleJoysticks)
        {
            _callUpdateOnSource = true;
        }

        if (_SystemDeviceConnectedEvent != null)
        {
            _SystemDeviceConnectedEvent();
        }
    }

    /// <summary>
    /// Like SystemDeviceConnected, it defers the rebuild to the next Update and only differs in
    /// which event it raises.
    /// </summary>
    public override void SystemDeviceDisconnected()
    {
        if (_handleJoysticks)
        {
            _callUpdateOnSource = true;
        }

        if (_SystemDeviceDisconnectedEvent != null)
        {
            _SystemDeviceDisconnectedEvent();
        }
    }

    /// <summary>
    /// Returns null whatever the unified mouse and keyboard flags are set to.
    /// </summary>
    public override IUnifiedMouseSource GetUnifiedMouseSource() { return null; }
    
    public override IUnifiedKeyboardSource GetUnifiedKeyboardSource() { return null; }

    private void RefreshJoysticks()
    {
        RefreshJoysticks(GetSystemJoysticks());
    }

    /// <summary>
    /// Wraps every non-null system joystick in a new entry, initializes its device, and resolves
    /// its hardware map and first values. After that it assigns ids, raises a controller info event
    /// for every entry, and raises change events. Entries are built fresh on each call, and state
    /// such as ids and last values moves across only through AssignIds.
    /// </summary>
    private void RefreshJoysticks(IList<Joystick> systemJoysticks)
    {
        List<JoystickEntry> previousJoysticks = _joysticks;
        int previousCount = _controllerCount;
        _joysticks = new List<JoystickEntry>();
        int systemCount = systemJoysticks.Count;
        int count = 0;

        for (int i = 0; i < systemCount; i++)
        {
            if (systemJoysticks[i] == null) continue;
            Joystick joystick = systemJoysticks[i];
            // The cast assumes the source returns HidJoystickDevice instances, and the same
            // assumption is made in OnDestroy and HaveJoysticksChanged.
            HidJoystickDevice device = (HidJoystickDevice)joystick;

            JoystickEntry entry = new JoystickEntry(_getHardwareJoystickMap_InputManager);
            entry.joystick = joystick;
            entry.deviceGuid = device.deviceGuid;
            entry.instanceName = device.productName;
            entry.productName = device.productName;
            entry.systemDeviceName = device.systemDeviceName;
            entry.pidVid = device.pidVid;
            entry.productId = device.productId;
            entry.productVersion = device.productVersion;
            entry.hardwareKind = device.controllerLayout;
            entry.sortOrder = joystick.sortOrder;
            entry.hardwareAxisCount = joystick.axisCount;
            entry.hardwareButtonCount = joystick.buttonCount;
            entry.hardwareHatCount = joystick.hatCount;
            entry.isBluetooth = device.isBluetooth;
            entry.supportsVibration = device.supportsVibration;
            entry.localVibrationMotorCount = device.vibrationMotorCount;
            entry.extension = device.extension;

            // The device is initialized before ConfigureFromHardware, because that method ends
            // with an Update that reads the joystick.
            device.Initialize();
            entry.ConfigureFromHardware();

            _joysticks.Add(entry);
            count++;
        }

        _controllerCount = count;
        // ConfigureFromHardware must already have sized the value arrays, because the matching in
        // AssignIds copies old values into them through CopyStateFrom.
        AssignIds(previousCount, count, previousJoysticks, _joysticks);

        for (int i = 0; i < count; i++)
        {
            // Raised for every current entry, including devices that were already connected, so
            // listeners get fresh info after each rebuild.
            if (_UpdateControllerInfoEvent == null) continue;
            _UpdateControllerInfoEvent(new UpdateControllerInfoEventArgs(_joysticks[i]));
        }

        // The first call reports entries missing from the new list as disconnected, and the second
        // reports new entries missing from the old list as connected, matched by deviceGuid.
        // Disconnects are always raised before connects. On the very first refresh the previous
        // list is null, so the first call does nothing and every entry is reported as connected.
        RaiseChangeEvents(previousJoysticks, _joysticks, false);
        RaiseChangeEvents(_joysticks, previousJoysticks, true);
    }

    private void UpdateJoysticks()
    {
        for (int i = 0; i < _controllerCount; i++)
        {
            JoystickEntry entry = _joysticks[i];
            if (entry == null) continue;
            entry.Update();
        }
    }

    private IList<Joystick> GetSystemJoysticks()
    {
        return _source.GetJoysticks<Joystick>();
    }

    /// <summary>
    /// Sorting by sortOrder first means that entries which match nothing are handed the lowest free
    /// ids in sortOrder order. Matching runs from most to least specific: previous list by
    /// instance, previous list by persistent key, registry by instance, registry by persistent key.
    /// Each pass skips entries that already hold an id, so an earlier match always wins. The list
    /// ends sorted by inputManagerId.
    /// </summary>
    private void AssignIds(int previousCount, int count, List<JoystickEntry> previousJoysticks, List<JoystickEntry> joysticks)
    {
        if (count > 0)
        {
            joysticks.Sort(JoystickEntry.CompareBySortOrder);
        }

        if (previousCount > 0 && count > 0)
        {
            MatchFromPrevious(count, joysticks, previousCount, previousJoysticks, JoystickRegistry.MatchMode.InstanceGuid);
            MatchFromPrevious(count, joysticks, previousCount, previousJoysticks, JoystickRegistry.MatchMode.PersistentGuid);
        }

        MatchFromRegistry(count, joysticks, JoystickRegistry.MatchMode.InstanceGuid);
        MatchFromRegistry(count, joysticks, JoystickRegistry.MatchMode.PersistentGuid);

        for (int i = 0; i < count; i++)
        {
            JoystickEntry entry = joysticks[i];
            if (entry == null || entry.inputManagerId >= 0) continue;
            // New entries start with inputManagerId -1, so unassigned entries never block id 0.
            entry.inputManagerId = GetFreeInputManagerId(joysticks);
            entry.rewiredId = _getNewJoystickId();
            // Recording fresh entries in the registry lets them be recognized after a later unplug
            // and replug.
            _registry.Register(entry);
        }

        joysticks.Sort(JoystickEntry.CompareByInputManagerId);
    }

    private bool IsInputManagerIdAvailable(List<JoystickEntry> joysticks, int inputManagerId)
    {
        int count = joysticks.Count;
        for (int i = 0; i < count; i++)
        {
            if (joysticks[i] == null) continue;
            if (joysticks[i].inputManagerId == inputManagerId) return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the lowest non-negative id that no entry holds. For example, held ids 0, 1 and 3
    /// give 2, and an empty list gives 0. The whole list is rescanned for each candidate, so the
    /// cost grows with the number of entries times the chosen id.
    /// </summary>
    private int GetFreeInputManagerId(List<JoystickEntry> joysticks)
    {
        int id = 0;
        while (true)
        {
            bool used = false;
            int count = joysticks.Count;
            for (int i = 0; i < count; i++)
            {
                if (joysticks[i] == null) continue;
                if (joysticks[i].inputManagerId != id) continue;
                used = true;
                break;
            }
            if (!used) return id;
            id++;
        }
    }

    /// <summary>
    /// Used so that a rewiredId handed to one current entry is never handed to a second one during
    /// the same rebuild.
    /// </summary>
    private bool IsRewiredIdUsed(List<JoystickEntry> joysticks, int rewiredId)
    {
        if (joysticks == null) return false;
        for (int i = 0; i < joysticks.Count; i++)
        {
            if (joysticks[i].rewiredId == rewiredId) return true;
        }
        return false;
    }

    private void MatchFromPrevious(int count, List<JoystickEntry> joysticks, int previousCount, List<JoystickEntry> previousJoysticks, JoystickRegistry.MatchMode mode)
    {
        // A score of 2 means the same rewiredId or the same deviceGuid, and a score of 1 means the
        // same hardware hash; both also require equal hardware counts, except for a rewiredId
        // match. The InstanceGuid pass accepts only 2, while the PersistentGuid pass accepts
        // either.
        int requiredScore = mode == JoystickRegistry.MatchMode.InstanceGuid ? 2 : 1;
        for (int i = 0; i < count; i++)
        {
            JoystickEntry entry = joysticks[i];
            if (entry == null || entry.inputManagerId >= 0) continue;
            for (int j = 0; j < previousCount; j++)
            {
                JoystickEntry previous = previousJoysticks[j];
                // Skips a previous entry whose rewiredId already belongs to a current entry, so
                // two current entries cannot inherit the same previous device.
                if (previous == null || IsRewiredIdUsed(joysticks, previous.rewiredId)) continue;
                if (entry.GetMatchScore(previous) < requiredScore) continue;
                // Copies both ids and the last input values, so a matched device keeps its
                // identity and its state across the rebuild.
                entry.CopyStateFrom(previous);
                _registry.Register(entry);
                // The first match is kept; a later one would give this entry another device's ids.
                break;
            }
        }
    }

    /// <summary>
    /// Takes the first registry record that matches under the given mode, still holds an
    /// inputManagerId, and has a rewiredId no current entry owns. The loop leaves the enumeration
    /// with break before Register changes the record list.
    /// </summary>
    private void MatchFromRegistry(int count, List<JoystickEntry> joysticks, JoystickRegistry.MatchMode mode)
    {
        for (int i = 0; i < count; i++)
        {
            JoystickEntry entry = joysticks[i];
            if (entry == null || entry.inputManagerId >= 0) continue;

            JoystickRegistry.RegistryRecord match = null;
            foreach (JoystickRegistry.RegistryRecord record in _registry.EnumerateMatches(entry, mode))
            {
                if (IsRewiredIdUsed(joysticks, record.rewiredId)) continue;
                if (record.inputManagerId < 0) continue;
                match = record;
                break;
            }
            if (match == null) continue;

            int inputManagerId = match.inputManagerId;
            // The stored id may already belong to another current entry. In that case a free id is
            // chosen and written back to the record, so the record and the entry agree.
            if (!IsInputManagerIdAvailable(joysticks, inputManagerId))
            {
                inputManagerId = GetFreeInputManagerId(joysticks);
                match.inputManagerId = inputManagerId;
            }
            entry.inputManagerId = inputManagerId;
            entry.rewiredId = match.rewiredId;
            _registry.Register(entry);
        }
    }

    /// <summary>
    /// The flag is cleared even when nothing changed, so a notification that leaves the device set
    /// as it was does not trigger a rebuild on every later frame.
    /// </summary>
    private void RefreshJoysticksIfChanged()
    {
        IList<Joystick> systemJoysticks = GetSystemJoysticks();
        if (HaveJoysticksChanged(systemJoysticks))
        {
            RefreshJoysticks(systemJoysticks);
        }
        _callUpdateOnSource = false;
    }

    /// <summary>
    /// Compares only the sets of deviceGuids in both directions: any new guid or any missing guid
    /// counts as a change. The order of devices and any property other than the guid are ignored.
    /// </summary>
    private bool HaveJoysticksChanged(IList<Joystick> systemJoysticks)
    {
        int systemCount = systemJoysticks.Count;
        for (int i = 0; i < systemCount; i++)
        {
            if (systemJoysticks[i] != null && !IsDeviceKnown(((HidJoystickDevice)systemJoysticks[i]).deviceGuid)) return true;
        }
        int count = _joysticks.Count;
        for (int i = 0; i < count; i++)
        {
            if (_joysticks[i] == null) continue;
            if (!ContainsDevice(systemJoysticks, _joysticks[i].deviceGuid)) return true;
        }
        return false;
    }

    private bool IsDeviceKnown(Guid deviceGuid)
    {
        int count = _joysticks.Count;
        for (int i = 0; i < count; i++)
        {
            if (_joysticks[i] != null && _joysticks[i].deviceGuid == deviceGuid) return true;
        }
        return false;
    }

    private bool ContainsDevice(IList<Joystick> systemJoysticks, Guid deviceGuid)
    {
        int count = systemJoysticks.Count;
        for (int i = 0; i < count; i++)
        {
            if (systemJoysticks[i] != null && ((HidJoystickDevice)systemJoysticks[i]).deviceGuid == deviceGuid) return true;
        }
        return false;
    }

    /// <summary>
    /// Raises an event for every entry in joysticks whose deviceGuid does not appear in others;
    /// connected chooses which event is raised. If others is null, every entry is reported.
    /// </summary>
    private void RaiseChangeEvents(List<JoystickEntry> joysticks, List<JoystickEntry> others, bool connected)
    {
        if (joysticks == null) return;
        int count = joysticks.Count;
        int otherCount = others != null ? others.Count : 0;
        for (int i = 0; i < count; i++)
        {
            JoystickEntry entry = joysticks[i];
            if (entry == null) continue;
            bool found = false;
            if (others != null)
            {
                for (int j = 0; j < otherCount; j++)
                {
                    JoystickEntry other = others[j];
                    if (other == null || entry.deviceGuid != other.deviceGuid) continue;
                    found = true;
                    break;
                }
            }
            if (found) continue;
            RaiseDeviceEvent(joysticks[i], connected);
        }
    }

    private void RaiseDeviceEvent(JoystickEntry entry, bool connected)
    {
        if (connected)
        {
            if (_DeviceConnectedEvent != null) _DeviceConnectedEvent(entry.ToBridgedController());
        }
        else
        {
            if (_DeviceDisconnectedEvent != null) _DeviceDisconnectedEvent(entry.ToControllerDisconnectedEventArgs());
        }
    }

    /// <summary>
    /// Any device change from the source, whether it adds or removes a device, goes through
    /// SystemDeviceConnected, which sets the flag again and raises the system-connected event.
    /// </summary>
    private void OnDeviceChanged()
    {
        if (_handleJoysticks)
        {
            _callUpdateOnSource = true;
        }
        SystemDeviceConnected();
    }

    /// <summary>
    /// Wraps one joystick: it keeps its identity and hardware counts, resolves a hardware map, and
    /// holds the latest axis and button values that FillData copies out. It also serves as the
    /// source joystick linked from the BridgedController it creates.
    /// </summary>
    private class JoystickEntry : IInputManagerJoystickPublic
    {
        private const AxisDirection VerticalHatAxis = AxisDirection.Vertical;
        private const AxisDirection HorizontalHatAxis = AxisDirection.Horizontal;

        private int _rewiredId;
        private int _inputManagerId;

        public Guid controllerTypeGuid;
        public string controllerName;

        // Must be init'd from source list
        public Joystick joystick;
        public ControllerLayout hardwareKind;
        public string instanceName;
        public string productName;
        public string systemDeviceName;
        public int productId;
        public int productVersion;
        public Guid deviceGuid;
        public PidVid pidVid;
        /// <summary>
        /// A SHA1-based guid built from systemDeviceName and the product guid. It stays the same
        /// for any device with the same name and product guid, which makes it the key for
        /// PersistentGuid matching.
        /// </summary>
        public Guid hardwareHashGuid;
        public int sortOrder;
        /// <summary>
        /// These are the map's counts, which can differ from the raw hardware counts below; they
        /// size the value arrays and FillData checks them.
        /// </summary>
        public int axisCount;
        public int buttonCount;
        public int hardwareAxisCount;
        public int hardwareButtonCount;
        public int hardwareHatCount;
        public bool isBluetooth;
        public bool supportsVibration;
        public int localVibrationMotorCount;

        // Input data
        private float[] _axisValues;
        private bool[] _buttonValues;

        // Other
        private HardwareJoystickMap_InputManager _map;
        private readonly Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> _getHardwareJoystickMap_InputManager;
        private bool _isUnknownController;
        /// <summary>
        /// Latches to true once the joystick reports input, and is copied across rebuilds by
        /// CopyStateFrom.
        /// </summary>
        private bool _hasReceivedInput;
        private Controller.Extension _extension;

        public int rewiredId
        {
            get { return _rewiredId; }
            set { _rewiredId = value; }
        }

        public int inputManagerId
        {
            get { return _inputManagerId; }
            set { _inputManagerId = value; }
        }

        /// <summary>
        /// Falls back to productName when the resolved controllerName is the literal "Unknown
        /// Controller".
        /// </summary>
        public string name
        {
            get
            {
                if (controllerName == "Unknown Controller") return productName;
                return controllerName;
            }
        }

        /// <summary>
        /// Null until an inputManagerId has been assigned, because -1 marks an unassigned entry.
        /// </summary>
        public long? systemId
        {
            get
            {
                if (_inputManagerId < 0) return null;
                return _inputManagerId;
            }
        }

        public int unityId { get { return 0; } }

        public Guid instanceGuid { get { return deviceGuid; } }

        /// <summary>
        /// Returns deviceGuid, the same value as instanceGuid. Registry persistent matching uses
        /// hardwareHashGuid instead.
        /// </summary>
        public Guid persistentGuid { get { return instanceGuid; } }

        public Controller.Extension extension
        {
            get { return _extension; }
            set { _extension = value; }
        }

        #region Constructors

        /// <summary>
        /// Both ids start at -1, which every matching and assignment step treats as not yet
        /// assigned.
        /// </summary>
        public JoystickEntry(Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager)
        {
            _getHardwareJoystickMap_InputManager = getHardwareJoystickMap_InputManager;
            _inputManagerId = -1;
            _rewiredId = -1;
        }

        #endregion

        /// <summary>
        /// The hash must be computed before the map lookup and before any matching. Buttons are
        /// first counted as the hardware buttons plus eight per hat, so 12 buttons and 1 hat give
        /// 20. When a map is returned, LoadHardwareMap replaces both counts with the map's own. The
        /// arrays are then sized to the final counts, and one Update fills in initial values.
        /// </summary>
        public void ConfigureFromHardware()
        {
            hardwareHashGuid = MiscTools.CreateGuidHashSHA1(systemDeviceName + pidVid.ToProductGuid());
            axisCount = hardwareAxisCount;
            buttonCount = hardwareButtonCount + hardwareHatCount * 8;

            LoadHardwareMap();

            controllerTypeGuid = _map.hardwareMapIdentifier.guid;
            controllerName = _map.controllerName;
            // An empty type guid from the map marks the device as unknown, and
            // CreateUnknownControllerHats then builds synthetic hats for it.
            _isUnknownController = controllerTypeGuid == Guid.Empty;
            _axisValues = new float[axisCount];
            _buttonValues = new bool[buttonCount];

            Update();
        }

        /// <summary>
        /// Copies only the overlapping prefix of each value array. For example, 6 old axes into 4
        /// new ones copies axes 0 to 3. Both arrays must already exist, which holds because
        /// ConfigureFromHardware runs before matching.
        /// </summary>
        public void CopyStateFrom(JoystickEntry source)
        {
            if (source == null) return;
            _inputManagerId = source._inputManagerId;
            _rewiredId = source._rewiredId;
            for (int i = 0; i < MathTools.Min(_axisValues.Length, source._axisValues.Length); i++)
            {
                _axisValues[i] = source._axisValues[i];
            }
            for (int i = 0; i < MathTools.Min(_buttonValues.Length, source._buttonValues.Length); i++)
            {
                _buttonValues[i] = source._buttonValues[i];
            }
            _hasReceivedInput = source._hasReceivedInput;
        }

        /// <summary>
        /// Called once per frame by UpdateJoysticks and once during ConfigureFromHardware. The
        /// received-input flag is only ever set here, never cleared.
        /// </summary>
        public void Update()
        {
            PollAxes();
            PollButtons();

            if (!_hasReceivedInput && joystick.hasReceivedInput)
            {
                _hasReceivedInput = true;
            }
        }

        /// <summary>
        /// Updates an <see cref="ControllerDataUpdater"/> object with current hardware state.
        /// </summary>
        /// <param name="dataUpdater"><see cref="ControllerDataUpdater"/> object to fill with data.</param>
        public void FillData(ControllerDataUpdater dataUpdater)
        {
            if (axisCount != dataUpdater.axisCount) throw new Exception("This controller signature does not match the data object!");
            if (buttonCount != dataUpdater.buttonCount) throw new Exception("This controller signature does not match the data object!");
            for (int i = 0; i < axisCount; i++) dataUpdater.axisValues[i] = _axisValues[i];
            for (int i = 0; i < buttonCount; i++) dataUpdater.buttonValues[i] = _buttonValues[i];

            if (_hasReceivedInput)
            {
                dataUpdater.hasReceivedInput = true;
            }
        }

        /// <summary>
        /// An equal rewiredId wins outright, with a score of 2, even when the hardware counts
        /// differ. Otherwise all three counts must be equal; then the same deviceGuid scores 2, the
        /// same hardware hash scores 1, and anything else scores 0.
        /// </summary>
        public int GetMatchScore(JoystickEntry other)
        {
            if (other._rewiredId == _rewiredId) return 2;
            if (hardwareAxisCount != other.hardwareAxisCount) return 0;
            if (hardwareButtonCount != other.hardwareButtonCount) return 0;
            if (hardwareHatCount != other.hardwareHatCount) return 0;
            if (other.deviceGuid == deviceGuid) return 2;
            if (other.hardwareHashGuid == hardwareHashGuid) return 1;
            return 0;
        }

        private BridgedControllerHWInfo CreateControllerInfoObject()
        {
            var controllerInfo = new BridgedControllerHWInfo();
            FillControllerInfoObject(controllerInfo);
            return controllerInfo;
        }

        public BridgedController ToBridgedController()
        {
            var controllerInfo = new BridgedController();
            FillControllerInfoObject(controllerInfo);
            return controllerInfo;
        }

        public ControllerDisconnectedEventArgs ToControllerDisconnectedEventArgs()
        {
            return new ControllerDisconnectedEventArgs(_rewiredId);
        }

        #region Axis

        /// <summary>
        /// Only maps for the Linux platform are read. For any other platform the values keep what
        /// they held before. The cast goes through object because the map's declared type does not
        /// convert directly.
        /// </summary>
        private void PollAxes()
        {
            if (axisCount <= 0) return;
            var platform = _map.map.platform;
            if (platform == LinuxPlatform)
            {
                var linuxMap = (HardwareJoystickMap.Platform_Linux_Base)(object)_map.map;
                var axes = linuxMap.Axes_orig;
                if (axes == null) return;
                for (int i = 0; i < axes.Length; i++) ProcessAxis(axes[i], i);
            }
        }

        /// <summary>
        /// Throws when the map lists more axes than axisCount, since the value array was sized from
        /// that count.
        /// </summary>
        private void ProcessAxis(HardwareJoystickMap.Platform_Linux_Base.Axis axis, int index)
        {
            if (index >= axisCount) throw new Exception("Number of axes in hardware map does not match number of axes found in controller!");
            _axisValues[index] = GetAxisValue(axis);
        }

        #endregion

        #region Buttons

        private void PollButtons()
        {
            if (buttonCount <= 0) return;
            var platform = _map.map.platform;
            if (platform == LinuxPlatform)
            {
                var linuxMap = (HardwareJoystickMap.Platform_Linux_Base)(object)_map.map;
                var buttons = linuxMap.Buttons_orig;
                if (buttons == null) return;
                for (int i = 0; i < buttons.Length; i++) ProcessButton(buttons[i], i);
            }
        }

        private void ProcessButton(HardwareJoystickMap.Platform_Linux_Base.Button button, int index)
        {
            if (index >= buttonCount) throw new Exception("Number of buttons in hardware map does not match number of buttons found in controller!");
            _buttonValues[index] = GetButtonValue(button);
        }

        #endregion

        #region Rewired Internal
        /// <summary>
        /// Produces the value of one mapped axis from a raw axis, a button, or a hat. A source
        /// index outside the hardware range, or at or above the fixed per-type limit, yields 0 and
        /// does not throw. A button source gives +1 or -1 while pressed, depending on
        /// buttonAxisContribution. Any other source type yields 0.
        /// </summary>
        private float GetAxisValue(HardwareJoystickMap.Platform_Linux_Base.Axis axis)
        {
            if (axis.sourceType == HardwareElementSourceTypeWithHat.Axis)
            {
                int sourceAxis = axis.sourceAxis;
                if (sourceAxis < 0 || sourceAxis >= hardwareAxisCount) return 0.0f;
                if (sourceAxis < 56) return joystick.GetAxis(sourceAxis);
                return 0.0f;
            }
            if (axis.sourceType == HardwareElementSourceTypeWithHat.Button)
            {
                int sourceButton = axis.sourceButton;
                if (sourceButton < 0 || sourceButton >= hardwareButtonCount) return 0.0f;
                if (sourceButton >= 256) return 0.0f;
                bool pressed = joystick.GetButton(sourceButton);
                if (!pressed) return 0.0f;
                if (axis.buttonAxisContribution == Pole.Positive)
                {
                    return 1.0f;
                }
                else
                {
                    return -1.0f;
                }
            }
            if (axis.sourceType == HardwareElementSourceTypeWithHat.Hat)
            {
                int sourceHat = axis.sourceHat;
                if (sourceHat < 0 || sourceHat >= hardwareHatCount) return 0.0f;
                if (sourceHat >= 4) return 0.0f;
                int hatValue = joystick.GetHat(sourceHat);
                // A negative hat value is treated as released, so the axis reads 0.
                if (hatValue < 0) return 0.0f;
                float value;
                if (axis.sourceHatDirection == HorizontalHatAxis)
                {
                    value = GetHatAxisValue(hatValue, HorizontalHatAxis);
                }
                else
                {
                    value = GetHatAxisValue(hatValue, VerticalHatAxis);
                }
                // A Positive range drops negative readings and any other partial range drops
                // positive ones. The clipping happens before inversion, so an inverted
                // Positive-range hat axis reads 0 or -1.
                if (axis.sourceHatRange != AxisRange.Full)
                {
                    if (axis.sourceHatRange == AxisRange.Positive)
                    {
                        if (value < 0.0f) return 0.0f;
                    }
                    else
                    {
                        if (value > 0.0f) return 0.0f;
                    }
                }
                if (axis.invert)
                {
                    value *= -1.0f;
                }
                return value;
            }
            return 0.0f;
        }

        /// <summary>
        /// Reads one mapped button. For a button source, a pressed blocking button overrides
        /// everything else, and a multi-button mapping needs every required button pressed; an
        /// empty required list reads false.
        /// </summary>
        private bool GetButtonValue(HardwareJoystickMap.Platform_Linux_Base.Button button)
        {
            if (button.sourceType == HardwareElementSourceTypeWithHat.Button)
            {
                if (button.ignoreIfButtonsActive)
                {
                    for (int i = 0; i < button.ignoreIfButtonsActiveButtons.Length; i++)
                    {
                        if (joystick.GetButton(button.ignoreIfButtonsActiveButtons[i])) return false;
                    }
                }
                if (button.requireMultipleButtons)
                {
                    bool allPressed = false;
                    for (int i = 0; i < button.requiredButtons.Length; i++)
                    {
                        if (!joystick.GetButton(button.requiredButtons[i])) return false;
                        allPressed = true;
                    }
                    if (allPressed) return true;
                    return false;
                }
                int sourceButton = button.sourceButton;
                if (sourceButton < 0) return false;
                if (sourceButton >= hardwareButtonCount) return false;
                if (sourceButton >= 256) return false;
                return joystick.GetButton(sourceButton);
            }
            if (button.sourceType == HardwareElementSourceTypeWithHat.Axis)
            {
                int sourceAxis = button.sourceAxis;
                if (sourceAxis < 0 || sourceAxis >= hardwareAxisCount) return false;
                if (sourceAxis >= 56) return false;
                float value = joystick.GetAxis(sourceAxis);
                // A raw value whose magnitude is at or under the dead zone reads as released. For
                // example, with a dead zone of 0.2, a value of 0.15 reads false and -0.5 reads
                // true only for a negative pole.
                if (MathTools.Abs(value) <= button.axisDeadZone) return false;
                if (button.sourceAxisPole == Pole.Positive)
                {
                    if (value < 0.0f) return false;
                }
                else
                {
                    if (value > 0.0f) return false;
                }
                return true;
            }
            if (button.sourceType == HardwareElementSourceTypeWithHat.Hat)
            {
                int sourceHat = button.sourceHat;
                if (sourceHat < 0 || sourceHat >= hardwareHatCount) return false;
                if (sourceHat >= 4) return false;
                int hatValue = joystick.GetHat(sourceHat);
                // Directions map clockwise to indices 0 to 7, starting at Up, and each index is
                // multiplied by 4500 in IsHatDirectionPressed.
                switch (button.sourceHatDirection)
                {
                    case HatDirection.Up:
                        return IsHatDirectionPressed(hatValue, 0, button.sourceHatType);
                    case HatDirection.UpRight:
                        return IsHatDirectionPressed(hatValue, 1, button.sourceHatType);
                    case HatDirection.Right:
                        return IsHatDirectionPressed(hatValue, 2, button.sourceHatType);
                    case HatDirection.DownRight:
                        return IsHatDirectionPressed(hatValue, 3, button.sourceHatType);
                    case HatDirection.Down:
                        return IsHatDirectionPressed(hatValue, 4, button.sourceHatType);
                    case HatDirection.DownLeft:
                        return IsHatDirectionPressed(hatValue, 5, button.sourceHatType);
                    case HatDirection.Left:
                        return IsHatDirectionPressed(hatValue, 6, button.sourceHatType);
                    case HatDirection.UpLeft:
                        return IsHatDirectionPressed(hatValue, 7, button.sourceHatType);
                    default:
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// An eight-way hat must equal the direction angle exactly, so index 2 needs exactly 9000.
        /// A four-way hat accepts values strictly within 9000 of the angle, so Right accepts values
        /// from 1 to 17999. For Up, values above the wrap threshold have 36000 subtracted first, so
        /// a four-way value of 31500 becomes -4500 and counts as Up. Unknown controllers can have
        /// the hat type changed by reference, or the direction rejected, by InputTools.
        /// </summary>
        bool IsHatDirectionPressed(int hatValue, int directionIndex, HatType hatType)
        {
            if (hatValue < 0) return false;
            if (_map.isUnknownController)
            {
                if (!InputTools.HandleForced4WayHatsOnUnknownControllers(directionIndex, ref hatType)) return false;
            }
            int directionStep = 4500;
            int directionAngle = directionStep * directionIndex;
            if ((hatType == HatType.EightWay) && (hatValue != directionAngle)) return false;
            int wrapThreshold, tolerance;
            if (hatType == HatType.EightWay)
            {
                wrapThreshold = 31500;
                tolerance = 4500;
            }
            else
            {
                wrapThreshold = 27000;
                tolerance = 9000;
            }

            if (directionIndex == 0 && hatValue > wrapThreshold)
            {
                hatValue -= 36000;
            }

            if (!((hatValue < directionAngle + tolerance) && (hatValue > directionAngle - tolerance))) return false;

            return true;
        }

        /// <summary>
        /// The vertical axis reads +1 above 27000 or below 9000, which includes 0. It reads -1
        /// strictly between 9000 and 27000, and 0 at exactly 9000 or 27000. The horizontal axis
        /// reads +1 strictly between 0 and 18000, -1 above 18000, and 0 at 0 or 18000. For example,
        /// 4500 reads +1 on both axes.
        /// </summary>
        float GetHatAxisValue(int hatValue, AxisDirection direction)
        {
            if (hatValue < 0)
            {
                return 0.0f;
            }
            if (direction == VerticalHatAxis)
            {
                if (hatValue > 27000 || hatValue < 9000)
                {
                    return 1.0f;
                }

                if (hatValue < 27000 && hatValue > 9000)
                {
                    return -1.0f;
                }

                return 0.0f;
            }
            else
            {
                if (hatValue > 0 && hatValue < 18000)
                {
                    return 1.0f;
                }

                if (hatValue > 18000)
                {
                    return -1.0f;
                }

                return 0.0f;
            }

        }

        /// <summary>
        /// Maps the four known layouts to device types; any other layout gives Unknown.
        /// </summary>
        ControlDeviceType GetDeviceType(ControllerLayout layout)
        {
            if (layout == ControllerLayout.Gamepad)
            {
                return ControlDeviceType.Gamepad;
            }
            if (layout == ControllerLayout.Joystick)
            {
                return ControlDeviceType.Joystick;
            }
            else if (layout == ControllerLayout.Wheel)
            {
                return ControlDeviceType.Wheel;
            }
            else if (layout == ControllerLayout.ControlPad)
            {
                return ControlDeviceType.ControlPad;
            }

            return ControlDeviceType.Unknown;
        }

        /// <summary>
        /// If the callback returns no map, an error is logged and the counts from
        /// ConfigureFromHardware stay in place. With useSystemName set, runs of whitespace in the
        /// system name are collapsed to single spaces and the ends trimmed, so "  Pad\t\tOne "
        /// becomes "Pad One". A name that ends up empty leaves the map's name as it was.
        /// </summary>
        private void LoadHardwareMap()
        {
            _map = _getHardwareJoystickMap_InputManager(CreateControllerInfoObject());
            if (_map == null)
            {
                Logger.LogError("Default hardware map not found!");
                return;
            }

            if (_map.useSystemName && !string.IsNullOrEmpty(systemDeviceName))
            {
                // Trim and remove double whitespace
                string name = System.Text.RegularExpressions.Regex.Replace(systemDeviceName, @"\s+", " ");
                name = name.Trim();
                if (!string.IsNullOrEmpty(name)) _map.controllerName = name;
            }

            axisCount = _map.axisCount;
            buttonCount = _map.buttonCount;
        }

        /// <summary>
        /// Joins the platform, the source name, the product name, the product id and the product
        /// guid into one string before InputTools formats it.
        /// </summary>
        private string GetHardwareIdentifier()
        {
            return InputTools.FormatHardwareIdentifierString(string.Format("{0}{1}{2}{3}{4}", ReInput.currentPlatform.ToString(), joystick.inputSourceName, productName, productId, pidVid.ToProductGuid()));
        }

        /// <summary>
        /// Fills only the hardware facts. This overload runs before the map exists, because
        /// LoadHardwareMap passes its result to the map lookup callback. The system device name
        /// fills both the bluetooth name and the system name.
        /// </summary>
        private void FillControllerInfoObject(BridgedControllerHWInfo bridgedControllerHWInfo)
        {
            bridgedControllerHWInfo.inputManagerSource = LinuxInputSource;
            bridgedControllerHWInfo.inputSource = joystick.inputSourceName;
            bridgedControllerHWInfo.deviceType = GetDeviceType(hardwareKind);
            bridgedControllerHWInfo.hardwareIdentifier = GetHardwareIdentifier();
            bridgedControllerHWInfo.hardwareAxisCount = hardwareAxisCount;
            bridgedControllerHWInfo.hardwareButtonCount = hardwareButtonCount;
            bridgedControllerHWInfo.hardwareHatCount = hardwareHatCount;
            bridgedControllerHWInfo.hw_productName = productName;
            bridgedControllerHWInfo.hw_deviceGuid = deviceGuid;
            bridgedControllerHWInfo.hw_productId = productId;
            bridgedControllerHWInfo.hw_pidVid = pidVid;
            bridgedControllerHWInfo.hw_isBluetoothDevice = isBluetooth;
            bridgedControllerHWInfo.hw_bluetoothDeviceName = systemDeviceName;
            bridgedControllerHWInfo.hw_systemDeviceName = systemDeviceName;
            
            bridgedControllerHWInfo.hw_supportsVibration = supportsVibration;
            bridgedControllerHWInfo.hw_localVibrationMotorCount = localVibrationMotorCount;
        }

        /// <summary>
        /// Adds map-derived values on top of the hardware facts, so it needs _map to be set. The
        /// BridgedController is linked back to this entry through sourceJoystick.
        /// </summary>
        public void FillControllerInfoObject(BridgedController bridgedController)
        {
            FillControllerInfoObject(bridgedController as BridgedControllerHWInfo);
            bridgedController.sourceJoystick = this;
            bridgedController.gameHardwareMap = _map.ToGameHardwareControllerMap();
            bridgedController.instanceName = instanceName;
            bridgedController.productName = productName;
            bridgedController.axisCount = axisCount;
            bridgedController.buttonCount = buttonCount;
            bridgedController.unknownControllerHats = CreateUnknownControllerHats();
            bridgedController.controllerTypeGuid = controllerTypeGuid;
            bridgedController.controllerExtension = extension;
        }

        /// <summary>
        /// Returns null for known controllers. For unknown ones it builds two hats of eight
        /// consecutive buttons each, covering buttons 128 to 135 and 136 to 143.
        /// </summary>
        private UnknownControllerHat[] CreateUnknownControllerHats()
        {
            if (!_isUnknownController) return null;
            UnknownControllerHat[] hats = new UnknownControllerHat[2];
            for (int i = 0; i < 2; i++)
            {
                int firstButton = 128 + i * 8;
                int[] buttons = new int[8];
                for (int j = 0; j < 8; j++)
                {
                    buttons[j] = firstButton + j;
                }
                hats[i] = new UnknownControllerHat(new UnknownControllerHat.HatButtons(buttons));
            }
            return hats;
        }

        #endregion

        #region IComparer

        /// <summary>
        /// Ascending by inputManagerId, which gives the final order of the joystick list.
        /// </summary>
        public static int CompareByInputManagerId(JoystickEntry a, JoystickEntry b)
        {
            if (a._inputManagerId < b._inputManagerId) return -1;
            if (a._inputManagerId > b._inputManagerId) return 1;
            return 0;
        }

        /// <summary>
        /// Ascending by sortOrder, used only for the first sort in AssignIds.
        /// </summary>
        public static int CompareBySortOrder(JoystickEntry a, JoystickEntry b)
        {
            if (a.sortOrder < b.sortOrder) return -1;
            if (a.sortOrder > b.sortOrder) return 1;
            return 0;
        }

        #endregion

        #region Extras

        // ------------------------------------------------------------ //
        // -------------------  Extra Functionality ------------------- //
        // ------------------------------------------------------------ //

        #region Vibration

        public void SetVibration(float amount, int motorIndex)
        {
            ((HidJoystickDevice)joystick).SetVibration(motorIndex, amount, false);
        }

        /// <summary>
        /// Both vibration calls go straight to the HidJoystickDevice; the entry keeps no vibration
        /// state of its own.
        /// </summary>
        public void StopVibration()
        {
            ((HidJoystickDevice)joystick).StopVibration();
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Remembers the ids that devices have held across rebuilds, including devices that are no
    /// longer connected. Records are only added, overwritten or deduplicated, never cleared.
    /// </summary>
    private class JoystickRegistry
    {
        private List<RegistryRecord> _records;

        public JoystickRegistry()
        {
            _records = new List<RegistryRecord>();
        }

        /// <summary>
        /// Overwrites the first record that matches the entry in InstanceGuid mode, or appends a
        /// new record if none matches. Afterwards, every other record that shares the entry's
        /// rewiredId or deviceGuid is removed, so each of those values appears in at most one
        /// record.
        /// </summary>
        public void Register(JoystickEntry entry)
        {
            if (entry == null) return;
            int count = _records.Count;
            for (int i = 0; i < count; i++)
            {
                RegistryRecord record = _records[i];
                if (!record.Matches(entry, MatchMode.InstanceGuid)) continue;
                record.rewiredId = entry.rewiredId;
                record.deviceGuid = entry.deviceGuid;
                record.hardwareGuid = entry.hardwareHashGuid;
                record.inputManagerId = entry.inputManagerId;
                record.hardwareAxisCount = entry.hardwareAxisCount;
                record.hardwareButtonCount = entry.hardwareButtonCount;
                record.hardwareHatCount = entry.hardwareHatCount;
                RemoveDuplicates(entry.rewiredId, entry.deviceGuid, i);
                return;
            }
            RegistryRecord newRecord = new RegistryRecord();
            newRecord.rewiredId = entry.rewiredId;
            newRecord.deviceGuid = entry.deviceGuid;
            newRecord.hardwareGuid = entry.hardwareHashGuid;
            newRecord.inputManagerId = entry.inputManagerId;
            newRecord.hardwareAxisCount = entry.hardwareAxisCount;
            newRecord.hardwareButtonCount = entry.hardwareButtonCount;
            newRecord.hardwareHatCount = entry.hardwareHatCount;
            _records.Add(newRecord);
            RemoveDuplicates(entry.rewiredId, entry.deviceGuid, _records.Count - 1);
        }

        /// <summary>
        /// Lazy enumeration over the live list. The record list must not change while it is being
        /// enumerated, which is why MatchFromRegistry breaks out of the loop before it calls
        /// Register.
        /// </summary>
        public IEnumerable<RegistryRecord> EnumerateMatches(JoystickEntry entry, MatchMode mode)
        {
            int count = _records.Count;
            for (int i = 0; i < count; i++)
            {
                if (_records[i].Matches(entry, mode))
                {
                    yield return _records[i];
                }
            }
        }

        /// <summary>
        /// Walks backward, so each removal shifts only indices that have already been visited. That
        /// keeps both keepIndex and the indices still to be checked valid.
        /// </summary>
        private void RemoveDuplicates(int rewiredId, Guid deviceGuid, int keepIndex)
        {
            for (int i = _records.Count - 1; i >= 0; i--)
            {
                if (i == keepIndex) continue;
                if (_records[i].rewiredId != rewiredId && _records[i].deviceGuid != deviceGuid) continue;
                _records.RemoveAt(i);
            }
        }

        public class RegistryRecord
        {
            public int rewiredId;
            public Guid deviceGuid;
            public Guid hardwareGuid;
            public int inputManagerId;
            public int hardwareAxisCount;
            public int hardwareButtonCount;
            public int hardwareHatCount;

            /// <summary>
            /// An equal rewiredId matches at once, regardless of counts or mode. Otherwise the
            /// three hardware counts must be equal; InstanceGuid then compares deviceGuid and
            /// PersistentGuid compares the hardware hash. Any other mode value throws.
            /// </summary>
            public bool Matches(JoystickEntry entry, MatchMode mode)
            {
                if (entry.rewiredId == rewiredId) return true;
                if (hardwareAxisCount != entry.hardwareAxisCount) return false;
                if (hardwareButtonCount != entry.hardwareButtonCount) return false;
                if (hardwareHatCount != entry.hardwareHatCount) return false;
                if (mode == MatchMode.InstanceGuid)
                {
                    return deviceGuid == entry.deviceGuid;
                }
                else if (mode == MatchMode.PersistentGuid)
                {
                    return hardwareGuid == entry.hardwareHashGuid;
                }
                throw new ArgumentOutOfRangeException("mode");
            }
        }

        public enum MatchMode
        {
            InstanceGuid = 0,
            PersistentGuid = 1
        }
    }
}
