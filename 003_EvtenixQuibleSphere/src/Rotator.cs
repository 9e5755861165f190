/*
 * Spins its transform at m_RotateDirection degrees per second in local space. The y component
 * comes from the object's "Rotate Speed" variable at Initialize and on every later edit. Awake and
 * Initialize start the rotation from zero, and Stop snaps it back to zero.
 */
using Evtenix.HertzLib;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    [RequireComponent(typeof(ObjectVariables))]
    internal class Rotator : MonoBehaviour, IGameEntity, IUpdate
    {
        private const string ROTATE_FIELD_NAME = "Rotate Speed";

        [SerializeField]
        private Vector3 m_RotateDirection = new Vector3(0, 90, 0);

        private bool m_Started;

        private ObjectVariables m_Variables;

        private void Awake()
        {
            m_Started = true;
            transform.eulerAngles = Vector3.zero;
        }

        private void OnEnable()
        {
            // The variables are fetched here, so Initialize reads the speed only after the
            // component has been enabled.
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

        /// <summary>
        /// Only y is replaced; x and z keep their serialized values.
        /// </summary>
        private void OnFloatChanged(string fieldName, float value)
        {
            if (fieldName.Equals(ROTATE_FIELD_NAME))
            {
                m_RotateDirection.y = value;
            }
        }

        public void Initialize()
        {
            if (m_Variables != null)
            {
                m_RotateDirection.y = m_Variables.GetFloat(ROTATE_FIELD_NAME);
            }

            transform.eulerAngles = Vector3.zero;

            m_Started = true;
        }

        public void Stop()
        {
            transform.eulerAngles = Vector3.zero;
        }

        /// <summary>
        /// With a speed of 90 and a 0.02-second frame, the block turns 1.8 degrees around y that
        /// frame.
        /// </summary>
        public void GameUpdate()
        {
            if (m_Started)
            {
                transform.Rotate(m_RotateDirection * Time.deltaTime);
            }
        }
    }
}
