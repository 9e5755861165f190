// Stand-in for the input library core (Rewired), which is not in the repository: the contract
// between the core and a platform plug-in, and the data objects they exchange.
using System;
using Rewired.Data.Mapping;
using Rewired.Interfaces;

namespace Rewired {

    public abstract class PlatformInitializer {

        public abstract object Initialize(Data.IConfigVars_Internal configVars);

        public abstract IElementIdentifierTool CreateTool(string inputSourceString);
    }

    /// <summary>
    /// A platform plug-in's input manager. The core calls Initialize once, Update for each update
    /// loop of each frame, and OnDestroy at shutdown; the plug-in reports devices through the
    /// events.
    /// </summary>
    public abstract class PlatformInputManager {

        protected Action _SystemDeviceConnectedEvent;
        protected Action _SystemDeviceDisconnectedEvent;
        protected Action<UpdateControllerInfoEventArgs> _UpdateControllerInfoEvent;
        protected Action<BridgedController> _DeviceConnectedEvent;
        protected Action<ControllerDisconnectedEventArgs> _DeviceDisconnectedEvent;

        public event Action<UpdateControllerInfoEventArgs> UpdateControllerInfoEvent { add { _UpdateControllerInfoEvent += value; } remove { _UpdateControllerInfoEvent -= value; } }
        public event Action<BridgedController> DeviceConnectedEvent { add { _DeviceConnectedEvent += value; } remove { _DeviceConnectedEvent -= value; } }
        public event Action<ControllerDisconnectedEventArgs> DeviceDisconnectedEvent { add { _DeviceDisconnectedEvent += value; } remove { _DeviceDisconnectedEvent -= value; } }

        public virtual PlatformInputManager primaryInputManager { get { return this; } }
        public virtual IInputSource inputSource { get { return null; } }
        public abstract InputSource inputSourceType { get; }

        public abstract void Initialize();
        public abstract void Update(UpdateLoopType updateLoop);
        public abstract void OnDestroy();
        public abstract Action<int, ControllerDataUpdater> GetInputDataUpdateDelegate();
        public abstract void UpdateControllerData(int inputManagerId, ControllerDataUpdater data);
        public abstract void SystemDeviceConnected();
        public abstract void SystemDeviceDisconnected();
        public abstract IUnifiedMouseSource GetUnifiedMouseSource();
        public abstract IUnifiedKeyboardSource GetUnifiedKeyboardSource();
    }

    /// <summary>
    /// What the core fills with one controller's current values.
    /// </summary>
    public class ControllerDataUpdater {
        public int axisCount;
        public int buttonCount;
        public float[] axisValues;
        public bool[] buttonValues;
        /// <summary>
        /// The values of pressure-sensitive buttons, 0 to 1.
        /// </summary>
        public float[] buttonPressureValues;
        /// <summary>
        /// Whether each axis has moved since the controller connected.
        /// </summary>
        public bool[] axisHasBeenPressedOSXLinux;
        public bool hasReceivedInput;

        public ControllerDataUpdater(int axisCount, int buttonCount) {
            this.axisCount = axisCount;
            this.buttonCount = buttonCount;
            axisValues = new float[axisCount];
            buttonValues = new bool[buttonCount];
            buttonPressureValues = new float[buttonCount];
            axisHasBeenPressedOSXLinux = new bool[axisCount];
        }
    }

    public class BridgedControllerHWInfo {
        public InputSource inputManagerSource;
        public InputSource inputSource;
        public ControlDeviceType deviceType;
        public string hardwareIdentifier;
        public int hardwareAxisCount;
        public int hardwareButtonCount;
        public int hardwareHatCount;
        public string hw_productName;
        public Guid hw_deviceGuid;
        public int hw_productId;
        public int hw_vendorId;
        public int hw_version;
        public string hw_manufacturer;
        public string hw_serialNumber;
        public PidVid hw_pidVid;
        public bool hw_isBluetoothDevice;
        public string hw_bluetoothDeviceName;
        public string hw_systemDeviceName;
        public bool hw_supportsVibration;
        public int hw_localVibrationMotorCount;
    }

    public class BridgedController : BridgedControllerHWInfo {
        public IInputManagerJoystickPublic sourceJoystick;
        public HardwareControllerMap_Game gameHardwareMap;
        public string instanceName;
        public string productName;
        public bool isXInputDevice;
        public int axisCount;
        public int buttonCount;
        public bool[] isButtonPressureSensitive;
        public UnknownControllerHat[] unknownControllerHats;
        public Guid controllerTypeGuid;
        public Controller.Extension controllerExtension;
    }

    /// <summary>
    /// The buttons that stand for the eight directions of a hat on a controller with no known map.
    /// </summary>
    public class UnknownControllerHat {
        public readonly HatButtons buttons;

        public UnknownControllerHat(HatButtons buttons) {
            this.buttons = buttons;
        }

        public class HatButtons {
            public readonly int[] buttonIds;

            public HatButtons(int[] buttonIds) {
                this.buttonIds = buttonIds;
            }
        }
    }

    public class ControllerDisconnectedEventArgs : EventArgs {
        public readonly int controllerId;

        public ControllerDisconnectedEventArgs(int controllerId) {
            this.controllerId = controllerId;
        }
    }

    public class UpdateControllerInfoEventArgs : EventArgs {
        public readonly IInputManagerJoystickPublic joystick;

        public UpdateControllerInfoEventArgs(IInputManagerJoystickPublic joystick) {
            this.joystick = joystick;
        }
    }
}

namespace Rewired.Interfaces {

    /// <summary>
    /// A plug-in's joystick as the core sees it.
    /// </summary>
    public interface IInputManagerJoystickPublic {
        int rewiredId { get; }
        int inputManagerId { get; }
        string name { get; }
        long? systemId { get; }
        int unityId { get; }
        Guid instanceGuid { get; }
        Guid persistentGuid { get; }
        Controller.Extension extension { get; }
        void SetVibration(float amount, int motorIndex);
        void StopVibration();
    }

    /// <summary>
    /// A plug-in's source of system devices.
    /// </summary>
    public interface IInputSource {
        event Action DeviceChangedEvent;
        void Update();
        void UpdateDevices(UpdateLoopType updateLoop);
        void UpdateFinished();
        System.Collections.Generic.IList<T> GetJoysticks<T>() where T : class;
    }

    public interface IUnifiedMouseSource {
    }

    public interface IUnifiedKeyboardSource {
    }

    /// <summary>
    /// A developer tool that shows the raw elements of the connected devices.
    /// </summary>
    public interface IElementIdentifierTool {
        void Initialize(Internal.GUIText guiText);
        void Start();
        void Update();
        void OnDestroy();
        void RequestRefresh();
        void ScheduleRefresh();
    }
}
