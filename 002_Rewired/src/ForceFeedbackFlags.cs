/// <summary>
/// Bit flags for the supported-effects and supported-features masks of the capability record;
/// values combine with bitwise OR.
/// </summary>
internal enum ForceFeedbackFlags : uint
{
    FlagBit0 = 1u,
    FlagBit1 = 2u,
    FlagBit2 = 4u,
    FlagBit3 = 8u,
    FlagBit4 = 0x10u,
    FlagBit5 = 0x20u,
    FlagBit6 = 0x40u,
    FlagBit7 = 0x80u,
    FlagBit8 = 0x100u,
    FlagBit9 = 0x200u,
    FlagBit10 = 0x400u,
    FlagBit11 = 0x800u,
}
