/*
 * Moves a pooled projectile in a straight line along its forward axis at Force until its first
 * collision, then hands it to physics and gravity. While enabled it registers with the update
 * manager and the game controller. It counts down a lifetime each frame, and when that runs out it
 * goes back to CannonBallPool, which resets and deactivates it. Init and DoReset are the hooks the
 * pool uses to reuse it.
 */
using DG.Tweening;
using Evtenix.HertzLib;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    internal class CannonBall : MonoBehaviour, IUpdate, IFixedUpdate
    {
        [SerializeField]
        private float m_DestroyTime = 5f;
        [SerializeField]
        private float m_UpwardsForce = 5f;

        private Rigidbody m_Rig;
        public float Force { get; set; }
        public Rigidbody Rig
        {
            get
            {
                if (!m_Rig)
                {
                    m_Rig = GetComponent<Rigidbody>();
                }

                return m_Rig;
            }
        }

        public Cannon MyCannon { get; set; }

        private bool m_Hit;
        private bool m_MarkedForDestroy;

        private float m_DestroyTimer;
        private TrailRenderer m_Trail;

        public TrailRenderer Trail
        {
            get
            {
                if (!m_Trail)
                {
                    m_Trail = GetComponent<TrailRenderer>();
                }

                return m_Trail;
            }
        }

        private void Awake()
        {
            // Gravity starts off so the flight in FixedGameUpdate stays level; the first collision
            // turns it on.
            Rig.useGravity = false;
            m_DestroyTimer = m_DestroyTime;
        }

        private void OnEnable()
        {
            UpdateManager.AddUpdate(this);
            UpdateManager.AddFixedUpdate(this);
            GameController.AddCannonBall(this);
        }

        private void OnDisable()
        {
            UpdateManager.RemoveUpdate(this);
            UpdateManager.RemoveFixedUpdate(this);
            GameController.RemoveCannonBall(this);
        }

        /// <summary>
        /// The lifetime counts down only while the ball is not yet marked, and once it reaches zero
        /// or below the ball is pooled once. With m_DestroyTime 5, the ball returns after about
        /// five seconds of enabled frames, hit or not.
        /// </summary>
        public void GameUpdate()
        {
            if (m_DestroyTimer > 0 && !m_MarkedForDestroy)
            {
                m_DestroyTimer -= Time.deltaTime;
            }
            else
            {
                if (!m_MarkedForDestroy)
                {
                    DestroyCannonBall();
                }
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            // Only the first collision can push the player up; later contacts skip the impulse
            // because m_Hit is already set.
            if (collision.gameObject.CompareTag("Player") && !m_Hit)
            {
                collision.gameObject.GetComponent<Rigidbody>().AddForce(Vector3.up * m_UpwardsForce, ForceMode.Impulse);
            }

            Rig.useGravity = true;
            Rig.isKinematic = false;

            m_Hit = true;
        }

        /// <summary>
        /// Velocity is overwritten every physics step, so the ball keeps a constant speed and
        /// direction until the first hit.
        /// </summary>
        public void FixedGameUpdate()
        {
            if (!m_Hit)
            {
                Rig.velocity = transform.forward * Force;
            }
        }

        public void DestroyCannonBall()
        {
            m_MarkedForDestroy = true;
            CannonBallPool.PoolBall(this);
        }

        public void Init()
        {
            Trail.enabled = true;
        }

        /// <summary>
        /// Velocity is cleared before deactivation so a reused ball starts still. The trail is
        /// cleared so it draws no streak from the old position to the next spawn point.
        /// </summary>
        public void DoReset()
        {
            Rig.useGravity = false;
            Rig.isKinematic = false;
            m_Hit = false;
            Rig.velocity = Vector3.zero;
            Rig.angularVelocity = Vector3.zero;
            Rig.Sleep();
            m_DestroyTimer = m_DestroyTime;
            m_MarkedForDestroy = false;

            gameObject.SetActive(false);

            Trail.enabled = false;
            Trail.Clear();
        }
    }
}
