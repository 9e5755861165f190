/*
 * Manages the player's life cycle: death, respawning, winning and pickups, working through the
 * PlayerController on the same object. Deaths come from lasers, the DeathGrid tag, falling below y
 * -5 or the restart button. They hide the player, freeze its rigidbody and start a timer, and
 * GameUpdate calls Respawn when that timer runs out. Trigger pickups play a sound and raise
 * OnPickupPoint; jump pickups also add jumps. Reaching Finish freezes the player and eases it
 * toward a point above the goal. The static events let other systems react to each of these
 * changes in order.
 */
using UnityEngine;
using Evtenix.HertzLib;

namespace Evtenix.QuibleSphere
{
    [RequireComponent(typeof(Rigidbody))]
    internal class PlayerStats : MonoBehaviour, IGameEntity, IUpdate
    {
        #region Events

        public delegate void NormalPlayerEvent();
        public delegate void PlayerEvent(Vector3 position);
        public delegate void PlayerPointEvent(Vector3 position, PickupType type, Collider other);

        #endregion

        #region Variables and properties

        /// <summary>
        /// Forwards to the controller, which spends these jumps when the player jumps.
        /// </summary>
        public int JumpsAmount
        {
            get { return Controller.AvailableJumps; }
            set { Controller.AvailableJumps = value; }
        }

        public bool Dead { get; private set; }

        /// <summary>
        /// Value that JumpsAmount is set back to on each death.
        /// </summary>
        public int StartJumpsAmount { get; set; }

        [SerializeField]
        private float m_RespawnTime = 1;
        [SerializeField]
        private ChallengeSettings m_ChallengeSettings = default;

        [SerializeField]
        private AudioClip m_DieSound = default;
        [SerializeField]
        private AudioClip m_RespawnSound = default;
        [SerializeField]
        private AudioClip m_PickupPointSound = default;
        [SerializeField]
        private AudioClip m_KeyPickupSound = default;
        [SerializeField]
        private AudioClip m_JumpPickupSound = default;

        [SerializeField]
        private AudioSource m_DieSoundSource = default;
        [SerializeField]
        private AudioSource m_RespawnSoundSource = default;
        [SerializeField]
        private AudioSource m_PointSoundSource = default;

        private bool m_Won;
        /// <summary>
        /// Whether OnPlayerStartMove has already fired for this life.
        /// </summary>
        private bool m_Moved;
        private float m_RespawnTimer = 0;
        private Transform m_Spawnpoint;
        private Renderer[] m_Renderers;
        /// <summary>
        /// Point 4.5 units above the finish trigger that the player eases toward after winning.
        /// </summary>
        private Vector3 m_EndPosition;

        public PlayerController Controller
        {
            get
            {
                if (!m_Controller)
                {
                    m_Controller = GetComponent<PlayerController>();
                }

                return m_Controller;
            }
        }
        private PlayerController m_Controller;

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
        private TrailRenderer m_Trail;

        #endregion

        private static PlayerStats instance;
        public static PlayerStats Instance
        {
            get
            {
                if (!instance)
                {
                    // Found the first time it is read; it stays null if the scene has no
                    // PlayerStats.
                    instance = FindObjectOfType<PlayerStats>();
                }

                return instance;
            }
        }

        public static event PlayerEvent OnPlayerDie;
        public static event PlayerEvent OnLatePlayerDie;
        public static event PlayerEvent OnPlayerRespawn;
        public static event PlayerEvent OnPlayerWin;
        public static event NormalPlayerEvent OnPlayerStartMove;
        public static event PlayerPointEvent OnPickupPoint;

        /// <summary>
        /// Initializes the player.
        /// </summary>
        public void Initialize()
        {
            m_Spawnpoint = GameObject.FindGameObjectWithTag("Respawn").transform;
            m_Won = false;
            Dead = false;
            m_RespawnTimer = 0;
            // Passing true makes the rigidbody dynamic with gravity, ready for play.
            StopAndToggleRigidbody(true);
            Controller.CanControl = true;
        }

        /// <summary>
        /// Stops the player.
        /// </summary>
        public void Stop()
        {
            m_Won = false;
            Dead = false;
            // Freezes the rigidbody and makes it kinematic, but leaves CanControl unchanged.
            StopAndToggleRigidbody(false);
        }

        private void OnEnable()
        {
            UpdateManager.AddUpdate(this);
            m_Moved = false;
        }

        private void OnDisable()
        {
            UpdateManager.RemoveUpdate(this);
            m_Moved = false;
        }

