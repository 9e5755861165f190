/*
 * Editor version of the game controller, used for test runs of the level being edited. Starting a
 * level destroys any earlier player and camera rig, and takes the time limit, start jumps and
 * gravity from the properties window. It then spawns a fresh rig and player at the spawn point and
 * points the rig at the player. Stopping restores fog density, destroys both and hides the game
 * UI.
 */
using System.Threading.Tasks;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Evtenix.GoldPlayer;
using UnityEngine;

namespace Evtenix.QuibleSphere.LevelEditor
{
    internal class LevelEditorGameController : GameController
    {
        [SerializeField] private CameraController m_CameraSetupPrefab;

        private CameraController m_CameraSetup;

        protected override async Task OnStartAsync()
        {
            // The game UI stays hidden until a level starts.
            UI.gameObject.SetActive(false);
            await Task.CompletedTask;
        }

        protected override async Task OnStartLevelAsync()
        {
            if (Player)
            {
                Destroy(Player.gameObject);
            }

            if (m_CameraSetup)
            {
                Destroy(m_CameraSetup.gameObject);
            }

            TotalTimer = LevelEditorUI.Instance.PropertiesWindow.LevelTime;
            LevelTimer = TotalTimer;

            startJumps = LevelEditorUI.Instance.PropertiesWindow.StartJumps;

            // A gravity of 0 falls back to (0, -9.81, 0); any other value becomes the y component,
            // so -20 gives (0, -20, 0).
            Physics.gravity = LevelEditorUI.Instance.PropertiesWindow.Gravity != 0 ? new Vector3(0, LevelEditorUI.Instance.PropertiesWindow.Gravity, 0) : new Vector3(0, -9.81f, 0);

            m_CameraSetup = Instantiate(m_CameraSetupPrefab, Spawnpoint.transform.position, Quaternion.identity);

            InitializeAllGameEntities();

            UI.gameObject.SetActive(true);
            UI.SetTimer(LevelTimer);

            InvokeLevelStart();

            SpawnPlayer(Spawnpoint.transform.position);

            // Assigned after SpawnPlayer, so the rig follows the player created for this run.
            m_CameraSetup.Target = Player.transform;

            await Task.CompletedTask;
        }

        protected override void OnStopLevel()
        {
            RenderSettings.fogDensity = PlayerController.ORIGINAL_FOG;

            if (Player)
            {
                Destroy(Player.gameObject);
            }

            if (m_CameraSetup)
            {
                Destroy(m_CameraSetup.gameObject);
            }

            UI.gameObject.SetActive(false);
        }
    }
}
