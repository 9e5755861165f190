internal abstract partial class ControllerBase : System.IDisposable, HidJoystickDevice {

    /// <summary>
    /// Its Capabilities object is filled in place by QueryCapabilities, so code holding the same
    /// DeviceInfo sees those flags after construction.
    /// </summary>
    private readonly DeviceInfo _deviceInfo;
    /// <summary>
    /// Only meaningful while a handle is open; ReleaseHandle puts it back to Disconnected, and
    /// TrySetState changes it only after an open succeeds.
    /// </summary>
    private ControllerBase.ConnectionState _state;
    protected bool IsActive;
    private bool _isDisposed;
    /// <summary>
    /// A negative value means no open handle: -1 after a close, or the negative result of a failed
    /// open.
    /// </summary>
    private int _handle = -1;

    public abstract ControllerLayout Layout { get; }
    protected abstract void OnReady();
    public abstract void Update(Rewired.UpdateLoopType updateLoop);
    public abstract void Start();
    public abstract void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors);
    public abstract void Stop();

    protected enum ConnectionState : int {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
    }

    protected bool IsAttached {
        get { return _handle >= 0; }
    }

    protected int Handle {
        get { return _handle; }
    }

    protected bool IsReady {
        // A handle opened in Connecting mode also counts as ready, not only a fully Connected one.
        get { return IsAttached && (_state == ConnectionState.Connected || _state == ConnectionState.Connecting); }
    }

    public ControllerBase(DeviceInfo deviceInfo) {
        if(deviceInfo == null) throw new System.ArgumentNullException("deviceInfo");

        _deviceInfo = deviceInfo;
        // Opening and querying the device happens inside the constructor, so OnReady is invoked
        // before a derived class's constructor body has run.
        Initialize();
    }

    #region Public Properties

    public string ProductName {
        get { return _deviceInfo.ProductName; }
    }

    public string Description {
        get { return _deviceInfo.Description; }
    }

    public string Manufacturer {
        get { return _deviceInfo.Manufacturer; }
    }

    public int VendorId {
        get { return _deviceInfo.VendorId; }
    }

    public int ProductId {
        get { return _deviceInfo.ProductId; }
    }

    public Rewired.PidVid VendorProductId {
        get { return _deviceInfo.VendorProductId; }
    }

    public System.Guid InstanceGuid {
        get { return _deviceInfo.InstanceGuid; }
    }

    public bool IsBluetooth {
        get { return _deviceInfo.IsBluetooth; }
    }

    public Rewired.Controller.Extension Extension {
        get { return null; }
    }

    /// <summary>
    /// Reports the rumble flag, which QueryCapabilities fills from bit 80 of the device query.
    /// </summary>
    public bool HasRumble {
        get { return _deviceInfo.Capabilities.HasRumble; }
    }

    public int RumbleMotorCount {
        // Two motors when the rumble flag is set, otherwise zero; motorIndex values for
        // SetVibration are bounded by this.
        get { return HasRumble ? 2 : 0; }
    }

    #endregion

    #region Public Functions

    public void OnConnect() { }

    public void OnDisconnect() { }

    /// <summary>
    /// Checks if this controller's device is the same device as the passed-in device info.
    /// </summary>
    /// <param name="c">The device info to compare against.</param>
    /// <returns>True if both describe the same device.</returns>
    public bool IsSameDevice(DeviceInfo c) {
        if(c == null) return false;
        return _deviceInfo.IsSameDevice(c);
    }

    #endregion

    #region Protected Functions

    /// <summary>
    /// Switching state means closing the current handle and reopening the device in the mode for
    /// the new state, so each state change costs a close and an open.
    /// </summary>
    protected bool TrySetState(ConnectionState state) {
        if(IsAttached) {
            // Asking again for the current state keeps the existing handle and reports success.
            if(_state == state) return true;
            // If Close fails, the old handle and state are kept and the switch is abandoned.
            if(!ReleaseHandle()) return false;
        }

        _handle = DeviceHandleApi.Open(_deviceInfo.BaseKey, GetOpenMode(state), 0);
        // On a failed open the negative result stays in _handle, so IsAttached is false and _state
        // keeps its previous value.
        if(_handle < 0) return false;

        // Applied on every successful open, because a reopened handle does not keep settings from
        // the closed one.
        DeviceHandleApi.SetParameter(_handle, 4, 4000);
        _state = state;
        return true;
    }

    protected bool ReleaseHandle() {
        if(!IsAttached) return true;
        if(DeviceHandleApi.Close(_handle) < 0) return false;

        _handle = -1;
        _state = ConnectionState.Disconnected;
        return true;
    }

    #endregion

    #region Private Functions

    private void Initialize() {
        // The device is first opened in Disconnected mode just to query it; if that open fails,
        // OnReady is never called.
        if(!TrySetState(ConnectionState.Disconnected)) return;

        if(QueryCapabilities(_deviceInfo.Capabilities)) {
            // If reopening as Connected fails, the handle is already closed, so a Disconnected
            // open is tried to get a handle back.
            if(!TrySetState(ConnectionState.Connected)) {
                TrySetState(ConnectionState.Disconnected);
            }
        }

        // Runs after any successful first open, whether the capability query or the Connected
        // reopen worked or not.
        OnReady();
    }

    private bool QueryCapabilities(FeatureFlags capabilities) {
        long effectCount = 0;

        if(!IsAttached)
            return false;

        // The buffer holds all 128 force-feedback bits in whole words: 2 words of 64 bits, or 4 of
        // 32 bits.
        int element_count = 1 + 127 / HidNativeHelper.BitsPerWord;

        int bit_count = element_count * HidNativeHelper.BitsPerWord;

        // Allocates 8 bytes per word on 64-bit and 4 on 32-bit; with 64-bit words that is 2 * 8 =
        // 16 bytes.
        var buffer = new Rewired.Utils.Classes.Data.NativeBuffer(element_count * (Rewired.Utils.SystemInfo.is64Bit ? 8 : 4));

        // The request takes the buffer's length in bytes.
        if(HidNativeFunctions.InvokeIoctl(Handle, (ulong)HidNativeInterop.BuildEventBitsRequest(21, buffer.Length), (System.IntPtr)buffer) < 0)
            return false;

        capabilities.HasSine = HidNativeHelper.TestBit(90, (System.IntPtr)buffer);
        capabilities.HasConstant = HidNativeHelper.TestBit(82, (System.IntPtr)buffer);
        capabilities.HasSquare = HidNativeHelper.TestBit(88, (System.IntPtr)buffer);
        capabilities.HasTriangle = HidNativeHelper.TestBit(89, (System.IntPtr)buffer);
        capabilities.HasSawUp = HidNativeHelper.TestBit(91, (System.IntPtr)buffer);
        capabilities.HasSawDown = HidNativeHelper.TestBit(92, (System.IntPtr)buffer);
        capabilities.HasRamp = HidNativeHelper.TestBit(87, (System.IntPtr)buffer);
        capabilities.HasSpring = HidNativeHelper.TestBit(83, (System.IntPtr)buffer);
        capabilities.HasFriction = HidNativeHelper.TestBit(84, (System.IntPtr)buffer);
        capabilities.HasDamper = HidNativeHelper.TestBit(85, (System.IntPtr)buffer);
        capabilities.HasInertia = HidNativeHelper.TestBit(86, (System.IntPtr)buffer);
        capabilities.HasCustom = HidNativeHelper.TestBit(93, (System.IntPtr)buffer);
        capabilities.HasGain = HidNativeHelper.TestBit(96, (System.IntPtr)buffer);
        capabilities.HasAutocenter = HidNativeHelper.TestBit(97, (System.IntPtr)buffer);
        capabilities.HasRumble = HidNativeHelper.TestBit(80, (System.IntPtr)buffer);

        // The result of this call is not checked. If the call fails, effectCount stays 0, so
        // EffectCount becomes 0.
        HidNativeFunctions.InvokeIoctl(Handle, (ulong)HidNativeInterop.BuildEffectsRequest(), out effectCount);

        // The count is narrowed to int before it is stored.
        capabilities.EffectCount = (int)effectCount;

        return true;
    }

    private int GetOpenMode(ConnectionState state) {

        switch(state) {

            case ConnectionState.Disconnected:
                return 0;

            case ConnectionState.Connecting:
                return 1;

            case ConnectionState.Connected:
                return 2;

            // Only reached by a ConnectionState value cast from an integer outside the three
            // declared members.
            default:

                throw new System.ArgumentOutOfRangeException("state");
        }
    }

    #endregion

    #region Dispose

    public void Dispose() {
        DisposeCore(true);
        // Suppressing finalization after an explicit dispose stops the finalizer from running
        // DisposeCore a second time.
        System.GC.SuppressFinalize(this);
    }

    ~ControllerBase() {
        // The finalizer passes false; the only cleanup done here is closing the device handle,
        // which runs either way.
        DisposeCore(false);
    }

    protected virtual void DisposeCore(bool disposing) {
        // Repeated calls do nothing, so Dispose followed by the finalizer closes the handle at
        // most once.
        if(_isDisposed) return;

        // Dispose managed and unmanaged resources

        ReleaseHandle(); // release device handle

        // Set even when ReleaseHandle returned false, so later calls do not try the close again.
        _isDisposed = true;
    }

    #endregion
}
