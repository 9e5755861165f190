/*
 * Which axis, plane or free mode an editor transform handle constrains.
 */
namespace Evtenix.QuibleSphere.LevelEditor
{
    internal enum HandleAxis
    {
        None,
        X,
        Y,
        Z,
        XY,
        XZ,
        YZ,
        Screen,
        Free,
        Snap
    }
}
