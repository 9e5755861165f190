/// <summary>
/// Holds one input device's identity strings, bus details and capability flags, filled field by
/// field by its users. ComputeInstanceGuid derives the vendor/product pair and a stable GUID from
/// the filled fields, so it must run after VendorId, ProductId and BaseKey are set. IsSameDevice
/// decides whether two records describe the same physical device.
/// </summary>
internal class DeviceInfo {
    public string InputSysPath;
    public readonly DeviceInfo.DeviceStrings Names;
    /// <summary>
    /// Created once in the constructor and filled in place later, so the reference is shared by
    /// everyone holding this DeviceInfo.
    /// </summary>
    public readonly FeatureFlags Capabilities;
    public string SysPath;
    public string SysName;
    public string SysNum;
    public string DevNode;
    public string BaseKey;
    public string DevType;
    public string ProductName;
    public bool IsInitialized;
    public bool IsBluetooth;
    public string BusType;
    public string BluetoothAddress;
    public string Version;
    public int VendorId;
    public int ProductId;
    public string Manufacturer;
    public string Description;
    public string SerialNumber;
    public Rewired.PidVid VendorProductId;
    public System.Guid InstanceGuid;

    public DeviceInfo() {
        Names = new DeviceInfo.DeviceStrings();
        Capabilities = new FeatureFlags();
    }

    public void ComputeInstanceGuid() {
        // Each id is cast to ushort, so only its low 16 bits are kept; the product id is passed
        // first.
        VendorProductId = new Rewired.PidVid((ushort)ProductId, (ushort)VendorId);
        // The GUID depends on BaseKey alone, so two records with equal BaseKey get the same
        // InstanceGuid.
        InstanceGuid = Rewired.Utils.MiscTools.CreateGuidHashSHA1(BaseKey);
    }

    /// <summary>
    /// Two devices match only when vendor, product, description, Bluetooth flag and BaseKey are all
    /// equal. Serial number and GUID are not compared.
    /// </summary>
    public bool IsSameDevice(DeviceInfo c) {
        if(c == null) return false;
        if(VendorId != c.VendorId) return false;
        if(ProductId != c.ProductId) return false;
        if(Description != c.Description) return false;
        if(IsBluetooth != c.IsBluetooth) return false;
        if(BaseKey != c.BaseKey) return false;
        return true;
    }

    public class DeviceStrings {
        public string Abs;
        public string Ev;
        public string Ff;
        public string Key;
        public string Led;
        public string Msc;
        public string Rel;
        public string Snd;
        public string Sw;
        public DeviceStrings() {}
    }
}