        public void GameUpdate()
        {
            // With a respawn time of 1, Respawn runs about one second after Die, in the first
            // frame where the timer is no longer above zero.
            if (m_RespawnTimer > 0 && Dead)
            {
                m_RespawnTimer -= Time.deltaTime;
            }
            else
            {
                if (Dead)
                {
                    Respawn();
                }
            }

            if (!Dead)
            {
                if (m_Won)
                {
                    // Covers deltaTime of the remaining distance each frame, so the player slows
                    // down as it gets close and does not land exactly on the point.
                    transform.position = Vector3.Lerp(transform.position, m_EndPosition, 1f * Time.deltaTime);
                }
            }

            if (transform.position.y < -5)
            {
                // Die returns early once Dead is set, so staying below the limit does not kill the
                // player again each frame.
                Die();
            }

            if (GameInputManager.GetButtonDown("Restart"))
            {
                if (Controller.CanControl && !PauseManager.IsPaused && !Dead && !m_Won)
                {
                    Die();
                }
            }

            if (m_Moved == false)
            {
                // Any non-zero velocity, including falling, fires the event once per life; Respawn
                // and enabling the component allow it again.
                if (Controller.Rig.velocity != Vector3.zero)
                {
                    OnPlayerStartMove?.Invoke();
                    m_Moved = true;
                }
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (Dead || m_Won)
            {
                return;
            }

            if (collision.gameObject.CompareTag("DeathGrid"))
            {
                Die();
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (Dead || m_Won)
            {
                return;
            }

            // Lasers are checked first, so a laser that overlaps a pickup kills the player before
            // the pickup is collected.
            if (other.CompareTag("Laser"))
            {
                Die();
                return;
            }

            if (other.CompareTag("Point"))
            {
                // Point pickups are hidden, so each one can be collected only once until something
                // turns it back on.
                other.gameObject.SetActive(false);
                m_PointSoundSource.clip = m_PickupPointSound;
                m_PointSoundSource.Play();
                OnPickupPoint?.Invoke(transform.position, PickupType.Point, other);
                return;
            }

            if (other.CompareTag("Finish"))
            {
                m_EndPosition = other.transform.position + new Vector3(0, 4.5f, 0);
                Win();
                return;
            }

            if (other.CompareTag("Jump"))
            {
                other.gameObject.SetActive(false);

                // The amount comes from the JumpBlock on the trigger or one of its parents.
                JumpsAmount += other.GetComponentInParent<JumpBlock>().JumpAmount;

                m_PointSoundSource.clip = m_JumpPickupSound;
                m_PointSoundSource.Play();
                OnPickupPoint?.Invoke(transform.position, PickupType.JumpPowerup, other);
                return;
            }

            // Unlike the other pickups, a key's collider is left active.
            if (other.CompareTag("Key"))
            {
                m_PointSoundSource.clip = m_KeyPickupSound;
                m_PointSoundSource.Play();
                OnPickupPoint?.Invoke(transform.position, PickupType.Key, other);
            }
        }

        /// <summary>
        /// Kills the player.
        /// </summary>
        public void Die()
        {
            if (Dead)
            {
                return;
            }

            GameInputManager.Vibrate(1, 0.5f);
            Controller.IsAlive = false;
            // Jumps go back to their starting count and confusion ends. Blindness is cleared
            // later, in Respawn.
            JumpsAmount = StartJumpsAmount;
            Controller.ConfusionTimer = 0;
            Dead = true;
            m_DieSoundSource.clip = m_DieSound;
            m_DieSoundSource.Play();
            m_RespawnTimer = m_RespawnTime;
            // Camera following stops while the player is dead and resumes in Respawn.
            Controller.CameraController?.SetFollowTarget(false);
            StopAndToggleRigidbody(false);
            Controller.CanControl = false;
            ToggleRenderers(false);
            OnPlayerDie?.Invoke(transform.position);
            // Raised after OnPlayerDie, so its listeners run after every OnPlayerDie listener.
            OnLatePlayerDie?.Invoke(transform.position);
        }

        /// <summary>
        /// Respawns the player.
        /// </summary>
        public void Respawn()
        {
            // Looked up here too, so a respawn still works if Initialize never ran.
            if (m_Spawnpoint == null)
            {
                m_Spawnpoint = GameObject.FindGameObjectWithTag("Respawn").transform;
            }

            Dead = false;
            Controller.BlindTimer = 0;
            m_RespawnSoundSource.clip = m_RespawnSound;
            m_RespawnSoundSource.Play();
            Controller.IsAlive = true;
            Controller.CanControl = true;
            StopAndToggleRigidbody(true);
            transform.position = m_Spawnpoint.position;
            // Rotation is reset along with position, so the player comes back upright at the spawn
            // point.
            transform.eulerAngles = Vector3.zero;
            Controller.CameraController?.SetFollowTarget(true);
            ToggleRenderers(true);
            OnPlayerRespawn?.Invoke(transform.position);
            m_Moved = false;
        }

        /// <summary>
        /// Beats the level.
        /// </summary>
        public void Win()
        {
            if (m_Won)
            {
                return;
            }

            if (m_ChallengeSettings.DoingChallenge)
            {
                // In an OldSchool challenge, winning is refused while GameController reports
                // non-zero CurrentPoints. m_Won stays false, so a later trigger can try again.
                if (m_ChallengeSettings.CurrentChallenge.OldSchool && GameController.Instance != null && GameController.Instance.CurrentPoints != 0)
                {
                    return;
                }
            }

            m_Won = true;

            StopAndToggleRigidbody(false);
            Controller.CanControl = false;
            OnPlayerWin?.Invoke(transform.position);
        }

        public void StopRigidbody()
        {
            Controller.PlayerInput = Vector2.zero;
            // Input is cleared too, so the controller does not push the body again on the next
            // fixed step.
            Controller.Rig.Sleep();
            Controller.Rig.velocity = Vector3.zero;
            Controller.Rig.angularVelocity = Vector3.zero;
        }

        public void StopAndToggleRigidbody(bool toggle)
        {
            StopRigidbody();
            Controller.Rig.useGravity = toggle;
            // True gives a dynamic body with gravity; false gives a kinematic body without
            // gravity.
            Controller.Rig.isKinematic = !toggle;
        }

        public void ToggleRenderers(bool toggle)
        {
            if (m_Renderers == null || m_Renderers.Length == 0)
            {
                // The child renderers are cached the first time, so renderers added later are not
                // toggled.
                m_Renderers = GetComponentsInChildren<Renderer>();
            }

            for (int i = 0; i < m_Renderers.Length; i++)
            {
                m_Renderers[i].enabled = toggle;
            }
        }
    }
}
