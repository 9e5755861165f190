/// <summary>
/// Hands out shared CoreFoundationString objects built from fixed property-name literals, one per
/// static property, and defines two enums for report kinds and states. Every property getter
/// follows the same steps. It returns its matching public static cache field when that field is
/// non-null and not disposed; otherwise it builds a new instance from the literal, stores it in the
/// field and returns it. The cache fields are the only shared state. The getters need no call
/// order, and the first read of each property creates its object.
/// </summary>
internal static class HidDeviceInfo
{

   public static CoreFoundationString Transport
    {
        get
        {
            // A cached instance is reused only while it is live. If other code disposes it, the
            // next read builds a replacement instead of returning the disposed object.
            if (TransportCache != null)
            {
                if (!TransportCache.IsDisposed)
                {
                    return TransportCache;
                }
            }
            // The assignment expression stores the new instance in TransportCache and yields it in
            // one step. This read and every later read return that same object until something
            // disposes it or overwrites the field.
            return TransportCache = new CoreFoundationString("Transport");
        }
    }





    /// <summary>
    /// Values are explicit and not contiguous: Output is 129, Feature 257 and
    /// Collection 513, so the values must not be renumbered or treated as a dense range.
    /// </summary>
    public enum ReportType
    {
        /// <summary>
        /// InputMisc through InputScanCodes take the contiguous values 1 to 4; only the members
        /// after them jump.
        /// </summary>
        InputMisc = 1,
        InputButton = 2,
        InputAxis = 3,
        InputScanCodes = 4,
        Output = 129,
        Feature = 257,
        Collection = 513
    }


    /// <summary>
    /// Same create-or-reuse pattern as Transport, backed by VendorIdCache. The literal is
    /// "VendorID", whose casing differs from the property name, so keep the string as written when
    /// editing.
    /// </summary>
    public static CoreFoundationString VendorId
    {
        get
        {
            if (VendorIdCache != null)
            {
                if (!VendorIdCache.IsDisposed)
                {
                    return VendorIdCache;
                }
            }
            return VendorIdCache = new CoreFoundationString("VendorID");
        }
    }


    public static CoreFoundationString ProductId
    {
        get
        {
            if (ProductIdCache != null)
            {
                if (!ProductIdCache.IsDisposed)
                {
                    return ProductIdCache;
                }
            }
            return ProductIdCache = new CoreFoundationString("ProductID");
        }
    }


    public static CoreFoundationString VersionNumber
    {
        get
        {
            if (VersionNumberCache != null)
            {
                if (!VersionNumberCache.IsDisposed)
                {
                    return VersionNumberCache;
                }
            }
            return VersionNumberCache = new CoreFoundationString("VersionNumber");
        }
    }


    public static CoreFoundationString Manufacturer
    {
        get
        {
            if (ManufacturerCache != null)
            {
                if (!ManufacturerCache.IsDisposed)
                {
                    return ManufacturerCache;
                }
            }
            return ManufacturerCache = new CoreFoundationString("Manufacturer");
        }
    }


    public static CoreFoundationString Product
    {
        get
        {
            if (ProductCache != null)
            {
                if (!ProductCache.IsDisposed)
                {
                    return ProductCache;
                }
            }
            return ProductCache = new CoreFoundationString("Product");
        }
    }

    public static CoreFoundationString SerialNumber
    {
        get
        {
            if (SerialNumberCache != null)
            {
                if (!SerialNumberCache.IsDisposed)
                {
                    return SerialNumberCache;
                }
            }
            return SerialNumberCache = new CoreFoundationString("SerialNumber");
        }
    }

    /// <summary>
    /// Same pattern, backed by LocationIdCache. As with VendorId, the literal "LocationID" differs
    /// in casing from the property name.
    /// </summary>
    public static CoreFoundationString LocationId
    {
        get
        {
            if (LocationIdCache != null)
            {
                if (!LocationIdCache.IsDisposed)
                {
                    return LocationIdCache;
                }
            }
            return LocationIdCache = new CoreFoundationString("LocationID");
        }
    }


