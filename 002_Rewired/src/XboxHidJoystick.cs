/*
 * Exposes a HID gamepad as a joystick whose buttons, sticks, axes and hats are forwarded to a
 * registered handler. Construction finds top-level Joystick, Gamepad or MultiAxisController
 * elements, picks the one at the device's logical index, and recursively splits its leaf elements
 * into element collections (sticks, axes, hats) and a button list. Every kept element is
 * registered for monitoring, so changes arrive by cookie in OnElementValueChanged, while Poll
 * reads every element directly; both paths scale the values the same way and use the same stick
 * and button indices. Force feedback is optional, set up last and ticked from Update. Dispose
 * unhooks the change event and drops the lists, after which IsActive reports false.
 */
using System;
using System.Collections.Generic;
using Rewired;

sealed class XboxHidJoystick : HidJoystickBase, IDisposable, IUpdateLoopHandler, IJoystick {

    /// <summary>
    /// Button elements, sorted by usage after construction; a button's position here is the index
    /// passed to SetButton and IsButtonPressureSensitive.
    /// </summary>
    private List<HidElement> elements;
    /// <summary>
    /// One collection per hierarchy level that accepted at least one element; the list position is
    /// the stick index used by both Poll and the change handler.
    /// </summary>
    private List<HidElementCollection> collections;
    /// <summary>
    /// One single-element list per matching top-level element; used only during construction, where
    /// device.LogicalIndex chooses which one to build from.
    /// </summary>
    private List<List<HidElement>> elementChains;
    /// <summary>
    /// Null until RegisterHandler is called; Poll and OnElementValueChanged call it without a null
    /// check, so a handler must be set before either runs.
    /// </summary>
    private IJoystickElementHandler outputReceiver;
    /// <summary>
    /// Set only when an Xbox-class device reports a nonzero motor count; otherwise stays null and
    /// vibration calls do nothing.
    /// </summary>
    private HidDeviceBase forceFeedback;
    private bool disposed;

    #region Factory Methods

