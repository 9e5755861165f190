/*
 * Reads a HID device's properties and its element tree into plain dictionaries keyed by fixed
 * names. Device-level string and number properties are looked up by key and added under set names;
 * when a value is missing or of the wrong type, an empty string or 0 is added instead.
 * CollectElements turns an array of element refs into one dictionary per HID element and recurses
 * into collection elements' children. CoreFoundationHelpers handle string conversion and copy
 * array contents for that walk.
 */
using System;
using System.Collections.Generic;

internal static class CoreFoundationHelpers {
    /// <summary>
    /// A null ref or a non-string type gives an empty string, so callers get "" rather than an
    /// error when an element has no name.
    /// </summary>
    public static string ConvertCFStringToString(IntPtr cfString) {
        if(cfString == IntPtr.Zero) return string.Empty;
        if((int)CoreFoundationNative.CFGetTypeID(cfString) != CoreFoundationString.GetTypeID()) return string.Empty;
        return CoreFoundationString.GetString(cfString);
    }

    public static IntPtr[] CopyArrayElements(IntPtr cfArray) {
        // Returning null rather than an empty array lets CollectElements tell an absent children
        // array from an empty one.
        if(cfArray == IntPtr.Zero) {
            return null;
        }
        IntPtr[] result = new IntPtr[(int)CoreFoundationNative.CFArrayGetCount(cfArray)];
        for(int i = 0; i < result.Length; i++) {
            result[i] = CoreFoundationNative.CFArrayGetValueAtIndex(cfArray, (CFIndex)i);
        }
        return result;
    }
}

internal static class HidDeviceReader {
    /// <summary>
    /// All twelve keys are added with defaults, so the dictionary always ends up with every key.
    /// Dictionary.Add throws on a key that is already present, so passing a dictionary that already
    /// holds any of them fails.
    /// </summary>
    public static void AddDeviceProperties(IntPtr device, Dictionary<string, object> properties) {
        if(device == IntPtr.Zero || properties == null) {
            throw new ArgumentNullException();
        }

        AddStringProperty(device, properties, "Product", HidDeviceInfo.Product, true);
        AddStringProperty(device, properties, "Manufacturer", HidDeviceInfo.Manufacturer, true);
        AddStringProperty(device, properties, "SerialNumber", HidDeviceInfo.SerialNumber, true);

        AddStringProperty(device, properties, "Transport", HidDeviceInfo.Transport, true);
        AddNumberProperty(device, properties, "VendorID", HidDeviceInfo.VendorId, true);
        AddNumberProperty(device, properties, "ProductID", HidDeviceInfo.ProductId, true);
        AddNumberProperty(device, properties, "VersionNumber", HidDeviceInfo.VersionNumber, true);
        AddNumberProperty(device, properties, "LocationID", HidDeviceInfo.LocationId, true);

        AddNumberProperty(device, properties, "PrimaryUsagePage", HidDeviceInfo.PrimaryUsagePage, true);
        AddNumberProperty(device, properties, "PrimaryUsage", HidDeviceInfo.PrimaryUsage, true);

        AddNumberProperty(device, properties, "MaxInputReportSize", HidDeviceInfo.MaxInputReportSize, true);
        AddNumberProperty(device, properties, "MaxOutputReportSize", HidDeviceInfo.MaxOutputReportSize, true);
    }

