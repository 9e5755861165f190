/*
 * Places the level's spawn point just above this block and sets the camera's starting angle.
 * Initialize computes the position and applies the "Start Rotation" variable. On each respawn the
 * camera eases back to that angle unless a checkpoint is active, and Stop puts the spawn point
 * back where Initialize placed it.
 */
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    [RequireComponent(typeof(ObjectVariables))]
    internal class SpawnpointBlock : MonoBehaviour, IGameEntity
    {
        [SerializeField]
        private Transform m_Spawnpoint;
        private Vector3 m_OriginalSpawnpoint;
        
        private float m_StartCameraRotation;
        
        private Vector3 m_SpawnPos = Vector3.zero;

        private const string START_ROTATION_VAR = "Start Rotation";

        private ObjectVariables m_Variables;
        
        public ObjectVariables Variables
        {
            get
            {
                if (!m_Variables)
                {
                    m_Variables = GetComponent<ObjectVariables>();
                }
                
                return m_Variables;
            }
        }

        public void Initialize()
        {
            // Height is 3 units per unit of y scale plus 0.5: a block at y 2 with y scale 1 gives
            // a spawn y of 5.5. The camera snap below needs CameraController.Instance to exist.
            m_SpawnPos = new Vector3(transform.position.x, transform.position.y + 3f * transform.localScale.y + 0.5f, transform.position.z);

            m_Spawnpoint.position = m_SpawnPos;
            m_OriginalSpawnpoint = m_Spawnpoint.position;

            m_StartCameraRotation = Variables.GetFloat(START_ROTATION_VAR);

            CameraController.Instance.SetRotation(m_StartCameraRotation);
        }

        private void OnEnable()
        {
            PlayerStats.OnPlayerRespawn += OnPlayerRespawn;
            Variables.OnFloatChanged += OnFloatChanged;
        }

        private void OnDisable()
        {
            PlayerStats.OnPlayerRespawn -= OnPlayerRespawn;
            Variables.OnFloatChanged -= OnFloatChanged;
        }

        private void OnPlayerRespawn(Vector3 position)
        {
            if (!CheckpointBlock.AnyCheckpointsActive)
            {
                CameraController.Instance.LerpToRotation(m_StartCameraRotation);
            }
        }

        /// <summary>
        /// An edited rotation takes effect at the next respawn, not immediately.
        /// </summary>
        private void OnFloatChanged(string fieldName, float value)
        {
            if (fieldName.Equals(START_ROTATION_VAR))
            {
                m_StartCameraRotation = value;
            }
        }

        public void Stop()
        {
            m_Spawnpoint.position = m_OriginalSpawnpoint;
        }
    }
}
