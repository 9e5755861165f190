/*
 * Base for blocks with an on/off state and a color, which subclasses render through OnToggled and
 * OnSetColor. Start applies the serialized start state and color so the visuals match before play.
 * Each player death switches the block off unless it is Saved. Initialize sets Saved to the start
 * state, so blocks that start on survive deaths, and Stop clears it.
 */
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    [RequireComponent(typeof(ObjectVariables))]
    internal class Toggleable : MonoBehaviour, IGameEntity
    {
        public delegate void ColorEvent(Color color);
        public event ColorEvent OnColorChanged;

        [SerializeField]
        private bool m_StartedToggled;

        public bool StartToggled
        {
            get { return m_StartedToggled; }
            protected set { m_StartedToggled = value; }
        }

        [SerializeField]
        private Color m_Color = Color.white;

        public Color Color
        {
            get { return m_Color; }
            set { SetColor(value); }
        }

        private ObjectVariables m_Variables;

        protected ObjectVariables Variables
        {
            get
            {
                if (m_Variables == null)
                {
                    m_Variables = GetComponent<ObjectVariables>();
                }

                return m_Variables;
            }
        }

        private bool m_Toggled;

        /// <summary>
        /// The setter calls OnToggled even when the value does not change, so assigning the same
        /// state still refreshes the visuals.
        /// </summary>
        public bool Toggled
        {
            get { return m_Toggled; }
            set
            {
                m_Toggled = value;

                OnToggled(value);
            }
        }

        /// <summary>
        /// Set by Initialize and by subclasses; while it is true, player deaths leave the state
        /// alone.
        /// </summary>
        public bool Saved { get; set; }

        private void Start()
        {
            Toggled = StartToggled;
            SetColor(m_Color);
            OnStart();
        }

        protected virtual void OnStart()
        {
        }

        private void OnEnable()
        {
            PlayerStats.OnPlayerDie += DoReset;
            OnEnabled();
        }

        protected virtual void OnEnabled()
        {
        }

        private void OnDisable()
        {
            PlayerStats.OnPlayerDie -= DoReset;
            OnDisabled();
        }

        protected virtual void OnDisabled()
        {
        }

        public void Initialize()
        {
            Saved = StartToggled;
            Toggled = StartToggled;
            OnInitialize();
        }

        protected virtual void OnInitialize()
        {
        }

        public void Stop()
        {
            Saved = false;
            Toggled = StartToggled;
            OnStop();
        }

        protected virtual void OnStop()
        {
        }

        /// <summary>
        /// OnReset runs for every unsaved block, toggled or not.
        /// </summary>
        private void DoReset(Vector3 position)
        {
            if (Saved)
            {
                return;
            }

            if (m_Toggled)
            {
                Toggled = false;
            }

            OnReset();
        }

        protected virtual void OnReset()
        {
        }

        protected virtual void OnToggled(bool toggle)
        {
        }

        /// <summary>
        /// Stores the color, lets the subclass render it, then notifies listeners; the public Color
        /// setter routes here.
        /// </summary>
        private void SetColor(Color color)
        {
            m_Color = color;
            OnSetColor(color);
            OnColorChanged?.Invoke(color);
        }

        protected virtual void OnSetColor(Color color)
        {
        }

        /// <summary>
        /// Flips the state through the Toggled setter, so OnToggled fires.
        /// </summary>
        public void Toggle()
        {
            Toggled = !Toggled;
        }
    }
}
