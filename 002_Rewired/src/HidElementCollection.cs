using System.Collections.Generic;

/// <summary>
/// The axes and hats of one element level of a joystick, as one stick: X as the first element, Y
/// as the last, the other axes as field elements and the hat switches as collection elements.
/// </summary>
internal sealed class HidElementCollection {

    private const ushort UsageX = 0x30;
    private const ushort UsageY = 0x31;

    private HidElement firstElement;
    private HidElement lastElement;
    private readonly List<HidElement> fieldElements = new List<HidElement>();
    private readonly List<HidElement> collectionElements = new List<HidElement>();

    /// <summary>
    /// Takes an axis or hat switch and returns true; returns false for any other element. The
    /// first Generic Desktop X and Y become the stick's X and Y; further axes are field elements.
    /// </summary>
    public bool AddElement(HidElement element) {
        ushort page = element.Usage.Page;
        ushort usage = element.Usage.Id;
        if(HidUsageRouter.IsHatSwitchUsage(page, usage)) {
            collectionElements.Add(element);
            return true;
        }
        if(!HidUsageRouter.IsAnalogUsage(page, usage)) return false;
        if(page == 1 && usage == UsageX && firstElement == null) {
            firstElement = element;
        } else if(page == 1 && usage == UsageY && lastElement == null) {
            lastElement = element;
        } else {
            fieldElements.Add(element);
        }
        return true;
    }

    public bool HasElements { get { return TotalElementCount > 0 || collectionElements.Count > 0; } }

    public HidElement FirstElement { get { return firstElement; } }

    public HidElement LastElement { get { return lastElement; } }

    public int FieldElementCount { get { return fieldElements.Count; } }

    public HidElement GetFieldElement(int index) {
        if(index < 0 || index >= fieldElements.Count) return null;
        return fieldElements[index];
    }

    public int CollectionElementCount { get { return collectionElements.Count; } }

    public HidElement GetCollectionElement(int index) {
        if(index < 0 || index >= collectionElements.Count) return null;
        return collectionElements[index];
    }

    /// <summary>
    /// The number of axes: X and Y when present, and the field elements.
    /// </summary>
    public int TotalElementCount {
        get { return (firstElement != null ? 1 : 0) + (lastElement != null ? 1 : 0) + fieldElements.Count; }
    }

    /// <summary>
    /// X, Y, the other axes, then the hats.
    /// </summary>
    public IEnumerable<HidElement> GetAllElements() {
        if(firstElement != null) yield return firstElement;
        if(lastElement != null) yield return lastElement;
        for(int i = 0; i < fieldElements.Count; i++) yield return fieldElements[i];
        for(int i = 0; i < collectionElements.Count; i++) yield return collectionElements[i];
    }
}
