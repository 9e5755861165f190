/*
 * Blinds the player while they stand in this block's trigger. The duration and the forever flag
 * start from the serialized fields. Initialize loads them from ObjectVariables, and the change
 * events subscribed in OnEnable keep them current. OnTriggerStay then writes them into the
 * player's controller on every physics step the player overlaps.
 */
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    internal class BlindnessBlock : MonoBehaviour, IGameEntity
    {
        private const string DURATION_VARIABLE = "Duration";
        private const string INFINITE_VARIABLE = "Lasts Forever";

        [SerializeField]
        private float m_ConfuseTime = 10f;
        [SerializeField]
        private bool m_LastForever = false;

        private PlayerStats m_Player = null;

        private ObjectVariables m_Variables = null;
        /// <summary>
        /// Fetched lazily and cached. The Unity null check in the condition also re-fetches the
        /// component if the cached one was destroyed.
        /// </summary>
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
            // The event fires for every toggle on the object, so only the matching name is taken.
            if (fieldName.Equals(INFINITE_VARIABLE))
            {
                m_LastForever = value;
            }
        }

        private void OnFloatValueChanged(string fieldName, float value)
        {
            // The event fires for every float on the object, so only the matching name is taken.
            if (fieldName.Equals(DURATION_VARIABLE))
            {
                m_ConfuseTime = value;
            }
        }

        private void OnTriggerStay(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                // Only the first PlayerStats found is cached, and it is reused on later contacts.
                if (m_Player == null)
                {
                    m_Player = other.GetComponent<PlayerStats>();
                }

                if (m_Player && !m_Player.Dead)
                {
                    // This runs on each physics step of contact, so the timer keeps being reset to
                    // the full duration and only starts counting down once the player leaves. In
                    // the forever case -1 is written instead of a duration.
                    m_Player.Controller.BlindTimer = m_LastForever ? -1 : m_ConfuseTime;
                }
            }
        }
    }
}
