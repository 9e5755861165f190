/// <summary>
/// Identifies which part of a hat a value belongs to. None means no part.
/// </summary>
internal enum HatPart
{
    None = 0,
    First = 1,
    Second = 2,
}