    /// <summary>
    /// Creates a joystick for the HID device. Returns null if it could not be created or has no usable elements.
    /// </summary>
    /// <returns></returns>
    static public XboxHidJoystick TryCreate(HidDevice hidDevice) {
        // A null device gives null without attempting construction.
        if(hidDevice == null) return null;
        XboxHidJoystick j = null;
        try {
            j = new XboxHidJoystick(hidDevice);
            // A device whose controls were all rejected is disposed and discarded rather than
            // returned.
            if(!j.IsActive) {
                // Device has no usable elements
                j.Dispose();
                return null;
            }
        } catch {
            // Any construction failure, already logged and disposed by the constructor, becomes a
            // null result.
            return null;
        }

        return j;
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Construction order matters: elements must be enumerated and sorted before the monitoring
    /// list is built, and the change event is hooked last so no event sees a half-built state.
    /// </summary>
    private XboxHidJoystick(HidDevice hidDevice) : base(hidDevice) {

        try {
            elements = new List<HidElement>();
            collections = new List<HidElementCollection>();
            elementChains = new List<List<HidElement>>();

            // If the device has no elements at all, one empty chain is added, so this check
            // passes, Initialize finds nothing, IsActive is false and TryCreate discards the
            // joystick.
            EnumerateElements();

            // Found no matching HID elements
            if(elementChains.Count == 0) throw new Exception();

            // Make sure the controller number is valid
            if(device.LogicalIndex >= elementChains.Count) throw new ArgumentOutOfRangeException("logicalDeviceNumber");

            // Only the chain at the logical index is used; for example with two gamepad top-level
            // elements and LogicalIndex 1, the second one supplies all sticks and buttons.
            Initialize(elementChains[device.LogicalIndex]);

            // Sort elements by usage
            elements.Sort(HidElement.CompareElementUsage);

            // Register the elements to be monitored
            device.SetPendingElements(BuildHIDElementCookieList());

            // Hook up event handlers
            device.ElementValueChanged += OnElementValueChanged;
        } catch {
            Logger.LogWarning("Error creating HID joystick!");
            // Dispose releases what the base opened before the exception reaches TryCreate.
            Dispose();
            throw;
        }
        outputReceiver = null;
        // Runs outside the try because it catches its own failures; any force-feedback problem
        // leaves forceFeedback null and the joystick still usable.
        InitializeForceFeedback();
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Returns the live button list, not a copy; it is null after disposal.
    /// </summary>
    public List<HidElement> HidElements {
        get { return elements; }
    }

    public int CollectionCount { get { return collections.Count; } }

    /// <summary>
    /// Out-of-range indices give null rather than throwing.
    /// </summary>
    public HidElementCollection GetCollection(int index) {
        if(index < 0 || index >= collections.Count) return null;
        return collections[index];
    }

    #endregion

    #region Private Member Functions

    private void EnumerateElements() {
        // Only page 1 elements with usage 4, 5 or 8 start a chain; every other top-level element
        // is ignored here.
        List<HidElement> allElements = device.Elements;

        if(allElements.Count == 0) {
            elementChains.Add(allElements);
            return;
        }
        foreach(HidElement element in allElements) {
            uint usagePage = element.Usage.Page;
            uint usage = element.Usage.Id;
            if(usagePage != 1) continue;
            // Joystick, Gamepad and MultiAxisController collections
            if(usage == 4 || usage == 5 || usage == 8) {
                elementChains.Add(new List<HidElement>() { element });
            }
        }
    }

    /// <summary>
    /// Sorts the elements into element collections and buttons, descending into child collections.
    /// </summary>
    private void Initialize(List<HidElement> inputElements) {
        // Each recursive call builds its own collection, so every nested level with accepted
        // elements becomes a separate stick index, added in the order the recursion finishes.
        bool hasElements = false;
        HidElementCollection collection = new HidElementCollection();

        foreach(HidElement element in inputElements) {
            uint usagePage = element.Usage.Page;
            uint usage = element.Usage.Id;
            List<HidElement> children = element.Children;

            // Elements with children are never kept themselves; only their leaves are.
            if(children.Count > 0) {
                Initialize(children);
                continue;
            }
            // Ignore pointer elements
            if(usagePage == 1 && usage == 1) continue;

            // An element the collection accepts is never also treated as a button, even if it has
            // a button usage.
            if(collection.AddElement(element)) {
                hasElements = true;
                continue;
            }
            // Elements rejected by the collection and not having a button usage are dropped.
            if(HidUsageRouter.IsButtonUsage((ushort)usagePage, (ushort)usage)) {
                elements.Add(element);
            }
        }

        if(hasElements) {
            collections.Add(collection);
        }
    }

    /// <summary>
    /// Initializes the force feedback.
    /// </summary>
    private void InitializeForceFeedback() {

        FFDeviceCapabilities ffCapabilities;
        // Kept outside the try so the cleanup below can release a device reference created before
        // a failure.
        IntPtr forceFeedbackReference = IntPtr.Zero;
        bool error = false;

        try {

            // Device must support force feedback
            if(ForceFeedbackNative.FFIsForceFeedback(device.IoService) == ForceFeedbackResult.Success) {

                if(ForceFeedbackNative.FFCreateDevice(device.IoService, ref forceFeedbackReference) != ForceFeedbackResult.Success) {
                    error = true;
                } else {
                    if(forceFeedbackReference == IntPtr.Zero) {
                        throw new Exception("ffDeviceRef was null!");
                    }

                    if(ForceFeedbackNative.FFDeviceGetForceFeedbackCapabilities(forceFeedbackReference, out ffCapabilities) != ForceFeedbackResult.Success) {
                        error = true; // Device does not report force feedback capabilities
                    } else {
                        // Only devices conforming to one of these two IOKit classes get a rumble
                        // device; others fall through with forceFeedback null and their reference
                        // is released below.
                        if(IOKitNative.IOObjectConformsTo(device.IoService, "Xbox360ControllerClass") || IOKitNative.IOObjectConformsTo(device.IoService, "Wireless360Controller")) {
                            // Detect invalid motor count
                            if(ffCapabilities.MotorCount != 0) {
                                forceFeedback = new RumbleDevice(forceFeedbackReference, ffCapabilities);
                            } else {
                                Logger.LogWarning("Detected a force-feedback capable XBox-compatible gamepad with an invalid motor count. Vibration will be disabled. Make you have installed the latest version of 360Controller driver.");
                            }
                        }
                        if(forceFeedback == null) {
                            error = true;
                        }
                    }
                }
            }
        } catch(Exception) {
            error = true;
        }
        // Once RumbleDevice owns the reference it is released through its Dispose; otherwise the
        // raw reference is released directly, with release errors ignored.
        if(error) {
            if(forceFeedback != null) {
                forceFeedback.Dispose();
                forceFeedback = null;
            } else if(forceFeedbackReference != IntPtr.Zero) {
                try {
                    ForceFeedbackNative.FFReleaseDevice(forceFeedbackReference);
                } catch {
                    // Ignore exceptions
                }
            }
        }
    }

    #endregion

    #region Private Member Functions

    /// <summary>
    /// Maps the element's range onto 0..65536 or -65536..65536. Example with MinValue 0, MaxValue
    /// 255, bidirectional: value 128 gives 128 * 131072 / 255 = 65793, minus 65536 is 257; 0 gives
    /// -65536 and 255 gives 65536. MaxValue must exceed MinValue since their difference is the
    /// divisor.
    /// </summary>
    private int ScaleValue(HidElement element, int value, bool positiveOnly) {
        value = element.ResolveWrappedValue(value);
        int min = positiveOnly ? 0 : -65536;
        int max = 65536;
        int range = max - min;
        long valueRange = element.MaxValue - element.MinValue;
        return (int)((value - element.MinValue) * range / valueRange) + min;
    }

    /// <summary>
    /// Splits 36000 evenly across the hat's positions, dividing before multiplying. With MinValue 0
    /// and MaxValue 7 each step is 4500, so value 2 gives 9000; values outside the range, such as a
    /// centred hat's null state, give -1.
    /// </summary>
    private int GetHatAngle(HidElement element, int value) {
        int max = (int)element.MaxValue;
        int min = (int)element.MinValue;
        if(value < min || value > max) return -1;
        return 36000 / (max - min + 1) * (value - min);
    }

    /// <summary>
    /// Linear search over collections; the first collection whose first element has the cookie wins
    /// and its index becomes the stick index.
    /// </summary>
    private bool FindFirstElementByCookie(out int collectionIndex, out HidElement element, uint cookie) {
        collectionIndex = 0;
        element = null;
        for(int i = 0; i < collections.Count; i++) {
            HidElement first = collections[i].FirstElement;
            if(first == null || first.Cookie != cookie) continue;
            collectionIndex = i;
            element = first;
            return true;
        }
        return false;
    }

    private bool FindLastElementByCookie(out int collectionIndex, out HidElement element, uint cookie) {
        collectionIndex = 0;
        element = null;
        for(int i = 0; i < collections.Count; i++) {
            HidElement last = collections[i].LastElement;
            if(last == null || last.Cookie != cookie) continue;
            collectionIndex = i;
            element = last;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns both the collection index and the element's position within it, which become the
    /// stick and axis indices for SetStickAxis.
    /// </summary>
    private bool FindFieldElementByCookie(out int collectionIndex, out int elementIndex, out HidElement element, uint cookie) {
        collectionIndex = 0;
        elementIndex = 0;
        element = null;
        for(int i = 0; i < collections.Count; i++) {
            HidElementCollection collection = collections[i];
            for(int j = 0; j < collection.FieldElementCount; j++) {
                HidElement fieldElement = collection.GetFieldElement(j);
                if(fieldElement == null) continue;
                if(fieldElement.Cookie != cookie) continue;
                collectionIndex = i;
                elementIndex = j;
                element = fieldElement;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same search as above over collection elements, whose positions become hat indices.
    /// </summary>
    private bool FindCollectionElementByCookie(out int collectionIndex, out int elementIndex, out HidElement element, uint cookie) {
        collectionIndex = 0;
        elementIndex = 0;
        element = null;
        for(int i = 0; i < collections.Count; i++) {
            HidElementCollection collection = collections[i];
            for(int j = 0; j < collection.CollectionElementCount; j++) {
                HidElement collectionElement = collection.GetCollectionElement(j);
                if(collectionElement == null) continue;
                if(collectionElement.Cookie != cookie) continue;
                collectionIndex = i;
                elementIndex = j;
                element = collectionElement;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Collection elements come first, then buttons; this list is what the device monitors, so an
    /// element missing here never produces change events.
    /// </summary>
    private List<HidElement> BuildHIDElementCookieList() {
        List<HidElement> tempMonitoring = new List<HidElement>();
        // Cycle through all the collections tracking each cookie
        for(int i = 0; i < collections.Count; i++) {
            tempMonitoring.AddRange(collections[i].GetAllElements());
        }
        tempMonitoring.AddRange(elements);
        return tempMonitoring;
    }

    #endregion

    #region IController Properties

    /// <summary>
    /// Reports activity only if the base is active, disposal has not happened, and at least one
    /// collection has elements or at least one non-null button exists.
    /// </summary>
    public override bool IsActive {
        get {
            if(!base.IsActive) return false;
            if(disposed) return false;
            if(collections != null) {
                for(int i = 0; i < collections.Count; i++) {
                    if(collections[i] == null) continue;
                    if(collections[i].HasElements) return true;
                }
            }
            if(elements != null) {
                for(int i = 0; i < elements.Count; i++) {
                    if(elements[i] == null) continue;
                    return true;
                }
            }
            return false;
        }
    }

    #endregion

    #region IController Methods

    /// <summary>
    /// Beyond the base checks, the other joystick must also be this type with the same number of
    /// collections.
    /// </summary>
    public override bool IsSameDevice(HidJoystickBase source, bool userInitiated) {
        if(!base.IsSameDevice(source, userInitiated)) return false;
        XboxHidJoystick js = source as XboxHidJoystick;
        if(js == null) {
            // Guard against incorrect type
            return false;
        }
        if(CollectionCount != js.CollectionCount) {
            // Different controllers with different number of collections
            return false;
        }
        return true;
    }

    /// <summary>
    /// Sets the handler that receives the element values.
    /// </summary>
    public override void RegisterHandler(IJoystickElementHandler source) {
        outputReceiver = source;
    }

    public override void Poll() {

        for(int i = 0; i < elements.Count; i++) {
            HidElement button = elements[i];
            int value = device.GetElementValue(button);
            // Poll reads every value directly, so the handler receives full state even with no
            // change events; it must be registered first or this dereferences null. Values are
            // passed on as the change events pass them: scaled or 0/1.
            outputReceiver.SetButton(this, i, button.IsRangeDerived ? ScaleValue(button, value, true) : (value > 0 ? 1 : 0));
        }
        // The loop index is the stick index, matching the collection index found by cookie in the
        // change handler.
        for(int i = 0; i < collections.Count; i++) {
            HidElementCollection collection = collections[i];
            if(collection.FirstElement != null) {
                HidElement first = collection.FirstElement;
                outputReceiver.SetStickX(this, i, ScaleValue(first, device.GetElementValue(first), false));
            }
            if(collection.LastElement != null) {
                HidElement last = collection.LastElement;
                outputReceiver.SetStickY(this, i, ScaleValue(last, device.GetElementValue(last), false));
            }
            for(int j = 0; j < collection.FieldElementCount; j++) {
                HidElement fieldElement = collection.GetFieldElement(j);
                outputReceiver.SetStickAxis(this, i, j, ScaleValue(fieldElement, device.GetElementValue(fieldElement), false));
            }
            for(int j = 0; j < collection.CollectionElementCount; j++) {
                HidElement collectionElement = collection.GetCollectionElement(j);
                // Hats go through GetHatAngle instead of ScaleValue, so unpressed hats report -1.
                outputReceiver.SetStickHat(this, i, j, GetHatAngle(collectionElement, device.GetElementValue(collectionElement)));
            }
        }
    }

    public override bool IsButtonPressureSensitive(int i) {
        if(i < 0 || i >= ButtonCount) return false;
        // Bounded by ButtonCount, which is the button list's size.
        return HidElements[i].IsRangeDerived;
    }

    /// <summary>
    /// The base update runs first, then the rumble device is ticked if one exists.
    /// </summary>
    public override void Update(UpdateLoopType updateLoopType) {
        base.Update(updateLoopType);
        if(forceFeedback != null) {
            forceFeedback.Update();
        }
    }

    #endregion

    #region IJoystick Properties

    public override SimpleToggle DeviceCategory { get { return SimpleToggle.Off; } }
    public override InputSource InputSourceType { get { return InputSource.OSX; } }
    public override int ButtonCount { get { return elements.Count; } }

    /// <summary>
    /// Sums each collection's TotalElementCount, skipping null entries.
    /// </summary>
    public override int AxisCount { get {
        int axisCount = 0;
        for(int i = 0; i < CollectionCount; i++) {
            if(collections[i] == null) continue;
            axisCount += collections[i].TotalElementCount;
        }
        return axisCount;
    } }

    /// <summary>
    /// Counts only collection elements, the same ones Poll reports through SetStickHat.
    /// </summary>
    public override int HatCount { get { int hatCount = 0;
            for(int i = 0; i < CollectionCount; i++) {
                if(collections[i] == null) continue;
                hatCount += collections[i].CollectionElementCount;
            }
            return hatCount; } }

    #endregion

    #region JoystickForceFeedbackCapabilities Properties

    /// <summary>
    /// Can be nonzero while HasVibrationMotors is false, since that property also requires the
    /// effect-player interface.
    /// </summary>
    public override int VibrationMotorCount {
        get {
            if(forceFeedback == null) return 0;
            return forceFeedback.MotorCount;
        }
    }

    /// <summary>
    /// True only when the force-feedback object implements IForceEffectPlayer; SetForce and
    /// StopVibration rely on this check before casting.
    /// </summary>
    public override bool HasVibrationMotors {
        get {
            if(!(forceFeedback is IForceEffectPlayer)) return false;
            return true;
        }
    }

    #endregion

    #region JoystickForceFeedback Methods

    /// <summary>
    /// Silently does nothing on devices without an effect player.
    /// </summary>
    public override void SetForce(int motor, float magnitude, bool doClamp) {
        if(!HasVibrationMotors) return;
        (forceFeedback as IForceEffectPlayer).PlayEffect(motor, magnitude, doClamp);
    }

    public override void StopVibration() {
        if(!HasVibrationMotors) return;
        (forceFeedback as IForceEffectPlayer).StopEffects();
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Drains the whole queue on each call, reusing one value struct; every dequeued value is
    /// released after dispatch, including ones whose cookie matches nothing.
    /// </summary>
    void OnElementValueChanged(HidValueQueue queue) {
        if(queue == null) return;

        HidElementValue value = default(HidElementValue);
        while(queue.TryDequeue(ref value)) {
            uint cookie = value.Cookie;
            int intValue = value.IntegerValue;
            int collectionIndex;
            int elementIndex;
            HidElement element;

            // Lookups run in the same order as Poll (stick X, stick Y, axis, hat, button), so a
            // cookie found in an earlier role is never checked against later ones.
            if(FindFirstElementByCookie(out collectionIndex, out element, cookie)) {
                outputReceiver.SetStickX(this, collectionIndex, ScaleValue(element, intValue, false));
            } else if(FindLastElementByCookie(out collectionIndex, out element, cookie)) {
                outputReceiver.SetStickY(this, collectionIndex, ScaleValue(element, intValue, false));
            } else if(FindFieldElementByCookie(out collectionIndex, out elementIndex, out element, cookie)) {
                outputReceiver.SetStickAxis(this, collectionIndex, elementIndex, ScaleValue(element, intValue, false));
            } else if(FindCollectionElementByCookie(out collectionIndex, out elementIndex, out element, cookie)) {
                outputReceiver.SetStickHat(this, collectionIndex, elementIndex, GetHatAngle(element, intValue));
            } else {
                // Buttons are searched last; the first button with the cookie receives the value
                // and the search stops. Pressure-sensitive buttons are scaled to 0..65536, others
                // report 0 or 1.
                for(int i = 0; i < elements.Count; i++) {
                    HidElement button = elements[i];
                    if(button.Cookie != cookie) continue;
                    if(button.IsRangeDerived) {
                        outputReceiver.SetButton(this, i, ScaleValue(button, intValue, true));
                    } else {
                        outputReceiver.SetButton(this, i, intValue > 0 ? 1 : 0);
                    }
                    break;
                }
            }
            value.Release();
        }
    }

    #endregion

    #region Cleanup

    /// <summary>
    /// The finalizer path skips managed cleanup and only marks the object disposed before the base
    /// runs.
    /// </summary>
    ~XboxHidJoystick() {
        Dispose(false);
    }

    /// <summary>
    /// The disposed flag makes repeated calls no-ops, so the base is disposed only once.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if(disposed) return;
        if(disposing) {
            // Unregister event handlers
            if(device != null) {
                device.ElementValueChanged -= OnElementValueChanged;
            }
            // Dropping the lists makes IsActive false and lets later property reads see null
            // lists.
            elementChains = null;
            collections = null;
            elements = null;
            if(forceFeedback != null) {
                forceFeedback.Dispose();
            }
        }
        disposed = true;
        base.Dispose(disposing);
    }

    #endregion
}
