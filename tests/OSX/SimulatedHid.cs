/*
 * Builds HidDevice objects as the macOS plug-in would have after reading IOKit, with no IOKit
 * involved. Element makes one element dictionary and nests its children under "Elements". Device
 * makes a HidDevice without running its constructor. It turns the element dictionaries into
 * HidElements through the plug-in's own CreateChildElements and sets the device's private fields
 * through Wiring. Gamepad uses both to build the standard pad. Call invokes a non-public method by
 * name.
 */
extern alias OSX;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Host.Game;

namespace Tests.OSX {

    /// <summary>
    /// HID devices as the macOS plug-in sees them after reading IOKit, built without IOKit: the
    /// device's properties and the element dictionaries HidDeviceReader.CollectElements makes.
    /// </summary>
    internal static class SimulatedHid {

        /// <summary>
        /// The defaults, min 0 and max 1, make a plain button. ReportSize is 8 for every element,
        /// whatever its range. Min and Max are stored as nint.
        /// </summary>
        public static Dictionary<string, object> Element(uint page, uint usage, uint cookie, long min = 0, long max = 1, bool wrapping = false, params Dictionary<string, object>[] children) {
            var info = new Dictionary<string, object> {
                { "UsagePage", page }, { "Usage", usage }, { "ElementCookie", cookie }, { "ElementRefPtr", IntPtr.Zero },
                { "Name", string.Empty }, { "HasNullState", false }, { "IsArray", false }, { "IsRelative", false },
                { "IsWrapping", wrapping }, { "ReportSize", 8u }, { "Max", (nint)max }, { "Min", (nint)min },
            };
            // The key is added only when there are children, so a leaf has no "Elements" entry at
            // all rather than an empty list.
            if(children.Length > 0) info.Add("Elements", new List<object>(children));
            return info;
        }

        public static OSX::HidDevice Device(string product, long vendorId, long productId, string serial, params Dictionary<string, object>[] elements) {
            // GetUninitializedObject skips the constructor, so the three fields set below are the
            // only fields the device has set.
            var device = (OSX::HidDevice)RuntimeHelpers.GetUninitializedObject(typeof(OSX::HidDevice));
            var properties = new Dictionary<string, object> {
                { "Product", product }, { "Manufacturer", "Maker" }, { "SerialNumber", serial }, { "Transport", "USB" },
                { "VendorID", vendorId }, { "ProductID", productId }, { "VersionNumber", 1L }, { "LocationID", 0x14100000L },
                { "PrimaryUsagePage", 1L }, { "PrimaryUsage", 5L },
            };
            List<OSX::HidElement> list = OSX::HidElement.CreateChildElements(new List<object>(elements));
            Wiring.Set(device, "_properties", properties);
            Wiring.Set(device, "_elements", list);
            // The count is taken from the list just built, so it always matches _elements.
            Wiring.Set(device, "_elementCount", list.Count);
            return device;
        }

        public static object Call(object target, string method, params object[] args) {
            // A Type given as target means a static call with a null instance; any other target is
            // searched by its runtime type. The flags leave out Public, so only non-public methods
            // are found.
            Type type = target as Type ?? target.GetType();
            return type.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).Invoke(target is Type ? null : target, args);
        }

        /// <summary>
        /// A gamepad collection: X, Y, Z and Rz, a hat, buttons 2, 1 and 3, a pressure-sensitive
        /// button 4, and a nested level with Rx and Ry.
        /// </summary>
        public static OSX::HidDevice Gamepad(string serial = "A", long productId = 2) {
            // The buttons are listed 2, 1, 3 out of usage order. A vendor-defined page element
            // sits among them. The top collection has min and max 0, like a container, with no
            // input range of its own.
            return Device("Pad One", 0x1209, productId, serial,
                Element(1, 5, 1, 0, 0, false,
                    Element(1, 0x30, 10, 0, 255), Element(1, 0x31, 11, 0, 255), Element(1, 0x32, 12, 0, 255), Element(1, 0x35, 13, 0, 255),
                    Element(1, 0x39, 14, 0, 7),
                    Element(9, 2, 21), Element(9, 1, 20), Element(9, 3, 22), Element(9, 4, 23, 0, 255),
                    Element(0xFF00, 1, 30),
                    Element(1, 0, 2, 0, 0, false, Element(1, 0x33, 15, 0, 255), Element(1, 0x34, 16, 0, 255))));
        }
    }
}
