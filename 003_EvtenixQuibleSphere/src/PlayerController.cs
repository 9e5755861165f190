/*
 * Moves the player ball. Each frame it reads input, or plays back stored replay data instead, runs
 * the confusion and blindness timers, and counts time spent in the air. Each fixed step it pushes
 * the rigidbody in the direction of the input, turned relative to the camera. Grounding comes from
 * collision contact normals. A jump needs spare jumps, an air time within the allowed window and
 * no jump already in progress. Confusion flips the input axes and blindness thickens the fog; both
 * report their current and peak values to UIManager. Other components change CanControl, IsAlive,
 * AvailableJumps and the timers.
 */
using UnityEngine;
using Evtenix.HertzLib;
using System.Collections.Generic;

namespace Evtenix.QuibleSphere
{
    internal class PlayerController : MonoBehaviour, IUpdate, IFixedUpdate
    {
        public delegate void PlayerJumpEvent(int amount);
        public delegate void PlayerPositionJumpEvent(Vector3 position);

        /// <summary>
        /// When false, jumps and movement forces stop, but input is still read and the timers still
        /// run.
        /// </summary>
        public bool CanControl { get; set; } = true;
        /// <summary>
        /// While false, the confusion and blindness countdowns are frozen.
        /// </summary>
        public bool IsAlive { get; set; } = true;
        public Vector2 PlayerInput { get; set; } = Vector2.zero;

        public int AvailableJumps { get; set; }
        public float ConfusionTimer
        {
            get { return m_CurrentConfusionTimer; }
            set
            {
                SetConfusionTimer(value);
            }
        }
        public float BlindTimer
        {
            get { return m_CurrentBlindTimer; }
            set
            {
                SetBlindTimer(value);
            }
        }

        [SerializeField]
        private TextAsset m_Replay;

        [SerializeField]
        private float m_MoveSpeed = 5f;
        [SerializeField]
        private float m_JumpForce = 3f;
        /// <summary>
        /// Grace period in seconds: a jump is still allowed for this long after leaving the ground.
        /// </summary>
        [SerializeField]
        private float m_JumpAirTime = 0.5f;
        /// <summary>
        /// Mode used for the movement force in FixedGameUpdate; jumps always use VelocityChange.
        /// </summary>
        [SerializeField]
        private ForceMode m_ForceMode = ForceMode.Impulse;

        [SerializeField]
        private AudioClip m_JumpSound = default;
        [SerializeField]
        private AudioSource m_JumpSource = default;

        public CameraController CameraController { get; private set; }

        private Vector3 m_MoveDirection = Vector3.zero;

        private float m_MaxConfusionTimer = 0;
        private float m_CurrentConfusionTimer = 0;
        private float m_MaxBlindTimer = 0;
        private float m_CurrentBlindTimer = 0;

        /// <summary>
        /// Seconds without ground contact. Collisions with the ground and collision exits set it
        /// back to zero.
        /// </summary>
        private float m_AirTime = 0;

        /// <summary>
        /// Time before which touching the ground does not end a jump, so contact that lasts a
        /// moment after a jump does not end it early.
        /// </summary>
        private float m_NextGroundedTime = 0;
        private bool m_IsGrounded;

        private bool m_InvertControls = false;

        private Rigidbody m_Rig;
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

        /// <summary>
        /// Fog density the blindness fade returns to once blindness ends.
        /// </summary>
        public const float ORIGINAL_FOG = 0.02f;

        private bool m_IsJumping;

        /// <summary>
        /// Filled from a list into a stack, so GameUpdate pops the positions in reverse list order,
        /// from the last entry to the first.
        /// </summary>
        private Stack<Vector3> m_ReplayPositions = new Stack<Vector3>();
        private Stack<Vector3> m_ReplayRotations = new Stack<Vector3>();

        public static event PlayerJumpEvent OnPlayerJump;
        public static event PlayerPositionJumpEvent OnPlayerJumpPosition;

