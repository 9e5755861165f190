/// <summary>
/// Holds one HID axis field and turns its latest raw report value into a scaled signed value. The
/// constructor fixes the logical range and centre, falling back to a range derived from the bit
/// size when the descriptor range is unusable, and prepares sign extension for signed fields. Value
/// sign-extends rawValue and maps it linearly onto -65535..65535, or onto 0..65535 for axis
/// buttons; a raw value equal to the centre gives NeutralValue, which is zero. ResetRawValue stores
/// the centre, so an axis with no report yet reads neutral.
/// </summary>
internal class HidAxisItem : HidReportItem
{
    private int m_signedThreshold;

    private int m_signExtendOffset;

    private bool m_signExtend;

    public readonly bool IsSigned;

    public readonly int LogicalMin;

    public readonly int LogicalMax;

    public readonly int CenterValue;

    public readonly int ScaledMin;

    public readonly int ScaledMax;

    public readonly int NeutralValue;

    public readonly uint Units;

    public readonly uint UnitsExponent;

    public readonly int ReportIndex;

    public uint rawValue;

    public virtual int Value
    {
        get
        {
            int value = (int)rawValue;
            // Example for a signed 8-bit field: the threshold is 127 and the offset -256, so raw
            // 255 becomes -1.
            if (IsSigned && m_signExtend && value > m_signedThreshold)
            {
                value += m_signExtendOffset;
            }
            if (value != CenterValue)
            {
                return (int)MapRange(value, LogicalMin, LogicalMax, ScaledMin, ScaledMax);
            }
            return NeutralValue;
        }
    }

    public HidAxisItem(byte reportId, ushort usagePage, ushort usage, int dataIndex, int bitSize, int logicalMin, int logicalMax, int physicalMin, int physicalMax, uint units, uint unitsExp, int reportIndex, bool isAxisButton)
        : base(reportId, usagePage, usage, dataIndex, bitSize)
    {
        LogicalMin = logicalMin;
        LogicalMax = logicalMax;
        Units = units;
        UnitsExponent = unitsExp;
        ReportIndex = reportIndex;
        IsSigned = logicalMin < 0 || logicalMax < 0;
        // Usable descriptor range: the centre is half the span, not the midpoint of min and max;
        // 0..255 gives 127, and 10..20 gives 5.
        if (logicalMin <= logicalMax && logicalMax - logicalMin >= 2)
        {
            CenterValue = (LogicalMax - LogicalMin) / 2;
        }
        else
        {
            // A range from 0 to a negative max, with a matching physical range, is read as
            // unsigned.
            if (logicalMin == 0 && logicalMax < 0 && physicalMin == 0 && physicalMax < 0)
            {
                IsSigned = false;
            }
            // Otherwise the range comes from the bit size; 8 unsigned bits give 0..255 centred at
            // 128, and 8 signed bits give -128..127 centred at 0.
            if (bitSize > 1 && bitSize < 32)
            {
                int range = 1 << bitSize;
                if (IsSigned)
                {
                    CenterValue = 0;
                    LogicalMin = (range >> 1) * -1;
                    LogicalMax = (range >> 1) - 1;
                }
                else
                {
                    CenterValue = range >> 1;
                    LogicalMin = 0;
                    LogicalMax = range - 1;
                }
            }
            else if (IsSigned)
            {
                CenterValue = 0;
                LogicalMin = -32768;
                LogicalMax = 32767;
            }
            else
            {
                CenterValue = 32768;
                LogicalMin = 0;
                LogicalMax = 65535;
            }
        }
        NeutralValue = 0;
        ScaledMin = -65535;
        ScaledMax = 65535;
        if (IsSigned)
        {
            SetupSignExtension();
            // For signed fields the centre is recomputed from the descriptor's own min and max,
            // overriding the value chosen above; -128..127 gives 0.
            CenterValue = logicalMax + 1 + logicalMin;
        }
        // Axis buttons map from 0 onto 0..65535 and rest at 0.
        if (isAxisButton)
        {
            LogicalMin = 0;
            CenterValue = 0;
            ScaledMin = 0;
        }
        ResetRawValue();
    }

    public override void ResetRawValue()
    {
        rawValue = (uint)CenterValue;
    }

    private static float MapRange(float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        float result;
        // fromMax is turned into the source span here; a span near zero returns toMin instead of
        // dividing by zero.
        if (Rewired.Utils.MathTools.Approximately(fromMax -= fromMin, 0f))
        {
            result = toMin;
        }
        else
        {
            float num = (toMax -= toMin);
            result = (value - fromMin) * num / fromMax + toMin;
        }
        return result;
    }

    /// <summary>
    /// Values above half the range minus one get the full range subtracted; fields of zero bits, or
    /// 32 bits or more, are not extended.
    /// </summary>
    private void SetupSignExtension()
    {
        if (BitSize <= 0 || BitSize >= 32)
        {
            return;
        }
        int range = 1 << BitSize;
        int half = range >> 1;
        m_signedThreshold = half - 1;
        m_signExtendOffset = range * -1;
        m_signExtend = true;
    }
}
