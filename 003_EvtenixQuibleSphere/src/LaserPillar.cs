/*
 * Rotates a pillar around Y and sets one max distance on every Laser found under this object.
 * Speed, start offset and max distance come from ObjectVariables change events, while Initialize
 * reads only the speed. While enabled it is registered with UpdateManager, and GameUpdate turns
 * the pillar by speed times delta time. Awake, Stop and edits to speed or offset snap it to the
 * angle it would have reached spinning since level load, whereas Initialize sets it to the bare
 * offset.
 */
using Evtenix.HertzLib;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    /// <summary>
    /// A pillar with lasers.
    /// </summary>
    [RequireComponent(typeof(ObjectVariables))]
    internal class LaserPillar : MonoBehaviour, IGameEntity, IUpdate
    {
        [SerializeField]
        private Transform m_Pillar = null;
        private float m_RotateSpeed = 5f;
        private float m_Offset;
        /// <summary>
        /// Default range given to every child laser until the Max Distance variable changes it.
        /// </summary>
        private float m_MaxDistance = 1200f;

        private const string ROTATE_FIELD_NAME = "Rotate Speed";
        private const string OFFSET_FIELD_NAME = "Start Offset";
        private const string MAX_DISTANCE_FIELD = "Max Distance";

        private ObjectVariables m_Variables;
        private Laser[] m_ChildLasers;

        private void Awake()
        {
            // Lasers are gathered once, in Awake. Lasers added under the pillar afterwards do not
            // receive distance updates.
            m_ChildLasers = GetComponentsInChildren<Laser>();
            SetMaxDistance(m_MaxDistance);

            // Awake places the pillar where it would be after spinning since level load.
            m_Pillar.localEulerAngles = new Vector3(0f, Time.timeSinceLevelLoad * m_RotateSpeed + m_Offset, 0f);
        }

        private void OnEnable()
        {
            m_Variables = GetComponent<ObjectVariables>();

            if (m_Variables != null)
            {
                m_Variables.OnFloatChanged += OnFloatChanged;
            }

            UpdateManager.AddUpdate(this);
        }

        private void OnDisable()
        {
            if (m_Variables != null)
            {
                m_Variables.OnFloatChanged -= OnFloatChanged;
            }

            UpdateManager.RemoveUpdate(this);
        }

        private void OnFloatChanged(string fieldName, float value)
        {
            if (fieldName.Equals(ROTATE_FIELD_NAME))
            {
                m_RotateSpeed = value;
                // Example: 20 s after load, at 5 degrees per second with offset 15, the pillar is
                // set to 20 × 5 + 15 = 115 degrees.
                m_Pillar.localEulerAngles = new Vector3(0f, Time.timeSinceLevelLoad * m_RotateSpeed + m_Offset, 0f);
            }
            else if (fieldName.Equals(OFFSET_FIELD_NAME))
            {
                m_Offset = value;
                m_Pillar.localEulerAngles = new Vector3(0f, Time.timeSinceLevelLoad * m_RotateSpeed + m_Offset, 0f);
            }
            else if (fieldName.Equals(MAX_DISTANCE_FIELD))
            {
                m_MaxDistance = value;
                SetMaxDistance(value);
            }
        }

        public void Initialize()
        {
            if (m_Variables != null)
            {
                m_RotateSpeed = m_Variables.GetFloat(ROTATE_FIELD_NAME);
            }

            SetMaxDistance(m_MaxDistance);

            // Play starts from the offset angle, not from the time-based angle used while editing.
            m_Pillar.localEulerAngles = new Vector3(0f, m_Offset, 0f);
        }

        public void Stop()
        {
            m_Pillar.localEulerAngles = new Vector3(0f, Time.timeSinceLevelLoad * m_RotateSpeed + m_Offset, 0f);
            SetMaxDistance(m_MaxDistance);
        }

        public void GameUpdate()
        {
            // Rotate works in local space by default, so this adds speed times frame time to the
            // yaw.
            m_Pillar.Rotate(new Vector3(0f, m_RotateSpeed, 0f) * Time.deltaTime);
        }

        private void SetMaxDistance(float value)
        {
            for (int i = 0; i < m_ChildLasers.Length; i++)
            {
                m_ChildLasers[i].MaxDistance = value;
            }
        }
    }
}
