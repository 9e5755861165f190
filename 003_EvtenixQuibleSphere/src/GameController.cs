/*
 * Runs a level's play session. It reacts to level-load and player events, counts down the level
 * timer, tracks play time, deaths and the points still left, and raises static events for other
 * systems. Level load sets the time limit, gravity and starting jumps. StartLevel then gathers the
 * scene's checkpoints, point blocks and entities. UpdateManager drives GameUpdate each frame.
 * Player death, respawn, pickup and win events adjust the shared counters, and StopLevel empties
 * the arrays and pools cannon balls. Subclasses hook in through the virtual On* methods and can
 * clear HandleDeaths or HandlePlayTime to keep those counters across levels.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Evtenix.HertzLib;
using Evtenix.QuibleSphere.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Evtenix.QuibleSphere
{
    internal class GameController : MonoBehaviour, IUpdate
    {
        [SerializeField] private PlayerStats m_PlayerPrefab = null;
        [SerializeField] private LevelSettings m_LevelSettings = null;

        protected LevelSettings LevelSettings { get { return m_LevelSettings; } }

        /// <summary>
        /// Counts point blocks not yet picked up, not points collected; the setter also pushes each
        /// new value to the UI when one exists.
        /// </summary>
        public ObscuredInt CurrentPoints { get { return currentPoints; } protected set { currentPoints = value; if (UI != null) { UI.SetPoints(value); } } }
        public ObscuredInt Deaths { get; protected set; }

        public ObscuredInt CurrentLevelIndex { get; protected set; }

        public ObscuredBool PauseTimer { get; set; }
        public ObscuredBool LevelStarted { get; protected set; }
        public ObscuredBool LevelEnded { get; protected set; }
        protected ObscuredBool HandlePlayTime { get; set; }
        protected ObscuredBool HandleDeaths { get; set; }

        public ObscuredFloat TotalTimer { get; set; }
        public ObscuredFloat PlayTime { get; protected set; }
        /// <summary>
        /// The setter raises OnTimerChanged on every assignment, which includes the per-frame
        /// decrement in DoTimer.
        /// </summary>
        public ObscuredFloat LevelTimer { get { return levelTimer; } set { levelTimer = value; OnTimerChanged?.Invoke(value); } }

        protected GameObject Spawnpoint { get; set; }
        protected CheckpointBlock[] AllCheckpoints { get; private set; }

        private ObscuredInt currentPoints = 0;
        /// <summary>
        /// Uncollected count captured at StartLevel; at a win, subtracting the remaining count
        /// gives pickedUpPoints.
        /// </summary>
        protected ObscuredInt totalPoints;
        protected ObscuredInt pickedUpPoints;
        /// <summary>
        /// Starting jump count from level data, applied to the player on every SpawnPlayer.
        /// </summary>
        protected ObscuredInt startJumps;
        private ObscuredFloat levelTimer;

        /// <summary>
        /// The countdown waits for the first move after a start or a death; PlayTime does not wait.
        /// </summary>
        private ObscuredBool playerMoved = false;

        /// <summary>
        /// Balls registered through AddCannonBall, returned to the pool on level load, start and
        /// stop.
        /// </summary>
        protected List<CannonBall> cannonBalls = new List<CannonBall>();

        private PointBlock[] allPoints;

        protected LevelManager LevelManager { get { return LevelManager.Instance; } }
        protected UIManager UI { get { return UIManager.Instance; } }

        public PlayerStats Player { get; protected set; }

        private static GameController instance;

        public static GameController Instance
        {
            get
            {
                // The Unity object check also treats a destroyed instance as missing. The property
                // returns null when no GameController is in the scene.
                if (!instance)
                {
                    instance = FindObjectOfType<GameController>();
                }

                return instance;
            }
        }

        public delegate void LevelEvent(int levelIndex);
        public delegate void LevelFinishEvent(int levelIndex, bool gotAllPoints, bool finishedOnTime, bool noDeaths);
        public delegate void TimerEvent(float timer);
        public static event LevelEvent OnLevelStarted;
        public static event LevelFinishEvent OnLevelFinished;
        public static event LevelEvent OnLevelLateStarted;
        public static event LevelEvent OnPlayerStarted;
        public static event TimerEvent OnTimerChanged;

        private async void Start()
        {
            // These flags are set before OnStartAsync, so a subclass can clear them there.
            HandlePlayTime = true;
            HandleDeaths = true;

            await OnStartAsync();
        }

        private void OnApplicationQuit()
        {
            if (LevelSettings != null)
            {
                LevelSettings.Reset(false);
            }
        }

        protected virtual async Task OnStartAsync()
        {
            await Task.CompletedTask;
        }

        private List<IGameEntity> m_GameEntities = new List<IGameEntity>();

        private void OnEnable()
        {
            LevelManager.OnLevelLoaded += InternalOnLevelCreated;
            PlayerStats.OnPlayerDie += InternalOnPlayerDie;
            PlayerStats.OnPlayerRespawn += InternalOnPlayerRespawn;
            PlayerStats.OnPlayerWin += InternalOnPlayerWin;
            PlayerStats.OnPickupPoint += InternalOnPlayerPickupPoint;
            PlayerStats.OnPlayerStartMove += InternalOnPlayerStartMove;

            // Registering with UpdateManager is what makes GameUpdate run; OnDisable undoes every
            // subscription made here.
            UpdateManager.AddUpdate(this);

            OnEnabled();
        }

        protected virtual void OnEnabled()
        {
        }

        private void OnDisable()
        {
            LevelManager.OnLevelLoaded -= InternalOnLevelCreated;
            PlayerStats.OnPlayerDie -= InternalOnPlayerDie;
            PlayerStats.OnPlayerRespawn -= InternalOnPlayerRespawn;
            PlayerStats.OnPlayerWin -= InternalOnPlayerWin;
            PlayerStats.OnPickupPoint -= InternalOnPlayerPickupPoint;
            PlayerStats.OnPlayerStartMove -= InternalOnPlayerStartMove;

            UpdateManager.RemoveUpdate(this);

            OnDisabled();
        }

        protected virtual void OnDisabled()
        {
        }

        /// <summary>
        /// Throws to the caller if the level has no object tagged "Respawn". The rest runs on in
        /// async void StartLevelAsync, so callers cannot await OnStartLevelAsync finishing before
        /// the cursor locks.
        /// </summary>
        public void StartLevel()
        {
            Time.timeScale = 1f;
            RenderSettings.fogDensity = PlayerController.ORIGINAL_FOG;

            Spawnpoint = GameObject.FindGameObjectWithTag("Respawn");

            if (Spawnpoint == null)
            {
                throw new LevelEditor.LevelEditorException("There's no spawn block in the level. You must have one in order to play!");
            }

            // Point blocks must be gathered before GetTotalPoints, which counts only the current
            // allPoints array.
            GetCheckpoints();
            GetPointBlocks();
            GetGameEntities();
            PoolAllCannonBalls();

            // For example, with 5 point blocks and none picked up, CurrentPoints and totalPoints
            // both become 5.
            CurrentPoints = GetTotalPoints();
            totalPoints = CurrentPoints;

            LevelStarted = true;
            LevelEnded = false;

            PauseTimer = false;

            playerMoved = false;

            if (HandleDeaths)
            {
                Deaths = 0;
            }

            if (HandlePlayTime)
            {
                PlayTime = 0f;
            }

            // Not awaited: StartLevel returns at once, and the cursor locks only after the
            // subclass's OnStartLevelAsync completes.
            StartLevelAsync();
        }

        private async void StartLevelAsync()
        {
            await OnStartLevelAsync();

            CursorManager.ShowCursor(false);
        }

        protected void GetCheckpoints()
        {
            AllCheckpoints = FindObjectsOfType<CheckpointBlock>();
        }

        protected void GetPointBlocks()
        {
            allPoints = FindObjectsOfType<PointBlock>();
        }

        protected virtual async Task OnStartLevelAsync()
        {
            await Task.CompletedTask;
        }

        public void GameUpdate()
        {
            DoTimer();

            OnUpdate();

            if (LevelEnded && Player)
            {
                // After a win, fog eases back toward ORIGINAL_FOG each frame, with a lerp factor
                // of 5 × deltaTime.
                RenderSettings.fogDensity = Mathf.Lerp(RenderSettings.fogDensity, PlayerController.ORIGINAL_FOG, 5f * Time.deltaTime);
            }
        }

        protected virtual void OnUpdate()
        {
        }

        protected virtual void DoTimer()
        {
            // Time is counted only between start and end while not paused; LevelTimer is not
            // clamped, so it can go below zero.
            if (LevelStarted && !PauseTimer && !LevelEnded)
            {
                // Remove from timer
                if (playerMoved)
                {
                    LevelTimer -= Time.deltaTime;
                }

                PlayTime += Time.deltaTime;
            }
        }

        public void StopLevel()
        {
            CursorManager.ShowCursor(true);
            StopAllGameEntities();

            LevelStarted = false;
            LevelEnded = false;

            // With empty arrays, GetTotalPoints returns 0 and GetActiveCheckpoint returns null
            // until the next StartLevel.
            allPoints = System.Array.Empty<PointBlock>();
            AllCheckpoints = System.Array.Empty<CheckpointBlock>();
            if (Player)
            {
                Player.Stop();
            }

            PoolAllCannonBalls();

            OnStopLevel();
        }

        protected virtual void OnStopLevel()
        {
        }

        public void InternalOnLevelCreated(LevelData data)
        {
            TotalTimer = data.LevelTime;
            // A gravity of 0 in the level data falls back to the default of -9.81 on the Y axis.
            Physics.gravity = data.Gravity != 0f ? new Vector3(0f, data.Gravity, 0f) : new Vector3(0f, -9.81f, 0f);

            // Derived classes may clear HandleDeaths to carry deaths across levels.
            if (HandleDeaths)
            {
                Deaths = 0;
            }

            startJumps = data.StartJumps;

            RenderSettings.fogDensity = PlayerController.ORIGINAL_FOG;

            PoolAllCannonBalls();

            OnLevelCreated(data);
        }

        protected virtual void OnLevelCreated(LevelData data)
        {
        }

        private void InternalOnPlayerRespawn(Vector3 position)
        {
            CheckpointBlock activeCheckpoint = GetActiveCheckpoint();

            // The countdown restarts from the first active checkpoint's stored Timer, or from the
            // full TotalTimer when none is active.
            LevelTimer = (activeCheckpoint != null) ? activeCheckpoint.Timer : TotalTimer;
            PauseTimer = false;
            // The count is rebuilt from the blocks' PickedUp flags rather than kept as a running
            // total.
            CurrentPoints = GetTotalPoints();

            OnPlayerRespawn();
        }

        protected virtual void OnPlayerRespawn()
        {
        }

        private void InternalOnPlayerDie(Vector3 position)
        {
            // Pauses the countdown until respawn, and clearing playerMoved keeps it waiting for
            // the next move.
            PauseTimer = true;
            playerMoved = false;

            Deaths++;

            OnPlayerDie();
        }

        protected virtual void OnPlayerDie()
        {
        }

        private void InternalOnPlayerWin(Vector3 position)
        {
            LevelEnded = true;

            // The flags mean no points remain, time is left, and there were no deaths. This fires
            // before pickedUpPoints is updated. For example, with totalPoints 5 and 1 remaining,
            // gotAllPoints is false and pickedUpPoints becomes 4.
            OnLevelFinished?.Invoke(CurrentLevelIndex, CurrentPoints == 0, LevelTimer > 0f, Deaths == 0);

            pickedUpPoints = totalPoints - CurrentPoints;

            CursorManager.ShowCursor(true);

            OnPlayerWin();
        }

        protected virtual void OnPlayerWin()
        {
        }

        private void InternalOnPlayerPickupPoint(Vector3 position, PickupType type, Collider other)
        {
            switch (type)
            {
                case PickupType.Point:
                    CurrentPoints = GetTotalPoints();
                    break;
                case PickupType.JumpPowerup:
                    UI.ShowPowerup(Player.JumpsAmount);
                    break;
            }

            OnPlayerPickupPoint();
        }

        protected virtual void OnPlayerPickupPoint()
        {
        }

        private void InternalOnPlayerStartMove()
        {
            playerMoved = true;
        }

        protected CheckpointBlock GetActiveCheckpoint()
        {
            // Returns the first active checkpoint in array order, or null. AllCheckpoints must
            // already be set by GetCheckpoints or StopLevel.
            for (int i = 0; i < AllCheckpoints.Length; i++)
            {
                if (AllCheckpoints[i].Active)
                {
                    return AllCheckpoints[i];
                }
            }
            return null;
        }

        public virtual void ReplayLevel()
        {
            StartLevel();
        }

        public virtual void MainMenu()
        {
            SceneManager.LoadScene("MainMenu");
        }

        public void SpawnPlayer(Vector3 position)
        {
            // The first spawn instantiates the prefab; later spawns reuse and reactivate the same
            // instance.
            if (Player == null)
            {
                Player = Instantiate(m_PlayerPrefab, position, Quaternion.identity);
            }
            else
            {
                Player.transform.position = position;
                Player.transform.rotation = Quaternion.identity;

                Player.gameObject.SetActive(true);
            }

            Player.ToggleRenderers(true);

            // Zeroing velocity and sleeping the rigidbody stops momentum carrying over from the
            // previous life.
            Player.Controller.Rig.velocity = Vector3.zero;
            Player.Controller.Rig.Sleep();

            Player.Controller.ConfusionTimer = 0f;
            Player.Controller.BlindTimer = 0f;

            Player.Controller.AvailableJumps = startJumps;
            Player.StartJumpsAmount = startJumps;

            UI.ShowPowerup(Player.Controller.AvailableJumps);

            OnPlayerStarted?.Invoke(CurrentLevelIndex);
        }

        protected void InvokeLevelStart()
        {
            OnLevelStarted?.Invoke(CurrentLevelIndex);
        }

        protected void InvokeLateLevelStart()
        {
            OnLevelLateStarted?.Invoke(CurrentLevelIndex);
        }

        protected List<IGameEntity> GetGameEntities()
        {
            // InitializeAllGameEntities and StopAllGameEntities iterate whatever list was last
            // stored here, which starts out empty.
            m_GameEntities = LevelManager.GameEntities;
            return m_GameEntities;
        }

        protected virtual int GetTotalPoints()
        {
            int points = 0;

            for (int j = 0; j < allPoints.Length; j++)
            {
                if (!allPoints[j].PickedUp)
                {
                    points++;
                }
            }

            return points;
        }

        protected virtual void InitializeAllGameEntities()
        {
            for (int i = 0; i < m_GameEntities.Count; i++)
            {
                m_GameEntities[i].Initialize();
            }

            if (Player)
            {
                Player.Initialize();
            }
        }

        protected virtual void StopAllGameEntities()
        {
            for (int i = 0; i < m_GameEntities.Count; i++)
            {
                m_GameEntities[i].Stop();
            }
            if (Player)
            {
                Player.Stop();
            }
        }

        public static void AddCannonBall(CannonBall ball)
        {
            // When no GameController exists, the ball is not tracked. The Contains check keeps
            // each ball in the list once.
            if (Instance && !Instance.cannonBalls.Contains(ball))
            {
                Instance.cannonBalls.Add(ball);
            }
        }

        public static void RemoveCannonBall(CannonBall ball)
        {
            if (Instance && Instance.cannonBalls.Contains(ball))
            {
                Instance.cannonBalls.Remove(ball);
            }
        }

        protected void PoolAllCannonBalls()
        {
            if (cannonBalls.Count > 0)
            {
                // Iterating from the end keeps the remaining indices valid if pooling a ball
                // removes it through RemoveCannonBall. Clear then drops any balls still listed.
                for (int i = cannonBalls.Count - 1; i >= 0; i--)
                {
                    CannonBallPool.PoolBall(cannonBalls[i]);
                }

                cannonBalls.Clear();
            }
        }
    }
}