    public static CoreFoundationString DeviceUsage
    {
        get
        {
            if (DeviceUsageCache != null)
            {
                if (!DeviceUsageCache.IsDisposed)
                {
                    return DeviceUsageCache;
                }
            }
            return DeviceUsageCache = new CoreFoundationString("DeviceUsage");
        }
    }


    public static CoreFoundationString DeviceUsagePage
    {
        get
        {
            if (DeviceUsagePageCache != null)
            {
                if (!DeviceUsagePageCache.IsDisposed)
                {
                    return DeviceUsagePageCache;
                }
            }
            return DeviceUsagePageCache = new CoreFoundationString("DeviceUsagePage");
        }
    }




    public static CoreFoundationString PrimaryUsage
    {
        get
        {
            if (PrimaryUsageCache != null)
            {
                if (!PrimaryUsageCache.IsDisposed)
                {
                    return PrimaryUsageCache;
                }
            }
            return PrimaryUsageCache = new CoreFoundationString("PrimaryUsage");
        }
    }


    public static CoreFoundationString PrimaryUsagePage
    {
        get
        {
            if (PrimaryUsagePageCache != null)
            {
                if (!PrimaryUsagePageCache.IsDisposed)
                {
                    return PrimaryUsagePageCache;
                }
            }
            return PrimaryUsagePageCache = new CoreFoundationString("PrimaryUsagePage");
        }
    }



    /// <summary>
    /// Each getter reads and writes only its own cache field. If a getter named another property's
    /// field, two properties would share one cache, and whichever ran first would hand its string
    /// to both.
    /// </summary>
    public static CoreFoundationString MaxInputReportSize
    {
        get
        {
            if (MaxInputReportSizeCache != null)
            {
                if (!MaxInputReportSizeCache.IsDisposed)
                {
                    return MaxInputReportSizeCache;
                }
            }
            return MaxInputReportSizeCache = new CoreFoundationString("MaxInputReportSize");
        }
    }


    public static CoreFoundationString MaxOutputReportSize
    {
        get
        {
            if (MaxOutputReportSizeCache != null)
            {
                if (!MaxOutputReportSizeCache.IsDisposed)
                {
                    return MaxOutputReportSizeCache;
                }
            }
            return MaxOutputReportSizeCache = new CoreFoundationString("MaxOutputReportSize");
        }
    }

















    /// <summary>
    /// Backing field for Transport. These caches are public and writable. Setting one to null, or
    /// disposing its value, makes the matching getter build a fresh instance on its next read.
    /// Assigning a different live instance makes the getter return that instance instead.
    /// </summary>
    public static CoreFoundationString TransportCache;


    public static CoreFoundationString VendorIdCache;

    public static CoreFoundationString ProductIdCache;
    public static CoreFoundationString VersionNumberCache;

    public static CoreFoundationString ManufacturerCache;

    public static CoreFoundationString ProductCache;

    public static CoreFoundationString SerialNumberCache;

    public static CoreFoundationString LocationIdCache;

    public static CoreFoundationString DeviceUsageCache;


    public static CoreFoundationString DeviceUsagePageCache;


    public static CoreFoundationString PrimaryUsageCache;

    public static CoreFoundationString PrimaryUsagePageCache;

    public static CoreFoundationString MaxInputReportSizeCache;

    /// <summary>
    /// Last of the cache fields, one per property above. A new property needs its own field here to
    /// keep the one-field-per-getter pairing.
    /// </summary>
    public static CoreFoundationString MaxOutputReportSizeCache;

    /// <summary>
    /// Input is 0, so a default-initialized value reads as Input.
    /// </summary>
    public enum ConnectionState
    {
        Input = 0,
        Output = 1,
        Feature = 2,
        /// <summary>
        /// Count equals 3, the number of members declared before it. Adding a member before Count
        /// means updating this value to keep that relation.
        /// </summary>
        Count = 3
    }

}
