/*
 * Implemented by objects that draw their own level editor gizmos.
 */
namespace Evtenix.QuibleSphere.LevelEditor
{
    internal interface IGizmos
    {
        void DrawLevelEditorGizmos();
    }
}
