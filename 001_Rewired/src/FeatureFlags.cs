/// <summary>
/// Mutable set of independent flags; every flag starts false and Mode starts at 0.
/// </summary>
internal class FeatureFlags {
    public int Mode;
    public bool IsEnabled;
    public bool IsVisible;
    public bool IsLocked;
    public bool IsReadOnly;
    public bool IsHidden;
    public bool IsSelected;
    public bool IsExpanded;
    public bool IsDirty;
    public bool IsPinned;
    public bool IsFocused;
    public bool IsCached;
    public bool IsCompressed;
    public bool IsEncrypted;
    public bool IsArchived;
    public bool IsTemporary;

    public FeatureFlags() {
    }
}
