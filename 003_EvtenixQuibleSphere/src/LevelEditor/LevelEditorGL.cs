/*
 * Keeps a list of gizmo drawers and, after the camera on this GameObject renders, calls each one
 * between GL.PushMatrix and GL.PopMatrix. Static Add and Remove do nothing when no instance exists
 * or it is being destroyed, and they ignore duplicates and entries that are not in the list.
 * Toggle(false) stops drawing but keeps the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evtenix.QuibleSphere.LevelEditor
{
    [RequireComponent(typeof(Camera))]
    internal class LevelEditorGL : MonoBehaviour
    {
        private List<IGizmos> m_RenderObjects = new List<IGizmos>();

        private static LevelEditorGL instance;

        /// <summary>
        /// Set on destroy or application quit; afterwards Add and Remove return without touching
        /// the list, such as when other objects unregister from OnDisable during teardown.
        /// </summary>
        private bool m_Destroying;

        private bool m_Disabled;

        private static LevelEditorGL Instance
        {
            get
            {
                if (!instance) instance = FindObjectOfType<LevelEditorGL>();
                return instance;
            }
        }

        private void Awake()
        {
            m_Destroying = false;
        }

        private void OnDestroy()
        {
            m_Destroying = true;
        }

        private void OnApplicationQuit()
        {
            m_Destroying = true;
        }

        public static void Toggle(bool toggle)
        {
            if (Instance)
            {
                Instance.m_Disabled = !toggle;
            }
        }

        public static void Add(IGizmos gizmos)
        {
            if (!Instance) return;
            if (Instance.m_Destroying) return;
            if (Instance.m_RenderObjects.Contains(gizmos)) return;

            Instance.m_RenderObjects.Add(gizmos);
        }

        public static void Remove(IGizmos gizmos)
        {
            if (!Instance) return;
            if (Instance.m_Destroying) return;
            if (!Instance.m_RenderObjects.Contains(gizmos)) return;

            Instance.m_RenderObjects.Remove(gizmos);
        }

        /// <summary>
        /// Called by Unity after this GameObject's camera renders.
        /// </summary>
        private void OnPostRender()
        {
            if (!m_Disabled) Draw();
        }

        private void Draw()
        {
            if (m_RenderObjects.Count > 0)
            {
                GL.PushMatrix();

                // The finally block pops the matrix even if a drawer throws, so the GL matrix
                // stack stays balanced.
                try
                {
                    for (int i = 0; i < m_RenderObjects.Count; i++)
                    {
                        m_RenderObjects[i].DrawLevelEditorGizmos();
                    }
                }
                finally
                {
                    GL.PopMatrix();
                }
            }
        }
    }
}
