/*
 * Marks where a teleport places the player and which camera angle to use. It reads the angle from
 * the "Camera Rotation" variable in Awake and on each edit. SetColor tints its particles to match
 * the linked teleporter.
 */
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    [RequireComponent(typeof(ObjectVariables))]
    internal class TeleportExit : MonoBehaviour
    {
        public float CameraRotation { get; private set; }
        /// <summary>
        /// The arrival point sits 3 units per unit of y scale plus 0.5 above the exit: an exit at y
        /// 0 with y scale 2 lands the player at y 6.5.
        /// </summary>
        public Vector3 Position => transform.position + new Vector3(0, 3 * transform.localScale.y + 0.5f, 0);

        [SerializeField]
        private ParticleSystem m_Particles;

        private ParticleSystemRenderer m_Renderer;

        private ParticleSystem.MainModule m_MainParticles;

        private const string CAMERA_ROTATION_VAR = "Camera Rotation";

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

        private void Awake()
        {
            m_MainParticles = m_Particles.main;
            CameraRotation = Variables.GetFloat(CAMERA_ROTATION_VAR);
        }

        private void OnEnable()
        {
            Variables.OnFloatChanged += OnFloatChanged;
        }

        private void OnDisable()
        {
            Variables.OnFloatChanged -= OnFloatChanged;
        }

        private void OnFloatChanged(string fieldName, float value)
        {
            if (fieldName.Equals(CAMERA_ROTATION_VAR))
            {
                CameraRotation = value;
            }
        }

        /// <summary>
        /// The renderer is looked up on first use. The start color module was cached in Awake,
        /// which must run before this.
        /// </summary>
        public void SetColor(Color color)
        {
            if (!m_Renderer)
            {
                m_Renderer = m_Particles.GetComponent<ParticleSystemRenderer>();
            }

            m_MainParticles.startColor = color;
            m_Renderer.material.color = color;
            m_Renderer.material.SetColor("_EmissionColor", color);
        }
    }
}
