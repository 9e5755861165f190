/*
 * Keeps a list of joystick controllers in step with the connected HID devices, turns their raw
 * input into mapped axis and button values, and hands those values out by input-manager id. Device
 * callbacks only set flags and queue element changes under a lock. Update then does the work in a
 * fixed order: it rebuilds the list if devices changed, drains the queue into per-stick raw state,
 * maps that state through each device's hardware map, and clears per-frame button flags. On a
 * rebuild, ids are restored from the previous controllers and then from a registry of past
 * devices, and new ids are issued only after both. Connect and disconnect events are raised once
 * ids are settled.
 */
using Rewired;
using Rewired.Data;
using Rewired.Interfaces;
using Rewired.OSX;
using Rewired.Utils;
using System;
using System.Collections.Generic;

internal partial class JoystickInputManager : PlatformInputManager {
    /// <summary>
    /// Supplies the enhanced-device-support setting read in Initialize; nothing else reads it here.
    /// </summary>
    ConfigVars configVars;
    HidJoystickManager hidManager;
    /// <summary>
    /// Number of live entries in joysticks. Every loop bounds itself with this value, and only
    /// RebuildJoysticks changes it, so it has to match joysticks.Count after each rebuild.
    /// </summary>
    int joystickCount;
    List<JoystickController> joysticks;
    JoystickRegistry registry;
    /// <summary>
    /// Set by the connect and disconnect paths and cleared by RefreshDevices. The device list is
    /// only rebuilt from inside Update, never from the callback that reports the change.
    /// </summary>
    bool devicesChanged;
    Action<int, ControllerDataUpdater> updateDataDelegate;
    /// <summary>
    /// Guards eventQueue between the element-change callback that fills it and Update, which drains
    /// it.
    /// </summary>
    readonly object queueLock = new object();
    /// <summary>
    /// Holds pooled JoystickInputEvent objects. Every event that is dequeued is handed back to the
    /// pool through JoystickInputEvent.Release.
    /// </summary>
    Queue<JoystickInputEvent> eventQueue;
    /// <summary>
    /// While false, OnElementChanged drops incoming values. It goes false when a device is added or
    /// removed and true again once RefreshDevices has run, so stale events never reach a list that
    /// is about to be replaced.
    /// </summary>
    bool acceptInput;
    PlatformInputManager primaryManager;
    /// <summary>
    /// Its HadInput method is passed to every controller as the wake callback. It is advanced once
    /// per Update and disposed in OnDestroy.
    /// </summary>
    SystemSleepHelper sleepHelper;
    /// <summary>
    /// Called once per new controller with its hardware info, and returns the map that decides the
    /// controller's axis and button counts and layout.
    /// </summary>
    Func<BridgedControllerHWInfo, Rewired.HardwareJoystickMap_InputManager> getHardwareJoystickMap;
    /// <summary>
    /// Issues a fresh rewired id for a device that could not be matched to a previous controller or
    /// registry record.
    /// </summary>
    Func<int> getNewJoystickId;

    #region Shared

    /// <summary>
    /// Only stores the collaborators and allocates the controller list. The registry, event queue
    /// and HID manager are created later in Initialize, so Update must not run before Initialize.
    /// </summary>
    public JoystickInputManager(ConfigVars configVars, Func<BridgedControllerHWInfo, Rewired.HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager, Func<int> getNewJoystickId) {
        this.configVars = configVars;
        getHardwareJoystickMap = getHardwareJoystickMap_InputManager;
        this.getNewJoystickId = getNewJoystickId;
        primaryManager = this;
        updateDataDelegate = UpdateControllerData;
        joysticks = new List<JoystickController>();
        sleepHelper = new SystemSleepHelper();
    }

    /// <summary>
    /// Returns the instance itself, as set in the constructor.
    /// </summary>
    public override PlatformInputManager primaryInputManager {
        get {
            return primaryManager;
        }
    }

    public override InputSource inputSourceType {
        get {
            return InputSource.OSX;
        }
    }

    /// <summary>
    /// The event queue starts with room for 24 events, the same as the event pool size. The HID
    /// manager gets three callbacks: one queues element changes, and the other two mark the device
    /// list as changed.
    /// </summary>
    public override void Initialize() {
        registry = new JoystickRegistry();
        eventQueue = new Queue<JoystickInputEvent>(24);
        hidManager = new HidJoystickManager(true, configVars.GetPlatformVar_useEnhancedDeviceSupport(), OnElementChanged, OnDeviceConnected, OnDeviceRemoved);
        // OnDestroy removes this subscription again, so the two calls have to stay paired.
        ReInput.ApplicationFocusChangedEvent += OnApplicationFocusChanged;
    }

    /// <summary>
    /// The steps run in a set order. A pending device change is applied first, so this frame's
    /// events go to the current list. Queued raw values are applied before UpdateJoysticks maps
    /// them. Per-frame button flags are cleared only after mapping has read them.
    /// </summary>
    public override void Update(UpdateLoopType currentUpdateLoop) {
        if(devicesChanged) {
            RefreshDevices();
        }
        // The name suggests this polls only in a synchronous mode. Either way, any values it
        // produces reach the queue before ProcessEventQueue drains it.
        hidManager.PollJoysticksIfSync();
        for(int i = 0; i < joystickCount; i++) {
            JoystickController controller = joysticks[i];
            if(controller == null) continue;
            // Every hardware button is switched to the update loop that is running now before any
            // value is written this frame.
            controller.SetButtonUpdateLoop(currentUpdateLoop);
        }
        ProcessEventQueue();
        UpdateJoysticks();
        for(int i = 0; i < joystickCount; i++) {
            JoystickController joystick = joysticks[i];
            if(joystick == null) continue;
            // Runs after the mapped values have been computed, so a press seen this frame is kept
            // until the next Update.
            joystick.ClearWasTrueThisFrame();
        }
        sleepHelper.Update();
    }

    /// <summary>
    /// Each disposed member is set to null, so a second call skips it. The focus handler is removed
    /// on every call.
    /// </summary>
    public override void OnDestroy() {
        if(hidManager != null) {
            hidManager.Dispose();
            hidManager = null;
        }
        if(sleepHelper != null) {
            sleepHelper.Dispose();
            sleepHelper = null;
        }
        ReInput.ApplicationFocusChangedEvent -= OnApplicationFocusChanged;
    }

    /// <summary>
    /// Returns the same delegate to UpdateControllerData that the constructor created, so every
    /// caller gets the same instance.
    /// </summary>
    public override Action<int, ControllerDataUpdater> GetInputDataUpdateDelegate() {
        return updateDataDelegate;
    }

    /// <summary>
    /// Searches the list linearly for the controller with the given input-manager id and lets it
    /// fill the data object. If no controller has that id, nothing is filled and an error is
    /// logged.
    /// </summary>
    public override void UpdateControllerData(int inputManagerId, ControllerDataUpdater data) {
        for(int i = 0; i < joystickCount; i++) {
            if(joysticks[i].inputManagerId != inputManagerId) continue;
            joysticks[i].FillData(data);
            return;
        }
        Logger.LogError("Invalid joystick Id " + inputManagerId + "!");
    }

    /// <summary>
    /// Marks the list for rebuild and stops accepting input before the public event is raised.
    /// Listeners that run inside the event see the same gated state.
    /// </summary>
    public override void SystemDeviceConnected() {
        devicesChanged = true;
        acceptInput = false;
        if(_SystemDeviceConnectedEvent != null) _SystemDeviceConnectedEvent();
    }

    public override void SystemDeviceDisconnected() {
        devicesChanged = true;
        acceptInput = false;
        _SystemDeviceDisconnectedEvent?.Invoke();
    }

    /// <summary>
    /// No unified mouse or keyboard source is offered; both getters return null.
    /// </summary>
    public override Rewired.Interfaces.IUnifiedMouseSource GetUnifiedMouseSource() {
        return null;
    }

