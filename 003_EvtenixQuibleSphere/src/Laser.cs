/*
 * Draws a spinning beam that stops at the first surface it hits. Each frame it rotates around its
 * forward axis, casts a ray forward, stretches its z scale to the hit distance and moves the hit
 * particles to that point. Initialize and Stop only switch the child collider on and off.
 */
using Evtenix.HertzLib;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    internal class Laser : MonoBehaviour, IUpdate, IGameEntity
    {
        [SerializeField]
        private ParticleSystem m_HitParticles;
        [SerializeField]
        private float m_BeamRotateSpeed = 400f;
        [SerializeField]
        private LayerMask m_HitLayer = 1 << 1;

        private float m_DistanceToPoint;
        private RaycastHit m_Hit;
        private Collider m_Collider;

        public float MaxDistance { get; set; }

        private void Start()
        {
            m_Collider = GetComponentInChildren<Collider>();

            m_Collider.enabled = false;
        }

        private void OnEnable()
        {
            UpdateManager.AddUpdate(this);
        }

        private void OnDisable()
        {
            UpdateManager.RemoveUpdate(this);
        }

        public void GameUpdate()
        {
            transform.Rotate(0f, 0f, m_BeamRotateSpeed * Time.deltaTime);
            // Trigger colliders are ignored and only layers in m_HitLayer count. A hit 3.2 units
            // away gives a scale of (1, 1, 3.2); with no hit, the beam spans MaxDistance and the
            // particles are hidden.
            if (Physics.Raycast(transform.position, transform.forward, out m_Hit, MaxDistance, m_HitLayer,
                QueryTriggerInteraction.Ignore))
            {
                m_DistanceToPoint = Vector3.Distance(transform.position, m_Hit.point);
                m_HitParticles.gameObject.SetActive(true);
                m_HitParticles.transform.position = m_Hit.point;
            }
            else
            {
                m_DistanceToPoint = MaxDistance;
                m_HitParticles.gameObject.SetActive(false);
            }

            transform.localScale = new Vector3(1, 1, m_DistanceToPoint);
        }

        public void Initialize()
        {
            transform.localScale = new Vector3(1, 1, 0);
            m_Collider.enabled = true;
        }

        public void Stop()
        {
            m_Collider.enabled = false;
        }
    }
}
