using System;
using System.Collections.Generic;
using Rewired.Utils;

/// <summary>
/// One IOHIDElement of a device, built from the dictionaries HidDeviceReader.CollectElements
/// makes: its usage, cookie, logical range and child elements.
/// </summary>
internal sealed class HidElement {

    private readonly HidUsage usage;
    private readonly uint cookie;
    private readonly IntPtr elementRef;
    private readonly bool isWrapping;
    private readonly long minValue;
    private readonly long maxValue;
    private readonly List<HidElement> children;

    private HidElement(Dictionary<string, object> info) {
        usage = new HidUsage((ushort)CollectionTools.GetDictionaryValueSafe<uint>(info, "UsagePage"), (ushort)CollectionTools.GetDictionaryValueSafe<uint>(info, "Usage"));
        cookie = CollectionTools.GetDictionaryValueSafe<uint>(info, "ElementCookie");
        elementRef = CollectionTools.GetDictionaryValueSafe<IntPtr>(info, "ElementRefPtr");
        isWrapping = CollectionTools.GetDictionaryValueSafe<bool>(info, "IsWrapping");
        minValue = CollectionTools.GetDictionaryValueSafe<nint>(info, "Min");
        maxValue = CollectionTools.GetDictionaryValueSafe<nint>(info, "Max");
        // Only collections carry "Elements"; every other element gets an empty list.
        children = CreateChildElements(CollectionTools.GetDictionaryValueSafe<List<object>>(info, "Elements"));
    }

    /// <summary>
    /// One element for each dictionary in the list, in list order; a null list gives none.
    /// </summary>
    public static List<HidElement> CreateChildElements(List<object> elementInfos) {
        List<HidElement> elements = new List<HidElement>();
        if(elementInfos == null) return elements;
        for(int i = 0; i < elementInfos.Count; i++) {
            Dictionary<string, object> info = elementInfos[i] as Dictionary<string, object>;
            if(info == null) continue;
            elements.Add(new HidElement(info));
        }
        return elements;
    }

    public HidUsage Usage { get { return usage; } }

    public uint Cookie { get { return cookie; } }

    public IntPtr ElementRef { get { return elementRef; } }

    public long MinValue { get { return minValue; } }

    public long MaxValue { get { return maxValue; } }

    public List<HidElement> Children { get { return children; } }

    /// <summary>
    /// A button whose value spans a range wider than off/on, such as a pressure-sensitive button.
    /// </summary>
    public bool IsRangeDerived { get { return maxValue - minValue > 1; } }

    /// <summary>
    /// A wrapping element's value that ran past one end of the logical range continues from the
    /// other end; other values are kept.
    /// </summary>
    public int ResolveWrappedValue(int value) {
        if(!isWrapping || maxValue <= minValue) return value;
        long span = maxValue - minValue + 1;
        long offset = (value - minValue) % span;
        if(offset < 0) offset += span;
        return (int)(minValue + offset);
    }

    /// <summary>
    /// Orders by usage page, then by usage.
    /// </summary>
    public static int CompareElementUsage(HidElement a, HidElement b) {
        int result = a.usage.Page.CompareTo(b.usage.Page);
        if(result != 0) return result;
        return a.usage.Id.CompareTo(b.usage.Id);
    }
}
