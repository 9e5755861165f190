/*
 * Choice of move handle placement in the level editor: center or pivot.
 */
namespace Evtenix.QuibleSphere.LevelEditor
{
    internal enum HandleMovePivot
    {
        Center,
        Pivot
    }
}