    /// <summary>
    /// A null input returns null. skipChildElements applies only to this level; the recursive call
    /// passes false, so every child of a collection is listed.
    /// </summary>
    public static List<object> CollectElements(IntPtr[] elements, bool skipChildElements) {
        if(elements == null) {
            return null;
        }

        List<object> result = new List<object>();

        for(int i = 0; i < elements.Length; i++) {
            IntPtr element = elements[i];
            // Null entries and refs that are not HID elements are skipped without adding anything.
            if(element == IntPtr.Zero) continue;

            CFTypeId type = CoreFoundationNative.CFGetTypeID(element);
            if((int)type != (int)HidNative.IOHIDElementGetTypeID()) continue;

            // if the element has a parent it is a member of a multi-axis element; skip
            bool hasParent = HidNative.IOHIDElementGetParent(element) != IntPtr.Zero;
            if(skipChildElements && hasParent) continue;

            uint usagePage = HidNative.IOHIDElementGetUsagePage(element);
            uint usage = HidNative.IOHIDElementGetUsage(element);

            var info = new Dictionary<string, object>();
            info.Add("UsagePage", usagePage);
            info.Add("Usage", usage);
            info.Add("ElementCookie", HidNative.GetElementCookie(element).Value);

            // The raw element pointer is kept so a consumer can pass the element ref back to HID
            // calls later.
            info.Add("ElementRefPtr", element);
            info.Add("Name", CoreFoundationHelpers.ConvertCFStringToString(HidNative.IOHIDElementGetName(element)));
            info.Add("HasNullState", HidNative.IOHIDElementHasNullState(element));
            info.Add("IsArray", HidNative.IOHIDElementIsArray(element));
            info.Add("IsRelative", HidNative.IOHIDElementIsRelative(element));
            info.Add("IsWrapping", HidNative.IOHIDElementIsWrapping(element));

            info.Add("ReportSize", HidNative.IOHIDElementGetReportSize(element));
            // Logical max and min give the element's value range.
            info.Add("Max", HidNative.IOHIDElementGetLogicalMax(element).value);
            info.Add("Min", HidNative.IOHIDElementGetLogicalMin(element).value);

            // Only collection elements get an "Elements" key, holding a nested list built the same
            // way.
            if(HidNative.IOHIDElementGetType(element) == HidDeviceInfo.ReportType.Collection) {
                var children = CoreFoundationHelpers.CopyArrayElements(HidNative.IOHIDElementGetChildren(element));
                if(children != null) {
                    var childElements = CollectElements(children, false);
                    if(childElements != null) {
                        info.Add("Elements", childElements);
                    }
                }
            }

            result.Add(info);
        }

        return result;
    }

    public static void AddStringProperty(IntPtr device, Dictionary<string, object> properties, string name, CoreFoundationString key, bool addDefault = false) {
        // A null or empty name, or a null key wrapper or pointer, throws before any lookup.
        if(device == IntPtr.Zero || properties == null || name == null || name == string.Empty || key == null || (IntPtr)key == IntPtr.Zero) {
            throw new ArgumentNullException();
        }

        IntPtr p = HidNative.IOHIDDeviceGetProperty(device, (IntPtr)key);
        // If the property is absent or is not a CFString and addDefault is false, nothing is
        // added.
        if(p != IntPtr.Zero && (int)CoreFoundationNative.CFGetTypeID(p) == CoreFoundationString.GetTypeID()) {
            properties.Add(name, CoreFoundationString.GetString(p));
            return;
        }

        if(addDefault) {
            properties.Add(name, string.Empty);
        }
    }

    public static void AddNumberProperty(IntPtr device, Dictionary<string, object> properties, string name, CoreFoundationString key, bool addDefault = false) {
        if(device == IntPtr.Zero || properties == null || name == null || name == string.Empty || key == null || (IntPtr)key == IntPtr.Zero) {
            throw new ArgumentNullException();
        }

        IntPtr p = HidNative.IOHIDDeviceGetProperty(device, (IntPtr)key);
        if(p != IntPtr.Zero && (int)CoreFoundationNative.CFGetTypeID(p) == (int)CoreFoundationNative.CFNumberGetTypeID()) {
            // The byte size picks the read. An 8-byte number is read as long; a 4-byte number such
            // as a vendor ID is read as int and widened. Any other size, for example 2 bytes,
            // throws.
            long byteSize = (long)CoreFoundationNative.CFNumberGetByteSize(p);
            long value;
            switch(byteSize) {
                case 8L:
                    value = CoreFoundationNative.ReadCFNumberAsLong(p);
                    break;
                case 4L:
                    value = CoreFoundationNative.ReadCFNumberAsInt(p);
                    break;
                default:
                    throw new Exception("Unexpected number of bytes in CFNumber: " + byteSize);
            }
            // Values are always boxed as long whatever their stored size, so consumers must unbox
            // them as long.
            properties.Add(name, value);
            return;
        }

        if(addDefault) {
            // The default 0L keeps the boxed type the same as for values that are found.
            properties.Add(name, 0L);
        }
    }
}