        private void Start()
        {
            RenderSettings.fog = true;
            CameraController = FindObjectOfType<CameraController>();

            if (m_Replay != null)
            {
                // The replay asset is compressed JSON: FileUtil unzips it, then JsonUtility reads
                // it into ReplayManager.Replay.
                ReplayManager.Replay replay = JsonUtility.FromJson<ReplayManager.Replay>(FileUtil.UnZipString(m_Replay.bytes));
                for (int i = 0; i < replay.Positions.Count; i++)
                {
                    m_ReplayPositions.Push(replay.Positions[i]);
                }

                for (int i = 0; i < replay.Rotations.Count; i++)
                {
                    m_ReplayRotations.Push(replay.Rotations[i]);
                }

                // Turning gravity off means physics does not pull the ball while the replay
                // positions are written each frame.
                Rig.useGravity = false;
                Rig.isKinematic = false;
            }
        }

        private void OnEnable()
        {
            UpdateManager.AddUpdate(this);
            UpdateManager.AddFixedUpdate(this);
        }

        private void OnDisable()
        {
            UpdateManager.RemoveUpdate(this);
            UpdateManager.RemoveFixedUpdate(this);
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (IsCollisionBelow(collision))
            {
                m_IsGrounded = true;
                // Landing within 0.15 seconds of a jump still counts as grounded but keeps
                // m_IsJumping set, which stops a second jump right after take-off.
                if (Time.time >= m_NextGroundedTime)
                {
                    m_IsJumping = false;
                }
                m_AirTime = 0;
            }
        }

        private void OnCollisionStay(Collision collision)
        {
            if (IsCollisionBelow(collision))
            {
                m_IsGrounded = true;
                if (Time.time >= m_NextGroundedTime)
                {
                    m_IsJumping = false;
                }
                m_AirTime = 0;
            }

        }

        /// <summary>
        /// An ended collision carries no contact points, so any exit counts as leaving the ground;
        /// ground still touched sets it again on its next stay.
        /// </summary>
        private void OnCollisionExit(Collision collision)
        {
            m_IsGrounded = false;
            m_AirTime = 0;
        }

        private bool IsCollisionBelow(Collision collision)
        {
            for (int i = 0; i < collision.contacts.Length; i++)
            {
                // A dot product above 0.5 means the contact normal is less than 60 degrees from
                // straight up, so walls and ceilings are not counted as ground.
                if (Vector3.Dot(collision.contacts[i].normal, Vector3.up) > 0.5f)
                {
                    return true;
                }
            }

            return false;
        }

        public void GameUpdate()
        {
            GetInput();
            DoTimers();

            if (m_Replay != null)
            {
                if (m_ReplayPositions.Count > 0)
                {
                    transform.position = m_ReplayPositions.Pop();
                }

                if (m_ReplayRotations.Count > 0)
                {
                    transform.eulerAngles = m_ReplayRotations.Pop();
                }
            }

            // Grounded frames add nothing here, and landing sets the count back to zero, so the
            // value is the length of the current time in the air.
            if (!m_IsGrounded)
            {
                m_AirTime += Time.deltaTime;
            }
        }

        private void GetInput()
        {
            if (m_Replay == null)
            {
                PlayerInput = new Vector2(m_InvertControls ? -GameInputManager.GetAxisRaw("Move Horizontal") : GameInputManager.GetAxisRaw("Move Horizontal"), m_InvertControls ? -GameInputManager.GetAxisRaw("Move Vertical") : GameInputManager.GetAxisRaw("Move Vertical"));

                // Diagonal input (1, 1) has a squared length of 2 and is scaled to about (0.707,
                // 0.707). Smaller analog input is left as it is.
                if (PlayerInput.sqrMagnitude > 1)
                {
                    PlayerInput = PlayerInput.normalized;
                }

                if (GameInputManager.GetButtonDown("Jump"))
                {
                    if (CanControl && !PauseManager.IsPaused && !m_IsJumping)
                    {
                        // With a jump window of 0.5, a press 0.3 seconds after rolling off an edge
                        // still jumps; at 0.6 seconds it does not.
                        if(m_AirTime <= m_JumpAirTime && AvailableJumps > 0)
                        Jump();
                    }
                }
            }
        }

