/*
 * Keeps a ground grid under the camera and switches its material between normal and level editor
 * modes. While enabled it is registered with UpdateManager. Each GameUpdate it moves to the
 * camera's X and Z, rounded to the nearest multiple of 100, so it jumps in whole steps instead of
 * sliding. Setting CurrentGrid reapplies the material immediately.
 */
using Evtenix.HertzLib;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    internal class GroundGrid : MonoBehaviour, IUpdate
    {
        public enum GridType
        {
            Normal,
            LevelEditor
        }

        [SerializeField]
        private GridType m_CurrentGrid = GridType.Normal;
        [SerializeField]
        private Material m_NormalMaterial = null;
        [SerializeField]
        private Material m_LevelEditorMaterial = null;

        private Vector3 m_SnapPosition;

        private Renderer m_Ren;
        private Transform m_MainCam;

        /// <summary>
        /// Unlike the serialized field, setting this property applies the material straight away.
        /// </summary>
        public GridType CurrentGrid { get { return m_CurrentGrid; } set { m_CurrentGrid = value; UpdateGrid(); } }

        private Renderer Ren { get { if (!m_Ren) { m_Ren = GetComponent<Renderer>(); } return m_Ren; } }
        private Transform MainCam
        {
            get
            {
                // Camera.main is looked up again when the cached camera is destroyed or inactive,
                // so after a camera switch the grid follows the new camera.
                if (m_MainCam == null || !m_MainCam.gameObject.activeInHierarchy)
                {
                    m_MainCam = Camera.main.transform;
                }
                return m_MainCam;
            }
        }

        private static GroundGrid instance;
        /// <summary>
        /// Found by a scene search on first use and then cached. It is null if the scene has no
        /// GroundGrid.
        /// </summary>
        public static GroundGrid Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<GroundGrid>();
                }
                return instance;
            }
        }

        private void Awake()
        {
            UpdateGrid();

        }

        private void OnEnable()
        {
            UpdateManager.AddUpdate(this);
        }

        private void OnDisable()
        {
            UpdateManager.RemoveUpdate(this);
        }

        private void UpdateGrid()
        {
            switch (m_CurrentGrid)
            {
                case GridType.Normal:
                    // A missing material leaves the current material in place.
                    if (m_NormalMaterial != null)
                    {
                        Ren.material = m_NormalMaterial;
                    }
                    break;
                case GridType.LevelEditor:
                    if (m_LevelEditorMaterial != null)
                    {
                        Ren.material = m_LevelEditorMaterial;
                    }
                    break;
            }
        }

        public void GameUpdate()
        {
            m_SnapPosition = new Vector3(MainCam.position.x, 0f, MainCam.position.z);
            // Example: a camera at x = 249 gives 2.49, which rounds to 2, so the grid sits at x =
            // 200. At x = 251 it moves to 300.
            m_SnapPosition.x = Mathf.Round(m_SnapPosition.x / 100f) * 100f;
            m_SnapPosition.y = Mathf.Round(m_SnapPosition.y / 100f) * 100f;
            m_SnapPosition.z = Mathf.Round(m_SnapPosition.z / 100f) * 100f;

            transform.position = m_SnapPosition;
        }
    }
}
