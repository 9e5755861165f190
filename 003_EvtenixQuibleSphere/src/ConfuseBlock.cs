/*
 * Confuses the player while they stay inside the trigger, using a duration and a forever flag held
 * in the block's ObjectVariables. Initialize reads both values, and the change events keep them
 * current when they are edited. On every physics step the player overlaps the block, the confusion
 * timer is set back to the full value, so it is held there for as long as the player remains
 * inside.
 */
using Evtenix.HertzLib;
using Evtenix.QuibleSphere.LevelEditor;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    internal class ConfuseBlock : MonoBehaviour, IGameEntity
    {
        [SerializeField]
        private float m_ConfuseTime = 10f;
        [SerializeField]
        private bool m_LastForever = false;

        private PlayerStats m_Player;
        private ObjectVariables m_Variables;

        private const string DURATION_VARIABLE = "Duration";
        private const string INFINITE_VARIABLE = "Lasts Forever";

        /// <summary>
        /// Fetched lazily, so OnEnable can subscribe before any other method has run.
        /// </summary>
        public ObjectVariables Variables { get { if (!m_Variables) { m_Variables = GetComponent<ObjectVariables>(); } return m_Variables; } }

        private void OnEnable()
        {
            Variables.OnFloatChanged += OnFloatValueChanged;
            Variables.OnToggleChanged += OnToggleChanged;
        }

        private void OnDisable()
        {
            Variables.OnFloatChanged -= OnFloatValueChanged;
            Variables.OnToggleChanged -= OnToggleChanged;
        }

        public void Initialize()
        {
            m_ConfuseTime = Variables.GetFloat(DURATION_VARIABLE);
            m_LastForever = Variables.GetToggle(INFINITE_VARIABLE);
        }

        public void Stop() { }

        private void OnToggleChanged(string fieldName, bool value)
        {
            if (fieldName.Equals(INFINITE_VARIABLE))
            {
                m_LastForever = value;
            }
        }

        private void OnFloatValueChanged(string fieldName, float value)
        {
            if (fieldName.Equals(DURATION_VARIABLE))
            {
                m_ConfuseTime = value;
            }
        }

        private void OnTriggerStay(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                if (m_Player == null)
                {
                    m_Player = other.GetComponent<PlayerStats>();
                }

                // A dead player is left alone.
                if (m_Player && !m_Player.Dead)
                {
                    // When the block lasts forever, -1 is written instead of the duration.
                    m_Player.Controller.ConfusionTimer = m_LastForever == false ? m_ConfuseTime : -1f;
                }
            }
        }
    }
}
