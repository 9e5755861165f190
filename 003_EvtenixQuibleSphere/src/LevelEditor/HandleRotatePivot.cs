/*
 * Whether level editor rotation handles work in local or global space.
 */
namespace Evtenix.QuibleSphere.LevelEditor
{
    internal enum HandleRotatePivot
    {
        Local,
        Global
    }
}
