/*
 * Records a restore point when the player enters the trigger, and puts part of it back after death
 * and respawn. Initialize must run first. It finds the Respawn-tagged transform and caches every
 * CheckpointBlock, PickupBlock and Toggleable present in the scene. On entry the block copies the
 * player's jumps, confusion and blind timers, marks collected pickups and toggled blocks as Saved,
 * turns off every cached checkpoint before turning itself on, moves the shared spawnpoint above
 * itself and stores the level timer. The static death and respawn events then restore those
 * values, but only through a checkpoint whose Active flag is set.
 */
using Evtenix.HertzLib;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
    internal class CheckpointBlock : MonoBehaviour, IGameEntity
    {
        /// <summary>
        /// Offset from the block's position to the spawnpoint. It is multiplied by the block's
        /// local Y scale when applied.
        /// </summary>
        [SerializeField]
        private Vector3 m_SpawnpointOffset = new Vector3(0, 3, 0);
        [SerializeField]
        private ParticleSystem m_Particles = null;
        [SerializeField]
        private AudioClip m_CheckpointSound = null;

        /// <summary>
        /// Values copied from the player on entry and written back by OnPlayerDie and
        /// OnPlayerRespawn.
        /// </summary>
        private float m_ConfusionTimer = 0;
        private float m_BlindTimer = 0;
        /// <summary>
        /// Camera yaw in degrees. It is refreshed on enter, stay and exit, so respawn turns the
        /// camera to the last yaw seen while inside this trigger.
        /// </summary>
        private float m_CameraRotation = 0;
        private int m_Jumps;

        private PlayerStats m_Player;
        private Transform m_Spawnpoint;
        private AudioSource m_Audio;
        /// <summary>
        /// These start as empty arrays, so a trigger entry before Initialize loops over nothing
        /// instead of throwing.
        /// </summary>
        private CheckpointBlock[] m_OtherCheckpoints = new CheckpointBlock[0];
        private PickupBlock[] m_PickupBlocks = new PickupBlock[0];
        private Toggleable[] m_ToggleBlocks = new Toggleable[0];

        public bool Active { get; private set; }
        public float Timer { get; private set; }
        public AudioSource Audio { get { if (!m_Audio) { m_Audio = GetComponent<AudioSource>(); } return m_Audio; } }

        /// <summary>
        /// One static flag shared by all checkpoints. Any entry sets it and any checkpoint's Stop
        /// clears it.
        /// </summary>
        public static bool AnyCheckpointsActive { get; set; }

        public void Initialize()
        {
            m_Spawnpoint = GameObject.FindGameObjectWithTag("Respawn").transform;

            // The result includes this block when it is active, so the deactivation loop in
            // OnTriggerEnter also turns this block off just before it turns itself on.
            m_OtherCheckpoints = FindObjectsOfType<CheckpointBlock>();
            m_PickupBlocks = FindObjectsOfType<PickupBlock>();
            m_ToggleBlocks = FindObjectsOfType<Toggleable>();

            SetOwnStatus(false);
        }

        public void Stop()
        {
            Active = false;
            // With the spawnpoint reference dropped, later entries skip moving it until Initialize
            // finds it again.
            m_Spawnpoint = null;
            ParticleSystem.EmissionModule emission = m_Particles.emission;
            emission.enabled = false;

            AnyCheckpointsActive = false;
        }

        private void OnEnable()
        {
            PlayerStats.OnPlayerDie += OnPlayerDie;
            PlayerStats.OnPlayerRespawn += OnPlayerRespawn;
        }

        private void OnDisable()
        {
            PlayerStats.OnPlayerDie -= OnPlayerDie;
            PlayerStats.OnPlayerRespawn -= OnPlayerRespawn;
        }

        private void Start()
        {
            // Hides the particles unless this block was already activated before Start ran.
            if (!Active)
            {
                ParticleSystem.EmissionModule emission = m_Particles.emission;
                emission.enabled = false;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                if (!m_Player)
                {
                    m_Player = other.GetComponent<PlayerStats>();
                }

                AnyCheckpointsActive = true;
                // Snapshot of the player state that the death and respawn handlers restore.
                m_Jumps = m_Player.JumpsAmount;
                m_ConfusionTimer = m_Player.Controller.ConfusionTimer;
                m_BlindTimer = m_Player.Controller.BlindTimer;

                // Only pickups already collected are marked Saved. Uncollected ones keep whatever
                // Saved value they had.
                for (int i = 0; i < m_PickupBlocks.Length; i++)
                {
                    if (m_PickupBlocks[i].PickedUp)
                    {
                        m_PickupBlocks[i].Saved = true;
                    }
                }

                for (int i = 0; i < m_ToggleBlocks.Length; i++)
                {
                    if (m_ToggleBlocks[i].Toggled)
                    {
                        m_ToggleBlocks[i].Saved = true;
                    }
                }

                // Entering an already active checkpoint refreshes the snapshot but skips the
                // deactivation pass and the sound.
                if (!Active)
                {
                    for (int i = 0; i < m_OtherCheckpoints.Length; i++)
                    {
                        m_OtherCheckpoints[i].SetOwnStatus(false);
                    }
                    SetOwnStatus(true);

                    Audio.clip = m_CheckpointSound;
                    Audio.Play();
                }

                if (m_Spawnpoint != null)
                {
                    // Example: a block at (10, 0, 5) with Y scale 2 and the default offset (0, 3,
                    // 0) gives 0 + 3 × 2 + 0.5 = 6.5, so the spawnpoint is placed at (10, 6.5, 5).
                    m_Spawnpoint.position = transform.position + (m_SpawnpointOffset * transform.localScale.y) + new Vector3(0f, 0.5f, 0f);
                }

                // With no GameController, Timer keeps its previous value.
                if (GameController.Instance != null)
                {
                    Timer = GameController.Instance.LevelTimer;
                }

                m_CameraRotation = CameraController.Instance.transform.eulerAngles.y;
            }
        }

        private void OnTriggerStay(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                m_CameraRotation = CameraController.Instance.transform.eulerAngles.y;
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                m_CameraRotation = CameraController.Instance.transform.eulerAngles.y;
            }
        }

        public void SetOwnStatus(bool toggle)
        {
            ParticleSystem.EmissionModule emission = m_Particles.emission;
            emission.enabled = toggle;
            Active = toggle;
        }

        private void OnPlayerDie(Vector3 position)
        {
            // Every checkpoint receives this event, and the Active check limits restoring to the
            // current one. m_Player stays null until the player has touched this block.
            if (m_Player != null && Active)
            {
                m_Player.JumpsAmount = m_Jumps;
                m_Player.Controller.ConfusionTimer = m_ConfusionTimer;
            }
        }

        private void OnPlayerRespawn(Vector3 position)
        {
            if (m_Player != null && Active)
            {
                // The blind timer and camera are restored at respawn, while jumps and confusion
                // were restored at death.
                m_Player.Controller.BlindTimer = m_BlindTimer;
                CameraController.Instance.LerpToRotation(m_CameraRotation);
            }
        }
    }
}
