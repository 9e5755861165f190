/*
 * Teleports the player to a linked TeleportExit while toggled on, and keeps the exit's color, the
 * editor link line and the particle effect in step with this block. Settings arrive through the
 * object's variables: "Color" tints this block and its exit, "Exit" picks the target object, and
 * "Start Enabled" sets both the start state and the current state. Deleting either end of the link
 * clears it. The block builds on Toggleable, so a player death switches it off unless it is Saved.
 */
using Evtenix.QuibleSphere.LevelEditor;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    [RequireComponent(typeof(AudioSource))]
    internal class TeleportBlock : Toggleable, IGizmos
    {
        public delegate void TeleportEvent();
        public static event TeleportEvent OnPlayerTeleport;
    
        [SerializeField]
        private AudioClip m_TeleportSound;
        [SerializeField]
        private ParticleSystem m_Particles;
        [SerializeField]
        private TeleportExit m_TargetExit;

        public ParticleSystem Particles
        {
            get { return m_Particles; }
            set { m_Particles = value; }
        }

        public TeleportExit TargetExit
        {
            get { return m_TargetExit; }
            set { m_TargetExit = value; }
        }

        private ParticleSystemRenderer m_Renderer;

        private ParticleSystem.MainModule m_MainParticles;
        private ParticleSystem.EmissionModule m_ParticlesEmission;

        private PlayerStats m_Player;
        private AudioSource m_Audio;

        private const string COLOR_VAR = "Color";
        private const string EXIT_VAR = "Exit";
        private const string START_ENABLED_VAR = "Start Enabled";

        private AudioSource Audio
        {
            get
            {
                if (!m_Audio)
                {
                    m_Audio = GetComponent<AudioSource>();
                }

                return m_Audio;
            }
        }

        /// <summary>
        /// The module handles are cached here because OnSetColor and OnToggled write through them,
        /// and the base Start already calls both, so this must run first.
        /// </summary>
        private void Awake()
        {
            m_MainParticles = m_Particles.main;
            m_ParticlesEmission = m_Particles.emission;
        }

        protected override void OnStart()
        {
            Toggled = StartToggled;
        }

        protected override void OnEnabled()
        {
            Variables.OnColorChanged += OnColorFieldChanged;
            Variables.OnObjectChanged += OnObjectFieldChanged;
            Variables.OnToggleChanged += OnToggleFieldChanged;
            LevelEditorGL.Add(this);

            LevelManager.OnObjectDeleted += OnObjectDeleted;
        }

        protected override void OnDisabled()
        {
            Variables.OnColorChanged -= OnColorFieldChanged;
            Variables.OnObjectChanged -= OnObjectFieldChanged;
            Variables.OnToggleChanged -= OnToggleFieldChanged;
            LevelEditorGL.Remove(this);

            LevelManager.OnObjectDeleted -= OnObjectDeleted;
        }

        /// <summary>
        /// A teleporter that starts enabled is marked Saved, so the base reset on player death
        /// leaves it on.
        /// </summary>
        protected override void OnInitialize()
        {
            Toggled = StartToggled;
            if (StartToggled)
            {
                Saved = true;
            }
        }

        protected override void OnStop()
        {
            Toggled = StartToggled;
        }

        private void OnColorFieldChanged(string fieldName, Color value)
        {
            if (fieldName.Equals(COLOR_VAR))
            {
                Color = value;
            }
        }

        /// <summary>
        /// The old exit goes back to white before the link moves. Choosing an object without a
        /// TeleportExit, or no object, leaves the link empty.
        /// </summary>
        private void OnObjectFieldChanged(string fieldName, LevelEditorObject value)
        {
            if (fieldName.Equals(EXIT_VAR))
            {
                m_TargetExit?.SetColor(Color.white);

                m_TargetExit = value?.GetComponent<TeleportExit>();

                m_TargetExit?.SetColor(Color);
            }
        }

        private void OnToggleFieldChanged(string fieldName, bool value)
        {
            if (fieldName.Equals(START_ENABLED_VAR))
            {
                StartToggled = value;
                Toggled = value;
            }
        }

        /// <summary>
        /// The check runs only while a link exists. If the deleted object is the exit or this
        /// teleporter, the exit turns white, the link is dropped and -1 is written to the Exit
        /// variable.
        /// </summary>
        private void OnObjectDeleted(LevelEditorObject obj)
        {
            if (m_TargetExit != null)
            {
                if (obj.gameObject.GetInstanceID() == m_TargetExit.gameObject.GetInstanceID() ||
                    obj.gameObject.GetInstanceID() == gameObject.GetInstanceID())
                {
                    m_TargetExit.SetColor(Color.white);
                    m_TargetExit = null;
                    Variables.SetObject(EXIT_VAR, -1);
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // Nothing happens while the block is toggled off or unlinked. PlayerStats is cached
            // from the first player that enters.
            if (!Toggled || !m_TargetExit)
            {
                return;
            }

            if (other.CompareTag("Player"))
            {
                if (!m_Player)
                {
                    m_Player = other.GetComponent<PlayerStats>();
                }

                // The trail is disabled before the move and cleared after it so no streak is drawn
                // across the jump; the camera then snaps to the exit's angle.
                m_Player.Trail.enabled = false;

                m_Player.StopRigidbody();

                m_Player.transform.position = m_TargetExit.Position;

                m_Player.Trail.Clear();
                m_Player.Trail.enabled = true;

                CameraController.Instance.SetRotation(m_TargetExit.CameraRotation);

                OnPlayerTeleport?.Invoke();

                Audio.clip = m_TeleportSound;
                Audio.Play();
            }
        }

        /// <summary>
        /// Reading material gives this renderer its own copy, so the tint leaves the shared
        /// material alone. Emission is doubled here, while the exit's own SetColor uses the plain
        /// color.
        /// </summary>
        protected override void OnSetColor(Color color)
        {
            if (!m_Renderer)
            {
                m_Renderer = m_Particles.GetComponent<ParticleSystemRenderer>();
            }

            m_MainParticles.startColor = color;
            m_Renderer.material.color = color;
            m_Renderer.material.SetColor("_EmissionColor", color * 2f);

            m_TargetExit?.SetColor(color);
        }

        /// <summary>
        /// Particle emission shows whether the teleporter is active.
        /// </summary>
        protected override void OnToggled(bool toggle)
        {
            m_ParticlesEmission.enabled = toggle;
        }

        /// <summary>
        /// Draws the link as a line in the block color, 3.5 units above both ends.
        /// </summary>
        public void DrawLevelEditorGizmos()
        {
            if (m_TargetExit)
            {
                LevelEditorGizmos.DrawLine(transform.position + new Vector3(0, 3.5f, 0),
                    m_TargetExit.transform.position + new Vector3(0, 3.5f, 0), Color);
            }
        }
    }
}
