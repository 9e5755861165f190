/*
 * A turret that locks on to the player inside its sphere trigger, turns toward them and fires
 * pooled cannonballs at a fixed interval. The range is the trigger's radius, read from
 * ObjectVariables in Initialize and updated by change events. GameUpdate does nothing until
 * Initialize sets m_Started. Player death, respawn and win events pause or resume fire. Explode
 * breaks the model into CannonGib pieces, and ResetGibs restores their starting local poses, which
 * Awake records. Updates from UpdateManager and range gizmos from the level editor's GL list are
 * registered only while the cannon is enabled.
 */
using DG.Tweening;
using Evtenix.HertzLib;
using Evtenix.QuibleSphere.Managers.MainMenu;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    internal class Cannon : MonoBehaviour, IGameEntity, IUpdate, LevelEditor.IGizmos
    {
        private const string RANGE_VARIABLE = "Range";

        #region Fields
        [SerializeField]
        private AudioClip m_LockOnSound = null;
        [SerializeField]
        private AudioClip m_ShootSound = null;

        [SerializeField]
        private float m_FireRate = 2f;
        [SerializeField]
        private float m_RotateSpeed = 10f;

        [SerializeField]
        private Transform m_Rotator = null;
        [SerializeField]
        private Transform m_ShootPosition = null;
        [SerializeField]
        private ParticleSystem m_ShootParticles = null;
        [SerializeField]
        private LineRenderer m_LaserSight = null;

        [SerializeField]
        private float m_ExplosionForce = 10f;
        [SerializeField]
        private float m_CannonBallForce = 10f;

        [SerializeField]
        private LayerMask m_LaserSightMask = 2;

        /// <summary>
        /// m_Started gates all behaviour. m_DontShoot blocks firing while the player is dead or has
        /// won. m_Destroyed is set by Explode and cleared by ResetGibs.
        /// </summary>
        private bool m_Started = false;
        private bool m_DontShoot = false;
        private bool m_Destroyed = false;
        /// <summary>
        /// The Time.time at or after which the next shot may fire.
        /// </summary>
        private float m_NextFire = 0f;
        /// <summary>
        /// Seconds spent without a target; idle spinning begins once this passes 5.
        /// </summary>
        private float m_IdleTimer = 0f;

        private Transform m_Target = null;
        private RaycastHit m_Hit = default;

        private Vector3 m_LookDirection = Vector3.zero;
        private Quaternion m_LookRotation = Quaternion.identity;

        private SphereCollider m_Collider = null;
        private AudioSource m_Audio = null;
        private ObjectVariables m_Variables = null;
        private CannonGib[] m_Gibs = null;
        private Vector3[] m_OriginalGibPositions = null;
        private Vector3[] m_OriginalGibRotations = null;
        #endregion

        public float FireRate
        {
            get { return m_FireRate; }
            set { m_FireRate = value; }
        }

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
            m_Collider = GetComponent<SphereCollider>();
            // The sight starts as a zero-length line, so nothing shows before a target is set.
            Vector3[] positions = { new Vector3(0, 0, 0), new Vector3(0, 0, 0) };
            m_LaserSight.SetPositions(positions);

            // Inactive children are included, so gibs that start hidden are reset too. The two
            // arrays line up index for index with m_Gibs.
            m_Gibs = GetComponentsInChildren<CannonGib>(true);
            m_OriginalGibPositions = new Vector3[m_Gibs.Length];
            m_OriginalGibRotations = new Vector3[m_Gibs.Length];
            for (int i = 0; i < m_Gibs.Length; i++)
            {
                m_OriginalGibPositions[i] = m_Gibs[i].transform.localPosition;
                m_OriginalGibRotations[i] = m_Gibs[i].transform.localEulerAngles;
            }
        }

        private void Start()
        {
            // Without a GameController nothing else calls Initialize, so the cannon sets itself
            // up.
            if (GameController.Instance == null)
            {
                Initialize();
            }
        }

        private void OnPlayerWin(Vector3 position)
        {
            m_DontShoot = true;
        }

        private void OnPlayerRespawn(Vector3 position)
        {
            // After a respawn, the first shot waits a full fire interval.
            m_NextFire = Time.time + m_FireRate;
            m_DontShoot = false;
        }

        private void OnPlayerDie(Vector3 position)
        {
            m_DontShoot = true;
            // Passing true tweens the pieces back over 0.5 s instead of snapping them into place.
            ResetGibs(true);
        }

        private void OnEnable()
        {
            PlayerStats.OnPlayerDie += OnPlayerDie;
            PlayerStats.OnPlayerRespawn += OnPlayerRespawn;
            PlayerStats.OnPlayerWin += OnPlayerWin;

            UpdateManager.AddUpdate(this);
            LevelEditor.LevelEditorGL.Add(this);
            Variables.OnFloatChanged += OnFloatChanged;
        }

        private void OnDisable()
        {
            PlayerStats.OnPlayerDie -= OnPlayerDie;
            PlayerStats.OnPlayerRespawn -= OnPlayerRespawn;
            PlayerStats.OnPlayerWin -= OnPlayerWin;

            UpdateManager.RemoveUpdate(this);
            LevelEditor.LevelEditorGL.Remove(this);
            Variables.OnFloatChanged -= OnFloatChanged;
        }

        #region Methods
        public void Initialize()
        {
            SetRange(Variables.GetFloat(RANGE_VARIABLE));
            SetTarget(null);

            m_Started = true;
            // A random 0 to 5 s head start staggers when idle cannons begin to spin.
            m_IdleTimer = Random.Range(0f, 5f);
            m_DontShoot = false;
            m_Rotator.eulerAngles = new Vector3(0f, Random.Range(0, 360), 0f);

            ResetGibs(false);
        }

        public void Stop()
        {
            SetTarget(null);
            m_IdleTimer = 0;
            m_Started = false;
            m_DontShoot = false;

            m_Rotator.rotation = Quaternion.identity;

            Vector3[] positions = { new Vector3(0, 0, 0), new Vector3(0, 0, 0) };
            m_LaserSight.SetPositions(positions);

            ResetGibs(false);
        }

        private void OnFloatChanged(string fieldName, float value)
        {
            if (fieldName.Equals(RANGE_VARIABLE))
            {
                SetRange(value);
            }
        }

        public void GameUpdate()
        {
            if (m_Started && !m_Destroyed)
            {
                if (m_Target)
                {
                    m_LookDirection = m_Target.position - m_Rotator.position;
                    // Y is zeroed so the cannon only yaws and never tilts toward the player.
                    m_LookDirection.y = 0f;
                    m_LookRotation = Quaternion.LookRotation(m_LookDirection);

                    // Do the rotation.
                    m_Rotator.rotation = Quaternion.Slerp(m_Rotator.rotation, m_LookRotation, m_RotateSpeed * Time.deltaTime);

                    if (Time.time >= m_NextFire && !m_DontShoot)
                    {
                        Shoot();
                    }

                    // Handle the laser sight.
                    if (Physics.Raycast(m_LaserSight.transform.position, m_LaserSight.transform.forward, out m_Hit, m_Collider.radius - Mathf.Abs(m_LaserSight.transform.localPosition.z), m_LaserSightMask, QueryTriggerInteraction.Ignore))
                    {
                        m_LaserSight.SetPosition(1, new Vector3(0, 0, Vector3.Distance(m_LaserSight.transform.position, m_Hit.point)));
                    }
                    else
                    {
                        m_LaserSight.SetPosition(1, new Vector3(0, 0, m_Collider.radius - Mathf.Abs(m_LaserSight.transform.localPosition.z)));
                    }
                }
                else
                {
                    m_IdleTimer += Time.deltaTime;

                    // Idle spin at 10 degrees per second, skipped while a main menu manager
                    // exists.
                    if (m_IdleTimer > 5 && MainMenuManager.Instance == null)
                    {
                        m_Rotator.Rotate(Vector3.up * 10 * Time.deltaTime);
                    }
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (m_Started && !m_Destroyed && other.CompareTag("Player"))
            {
                m_IdleTimer = 0f;
                // Lock-on always gives a full FireRate delay before the first shot.
                m_NextFire = Time.time + m_FireRate;

                Audio.clip = m_LockOnSound;
                Audio.Play();

                SetTarget(other.transform);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (m_Started && !m_Destroyed && other.CompareTag("Player"))
            {
                m_IdleTimer = 0f;

                SetTarget(null);
            }
        }

        public void Shoot()
        {
            // This also guards calls made from outside GameUpdate.
            if (m_Destroyed || m_DontShoot)
            {
                return;
            }

            m_NextFire = Time.time + m_FireRate;
            CannonBall cannonBall = CannonBallPool.GetCannonBall(m_ShootPosition.position, m_ShootPosition.rotation);
            cannonBall.MyCannon = this;
            cannonBall.Force = m_CannonBallForce;
            // Do the particle effects.
            m_ShootParticles.Emit(Random.Range(8, 16));
            Audio.clip = m_ShootSound;
            Audio.Play();
        }

        private void SetTarget(Transform target)
        {
            m_Target = target;
            // The sight only shows while a target is held.
            m_LaserSight.enabled = target != null;
        }

        private void SetRange(float range)
        {
            // The trigger sphere doubles as the detection range, so changing it changes when
            // OnTriggerEnter and OnTriggerExit fire.
            m_Collider.radius = range;
        }

        private void ResetGibs(bool animate)
        {
            // Cleared first so the cannon can track and fire again once it is reset.
            m_Destroyed = false;
            for (int i = 0; i < m_Gibs.Length; i++)
            {
                m_Gibs[i].ResetGib();

                if (!animate)
                {
                    m_Gibs[i].transform.localPosition = m_OriginalGibPositions[i];
                    m_Gibs[i].transform.localEulerAngles = m_OriginalGibRotations[i];
                }
                else
                {
                    // SetUpdate(true) runs the tween on unscaled time, so it completes even when
                    // the time scale is zero.
                    m_Gibs[i].transform.DOLocalMove(m_OriginalGibPositions[i], 0.5f).SetUpdate(true);
                    m_Gibs[i].transform.DOLocalRotate(m_OriginalGibRotations[i], 0.5f).SetUpdate(true);
                }
            }
        }

        public void Explode()
        {
            // Outside play mode the call does nothing.
            if (Application.isPlaying)
            {
                if (!m_Destroyed)
                {
                    m_Destroyed = true;
                    m_LaserSight.enabled = false;
                    for (int i = 0; i < m_Gibs.Length; i++)
                    {
                        // Each gib is pushed from a point 3 units above the cannon, jittered by up
                        // to 0.5 on x and z, with radius 3, upward modifier 1 and an impulse
                        // force.
                        m_Gibs[i].Explode(m_ExplosionForce, transform.position + new Vector3(Random.Range(-0.5f, 0.5f), 3, Random.Range(-0.5f, 0.5f)), 3, 1, ForceMode.Impulse);
                    }
                }
            }
        }

        public void DrawLevelEditorGizmos()
        {
            // A red ring 3 units up, turned 90 degrees on x to lie flat, with a radius matching
            // the trigger.
            LevelEditor.LevelEditorGizmos.DrawCircle(transform.position + new Vector3(0, 3, 0), new Vector3(90, 0, 0), Color.red, m_Collider.radius);
        }
        #endregion
    }
}
