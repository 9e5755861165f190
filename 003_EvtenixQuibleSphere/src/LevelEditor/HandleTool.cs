/*
 * Active level editor transform tool, or None when no tool is active.
 */
namespace Evtenix.QuibleSphere.LevelEditor
{
    internal enum HandleTool
    {
        None,
        Move,
        Rotate,
        Scale
    }
}
