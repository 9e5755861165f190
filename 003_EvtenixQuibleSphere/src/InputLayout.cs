namespace Evtenix.QuibleSphere
{
    /// <summary>
    /// The gamepad elements the game's prompts use, as ids of GameInputManager's glyph table.
    /// </summary>
    internal static class InputLayout
    {
        public const int ConfirmButton = 4;
        public const int CancelButton = 5;
    }
}

namespace Evtenix.GoldUtility
{
    /// <summary>
    /// Gamepad elements by name, as ids of GameInputManager's glyph table.
    /// </summary>
    public static class ControllerButton
    {
        public const int B = 5;
        public const int DPadRight = 20;
        public const int DPadLeft = 22;
    }
}
