/// <summary>
/// Immutable pair of a HID usage page and a usage ID; on every read, UsageName resolves the pair
/// through the shared UsageNameTable.
/// </summary>
internal sealed class HidUsage {

    private ushort usagePage;
    private ushort usageId;

    public HidUsage(ushort usagePage, ushort usageId) {
        this.usagePage = usagePage;
        this.usageId = usageId;
    }

    public ushort Page {
        get {
            return usagePage;
        }
    }

    public ushort Id {
        get {
            return usageId;
        }
    }

    public string UsageName {
        get {
            return UsageNameTable.Instance.GetUsageName(usagePage, usageId);
        }
    }
}
