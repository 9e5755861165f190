// Stand-in for the input library core (Rewired), which is not in the repository: its host part.
// The InputManager component loads the platform plug-in for the engine's platform, hands it the
// settings, keeps a Joystick for each controller it reports, and drives it every frame.
using System;
using System.Reflection;
using Rewired.Interfaces;
using Rewired.Platforms;

namespace Rewired {

    /// <summary>
    /// Runs before the game's scripts each frame, so they read this frame's input.
    /// </summary>
    [UnityEngine.DefaultExecutionOrder(-10000)]
    public class InputManager : UnityEngine.MonoBehaviour {

        /// <summary>
        /// The game's input data: actions and default maps (JSON, see UserData).
        /// </summary>
        public UnityEngine.TextAsset userData;

        private static InputManager s_Active;

        /// <summary>
        /// The first InputManager runs the library; another one (a scene loaded later holding its
        /// own) does nothing.
        /// </summary>
        private void Awake() {
            if(s_Active != null) return;
            s_Active = this;
            ReInput.LoadUserData(userData != null ? userData.text : null);
            ReInput.Initialize();
        }

        private void Update() {
            if(s_Active == this) ReInput.UpdateInputManager(UpdateLoopType.Update);
        }

        private void OnApplicationFocus(bool hasFocus) {
            if(s_Active == this) ReInput.SetApplicationFocus(hasFocus);
        }

        private void OnDestroy() {
            if(s_Active != this) return;
            s_Active = null;
            ReInput.Shutdown();
        }
    }

    public static partial class ReInput {

        private static PlatformInitializer _platformInitializer;
        private static PlatformInputManager _platformInputManager;
        private static Action<int, ControllerDataUpdater> _updateControllerData;

        public static bool isReady { get; private set; }

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        internal static void Initialize() {
            if(isReady) return;
            _platformInitializer = LoadPlatformInitializer(currentPlatform);
            if(_platformInitializer != null) {
                _platformInputManager = _platformInitializer.Initialize(configVars) as PlatformInputManager;
            }
            if(_platformInputManager != null) {
                _platformInputManager.DeviceConnectedEvent += OnDeviceConnected;
                _platformInputManager.DeviceDisconnectedEvent += OnDeviceDisconnected;
                _platformInputManager.UpdateControllerInfoEvent += OnUpdateControllerInfo;
                _platformInputManager.Initialize();
                _updateControllerData = _platformInputManager.GetInputDataUpdateDelegate();
            } else {
                Logger.Log("No native input for " + currentPlatform + ". Using Unity input.");
            }
            _players.Reset();
            isReady = true;
        }

        /// <summary>
        /// The plug-in assembly for a platform, found by name, and its GetPlatformInitializer().
        /// </summary>
        private static PlatformInitializer LoadPlatformInitializer(Platform platform) {
            string assemblyName, typeName;
            switch(platform) {
                case Platform.Linux:
                    assemblyName = "Rewired_Linux";
                    typeName = "Rewired.Utils.Platforms.Linux.Main";
                    break;
                case Platform.OSX:
                    assemblyName = "Rewired_OSX";
                    typeName = "Rewired.Utils.Platforms.OSX.Main";
                    break;
                default:
                    return null;
            }
            try {
                Type main = Assembly.Load(new AssemblyName(assemblyName)).GetType(typeName, true);
                return main.GetMethod("GetPlatformInitializer").Invoke(null, null) as PlatformInitializer;
            } catch(Exception e) {
                Logger.LogWarning("The " + platform + " plug-in could not be loaded: " + e.Message);
                return null;
            }
        }

        internal static void UpdateInputManager(UpdateLoopType updateLoop) {
            currentUpdateLoop = updateLoop;
            if(_platformInputManager != null) {
                _platformInputManager.Update(updateLoop);
                foreach(Joystick joystick in _controllers.joysticks) {
                    if(joystick.previousButtons.Length != joystick.buttonCount) joystick.previousButtons = new bool[joystick.buttonCount];
                    Array.Copy(joystick.data.buttonValues, joystick.previousButtons, joystick.buttonCount);
                    _updateControllerData(joystick.source.inputManagerId, joystick.data);
                }
            }
            _controllers.Mouse.Update();
            foreach(Player player in _players.Players) {
                player.controllers.Poll();
                player.Update();
            }
            InputMapper.UpdateAll();
        }

        internal static void Shutdown() {
            if(_platformInputManager != null) _platformInputManager.OnDestroy();
            _platformInputManager = null;
            _platformInitializer = null;
            _controllers.joysticks.Clear();
            // The next start numbers its joysticks from 0 again, as a new run does.
            _nextJoystickId = 0;
            isReady = false;
        }

        /// <summary>
        /// The element identifier tool of the running plug-in, or null when none runs.
        /// </summary>
        public static IElementIdentifierTool CreateElementIdentifierTool() {
            if(_platformInitializer == null || _platformInputManager == null) return null;
            return _platformInitializer.CreateTool(_platformInputManager.inputSourceType.ToString());
        }

        private static void OnDeviceConnected(BridgedController controller) {
            var joystick = new Joystick(controller);
            joystick.templates.Add(new GamepadTemplate());
            _controllers.joysticks.Add(joystick);
            foreach(Player player in _players.Players) player.controllers.maps.AddDefaultMap(ControllerType.Joystick, joystick.id);
            if(ControllerConnectedEvent != null) ControllerConnectedEvent(new ControllerStatusChangedEventArgs(joystick.name, joystick.id, ControllerType.Joystick));
        }

        private static void OnDeviceDisconnected(ControllerDisconnectedEventArgs args) {
            Joystick joystick = _controllers.GetJoystick(args.controllerId);
            if(joystick == null) return;
            _controllers.joysticks.Remove(joystick);
            if(ControllerDisconnectedEvent != null) ControllerDisconnectedEvent(new ControllerStatusChangedEventArgs(joystick.name, joystick.id, ControllerType.Joystick));
        }

        private static void OnUpdateControllerInfo(UpdateControllerInfoEventArgs args) {
            Joystick joystick = _controllers.GetJoystick(args.joystick.rewiredId);
            if(joystick != null) joystick.name = args.joystick.name;
        }
    }
}

namespace Rewired.Dev {

    /// <summary>
    /// Runs the platform plug-in's element identifier tool and holds the text it shows.
    /// </summary>
    public class ElementIdentifier : UnityEngine.MonoBehaviour {

        public readonly Internal.GUIText text = new Internal.GUIText();
        private IElementIdentifierTool _tool;

        private void Awake() {
            _tool = ReInput.CreateElementIdentifierTool();
            if(_tool != null) _tool.Initialize(text);
            else text.text = "No element identifier tool on this platform.";
        }

        private void Start() {
            if(_tool != null) _tool.Start();
        }

        private void Update() {
            if(_tool != null) _tool.Update();
        }

        private void OnDestroy() {
            if(_tool != null) _tool.OnDestroy();
        }
    }
}