        private void Jump()
        {
            m_IsJumping = true;
            AvailableJumps--;
            // VelocityChange adds m_JumpForce straight to the upward velocity and ignores mass, so
            // a force of 3 adds 3 units per second.
            Rig.AddForce(Vector3.up * m_JumpForce, ForceMode.VelocityChange);

            // Listeners receive the number of jumps left after this one.
            OnPlayerJump?.Invoke(AvailableJumps);
            OnPlayerJumpPosition?.Invoke(transform.position);

            m_JumpSource.clip = m_JumpSound;
            m_JumpSource.Play();

            m_NextGroundedTime = Time.time + 0.15f;
        }

        private void DoTimers()
        {
            if (ConfusionTimer > 0 && IsAlive)
            {
                // Goes through the property setter, so the UI is updated every frame. The last
                // step can go slightly below zero, for example 0.01 minus 0.016 gives -0.006.
                ConfusionTimer -= Time.deltaTime;
            }
            else
            {
                if (IsAlive)
                {
                    // The timer has run out, so the peak is cleared; the next value set becomes
                    // the new peak.
                    m_MaxConfusionTimer = -1;
                }
            }

            if (BlindTimer > 0 && IsAlive)
            {
                BlindTimer -= Time.deltaTime;
            }
            else
            {
                if (IsAlive)
                {
                    m_MaxBlindTimer = -1;
                }
            }

            // A value of exactly -1 never counts down, because it is not above zero, yet it keeps
            // the controls inverted until something sets another value.
            m_InvertControls = ConfusionTimer == -1 ? true : ConfusionTimer > 0 ? true : false;
            // Blindness moves fog toward 0.12, otherwise it returns to ORIGINAL_FOG. Each frame it
            // covers 5 × deltaTime of the remaining gap, about 8% at 60 fps.
            RenderSettings.fogDensity = BlindTimer == -1 ? Mathf.Lerp(RenderSettings.fogDensity, 0.12f, 5f * Time.deltaTime) : BlindTimer > 0 ? Mathf.Lerp(RenderSettings.fogDensity, 0.12f, 5f * Time.deltaTime) : Mathf.Lerp(RenderSettings.fogDensity, ORIGINAL_FOG, 5f * Time.deltaTime);
        }

        public void FixedGameUpdate()
        {
            if (CanControl && m_Replay == null)
            {
                m_MoveDirection = new Vector3(PlayerInput.x, 0, PlayerInput.y);

                if(CameraController != null)
                {
                    // The full camera rotation is applied, so a camera that is tilted also tilts
                    // the direction of the force.
                    m_MoveDirection = CameraController.transform.TransformDirection(m_MoveDirection);
                }

                // With speed 5 and a 0.02 fixed step, full input gives a force of 0.1 per step in
                // the chosen mode.
                Rig.AddForce(m_MoveDirection * m_MoveSpeed * Time.fixedDeltaTime, m_ForceMode);
            }
        }

        private void SetConfusionTimer(float value)
        {
            // The peak lets the UI show how much of the effect is left. Setting 5 after a cleared
            // peak makes the peak 5, so the countdown reports (4.9, 5) and so on.
            if (value == -1)
            {
                m_MaxConfusionTimer = -1;
            }
            else if (value > m_MaxConfusionTimer)
            {
                m_MaxConfusionTimer = value;
            }

            m_CurrentConfusionTimer = value;

            if (UIManager.Instance != null)
            {
                UIManager.Instance.SetConfusion(value, m_MaxConfusionTimer);
            }
        }

        private void SetBlindTimer(float value)
        {
            if (value == -1)
            {
                m_MaxBlindTimer = -1;
            }
            else if (value > m_MaxBlindTimer)
            {
                m_MaxBlindTimer = value;
            }

            m_CurrentBlindTimer = value;

            if (UIManager.Instance != null)
            {
                UIManager.Instance.SetBlindness(value, m_MaxBlindTimer);
            }
        }
    }
}
