/// <summary>
/// Holds a fixed key code plus position and held state that subclasses set and the properties
/// expose read-only.
/// </summary>
internal abstract class KeyInput {

    public readonly int KeyCode;

    public KeyInput(int keyCode) {
        this.KeyCode = keyCode;
    }

    protected int Position;
    protected bool IsHeld;

    #region Public Properties

    public int CurrentPosition { get { return Position; } }

    public bool HeldState { get { return IsHeld; } }

    #endregion
}
