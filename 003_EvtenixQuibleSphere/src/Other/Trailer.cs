/*
 * Runs a scripted scene: loads a fixed level on Start and, once LevelManager reports it loaded,
 * rewires the cannons, spawns the player and starts the replay. Handlers for static level and
 * player events are added in OnEnable and removed in OnDisable; Space reloads the scene to play it
 * again.
 */
using DG.Tweening;

using Evtenix.QuibleSphere.Data;
using Evtenix.QuibleSphere.LevelEditor;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace Evtenix.QuibleSphere.Other
{
    internal class Trailer : MonoBehaviour
    {
        [SerializeField]
        private TextAsset m_LevelToLoad;

        [SerializeField]
        private GameObject m_PlayerPrefab = default;

        private void OnEnable()
        {
            // Subscribing here, before Start calls LoadLevel, means the loaded event is caught
            // even if it fires during that call.
            LevelManager.OnLevelLoaded += OnLevelCreated;

            PlayerStats.OnPlayerDie += OnPlayerDie;
            PlayerStats.OnPlayerRespawn += OnPlayerRespawn;
        }

        private void OnPlayerRespawn(Vector3 position)
        {
            // A respawn hides the first PlayerStats object found instead of moving it.
            FindObjectOfType<PlayerStats>().gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            LevelManager.OnLevelLoaded -= OnLevelCreated;

            PlayerStats.OnPlayerDie -= OnPlayerDie;
            PlayerStats.OnPlayerRespawn -= OnPlayerRespawn;
        }

        private void Start()
        {
            LevelManager.Instance.LoadLevel(m_LevelToLoad);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            }
        }

        private void OnPlayerDie(Vector3 position)
        {
            Camera.main.transform.DOShakePosition(0.5f, 1f, 50);
        }

        private void OnLevelCreated(LevelData data)
        {
            AdaptLevel();
            CreatePlayer();

            ReplayManager.Instance.OnPlayerStarted(100);
        }

        private void AdaptLevel()
        {
            Cannon[] cannons = FindObjectsOfType<Cannon>();
            // Takes the first EventTrigger found; the scene needs one whenever it has cannons,
            // since AddListener is called on it.
            EventTrigger trigger = FindObjectOfType<EventTrigger>();

            for (int i = 0; i < cannons.Length; i++)
            {
                cannons[i].FireRate = 1000f;

                // Every cannon's Shoot joins the same trigger, so one player entry fires all
                // cannons together.
                trigger.TriggerEnter.AddListener(cannons[i].Shoot);
            }
        }

        private void CreatePlayer()
        {
            // Requires an object tagged Respawn; the player spawns at its position with no
            // rotation.
            Transform start = GameObject.FindGameObjectWithTag("Respawn").transform;

            GameObject player = Instantiate(m_PlayerPrefab, start.position, Quaternion.identity);

            CameraController cameraController = FindObjectOfType<CameraController>();

            if (cameraController != null)
            {
                cameraController.Target = player.transform;
            }
        }
    }
}
