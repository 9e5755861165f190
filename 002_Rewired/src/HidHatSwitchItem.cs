/// <summary>
/// Holds one HID hat-switch field and turns its raw value into a direction where each step adds
/// 4500, or into -1 when the value lies outside the logical range. The constructor picks a neutral
/// raw value just outside that range, min-1 or else max+1, so a reset hat reads -1.
/// </summary>
internal class HidHatSwitchItem : HidReportItem
{
    public readonly int LogicalMin;

    public readonly int LogicalMax;

    public readonly int NeutralValue;

    public readonly int OutOfRangeValue;

    public readonly uint Units;

    public readonly uint UnitsExponent;

    public readonly int ReportIndex;

    private readonly int m_stepSize;

    public uint rawValue;

    public int Value
    {
        get
        {
            if (rawValue >= LogicalMin)
            {
                if (rawValue > LogicalMax)
                {
                    return -1;
                }
                // Example: range 0..7 gives step 1, so raw 2 gives 9000; range 0..15 gives step 2,
                // so raw 2 and raw 3 both give 4500.
                int num = (int)(((long)rawValue - LogicalMin) / m_stepSize * 4500L);
                // A result of 36000 or more wraps to 0.
                return (num < 36000) ? num : 0;
            }
            return -1;
        }
    }

    public HidHatSwitchItem(byte reportId, ushort usagePage, ushort usage, int dataIndex, int bitSize, int logicalMin, int logicalMax, int physicalMin, int physicalMax, uint units, uint unitsExp, int reportIndex)
        : base(reportId, usagePage, usage, dataIndex, bitSize)
    {
        LogicalMin = logicalMin;
        LogicalMax = logicalMax;
        Units = units;
        UnitsExponent = unitsExp;
        ReportIndex = reportIndex;
        NeutralValue = logicalMin - 1;
        if (NeutralValue < 0)
        {
            NeutralValue = logicalMax + 1;
        }
        OutOfRangeValue = -1;
        int num = logicalMax - logicalMin + 1;
        // The step is an eighth of the number of values, and never below 1.
        m_stepSize = Rewired.Utils.MathTools.Clamp(num / 8, 1, int.MaxValue);
        ResetRawValue();
    }

    public override void ResetRawValue()
    {
        rawValue = (uint)NeutralValue;
    }
}