    public override Rewired.Interfaces.IUnifiedKeyboardSource GetUnifiedKeyboardSource() {
        return null;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Replaces the controller list with one new controller per device in devices, and keeps the
    /// previous list long enough to carry ids and state over. Disconnected previous controllers are
    /// pulled out first. After ids are assigned, each new controller is announced through the info
    /// event. Comparing the old and new lists with strict IsSameDevice then decides which devices
    /// count as connected and which as disconnected.
    /// </summary>
    void RebuildJoysticks(List<HidJoystickBase> devices) {
        List<JoystickController> previousJoysticks = joysticks;
        int previousCount = joystickCount;
        joysticks = new List<JoystickController>();
        joystickCount = devices.Count;
        List<JoystickController> removedJoysticks = new List<JoystickController>();

        // Move previous joysticks that are no longer connected out of the list
        for(int i = previousCount - 1; i >= 0; i--) {
            JoystickController previous = previousJoysticks[i];
            if(previous == null || previous.IsConnected) continue;
            removedJoysticks.Add(previous);
            // The loop runs from the end, so RemoveAt does not shift entries that are still to be
            // checked.
            previousJoysticks.RemoveAt(i);
        }
        // The count is read again because entries were removed. The matching loops below only
        // cover the previous controllers that were still connected.
        previousCount = previousJoysticks != null ? previousJoysticks.Count : 0;

        for(int i = 0; i < joystickCount; i++) {
            // The hardware index is the device's position in the list returned by the HID manager.
            // Both ids start at -1 until AssignJoystickIds fills them in.
            JoystickController hidJoystick = new JoystickController(devices[i], i, getHardwareJoystickMap, sleepHelper.HadInput);
            joysticks.Add(hidJoystick);
        }

        // This sorts joysticks by input-manager id, so from here on the list order is id order,
        // not device order.
        AssignJoystickIds(previousCount, joystickCount, previousJoysticks, joysticks);

        for(int i = 0; i < joystickCount; i++) {
            // Sent for every controller, including ones whose ids came from a previous controller.
            if(_UpdateControllerInfoEvent != null) _UpdateControllerInfoEvent(new UpdateControllerInfoEventArgs(joysticks[i]));
        }

        // A controller whose device strictly matches a previous controller is treated as the same
        // device and raises no event. For example, with previous devices A and B and current
        // devices B and C, C is connected and A is disconnected.
        List<JoystickController> connectedJoysticks = new List<JoystickController>();
        List<JoystickController> disconnectedJoysticks = new List<JoystickController>();
        disconnectedJoysticks.AddRange(removedJoysticks);

        // Find joysticks that were not present before
        for(int i = 0; i < joystickCount; i++) {
            // Linear search over the previous controllers. Each current controller is compared
            // against all previous ones, so the cost grows with the product of the two counts.
            bool found = false;
            for(int k = 0; k < previousCount; k++) {
                if(!joysticks[i].Source.IsSameDevice(previousJoysticks[k].Source, true)) continue;
                found = true;
                break;
            }
            if(found) continue;
            connectedJoysticks.Add(joysticks[i]);
        }

        // Find previous joysticks that are gone now
        for(int i = 0; i < previousCount; i++) {
            // Same search in the other direction. These controllers go into the same disconnected
            // list as the ones removed at the top.
            bool found = false;
            for(int k = 0; k < joystickCount; k++) {
                if(!previousJoysticks[i].Source.IsSameDevice(joysticks[k].Source, true)) continue;
                found = true;
                break;
            }
            if(found) continue;
            disconnectedJoysticks.Add(previousJoysticks[i]);
        }

        // Disconnects are raised before connects, so a device that was replaced is withdrawn
        // before its successor is announced.
        for(int i = 0; i < disconnectedJoysticks.Count; i++) {
            RaiseDeviceEvent(disconnectedJoysticks[i], false);
        }
        for(int i = 0; i < connectedJoysticks.Count; i++) {
            RaiseDeviceEvent(connectedJoysticks[i], true);
        }
        // Input is accepted again only after the new list and its ids are in place.
        acceptInput = true;
    }

    /// <summary>
    /// The whole queue is drained while the lock is held. Each event is routed by reference
    /// equality of its source to the matching controller. An event whose source matches no
    /// controller is still released to the pool.
    /// </summary>
    void ProcessEventQueue() {
        lock(queueLock) {
            while(eventQueue.Count > 0) {
                JoystickInputEvent inputEvent = eventQueue.Dequeue();
                // Find the joystick
                for(int i = 0; i < joystickCount; i++) {
                    // The match is by object reference. A device that was re-enumerated as a new
                    // object receives none of the events queued for the old one.
                    if(joysticks[i].Source != inputEvent.Source) continue;
                    joysticks[i].SetStickValue((StickValueKind)inputEvent.Kind, inputEvent.StickIndex, inputEvent.ElementIndex, inputEvent.Value, inputEvent.Timestamp);
                    break;
                }
                // Every dequeued event goes back to the pool whether or not a controller took it.
                JoystickInputEvent.Release(inputEvent);
            }
        }
    }

    /// <summary>
    /// Each controller reads its source and converts raw values into mapped axes and buttons.
    /// Disconnected controllers return at once inside Update.
    /// </summary>
    void UpdateJoysticks() {
        JoystickController joystick;
        for(int i = 0; i < joystickCount; i++) {
            joystick = joysticks[i];
            if(joystick == null) continue;
            joystick.Update();
        }
    }

    /// <summary>
    /// The count is refreshed first so the HID manager's joystick list is current. The result is
    /// copied into a new list, so the caller can keep it while the manager's own collection
    /// changes.
    /// </summary>
    List<HidJoystickBase> GetConnectedDevices() {
        hidManager.GetJoystickCountRefreshed();

        return new List<HidJoystickBase>(hidManager.GetJoysticks());
    }

    /// <summary>
    /// Gives every current controller an input-manager id and a rewired id. The passes run from
    /// strictest to loosest: a previous controller by basic match, a previous controller by vendor
    /// and product, a registry record by basic match, a registry record by vendor and product. Each
    /// pass skips controllers that already have an id. Whatever is left gets a new id.
    /// </summary>
    void AssignJoystickIds(int previousCount, int currentCount, List<JoystickController> previousJoysticks, List<JoystickController> currentJoysticks) {
        if(currentCount > 0) {
            // The sort puts the controllers in hardware order, so earlier devices get first claim
            // on matches.
            currentJoysticks.Sort(JoystickController.CompareByHardwareIndex);
        }

        // Previous controllers can only be matched when both lists have entries.
        if(previousCount > 0 && currentCount > 0) {
            RestoreFromPreviousJoysticks(currentCount, currentJoysticks, previousCount, previousJoysticks, JoystickRegistry.MatchKind.Basic);
            RestoreFromPreviousJoysticks(currentCount, currentJoysticks, previousCount, previousJoysticks, JoystickRegistry.MatchKind.VendorAndProduct);
        }

        // The registry passes run even with no previous controllers, so a device that reconnects
        // after being unplugged can get back its earlier ids.
        RestoreFromRegistry(currentCount, currentJoysticks, JoystickRegistry.MatchKind.Basic);
        RestoreFromRegistry(currentCount, currentJoysticks, JoystickRegistry.MatchKind.VendorAndProduct);

        // Joysticks still without an id get new ones
        for(int i = 0; i < currentCount; i++) {
            // A controller with an id of zero or more was matched by an earlier pass.
            JoystickController joystick = currentJoysticks[i];
            if(joystick == null || joystick.inputManagerId >= 0) continue;
            // The lowest input-manager id not held by any current controller. For example, with
            // ids 0, 1 and 3 already taken, this one gets 2.
            joystick.inputManagerId = GetFreeInputManagerId(currentJoysticks);
            // A new rewired id comes from the outside provider, and a registry record is added at
            // once so the device can be found again later.
            joystick.rewiredId = getNewJoystickId();
            registry.AddEntry(joystick);
        }

        // Orders the list for the id lookups and the event passes that follow.
        currentJoysticks.Sort(JoystickController.CompareByInputManagerId);
    }

    /// <summary>
    /// Null entries are skipped, so they never hold an id.
    /// </summary>
    bool IsInputManagerIdFree(List<JoystickController> list, int id) {
        int count = list.Count;
        for(int i = 0; i < count; i++) {
            if(list[i] == null || list[i].inputManagerId != id) continue;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Counts upward from 0 until no controller in list holds the value. The loop always ends,
    /// because at most list.Count values can be taken. With no entries it returns 0.
    /// </summary>
    int GetFreeInputManagerId(List<JoystickController> list) {
        uint id = 0;
        int count = list.Count;
        bool b;
        int i;
        while(true) {
            b = false;
            for(i = 0; i < count; i++) {
                if(list[i] == null || list[i].inputManagerId != id) continue;
                b = true;
                break;
            }
            if(!b) return (int)id;
            id++;
        }
    }

    /// <summary>
    /// Linear search. A null list counts as having no ids in use.
    /// </summary>
    bool IsRewiredIdInUse(List<JoystickController> list, int id) {
        if(list == null) return false;
        for(int i = 0; i < list.Count; i++) {
            if(list[i].rewiredId != id) continue;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Copies ids and button, axis and hat state from a matching previous controller to each
    /// current controller that still has no id. Basic requires score 2 with strict device matching,
    /// while VendorAndProduct accepts score 1 with loose matching. GetMatchScore returns only 0 or
    /// 2, so strictness is the real difference between the two.
    /// </summary>
    void RestoreFromPreviousJoysticks(int maxComparisons, List<JoystickController> currentJoysticks, int previousCount, List<JoystickController> previousJoysticks, JoystickRegistry.MatchKind matchKind) {
        int minScore = matchKind == JoystickRegistry.MatchKind.Basic ? 2 : 1;
        bool strict = matchKind == JoystickRegistry.MatchKind.Basic;
        for(int i = 0; i < maxComparisons; i++) {
            JoystickController current = currentJoysticks[i];
            if(current == null || current.inputManagerId >= 0) continue;

            for(int j = 0; j < previousCount; j++) {
                JoystickController previous = previousJoysticks[j];
                // Skips a previous controller whose rewired id a current controller already holds.
                // Once a previous controller has been copied, later current controllers cannot
                // claim it again.
                if(previous == null || IsRewiredIdInUse(currentJoysticks, previous.rewiredId) || current.GetMatchScore(previous, strict) < minScore) continue;

                // Match found
                current.CopyStateFrom(previous);
                // Writes the restored ids back to the registry. An existing record with the same
                // rewired id is refreshed; otherwise a new record is added.
                registry.UpdateOrAddEntry(current);
            }
        }
    }

    /// <summary>
    /// Assigns ids from the first usable registry record to each current controller that still has
    /// none. If the record's input-manager id is now held by another current controller, a free id
    /// is chosen and written back into the record, while the record's rewired id is kept.
    /// </summary>
    void RestoreFromRegistry(int maxComparisons, List<JoystickController> list, JoystickRegistry.MatchKind matchKind) {
        for(int i = 0; i < maxComparisons; i++) {
            JoystickController joystick = list[i];
            if(joystick == null || joystick.inputManagerId >= 0) continue;

            JoystickRegistry.JoystickRecord record = FindRegistryRecord(joystick, list, matchKind);
            // A joystick with no record is left for the next pass or gets a new ID; the ones after
            // it are still looked up.
            if(record == null) continue;
            int id = record.InputManagerId;
            // A negative id in a record is never reused, so such a record leaves the controller
            // unassigned for a later pass.
            if(id < 0) continue;
            // For example, a record says id 0, but a controller restored earlier from a previous
            // controller already holds 0. This controller then gets the lowest free id instead.
            if(!IsInputManagerIdFree(list, id)) {
                // input id already used, so give it a new one
                id = GetFreeInputManagerId(list);
                record.InputManagerId = id;
            }
            joystick.inputManagerId = id;
            joystick.rewiredId = record.RewiredId;

            // Refreshes the record's hardware fields and removes any other record with the same
            // rewired id.
            registry.UpdateOrAddEntry(joystick);
        }
    }

    /// <summary>
    /// Returns the first record, in registry order, that matches the controller under the given
    /// kind and whose rewired id no current controller holds. Otherwise it returns null. Skipping
    /// ids in use stops two connected devices from sharing one record.
    /// </summary>
    JoystickRegistry.JoystickRecord FindRegistryRecord(JoystickController joystick, List<JoystickController> list, JoystickRegistry.MatchKind matchKind) {
        List<JoystickRegistry.JoystickRecord> ordered = registry.Entries;
        int count = ordered.Count;

        for(int i = 0; i < count; i++) {
            if(ordered[i].InputManagerId < 0) continue; // pending dc
            // The third argument is false, so the hardware fields are compared as well as the
            // rewired id.
            if(!ordered[i].IsMatch(joystick, matchKind, false) || IsRewiredIdInUse(list, ordered[i].RewiredId)) continue;
            return ordered[i];
        }
        return null;
    }

    /// <summary>
    /// Rebuilds only when the device set differs from the current list. The flag is cleared and
    /// input re-enabled even when nothing changed.
    /// </summary>
    void RefreshDevices() { // updates list of connected HID devices
        List<HidJoystickBase> list = GetConnectedDevices();

        if(HaveDevicesChanged(list)) {
            RebuildJoysticks(list);
        }
        // Clearing the flag here means a device change reported during this call is handled on the
        // next Update.
        devicesChanged = false;
        acceptInput = true;
    }

    /// <summary>
    /// Returns true if there are any new or removed devices found
    /// </summary>
    bool HaveDevicesChanged(List<HidJoystickBase> allConnectedControllers) {
        // Any controller whose source is no longer active counts as a change at once, without
        // comparing lists.
        for(int i = 0; i < joystickCount; i++) {
            if(joysticks[i] != null && !joysticks[i].IsConnected) return true;
        }

        // A device that strictly matches no current controller is new.
        int connectedControllerCount = allConnectedControllers.Count;

        // Check for new devices
        for(int i = 0; i < connectedControllerCount; i++) {
            bool isKnownController = false;
            for(int k = 0; k < joystickCount; k++) {
                if(!allConnectedControllers[i].IsSameDevice(joysticks[k].Source, true)) continue;
                isKnownController = true;
                break;
            }
            if(!isKnownController) return true;
        }

        // Check for removed devices
        for(int i = 0; i < joystickCount; i++) {
            if(joysticks[i] == null) continue;
            // A current controller that strictly matches no connected device has been removed.
            // Together with the check above, this catches a swap in which the count stays the
            // same.
            bool isConnected = false;
            for(int k = 0; k < connectedControllerCount; k++) {
                if(!joysticks[i].Source.IsSameDevice(allConnectedControllers[k], true)) continue;
                isConnected = true;
                break;
            }
            if(!isConnected) return true;
        }
        return false;
    }

    /// <summary>
    /// A connect sends the bridged controller description. A disconnect sends only the controller's
    /// rewired id.
    /// </summary>
    void RaiseDeviceEvent(JoystickController joystick, bool connected) {
        if(connected) {
            if(_DeviceConnectedEvent != null) _DeviceConnectedEvent(joystick.ToBridgedController());
        } else {
            if(_DeviceDisconnectedEvent != null) _DeviceDisconnectedEvent(joystick.ToControllerDisconnectedEventArgs());
        }
    }

    /// <summary>
    /// Queues a single raw element change with the current real time. Kind is passed through as an
    /// int and read as a StickValueKind when the queue is drained. Events are dropped while a
    /// device change is pending, for a null joystick, and when joystick input is not allowed and
    /// the application does not run in the background.
    /// </summary>
    void OnElementChanged(IJoystick joystick, int kind, int stickIndex, int elementIndex, int value) {
        if(!acceptInput || joystick == null) return;
        // Unless the application runs in the background, this drops input whenever joystick input
        // is not allowed.
        if(!ReInput.applicationRunInBackground && !ReInput.IsInputAllowed(ControllerType.Joystick)) return;

        // Only the enqueue happens under the lock, so the callback holds it only briefly.
        lock(queueLock) {
            eventQueue.Enqueue(JoystickInputEvent.Create(joystick, kind, stickIndex, elementIndex, value, ReInput.realTime));
        }
    }

    /// <summary>
    /// Pending events are discarded before the change is flagged, because they refer to the list
    /// that is about to be rebuilt.
    /// </summary>
    void OnDeviceConnected() {
        ClearEventQueue();
        SystemDeviceConnected();
    }

    void OnDeviceRemoved() {
        ClearEventQueue();
        SystemDeviceDisconnected();
    }

    /// <summary>
    /// Each discarded event goes back to the pool. Monitor locks in C# are re-entrant, so this also
    /// works when the caller already holds queueLock.
    /// </summary>
    void ClearEventQueue() {
        lock(queueLock) {
            while(eventQueue.Count > 0) {
                JoystickInputEvent.Release(eventQueue.Dequeue());
            }
        }
    }

    #endregion

    #region Misc

    /// <summary>
    /// Reacts only to losing focus. Queued input is dropped when the application does not run in
    /// the background and joystick input is then not allowed.
    /// </summary>
    void OnApplicationFocusChanged(bool hasFocus) {
        if(hasFocus) return;
        if(ReInput.applicationRunInBackground) return;
        if(!ReInput.IsInputAllowed(ControllerType.Joystick)) {
            lock(queueLock) {
                ClearEventQueue();
            }
        }
    }

    #endregion

    #region Private Classes

    private partial class JoystickController : IDisposable, Rewired.Interfaces.IInputManagerJoystickPublic {

        #region Fields

        /// <summary>
        /// One connected device. It holds the device's raw state (hardware buttons, stick values or
        /// custom axis and hat arrays) and its mapped state (ButtonStates and AxisValues, sized by
        /// the hardware map). Both ids stay at -1 until the manager assigns them.
        /// </summary>
        int _rewiredId;
        int _inputManagerId;
        int _systemId;
        public readonly int HardwareIndex; // hardware index relative to the controller extension classes
        public Guid HardwareGuid;
        public string controllerName;
        /// <summary>
        /// Nonzero only for devices whose category is SimpleToggle.Off. Those expose element
        /// collections, and each collection becomes a Stick.
        /// </summary>
        public readonly int StickCount;
        /// <summary>
        /// Starts as the device's count, then the hardware map's count replaces it. It sizes the
        /// mapped axis arrays and must equal the data object's count in FillData.
        /// </summary>
        public int AxisCount;
        public int ButtonCount;
        /// <summary>
        /// Set before the hardware map is loaded, so it keeps the device's own count even when the
        /// map's count differs.
        /// </summary>
        public readonly int HardwareAxisCount;
        public readonly int HardwareButtonCount;
        public readonly int HardwareHatCount;
        /// <summary>
        /// Filled by ReadCustomJoystickState only for SimpleToggle.On devices; in the other
        /// category it has length zero.
        /// </summary>
        public readonly float[] HardwareAxisValues;
        public readonly int[] HardwareHatValues;
        /// <summary>
        /// Raw buttons indexed by hardware button number. Queued events write them with timestamps,
        /// and the custom-device read writes them without.
        /// </summary>
        public readonly LoopedButtonState[] HardwareButtons;
        public readonly Stick[] Sticks;
        /// <summary>
        /// Mapped buttons indexed by the map's button order. FillData copies them out.
        /// </summary>
        public readonly ButtonState[] ButtonStates;
        public readonly float[] AxisValues;
        /// <summary>
        /// Goes true for an axis the first time its mapped value is nonzero, and is never reset by
        /// this class.
        /// </summary>
        readonly bool[] axisHasBeenPressed;

        HardwareJoystickMap_InputManager hardwareMap;
        Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getHardwareMap;
        /// <summary>
        /// Invoked at most once per frame, when a mapped axis or button changes.
        /// </summary>
        readonly Action wakeSystem;
        /// <summary>
        /// True when the hardware map's GUID is empty. In that case the bridged controller gets the
        /// generated hat button layout.
        /// </summary>
        bool isUnknownMap;
        bool hasReceivedInput; // whether we have received input. we need to know this so we don't report false buttonUp events before the first real input
        /// <summary>
        /// Frame number of the last wake call, so the per-element checks fire wakeSystem only once
        /// per frame.
        /// </summary>
        uint lastInputFrame;
        bool isDisposed;
        /// <summary>
        /// The HID device this controller reads. IsConnected needs it to be non-null and active.
        /// </summary>
        public HidJoystickBase Source;
        #endregion

        #region Public Properties

        public int rewiredId {
            get {
                return _rewiredId;
            }
            set {
                _rewiredId = value;
            }
        }

        public int inputManagerId {
            get {
                return _inputManagerId;
            }
            set {
                _inputManagerId = value;
            }
        }

        /// <summary>
        /// A map named "Unknown Controller" is replaced by the device's product name, so unmapped
        /// devices still show a useful name.
        /// </summary>
        public string name {
            get {
                if (controllerName == "Unknown Controller")
                    return Source.ProductName;
                else
                    return controllerName;
            }
        }

        /// <summary>
        /// The device's instance id as an int, widened to a nullable long.
        /// </summary>
        public long? systemId {
            get {
                return _systemId;
            }
        }

        /// <summary>
        /// Always 0.
        /// </summary>
        public int unityId {
            get {
                return 0;
            }
        }

        /// <summary>
        /// Returns Guid.Empty once the device is gone, so a stale controller cannot be taken for a
        /// live one.
        /// </summary>
        public Guid instanceGuid {
            get {
                if(!IsConnected) return Guid.Empty;
                return Source.InstanceGuid;
            }
        }

        /// <summary>
        /// The same value as instanceGuid, so it is empty when the device is not connected.
        /// </summary>
        public Guid persistentGuid {
            get {
                return instanceGuid;
            }
        }

        /// <summary>
        /// Null when the device is disconnected; otherwise the extension object from the source.
        /// </summary>
        public Controller.Extension extension {
            get {
                if(!IsConnected) return null;
                return Source.ControllerExtension;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Does nothing unless the device is connected and reports vibration motors. The motor
        /// index goes to the source unchecked.
        /// </summary>
        public void SetVibration(float amount, int motorIndex) {
            if(!IsConnected) return;
            if(Source == null) return;
            if(!Source.HasVibrationMotors) return;
            Source.SetForce(motorIndex, amount, false);
        }

        /// <summary>
        /// Stops all vibration.
        /// </summary>
        public void StopVibration() {
            // The same guards as SetVibration.
            if(!IsConnected) return;
            if(Source == null) return;
            if(!Source.HasVibrationMotors) return;
            Source.StopVibration();
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The order of steps matters. Raw counts are taken from the device first. The hardware map
        /// is loaded next, because it replaces AxisCount and ButtonCount and supplies the GUID and
        /// name. The arrays are then sized from those counts. Calibration runs last, because it
        /// writes into the sticks.
        /// </summary>
        public JoystickController(HidJoystickBase joystick, int hardwareIndex, Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager, Action wakeSystemDelegate) {
            Source = joystick;
            getHardwareMap = getHardwareJoystickMap_InputManager;
            wakeSystem = wakeSystemDelegate;

            // The cast assumes every device in the Off category is an XboxHidJoystick. Any other
            // category gets no sticks.
            StickCount = joystick.DeviceCategory == SimpleToggle.Off ? ((XboxHidJoystick)joystick).CollectionCount : 0;
            AxisCount = joystick.AxisCount;
            ButtonCount = joystick.ButtonCount;
            // Copied before LoadHardwareMap replaces AxisCount and ButtonCount, so the hardware
            // counts keep the device values.
            HardwareAxisCount = AxisCount;
            HardwareButtonCount = ButtonCount;
            HardwareHatCount = joystick.HatCount;

            // -1 marks "no id yet"; AssignJoystickIds looks for exactly this.
            _inputManagerId = -1;
            _rewiredId = -1;
            _systemId = joystick.InstanceId;

            HardwareIndex = hardwareIndex;

            // LoadHardwareMap calls GetHardwareInfo, so Source and the hardware counts must
            // already be set at this point.
            LoadHardwareMap();
            HardwareGuid = hardwareMap.hardwareMapIdentifier.guid;
            controllerName = hardwareMap.controllerName;
            // An empty map GUID marks the device as unmapped.
            isUnknownMap = HardwareGuid == Guid.Empty;

            Sticks = new Stick[StickCount];
            // Off devices receive their input through queued stick events, so their raw axis and
            // hat arrays are empty. On devices are read directly each frame into arrays sized from
            // the hardware counts. Any other category throws.
            switch(joystick.DeviceCategory) {
                case SimpleToggle.Off :
                    for(int i = 0; i < StickCount; i++) {
                        Sticks[i] = new Stick(((XboxHidJoystick)joystick).GetCollection(i));
                    }

                    // Length zero, so the Fill below has nothing to change.
                    HardwareAxisValues = new float[0];
                    HardwareHatValues = new int[0];

                    ArrayTools.Fill(HardwareAxisValues, -1f);
                    break;
                case SimpleToggle.On :
                    // Hats start at 0 here, while Stick hats start at -1.
                    HardwareAxisValues = new float[HardwareAxisCount];
                    HardwareHatValues = new int[HardwareHatCount];
                    break;
                default:
                    throw new ArgumentOutOfRangeException("joystick");
            }
            // Both arrays need the hardware map and Source, which are set above.
            HardwareButtons = CreateHardwareButtons(HardwareButtonCount);
            ButtonStates = CreateButtonStates(ButtonCount);

            AxisValues = new float[AxisCount];
            axisHasBeenPressed = new bool[AxisCount];

            // Gives mapped axes their resting raw value before the first event arrives.
            CalibrateAxes();
        }

        #endregion
        #region Additional Public Properties

        /// <summary>
        /// Dispose, a null source or an inactive source all count as disconnected. Nearly every
        /// method checks this first and does nothing on false.
        /// </summary>
        public bool IsConnected {
            get { return !isDisposed && Source != null && Source.IsActive; }
        }

        /// <summary>
        /// Returns 2 when the rewired ids are equal or the devices match under the given
        /// strictness, and 0 otherwise. It also returns 0 when this controller is not connected.
        /// </summary>
        public int GetMatchScore(JoystickController other, bool strict) {
            if(!IsConnected) return 0;
            if(other._rewiredId == _rewiredId || other.Source.IsSameDevice(Source, strict)) return 2;
            return 0;
        }

        /// <summary>
        /// Applies a single queued raw value. Buttons go to the hardware button array with their
        /// timestamp. The other kinds are written into the stick at stickIndex. A stick index or
        /// kind out of range throws, as does an X or Y value for a stick without that axis.
        /// </summary>
        public void SetStickValue(StickValueKind kind, int stickIndex, int elementIndex, int value, double timestamp) {
            if(!IsConnected) return;
            // Buttons belong to no stick, so a device with buttons and no stick has them too.
            if(kind == StickValueKind.ButtonValue) {
                SetButtonValue(elementIndex, value, timestamp);
                return;
            }
            // Checked after the button branch, so devices with no sticks can still receive button
            // events.
            if(stickIndex < 0 || stickIndex >= StickCount) throw new ArgumentOutOfRangeException("stickIndex");
            Stick stick = Sticks[stickIndex];
            switch(kind) {
                case StickValueKind.XAxis:
                    if(!stick.HasXAxis) throw new Exception("Stick " + stickIndex + " has no X-Axis but a value was assigned to it!");
                    // The raw value is stored as it arrives, and normalization happens when the
                    // map reads it.
                    stick.XAxis = new TimedAxisValue(value, timestamp);
                    return;
                case StickValueKind.YAxis:
                    if(!stick.HasYAxis) throw new Exception("Stick " + stickIndex + " has no Y-Axis but a value was assigned to it!");
                    stick.YAxis = new TimedAxisValue(value, timestamp);
                    return;
                case StickValueKind.AxisValue:
                    // Stick.SetAxisValue and SetHatValue check their own indices and throw if out
                    // of range.
                    stick.SetAxisValue(elementIndex, value, timestamp);
                    return;
                case StickValueKind.HatValue:
                    stick.SetHatValue(elementIndex, value, timestamp);
                    return;
                default:
                    throw new ArgumentOutOfRangeException("kind");
            }
        }

        /// <summary>
        /// Throws for an index outside the device's hardware buttons, rather than ignoring the
        /// value.
        /// </summary>
        void SetButtonValue(int hardwareButtonIndex, int value, double timestamp) {
            if(!IsConnected) return;
            if(hardwareButtonIndex < 0 || hardwareButtonIndex >= HardwareButtonCount) throw new ArgumentOutOfRangeException("hardwareButtonIndex");
            HardwareButtons[hardwareButtonIndex].SetValue(value, timestamp, true);
        }

        /// <summary>
        /// Takes over the ids and all raw and mapped state from a previous controller for the same
        /// device, so held buttons and axis positions carry over a rebuild. Each array is copied
        /// only up to the shorter of the two lengths. For example, 12 buttons here and 10 in the
        /// other controller copies the first 10.
        /// </summary>
        public void CopyStateFrom(JoystickController other) { // updates variables from supplied joystick
            if(!IsConnected) return;
            if(other == null) return;
            _inputManagerId = other._inputManagerId;
            _rewiredId = other._rewiredId;
            // LoopedButtonState.CopyFrom also takes over the other button's loop state as well as
            // its values.
            for(int i = 0; i < HardwareButtons.Length && i < other.HardwareButtons.Length; i++) HardwareButtons[i].CopyFrom(other.HardwareButtons[i]);
            for(int i = 0; i < Sticks.Length && i < other.Sticks.Length; i++) Sticks[i].CopyFrom(other.Sticks[i]);
            for(int i = 0; i < HardwareAxisValues.Length && i < other.HardwareAxisValues.Length; i++) HardwareAxisValues[i] = other.HardwareAxisValues[i];
            for(int i = 0; i < HardwareHatValues.Length && i < other.HardwareHatValues.Length; i++) HardwareHatValues[i] = other.HardwareHatValues[i];
            for(int i = 0; i < ButtonStates.Length && i < other.ButtonStates.Length; i++) ButtonStates[i].CopyFrom(other.ButtonStates[i]);
            for(int i = 0; i < AxisValues.Length && i < other.AxisValues.Length; i++) AxisValues[i] = other.AxisValues[i];
            for(int i = 0; i < axisHasBeenPressed.Length && i < other.axisHasBeenPressed.Length; i++) axisHasBeenPressed[i] = other.axisHasBeenPressed[i];
            hasReceivedInput = other.hasReceivedInput;
        }

        /// <summary>
        /// The loop is bounded by HardwareButtonCount, which equals the array length.
        /// </summary>
        public void SetButtonUpdateLoop(UpdateLoopType updateLoop) {
            if(!IsConnected) return;
            for (int i = 0; i < HardwareButtonCount; ++i) {
                if(HardwareButtons[i] == null) continue;
                HardwareButtons[i].SetUpdateLoop(updateLoop);
            }
        }

        /// <summary>
        /// Refreshes the source, and for SimpleToggle.On devices reads the raw arrays directly. It
        /// then maps raw values to axes and then buttons. Axes come first, but neither pass reads
        /// the other's output.
        /// </summary>
        public void Update() {
            if(!IsConnected) return;
            Source.Update();
            // Off devices were already filled by queued events, so no direct read happens for
            // them.
            if(Source.DeviceCategory == SimpleToggle.On) ReadCustomJoystickState();
            UpdateAxes();
            UpdateButtons();
        }

        /// <summary>
        /// Clears the per-frame flags on the source and on every hardware button.
        /// </summary>
        public void ClearWasTrueThisFrame() { // resets buttonWasTrueThisFrame variables
            if(!IsConnected) return;
            Source.ClearWasTrueThisFrame();
            for(int i = 0; i < HardwareButtonCount; i++) {
                if(HardwareButtons[i] == null) continue;
                HardwareButtons[i].ClearWasTrueThisFrame();
            }
        }

        /// <summary>
        /// Copies mapped values into the shared data object. It throws if the axis or button counts
        /// differ. A pressure-sensitive button fills only its pressure value and any other button
        /// only its bool, so each index is written in one array. hasReceivedInput can only be
        /// switched on here, never off.
        /// </summary>
        public void FillData(ControllerDataUpdater dataUpdater) {
            if(!IsConnected) return;
            // A mismatch means the data object was sized for another map, and writing would
            // overrun or misalign it.
            if(AxisCount != dataUpdater.axisCount || ButtonCount != dataUpdater.buttonCount) {
                throw new Exception("This controller signature does not match the data object!");
            }
            // Fill basic values
            for(int i = 0; i < ButtonCount; i++) {
                // For example, with a value of 0.3, a pressure-sensitive button writes 0.3 to the
                // pressure array, while a plain button writes true to the bool array.
                if(ButtonStates[i].IsPressureSensitive) dataUpdater.buttonPressureValues[i] = ButtonStates[i].Value;
                else dataUpdater.buttonValues[i] = ButtonStates[i].Value > 0f;
            }
            for(int i = 0; i < AxisCount; i++) {
                dataUpdater.axisValues[i] = AxisValues[i];
                dataUpdater.axisHasBeenPressedOSXLinux[i] = axisHasBeenPressed[i];
            }
            // hasReceivedInput is copied only once the device has produced nonzero input.
            if(hasReceivedInput && !dataUpdater.hasReceivedInput) dataUpdater.hasReceivedInput = true;
        }

        /// <summary>
        /// Returns null when disconnected. This also holds during construction, when the info is
        /// passed to the map lookup.
        /// </summary>
        public BridgedControllerHWInfo GetHardwareInfo() {
            if(!IsConnected) return null;
            BridgedControllerHWInfo info = new BridgedControllerHWInfo();
            FillHardwareInfo(info);
            return info;
        }

        /// <summary>
        /// Null when disconnected; otherwise a full description including the map and the button
        /// pressure flags.
        /// </summary>
        public BridgedController ToBridgedController() {
            if(!IsConnected) return null;
            BridgedController controller = new BridgedController();
            FillHardwareInfo(controller);
            return controller;
        }

        /// <summary>
        /// Not gated on IsConnected, so a disconnect event can still be built after the device has
        /// gone.
        /// </summary>
        public ControllerDisconnectedEventArgs ToControllerDisconnectedEventArgs() {
            return new ControllerDisconnectedEventArgs(_rewiredId);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Maps every axis in the hardware map to AxisValues, using the reader that fits the map's
        /// platform (OSX or internal driver). Any other platform throws. A map with more axes than
        /// AxisCount throws, while fewer simply leaves the remaining entries unchanged. A null axis
        /// list returns without change.
        /// </summary>
        void UpdateAxes() {
            if(AxisCount <= 0) return;
            float axisValue;
            switch(hardwareMap.map.platform) {
                case Rewired.InputPlatform.OSX: {
                        // Axes_orig is indexed in the same order as AxisValues.
                        Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base.Axis[] axes = ((Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base)hardwareMap.map).Axes_orig;
                        if(axes == null) return;
                        for(int i = 0; i < axes.Length; i++) {
                            if(i >= AxisCount) throw new Exception("Number of axes in hardware map does not match number of axes found in controller!");
                            axisValue = GetAxisValue(axes[i]);

                            // A change of 0.01 or more triggers the wake callback, at most once
                            // per frame. For example, a move from 0.200 to 0.205 is ignored, while
                            // a move to 0.215 triggers it.
                            if(lastInputFrame != Rewired.ReInput.absFrame && HasChanged(AxisValues[i], axisValue)) {
                                if(wakeSystem != null) wakeSystem.Invoke();
                                lastInputFrame = Rewired.ReInput.absFrame;
                            }

                            AxisValues[i] = axisValue;

                            // Both flags latch: once set, they stay true.
                            if(!axisHasBeenPressed[i] && axisValue != 0) axisHasBeenPressed[i] = true;

                            if(!hasReceivedInput && axisValue != 0) hasReceivedInput = true; // mark as having received input
                        }
                        return;
                    }
                // Internal-driver maps read the raw arrays filled by ReadCustomJoystickState, not
                // stick events.
                case Rewired.InputPlatform.InternalDriver: {
                        Rewired.Data.Mapping.HardwareJoystickMap.Platform_InternalDriver_Base.Axis[] iDriverAxes = ((Rewired.Data.Mapping.HardwareJoystickMap.Platform_InternalDriver_Base)hardwareMap.map).Axes_orig;
                        if(iDriverAxes == null) return;
                        for(int i = 0; i < iDriverAxes.Length; i++) {
                            if(i >= AxisCount) throw new Exception("Number of axes in hardware map does not match number of axes found in controller!");
                            axisValue = GetInternalDriverAxisValue(iDriverAxes[i]);
                            if(lastInputFrame != Rewired.ReInput.absFrame && HasChanged(AxisValues[i], axisValue)) {
                                if(wakeSystem != null) wakeSystem.Invoke();
                                lastInputFrame = Rewired.ReInput.absFrame;
                            }

                            AxisValues[i] = axisValue;

                            if(!axisHasBeenPressed[i] && axisValue != 0) axisHasBeenPressed[i] = true;

                            if(!hasReceivedInput && axisValue != 0) hasReceivedInput = true; // mark as having received input
                        }
                        return;
                    }
                default:
                    // Any platform other than the two above is rejected.
                    throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// The button version of UpdateAxes. It wakes the system when a button's pressed state
        /// flips, not on small changes in pressure, and fills ButtonStates in map order.
        /// </summary>
        void UpdateButtons() {
            float buttonValue;
            if(ButtonCount <= 0) return;
            switch(hardwareMap.map.platform) {
                case Rewired.InputPlatform.OSX: {
                        Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base.Button[] osxButtons = ((Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base)hardwareMap.map).Buttons_orig;
                        if(osxButtons == null) return;
                        for(int i = 0; i < osxButtons.Length; i++) {
                            if(i >= ButtonCount) throw new Exception("Number of buttons in hardware map does not match number of buttons found in controller!");
                            buttonValue = GetButtonValue(osxButtons[i]);

                            // Compares pressed state only, so a pressure change from 0.4 to 0.9
                            // does not wake, while a change from 0 to 0.4 does.
                            if(lastInputFrame != Rewired.ReInput.absFrame && (ButtonStates[i].Value > 0f) != (buttonValue > 0f)) {
                                if(wakeSystem != null) wakeSystem.Invoke();
                                lastInputFrame = Rewired.ReInput.absFrame;
                            }

                            ButtonStates[i].Value = buttonValue;

                            if(!hasReceivedInput && ButtonStates[i].Value > 0) hasReceivedInput = true; // mark as having received input
                        }
                        return;
                    }
                case Rewired.InputPlatform.InternalDriver: {
                        Rewired.Data.Mapping.HardwareJoystickMap.Platform_InternalDriver_Base.Button[] iDriverButtons = ((Rewired.Data.Mapping.HardwareJoystickMap.Platform_InternalDriver_Base)hardwareMap.map).Buttons_orig;
                        if(iDriverButtons == null) return;
                        for(int i = 0; i < iDriverButtons.Length; i++) {
                            if(i >= ButtonCount) throw new Exception("Number of buttons in hardware map does not match number of buttons found in controller!");
                            // Internal-driver buttons are digital, so every value here is exactly
                            // 0 or 1.
                            buttonValue = GetInternalDriverButtonValue(iDriverButtons[i]) ? 1.0f : 0.0f;

                            if(lastInputFrame != Rewired.ReInput.absFrame && (ButtonStates[i].Value > 0f) != (buttonValue > 0f)) {
                                if(wakeSystem != null) wakeSystem.Invoke();
                                lastInputFrame = Rewired.ReInput.absFrame;
                            }

                            ButtonStates[i].Value = buttonValue;

                            if(!hasReceivedInput && ButtonStates[i].Value > 0) hasReceivedInput = true; // mark as having received input
                        }
                        return;
                    }
                default:
                    throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// Reads one OSX map axis from its source: a stick axis normalized to -1..1, a hardware
        /// button's value signed by its pole, or a hat direction turned into -1, 0 or 1. A null
        /// axis, an unknown axis, a missing stick or an index out of range gives 0.
        /// </summary>
        float GetAxisValue(Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base.Axis axis) {
            if(axis == null) return 0.0f;

            switch(axis.sourceType) {
                case Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Axis: {
                        // OSXAxis.Unknown marks an unmapped element and reads as 0.
                        if(axis.sourceAxis == Rewired.Platforms.OSXAxis.Unknown) return 0.0f;
                        Stick stick = GetStick(axis.sourceStick);
                        if(stick == null) return 0.0f;
                        return GetAxisValue(stick, axis.sourceAxis, axis.sourceOtherAxis);
                    }
                case Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Button: {
                        int buttonIndex = axis.sourceButton;
                        // Besides the hardware button count, the index is capped at 128.
                        if(buttonIndex < 0 || buttonIndex >= HardwareButtonCount || buttonIndex >= 128) return 0.0f;
                        float value = HardwareButtons[buttonIndex].Value;
                        if(Rewired.Utils.MathTools.Approximately(value, 0.0f)) return 0.0f;
                        // For example, a pressure button at 0.4 with a negative contribution gives
                        // -0.4.
                        if(axis.buttonAxisContribution == Rewired.Pole.Negative) value *= -1f;
                        return value;
                    }
                case Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Hat: {
                        Stick stick = GetStick(axis.sourceStick);
                        if(stick == null) return 0.0f;

                        int hatIndex = axis.sourceHat;
                        // Only the first four hats of a stick are read.
                        if(hatIndex < 0 || hatIndex >= stick.HatCount) return 0.0f;
                        if(hatIndex >= 4) return 0.0f;

                        int angle = stick.Hats[hatIndex].Value;
                        // A negative angle means no direction is held; Stick hats start at -1.
                        if(angle < 0) return 0.0f;

                        float value;
                        if(axis.sourceHatDirection == Rewired.Data.Mapping.AxisDirection.Horizontal) {
                            value = GetHatAxisValue(angle, Rewired.Data.Mapping.AxisDirection.Horizontal);
                        } else {
                            value = GetHatAxisValue(angle, Rewired.Data.Mapping.AxisDirection.Vertical);
                        }
                        // The range filter drops the unwanted half. For example, with range
                        // Positive, a hat pointing down reads -1 and becomes 0.
                        switch(axis.sourceHatRange) {
                            case AxisRange.Positive:
                                if(value < 0.0f) return 0.0f;
                                break;
                            case AxisRange.Negative:
                                if(value > 0.0f) return 0.0f;
                                break;
                        }
                        // Invert is applied after the range filter. A negative-range value of -1
                        // therefore comes out as 1.
                        if(axis.invert) value *= -1f;
                        return value;
                    }
            }
            return 0.0f;
        }

        /// <summary>
        /// X and Y come from the stick's dedicated fields. Other uses the stick's extra axes, up to
        /// index 13.
        /// </summary>
        float GetAxisValue(Stick stick, Rewired.Platforms.OSXAxis sourceAxis, int otherAxisIndex) {
            if(stick == null) return 0.0f;
            switch(sourceAxis) {
                case Rewired.Platforms.OSXAxis.X:
                    return NormalizeAxis(stick.XAxis.Value);
                case Rewired.Platforms.OSXAxis.Y:
                    return NormalizeAxis(stick.YAxis.Value);
                case Rewired.Platforms.OSXAxis.Other:
                    // The index must be below the stick's axis count and below 14.
                    if(otherAxisIndex >= 0 && otherAxisIndex < stick.AxisCount && otherAxisIndex < 14) return NormalizeAxis(stick.Axes[otherAxisIndex].Value);
                    return 0.0f;
            }
            return 0.0f;
        }

        /// <summary>
        /// Reads one OSX map button as 0 to 1 from its source. A direct hardware button can be
        /// suppressed by other buttons or replaced by a chord. A stick axis becomes 1 past the dead
        /// zone on the mapped pole. A hat becomes 1 when it points in the mapped direction.
        /// Anything else gives 0.
        /// </summary>
        float GetButtonValue(Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base.Button button) {
            if(button == null) return 0.0f;

            switch(button.sourceType) {
                case Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Button: {
                        // If any listed button is pressed, this mapped button reads 0. The indices
                        // in the list are used without a range check.
                        if(button.ignoreIfButtonsActive) {
                            for(int i = 0; i < button.ignoreIfButtonsActiveButtons.Length; i++) {
                                if(HardwareButtons[button.ignoreIfButtonsActiveButtons[i]].IsPressed) return 0.0f;
                            }
                        }

                        // All required buttons must be pressed
                        if(button.requireMultipleButtons) {
                            // With an empty required list, anyPressed stays false and the chord
                            // reads 0. With all listed buttons pressed, it reads 1.
                            bool anyPressed = false;
                            for(int i = 0; i < button.requiredButtons.Length; i++) {
                                if(!HardwareButtons[button.requiredButtons[i]].IsPressed) return 0.0f;
                                anyPressed = true;
                            }
                            return anyPressed ? 1.0f : 0.0f;
                        }

                        // The returned value is the hardware button's value, so a
                        // pressure-sensitive source passes its pressure through.
                        int buttonIndex = button.sourceButton;
                        if(buttonIndex < 0 || buttonIndex >= HardwareButtonCount || buttonIndex >= 128) return 0.0f;
                        return HardwareButtons[buttonIndex].Value;
                    }
                case Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Axis: {
                        if(button.sourceAxis == Rewired.Platforms.OSXAxis.Unknown) return 0.0f;

                        Stick stick = GetStick(button.sourceStick);
                        if(stick == null) return 0.0f;

                        float value = GetAxisValue(stick, button.sourceAxis, button.sourceOtherAxis);

                        // apply axis deadzone
                        if(Rewired.Utils.MathTools.Abs(value) <= button.axisDeadZone) return 0.0f;

                        // For example, with a dead zone of 0.25 and pole Positive, 0.6 reads 1,
                        // while -0.6 and 0.2 read 0.
                        if(button.sourceAxisPole == Rewired.Pole.Positive) { if(value < 0.0f) return 0.0f; } else if(value > 0.0f) return 0.0f;
                        return 1.0f;
                    }
                case Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Hat: {
                        Stick stick = GetStick(button.sourceStick);
                        if(stick == null) return 0.0f;

                        int hatIndex = button.sourceHat;
                        if(hatIndex < 0 || hatIndex >= stick.HatCount) return 0.0f;
                        if(hatIndex >= 4) return 0.0f;

                        int angle = stick.Hats[hatIndex].Value;

                        // The directions map to indices 0 to 7, going clockwise from Up.
                        // GetHatButtonValue turns each index into a target angle 4500 apart.
                        switch(button.sourceHatDirection) {
                            case Rewired.Data.Mapping.HatDirection.Up:
                                return GetHatButtonValue(angle, 0, button.sourceHatType);
                            case Rewired.Data.Mapping.HatDirection.UpRight:
                                return GetHatButtonValue(angle, 1, button.sourceHatType);
                            case Rewired.Data.Mapping.HatDirection.Right:
                                return GetHatButtonValue(angle, 2, button.sourceHatType);
                            case Rewired.Data.Mapping.HatDirection.DownRight:
                                return GetHatButtonValue(angle, 3, button.sourceHatType);
                            case Rewired.Data.Mapping.HatDirection.Down:
                                return GetHatButtonValue(angle, 4, button.sourceHatType);
                            case Rewired.Data.Mapping.HatDirection.DownLeft:
                                return GetHatButtonValue(angle, 5, button.sourceHatType);
                            case Rewired.Data.Mapping.HatDirection.Left:
                                return GetHatButtonValue(angle, 6, button.sourceHatType);
                            case Rewired.Data.Mapping.HatDirection.UpLeft:
                                return GetHatButtonValue(angle, 7, button.sourceHatType);
                        }
                        return 0.0f;
                    }
            }
            return 0.0f;
        }

        /// <summary>
        /// Tests whether a hat angle counts as the given direction. The target is direction × 4500.
        /// Eight-way hats must hit the target exactly. Four-way hats accept anything strictly
        /// within 9000 of the target, wrapping angles above 27000 for Up. A negative angle reads 0.
        /// </summary>
        float GetHatButtonValue(int angle, int direction, Rewired.Data.Mapping.HatType hatType) {
            if(angle < 0) return 0.0f;

            if(hardwareMap.isUnknownController) { // force it to 4-way since it can't be trusted on unknown controllers
                // On unknown controllers, InputTools can change hatType or reject the direction
                // outright, which gives 0.
                if(!Rewired.Utils.InputTools.HandleForced4WayHatsOnUnknownControllers(direction, ref hatType)) return 0.0f;
            }

            const int directionStep = 4500;
            int targetAngle = directionStep * direction;
            // Eight-way needs an exact match. For Right (direction 2, target 9000), only an angle
            // of 9000 reads 1.
            if(hatType == Rewired.Data.Mapping.HatType.EightWay && angle != targetAngle) return 0.0f;
            int wrapThreshold, tolerance;
            if(hatType == Rewired.Data.Mapping.HatType.EightWay) {
                wrapThreshold = 31500;
                tolerance = 4500;
            } else {
                wrapThreshold = 27000;
                tolerance = 9000;
            }
            // Only Up needs wrapping. For example, a four-way hat at 31500 becomes -4500, which
            // lies within 9000 of target 0, so Up reads 1.
            if(direction == 0 && angle > wrapThreshold) angle -= 36000;
            // For four-way Right (target 9000), 4500 reads 1 because it lies strictly between 0
            // and 18000, while 0 and 18000 read 0.
            if(angle >= targetAngle + tolerance || angle <= targetAngle - tolerance) return 0.0f;
            return 1.0f;
        }

        /// <summary>
        /// Turns a hat angle into -1, 0 or 1 on one axis. Vertical gives 1 near 0 and -1 around
        /// 18000. Horizontal gives 1 between 0 and 18000 and -1 above 18000. The exact side angles
        /// read 0 on the axis they are perpendicular to.
        /// </summary>
        float GetHatAxisValue(int angle, Rewired.Data.Mapping.AxisDirection direction) {
            if(angle < 0) return 0.0f;

            if(direction == Rewired.Data.Mapping.AxisDirection.Vertical) {
                // For example, 4500 gives vertical 1 and horizontal 1, while 9000 gives vertical 0
                // and horizontal 1.
                if(angle > 27000 || angle < 9000) return 1.0f;
                if(angle > 9000 && angle < 27000) return -1.0f;
                return 0.0f;
            }
            // An angle of 0 or 18000 reads 0 horizontally.
            if(angle > 0 && angle < 18000) return 1.0f;
            if(angle > 18000) return -1.0f;
            return 0.0f;
        }

        /// <summary>
        /// Divides the raw value by 65536 and clamps to -1..1. For example, 32768 gives 0.5, -65536
        /// gives -1, and 100000 is clamped to 1.
        /// </summary>
        float NormalizeAxis(int value) {
            if(value == 0) return 0.0f;
            return Rewired.Utils.MathTools.Clamp((float)Rewired.Utils.MathTools.Abs(value) / 65536f * Rewired.Utils.MathTools.Sign(value), -1, 1);
        }

        /// <summary>
        /// Null for a negative index, an index past StickCount, or an index of 4 or more. Callers
        /// treat null as a reading of 0.
        /// </summary>
        Stick GetStick(int index) {
            if(index >= 0) {
                if(index < StickCount) {
                    if(index < 4) return Sticks[index];
                }
            }
            return null;
        }

        /// <summary>
        /// Whether each raw button is pressure sensitive comes from the source, button by button.
        /// </summary>
        LoopedButtonState[] CreateHardwareButtons(int count) {
            LoopedButtonState[] array = new LoopedButtonState[count];
            // Pressure sensitivity comes from the source, which reports it button by button.
            for(int i = 0; i < count; i++) { array[i] = new LoopedButtonState(Source.IsButtonPressureSensitive(i)); }
            return array;
        }

        /// <summary>
        /// A mapped button is pressure sensitive only when it reads a single direct hardware button
        /// that the source reports as pressure sensitive. Chords, axis or hat sources, null
        /// entries, and every button of a non-OSX map are digital.
        /// </summary>
        ButtonState[] CreateButtonStates(int count) {
            ButtonState[] array = new ButtonState[count];

            var map = hardwareMap.map as Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base;
            // Internal-driver maps do not reach the OSX button list, so all their buttons are
            // digital.
            if(map == null) {
                for(int i = 0; i < count; i++) array[i] = new ButtonState(false);
                return array;
            }

            for(int i = 0; i < count; i++) {
                Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base.Button button = map.Buttons_orig[i];
                bool isPressureSensitive = false;
                // The source index must be in range before the source is asked about it.
                if(button != null && button.sourceType == Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Button && !button.requireMultipleButtons && button.sourceButton >= 0 && button.sourceButton < HardwareButtonCount) {
                    isPressureSensitive = Source.IsButtonPressureSensitive(button.sourceButton);
                }
                array[i] = new ButtonState(isPressureSensitive);
            }
            return array;
        }

        void CalibrateAxes() { // sets the resting values of axes that have calibrateAxis = true
            if(AxisCount <= 0) return;
            // Only OSX maps carry calibration data; other maps keep their raw zeros.
            if(hardwareMap.map.platform != Rewired.InputPlatform.OSX) return;

            Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base.Axis[] axes = ((Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base)hardwareMap.map).Axes_orig;
            if(axes == null) return;

            for(int i = 0; i < axes.Length; ++i) {
                Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base.Axis axis = axes[i];
                if(axis.sourceType != Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Axis || !axis.calibrateAxis) continue; // It has to be a HID stick and be marked for calibration to do any of this

                Stick stick = GetStick(axis.sourceStick);
                if(stick == null) continue;

                float axisZero = axis.axisZero;
                // The map's zero point is stored in raw units, so NormalizeAxis turns it back. For
                // example, an axisZero of 0.5 becomes 32768 and reads back as 0.5.
                int rawAxisZero = (int)(axisZero * 65536.0f);
                double timestamp = Rewired.ReInput.realTime;

                switch(axis.sourceAxis) {
                    case Rewired.Platforms.OSXAxis.X:
                        stick.XAxis = new TimedAxisValue(rawAxisZero, timestamp);
                        break;
                    case Rewired.Platforms.OSXAxis.Y:
                        stick.YAxis = new TimedAxisValue(rawAxisZero, timestamp);
                        break;
                    case Rewired.Platforms.OSXAxis.Other:
                        // An extra-axis index outside the stick skips that axis rather than
                        // throwing.
                        if(axis.sourceOtherAxis < 0 || axis.sourceOtherAxis >= stick.AxisCount) continue;
                        stick.Axes[axis.sourceOtherAxis] = new TimedAxisValue(rawAxisZero, timestamp);
                        break;
                    default:
                        continue;
                }
            }
        }

        /// <summary>
        /// If the lookup returns null, an error is logged and the device's own axis and button
        /// counts are kept.
        /// </summary>
        void LoadHardwareMap() { // gets the HardwareJoystickMap_InputManager for the joystick, using the current hardware information
            hardwareMap = getHardwareMap(GetHardwareInfo());
            if(hardwareMap == null) {
                Logger.LogError("Default hardware map not found!");
                return;
            }
            // From here on AxisCount and ButtonCount follow the map, while the hardware counts
            // keep the device values.
            AxisCount = hardwareMap.axisCount;
            ButtonCount = hardwareMap.buttonCount;
        }

        /// <summary>
        /// Copies the device's identity and element counts into info. Both input source fields get
        /// the device's source type.
        /// </summary>
        void FillHardwareInfo(BridgedControllerHWInfo info) {
            info.inputManagerSource = Source.InputSourceType; // Set this as the actual controller's input source type
            info.inputSource = info.inputManagerSource;
            info.hardwareAxisCount = HardwareAxisCount;
            info.hardwareButtonCount = HardwareButtonCount;
            info.deviceType = ControlDeviceType.Joystick;
            info.hardwareIdentifier = Source.HardwareIdentifier;
            info.hardwareHatCount = HardwareHatCount;
            info.hw_productName = Source.ProductName;
            info.hw_productId = Source.ProductId;
            info.hw_manufacturer = Source.ManufacturerName;
            info.hw_serialNumber = Source.SerialNumber;
            info.hw_vendorId = Source.VendorId;
            info.hw_version = (int)Source.VersionNumber;
            info.hw_supportsVibration = Source.HasVibrationMotors;
            // Vibration support and the motor count both come straight from the source.
            info.hw_localVibrationMotorCount = Source != null ? Source.VibrationMotorCount : 0;
        }

        void FillHardwareInfo(BridgedController controller) {
            // The cast makes the call go to the base-info overload; without it the call would
            // resolve to this method again.
            FillHardwareInfo((BridgedControllerHWInfo)controller);
            controller.sourceJoystick = this;
            // The map must be loaded, since its game map is taken here.
            controller.gameHardwareMap = hardwareMap.ToGameHardwareControllerMap();

            controller.productName = Source.ProductName;
            controller.instanceName = Source.ProductName;

            controller.isXInputDevice = false;
            controller.axisCount = AxisCount;
            controller.buttonCount = ButtonCount;
            // Built from ButtonStates, so it uses the same rule as FillData.
            controller.isButtonPressureSensitive = new bool[ButtonCount];
            for(int i = 0; i < ButtonCount; i++) controller.isButtonPressureSensitive[i] = ButtonStates[i].IsPressureSensitive;
            controller.unknownControllerHats = CreateUnknownControllerHats();

            controller.controllerTypeGuid = HardwareGuid;
            controller.controllerExtension = extension;
        }

        /// <summary>
        /// Returns null for mapped devices. Unknown devices get 16 hats of 8 consecutive button ids
        /// each, starting at 128. For example, hat 0 covers 128 to 135, and hat 15 covers 248 to
        /// 255.
        /// </summary>
        UnknownControllerHat[] CreateUnknownControllerHats() {
            if(!isUnknownMap) return null;
            UnknownControllerHat[] hats = new UnknownControllerHat[16];
            for(int i = 0; i < 16; i++) {
                // Each hat starts 8 ids after the one before it.
                int start = 128 + (i * 8);
                int[] b = new int[8];
                b[0] = start;
                b[1] = start + 1;
                b[2] = start + 2;
                b[3] = start + 3;
                b[4] = start + 4;
                b[5] = start + 5;
                b[6] = start + 6;
                b[7] = start + 7;
                UnknownControllerHat.HatButtons buttons = new UnknownControllerHat.HatButtons(b);
                hats[i] = new UnknownControllerHat(buttons);
            }
            return hats;
        }

        /// <summary>
        /// Reads raw state straight from the device for the On category. Buttons are written
        /// without timestamps, and axes and hats are copied as reported. A source that is not a
        /// CustomHidJoystick leaves the arrays unchanged.
        /// </summary>
        void ReadCustomJoystickState() { // reads raw buttons, axes and hats from the custom joystick
            CustomHidJoystick joystick = Source as CustomHidJoystick;
            if(joystick == null) return;
            for(int i = 0; i < HardwareButtonCount; i++) {
                // Passing false skips the timestamped loop path, so the value goes to the current
                // loop state directly.
                HardwareButtons[i].SetValue(joystick.GetButtonById(i) ? 1 : 0, 0, false);
            }
            for(int i = 0; i < HardwareAxisCount; i++) {
                HardwareAxisValues[i] = joystick.GetAxisById(i);
            }
            for(int i = 0; i < HardwareHatValues.Length; i++) {
                HardwareHatValues[i] = joystick.GetHatById(i);
            }
        }

        /// <summary>
        /// Reads one internal-driver axis. sourceType 1 reads a raw axis, 0 turns a pressed button
        /// into 1 or -1 by its pole, and 2 turns a hat angle into -1, 0 or 1, with a range filter
        /// and invert. Anything else gives 0.
        /// </summary>
        float GetInternalDriverAxisValue(Rewired.Data.Mapping.HardwareJoystickMap.Platform_InternalDriver_Base.Axis axis) {
            Rewired.Data.Mapping.HardwareJoystickMap.Platform_Custom.Element element = axis;
            if(element.sourceType == 1) {
                int axisIndex = element.sourceAxis;
                if(axisIndex >= 0 && axisIndex < HardwareAxisCount) {
                    // Only the first 56 raw axes are read.
                    if(axisIndex < 56) return GetHardwareAxisValue(axisIndex);
                    return 0.0f;
                }
                return 0.0f;
            } else if(element.sourceType == 0) {
                // Button indices are capped at 256 as well as the hardware count.
                int buttonIndex = element.sourceButton;
                bool pressed = false;
                if(buttonIndex >= 0 && buttonIndex < HardwareButtonCount) {
                    if(buttonIndex < 256) { pressed = HardwareButtons[buttonIndex].IsPressed; } else return 0.0f;
                } else return 0.0f;
                if(pressed == false) return 0.0f;
                // A pressed button gives 1 for a positive contribution and -1 otherwise.
                if(((Rewired.Data.Mapping.HardwareJoystickMap.Platform_Custom.Axis)axis).buttonAxisContribution == Rewired.Pole.Positive) return 1f;
                return -1f;
            } else if(element.sourceType == 2) {
                // Hat indices must be below both the hardware hat count and 4.
                int hatIndex = axis.sourceHat;
                if(hatIndex < 0 || hatIndex >= HardwareHatCount) return 0.0f;
                if(hatIndex >= 4) return 0.0f;
                int angle = HardwareHatValues[hatIndex];
                if(angle < 0) return 0.0f;
                float value;
                if(axis.sourceHatDirection == Rewired.Data.Mapping.AxisDirection.Horizontal) {
                    value = GetHatAxisValue(angle, Rewired.Data.Mapping.AxisDirection.Horizontal);
                } else {
                    value = GetHatAxisValue(angle, Rewired.Data.Mapping.AxisDirection.Vertical);
                }
                // As on the OSX path: the range filter drops the unwanted half, and invert is
                // applied after it.
                if(axis.sourceHatRange == AxisRange.Positive) { if(value < 0f) return 0.0f; } else if(axis.sourceHatRange == AxisRange.Negative) {
                    if(value > 0f) return 0.0f;
                }
                if(((Rewired.Data.Mapping.HardwareJoystickMap.Platform_Custom.Axis)axis).invert) value *= -1f;
                return value;
            } else return 0.0f;
        }

        /// <summary>
        /// Returns 0 for an out-of-range index, so callers that forget a bound read 0 instead of
        /// throwing.
        /// </summary>
        float GetHardwareAxisValue(int index) {
            if(index < 0 || index >= HardwareAxisCount) return 0.0f;
            return HardwareAxisValues[index];
        }

        /// <summary>
        /// The bool version of GetInternalDriverAxisValue. It uses the same source types and caps,
        /// with a dead zone and pole for axes and a direction test for hats.
        /// </summary>
        bool GetInternalDriverButtonValue(Rewired.Data.Mapping.HardwareJoystickMap.Platform_InternalDriver_Base.Button button) {
            Rewired.Data.Mapping.HardwareJoystickMap.Platform_Custom.Element element = button;
            if(element.sourceType == 0) {
                int buttonIndex = element.sourceButton;
                if(buttonIndex >= 0 && buttonIndex < HardwareButtonCount) {
                    if(buttonIndex < 256) return HardwareButtons[buttonIndex].IsPressed;
                }
                return false;
            } else if(element.sourceType == 1) {
                int axisIndex = element.sourceAxis;
                if(axisIndex < 0) return false;
                if(axisIndex >= HardwareAxisCount) return false;
                // Axis indices from 56 up never count as pressed.
                if(axisIndex >= 56) return false;
                float value = GetHardwareAxisValue(axisIndex);
                // For example, with a dead zone of 0.1, a raw value of -0.5 on a negative pole
                // counts as pressed, while 0.05 does not.
                if(Rewired.Utils.MathTools.Abs(value) <= element.axisDeadZone) return false;
                if(((Rewired.Data.Mapping.HardwareJoystickMap.Platform_Custom.Button)button).sourceAxisPole == Rewired.Pole.Positive) { if(value < 0f) return false; } else if(value > 0f) return false;
                return true;
            } else if(element.sourceType == 2) {
                // Reads the raw hat array directly; there is no stick indirection here.
                int hatIndex = button.sourceHat;
                if(hatIndex < 0 || hatIndex >= HardwareHatCount) return false;
                if(hatIndex >= 4) return false;
                switch(button.sourceHatDirection) {
                    case Rewired.Data.Mapping.HatDirection.Up:
                        return IsHatDirectionPressed(HardwareHatValues[hatIndex], 0, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.UpRight:
                        return IsHatDirectionPressed(HardwareHatValues[hatIndex], 1, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.Right:
                        return IsHatDirectionPressed(HardwareHatValues[hatIndex], 2, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.DownRight:
                        return IsHatDirectionPressed(HardwareHatValues[hatIndex], 3, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.Down:
                        return IsHatDirectionPressed(HardwareHatValues[hatIndex], 4, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.DownLeft:
                        return IsHatDirectionPressed(HardwareHatValues[hatIndex], 5, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.Left:
                        return IsHatDirectionPressed(HardwareHatValues[hatIndex], 6, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.UpLeft:
                        return IsHatDirectionPressed(HardwareHatValues[hatIndex], 7, button.sourceHatType);
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// The same angle test as GetHatButtonValue, returning a bool. It has no unknown-controller
        /// 4-way override.
        /// </summary>
        bool IsHatDirectionPressed(int angle, int direction, Rewired.Data.Mapping.HatType hatType) {
            if(angle < 0) return false;
            const int directionStep = 4500;
            int targetAngle = directionStep * direction;
            if(hatType == Rewired.Data.Mapping.HatType.EightWay && angle != targetAngle) return false;
            int wrapThreshold, tolerance;
            if(hatType == Rewired.Data.Mapping.HatType.EightWay) {
                wrapThreshold = 31500;
                tolerance = 4500;
            } else {
                wrapThreshold = 27000;
                tolerance = 9000;
            }
            if(direction == 0 && angle > wrapThreshold) angle -= 36000;
            if(angle >= targetAngle + tolerance || angle <= targetAngle - tolerance) return false;
            return true;
        }

        /// <summary>
        /// The 0.01 threshold lets small jitter through without waking the system.
        /// </summary>
        static bool HasChanged(float previous, float current) {
            return Rewired.Utils.MathTools.Abs(current - previous) >= 0.01f;
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Runs Dispose(false). Disposal only sets the flag, so the result is the same either way.
        /// </summary>
        ~JoystickController() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposal only marks the controller as disconnected through IsConnected; the source
        /// itself is not released here. A second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if(isDisposed) return;
            isDisposed = true;
        }

        #endregion
        #region Comparison methods

        /// <summary>
        /// Ascending input-manager id; controllers still at -1 sort first.
        /// </summary>
        public static int CompareByInputManagerId(JoystickController a, JoystickController b) {
            if(a._inputManagerId < b._inputManagerId) return -1;
            if(a._inputManagerId > b._inputManagerId) return 1;
            return 0; // equal
        }

        /// <summary>
        /// Ascending hardware index, which is the device's position in the HID list.
        /// </summary>
        public static int CompareByHardwareIndex(JoystickController a, JoystickController b) {
            if(a.HardwareIndex < b.HardwareIndex) return -1;
            if(a.HardwareIndex > b.HardwareIndex) return 1;
            return 0; // equal
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// Raw state of one device element collection: dedicated X and Y values, extra axes and
        /// hats, each with the time it was last set. Values stay in raw device units until the map
        /// reads them.
        /// </summary>
        public class Stick {
            public readonly bool HasXAxis;
            public readonly bool HasYAxis;
            public readonly int AxisCount;
            public readonly int HatCount;
            public TimedAxisValue XAxis;
            public TimedAxisValue YAxis;
            public readonly TimedAxisValue[] Axes;
            public readonly AxisSnapshot[] Hats;

            public Stick(HidElementCollection collection) {
                // X and Y are taken to exist when the collection's first and last elements are
                // present.
                HasXAxis = collection.FirstElement != null;
                HasYAxis = collection.LastElement != null;
                AxisCount = collection.FieldElementCount;
                HatCount = collection.CollectionElementCount;
                // Axes and Hats stay null when their counts are zero. The range checks in the
                // setters throw before any null array is touched.
                if(AxisCount > 0) Axes = new TimedAxisValue[AxisCount];
                if(HatCount > 0) {
                    Hats = new AxisSnapshot[HatCount];
                    // -1 marks a hat as centered until its first event, so hat readers return 0.
                    for(int i = 0; i < HatCount; i++) Hats[i].Value = -1;
                }
            }

            #region Public Methods

            /// <summary>
            /// Writes the fields through the array element itself, so the struct stored in the
            /// array is updated in place.
            /// </summary>
            public void SetAxisValue(int index, int value, double timestamp) {
                if(index < 0 || index >= AxisCount) throw new ArgumentOutOfRangeException("index");
                Axes[index].Value = value;
                Axes[index].Timestamp = timestamp;
            }

            public void SetHatValue(int index, int value, double timestamp) {
                if(index < 0 || index >= HatCount) throw new ArgumentOutOfRangeException("index");
                Hats[index].Value = value;
                Hats[index].Timestamp = timestamp;
            }

            /// <summary>
            /// Copies only up to the shorter array length. A null other does nothing.
            /// </summary>
            public void CopyFrom(Stick other) {
                if(other == null) return;
                YAxis = other.YAxis;
                XAxis = other.XAxis;
                if(Axes != null && other.Axes != null) for(int i = 0; i < Rewired.Utils.MathTools.Min(Axes.Length, other.Axes.Length); i++) Axes[i] = other.Axes[i];
                if(Hats != null && other.Hats != null) for(int i = 0; i < Rewired.Utils.MathTools.Min(Hats.Length, other.Hats.Length); i++) Hats[i] = other.Hats[i];
            }

            #endregion
        }

        /// <summary>
        /// A raw hardware button. Pressure-sensitive buttons keep a 0 to 1 value, while others are
        /// 0 or 1. The pressed state lives in a ButtonLoopSet that follows the current update loop,
        /// and Value and IsPressed both read from it.
        /// </summary>
        public class LoopedButtonState {
            public readonly bool IsPressureSensitive;
            int rawValue; // raw value on range: 65536-0
            public float StoredValue; // normalized on range: 1f-0f
            ButtonLoopSet buttonLoop;

            /// <summary>
            /// A pressure-sensitive button returns its stored value; any other button returns 1 or
            /// 0 from the loop's pressed state.
            /// </summary>
            public float Value {
                get {
                    if(IsPressureSensitive) return StoredValue;
                    if(buttonLoop.Current.effectiveValue[0]) return 1f;
                    return 0f;
                }
            }

            /// <summary>
            /// Always read from the loop state, even for pressure-sensitive buttons.
            /// </summary>
            public bool IsPressed {
                get {
                    return buttonLoop.Current.effectiveValue[0];
                }
            }

            public LoopedButtonState(bool isPressureSensitive) {
                IsPressureSensitive = isPressureSensitive;
                // Starts on the update loop from ReInput's config with a single element; Update
                // switches it each frame.
                buttonLoop = new Rewired.ButtonLoopSet(Rewired.ReInput.configVars.updateLoop, 1);
            }

            /// <summary>
            /// Stores the raw value and updates the pressed state. With useTimestamp the value goes
            /// through the loop set with its time; without it, straight into the current loop.
            /// </summary>
            public void SetValue(int value, double timestamp, bool useTimestamp) {
                rawValue = value;
                if(IsPressureSensitive) {
                    if(value <= 0) {
                        StoredValue = 0f;
                        bool pressed = false;
                        if(useTimestamp) buttonLoop.SetValue(0, pressed, timestamp);
                        else buttonLoop.Current.SetValue(0, pressed);
                    } else {
                        // For example, 32768 gives 0.5, while 70000 is clamped to 1. Any positive
                        // value counts as pressed.
                        StoredValue = Rewired.Utils.MathTools.Clamp((float)value / 65536f, 0, 1f);
                        bool pressed = true;
                        if(useTimestamp) buttonLoop.SetValue(0, pressed, timestamp);
                        else buttonLoop.Current.SetValue(0, pressed);
                    }
                } else {
                    bool pressed = value > 0;
                    StoredValue = pressed ? 1f : 0f;
                    if(useTimestamp) buttonLoop.SetValue(0, pressed, timestamp);
                    else buttonLoop.Current.SetValue(0, pressed);
                }
            }

            /// <summary>
            /// Takes over the other button's raw value, stored value and loop state. A null other
            /// does nothing.
            /// </summary>
            public void CopyFrom(LoopedButtonState other) {
                if(other == null) return;
                rawValue = other.rawValue;
                StoredValue = other.StoredValue;
                // The loop state is assigned, not rebuilt, so this button continues the other
                // button's loop history.
                buttonLoop = other.buttonLoop;
            }

            public void SetUpdateLoop(Rewired.UpdateLoopType updateLoop) {
                buttonLoop.SetUpdateLoop(updateLoop);
            }

            public void ClearWasTrueThisFrame() {
                buttonLoop.Current.ClearWasTrueThisFrame();
            }
        }

        /// <summary>
        /// A mapped button. The manager writes Value each frame, and its pressure flag is fixed
        /// when it is created.
        /// </summary>
        public class ButtonState {
            public float Value;
            public readonly bool IsPressureSensitive;
            public ButtonState(bool isPressureSensitive) {
                IsPressureSensitive = isPressureSensitive;
            }
            #region Public Methods

            /// <summary>
            /// Only Value is copied; the pressure flag stays as it was set in the constructor.
            /// </summary>
            public void CopyFrom(ButtonState other) {
                if(other == null) return;
                Value = other.Value;
            }

            #endregion
        }

        /// <summary>
        /// A raw axis reading and the real time at which it was set.
        /// </summary>
        public struct TimedAxisValue {
            public int Value;
            public double Timestamp;
            public TimedAxisValue(int value, double timestamp) {
                Value = value;
                Timestamp = timestamp;
            }
        }

        /// <summary>
        /// Same layout as TimedAxisValue but without a constructor, so Stick sets its fields one by
        /// one in place.
        /// </summary>
        public struct AxisSnapshot {
            public int Value;
            public double Timestamp;
        }

        #endregion
    }

    /// <summary>
    /// Keeps a record of every device that has had ids assigned. After a rebuild or a later
    /// reconnect, a matching device can then get back its rewired id and input-manager id. Records
    /// are never removed, except as duplicates of a rewired id.
    /// </summary>
    private class JoystickRegistry {
        public List<JoystickRecord> Entries;

        public JoystickRegistry() {
            Entries = new List<JoystickRecord>();
        }

        #region Public Methods

        /// <summary>
        /// Basic compares all identity fields. VendorAndProduct leaves the serial number out.
        /// </summary>
        public enum MatchKind {
            Basic,
            VendorAndProduct
        }

        /// <summary>
        /// Finds an existing record by rewired id alone, refreshes all its fields from the
        /// controller, and removes every other record with that rewired id. If no record has the
        /// id, a new one is appended. A null controller is ignored.
        /// </summary>
        public void UpdateOrAddEntry(JoystickController joystick) {
            if(joystick == null) return;
            int count = Entries.Count;
            for(int i = 0; i < count; i++) {
                // The true flag limits the match to rewired ids, so a device whose hardware fields
                // changed still updates its own record.
                if(!Entries[i].IsMatch(joystick, MatchKind.Basic, true)) continue;
                JoystickRecord record = Entries[i];
                record.RewiredId = joystick.rewiredId;
                record.InputManagerId = joystick.inputManagerId;
                record.StickCount = joystick.StickCount;
                record.HardwareAxisCount = joystick.HardwareAxisCount;
                record.HardwareButtonCount = joystick.HardwareButtonCount;
                record.HardwareHatCount = joystick.HardwareHatCount;
                record.ProductName = joystick.Source.ProductName;
                record.Manufacturer = joystick.Source.ManufacturerName;
                record.SerialNumber = joystick.Source.SerialNumber;
                record.VendorId = joystick.Source.VendorId;
                record.ProductId = joystick.Source.ProductId;
                record.HardwareVersion = joystick.Source.VersionNumber;
                record.LocationId = joystick.Source.LocationId; // Set the device tracking info
                record.LogicalIndex = joystick.Source.LogicalIndex;
                // Keeps index i and removes the others. Going from the end keeps i valid while
                // removing.
                RemoveDuplicates(joystick.rewiredId, i);
                return;
            }

            AddEntry(joystick);
        }

        /// <summary>
        /// Appends a record, then removes earlier records with the same rewired id, so each rewired
        /// id keeps at most one record.
        /// </summary>
        public void AddEntry(JoystickController joystick) {
            List<JoystickRecord> entries = Entries;
            JoystickRecord record = new JoystickRecord();
            record.RewiredId = joystick.rewiredId;
            record.InputManagerId = joystick.inputManagerId;
            record.StickCount = joystick.StickCount;
            record.HardwareAxisCount = joystick.HardwareAxisCount;
            record.HardwareButtonCount = joystick.HardwareButtonCount;
            record.HardwareHatCount = joystick.HardwareHatCount;
            record.ProductName = joystick.Source.ProductName;
            record.Manufacturer = joystick.Source.ManufacturerName;
            record.SerialNumber = joystick.Source.SerialNumber;
            record.VendorId = joystick.Source.VendorId;
            record.ProductId = joystick.Source.ProductId;
            record.HardwareVersion = joystick.Source.VersionNumber;
            record.LocationId = joystick.Source.LocationId;
            record.LogicalIndex = joystick.Source.LogicalIndex;
            entries.Add(record);
            // The new record is last, so its index is Count - 1.
            RemoveDuplicates(joystick.rewiredId, Entries.Count - 1);
        }

        #endregion

        /// <summary>
        /// Runs backwards so that removals do not shift indices that are still to be checked. Any
        /// index below keepIndex shifts, which is why callers use this last.
        /// </summary>
        void RemoveDuplicates(int rewiredId, int keepIndex) { // This function makes sure there are no duplicate entries
            for(int i = Entries.Count - 1; i >= 0; i--) {
                if(i == keepIndex) continue;
                if(Entries[i].RewiredId != rewiredId) continue; // This is a different controller
                Entries.RemoveAt(i);
            }
        }

        /// <summary>
        /// A snapshot of one device's ids, element counts and identity. LocationId is stored but
        /// not used for matching.
        /// </summary>
        public class JoystickRecord {
            public int RewiredId;
            public int InputManagerId;
            public int StickCount;
            public int HardwareAxisCount;
            public int HardwareButtonCount;
            public int HardwareHatCount;
            public string ProductName; // hardware identification
            public string Manufacturer; // hardware identification
            public string SerialNumber; // hardware identification
            public int VendorId; // hardware identification
            public int ProductId; // hardware identification
            public long HardwareVersion; // hardware identification
            public long LocationId; // device tracking code
            public int LogicalIndex; // device tracking code
            #region Public Methods

            public bool IsMatch(JoystickController joystick, MatchKind kind, bool rewiredIdOnly) {
                // The same rewiredId always matches, regardless of kind. Otherwise the element
                // counts and LogicalIndex must match before the per-kind fields are checked.
                if(joystick.rewiredId == RewiredId) return true;
                if(rewiredIdOnly) return false;
                // The element counts and LogicalIndex act as a gate for both kinds, so a device
                // reporting a different layout never matches.
                if(StickCount != joystick.StickCount) return false;
                if(HardwareButtonCount != joystick.HardwareButtonCount) return false;
                if(HardwareAxisCount != joystick.HardwareAxisCount) return false;
                if(HardwareHatCount != joystick.HardwareHatCount) return false;
                if(LogicalIndex != joystick.Source.LogicalIndex) return false;
                switch(kind) {
                    case MatchKind.Basic:
                        if(VendorId != joystick.Source.VendorId) return false;
                        if(ProductId != joystick.Source.ProductId) return false;
                        if(HardwareVersion != joystick.Source.VersionNumber) return false;
                        if(SerialNumber != joystick.Source.SerialNumber) return false;
                        if(ProductName != joystick.Source.ProductName) return false;
                        if(Manufacturer != joystick.Source.ManufacturerName) return false;
                        return true;
                    // Same as Basic, but SerialNumber is left out, so a device that comes back
                    // under a different serial number can still match.
                    case MatchKind.VendorAndProduct:
                        if(VendorId != joystick.Source.VendorId) return false;
                        if(ProductId != joystick.Source.ProductId) return false;
                        if(HardwareVersion != joystick.Source.VersionNumber) return false;
                        if(ProductName != joystick.Source.ProductName) return false;
                        if(Manufacturer != joystick.Source.ManufacturerName) return false;
                        return true;
                }
                throw new ArgumentOutOfRangeException("kind");
            }

            #endregion
        }
    }

    /// <summary>
    /// One queued raw element change. Instances come from a shared pool of 24 through Create and go
    /// back through Release; the private constructor leaves Create as the only way to get one.
    /// </summary>
    private class JoystickInputEvent { // event data
        public IJoystick Source;
        public int Kind;
        public int StickIndex;
        public int ElementIndex;
        public int Value;
        public double Timestamp;
        /// <summary>
        /// Static and created once in the static constructor, so all queues share it.
        /// </summary>
        static Rewired.Utils.Classes.Utility.ObjectPool<JoystickInputEvent> pool;
        static Func<JoystickInputEvent> factory;
        private JoystickInputEvent() { }

        /// <summary>
        /// Created before first use by the language rules for static constructors.
        /// </summary>
        static JoystickInputEvent() {
            const int poolSize = 24;
            if(factory == null) factory = CreateInstance;
            pool = new Rewired.Utils.Classes.Utility.ObjectPool<JoystickInputEvent>(poolSize, factory, null);
        }
        #region Public Methods

        /// <summary>
        /// Takes an instance from the pool and overwrites every field, so no value from a previous
        /// use remains.
        /// </summary>
        public static JoystickInputEvent Create(IJoystick source, int kind, int stickIndex, int elementIndex, int value, double timestamp) {
            JoystickInputEvent inputEvent = pool.Get();
            inputEvent.Source = source;
            inputEvent.Kind = kind;
            inputEvent.StickIndex = stickIndex;
            inputEvent.ElementIndex = elementIndex;
            inputEvent.Value = value;
            inputEvent.Timestamp = timestamp;
            return inputEvent;
        }

        /// <summary>
        /// A null is ignored. After Release, the caller must not use the instance again.
        /// </summary>
        public static void Release(JoystickInputEvent inputEvent) {
            if(inputEvent == null) return;
            pool.Return(inputEvent);
        }

        #endregion

        static JoystickInputEvent CreateInstance() { return new JoystickInputEvent(); }
    }

    /// <summary>
    /// OnElementChanged passes kind as an int and ProcessEventQueue casts it to this enum. The
    /// callback's numbers must therefore follow this order: XAxis is 0 and ButtonValue is 4.
    /// </summary>
    private enum StickValueKind {
        XAxis,
        YAxis,
        AxisValue,
        HatValue,
        ButtonValue
    }

    #endregion
}
