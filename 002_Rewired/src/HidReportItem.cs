/// <summary>
/// Common data for one control field in a HID input report. Subclasses reset their raw value to a
/// neutral state in ResetRawValue.
/// </summary>
internal abstract class HidReportItem
{
    public readonly ushort UsagePage;

    public readonly ushort Usage;

    public readonly int DataIndex;

    public readonly int BitSize;

    public readonly byte ReportId;

    public abstract void ResetRawValue();

    public HidReportItem(byte reportId, ushort usagePage, ushort usage, int dataIndex, int bitSize)
    {
        ReportId = reportId;
        UsagePage = usagePage;
        Usage = usage;
        DataIndex = dataIndex;
        BitSize = bitSize;
    }
}
