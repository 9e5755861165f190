/// <summary>
/// CoreFoundation type ids the element code checks references against.
/// </summary>
internal static class IoHidElementTypeIds
{
    /// <summary>
    /// The type id of CFArray.
    /// </summary>
    public static int GetArrayTypeID()
    {
        return CoreFoundationNative.CFArrayGetTypeID();
    }
}
