/*
 * Wraps a single Rewired player and Unity's legacy Input behind static calls that ignore gameplay
 * buttons while a TextMeshPro input field is focused, and ignore mouse clicks over UI. It tracks
 * whether a joystick or the keyboard and mouse was used last and raises OnDeviceChange when that
 * switches. It also shows or hides the on-screen prompt texts. A serialized list of controller
 * designs maps Rewired element identifier ids to TextMeshPro sprite names. Awake picks the player
 * and design, and connect or disconnect events pick the design again. Prompt text and action
 * glyphs are then built from the selected design. All static members go through Instance, so they
 * need Awake to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rewired;
using Rewired.Data.Mapping;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Evtenix.QuibleSphere
{
    /// <summary>
    /// The very low execution order makes Awake, and so Instance and the Rewired player, ready
    /// before most other scripts call the static API.
    /// </summary>
    [RequireComponent(typeof(InputManager))]
    [DefaultExecutionOrder(-20000)]
    internal class GameInputManager : MonoBehaviour
    {
        /// <summary>
        /// Raised with the device that just became current.
        /// </summary>
        public delegate void DeviceEvent(InputDevice device);

        /// <summary>
        /// Glyph set for one controller family: Template's Guid is compared with a connected
        /// joystick's hardware type to choose the design, and the string fields are sprite names
        /// used inside TextMeshPro sprite tags.
        /// </summary>
        [Serializable]
        public struct ControllerDesign
        {
            [SerializeField]
            private string m_ControllerName;
            [SerializeField]
            private HardwareJoystickMap m_Template;

            [SerializeField]
            private string m_LeftStick;
            [SerializeField]
            private string m_RightStick;

            [SerializeField]
            private string m_ActionBottomRow1;
            [SerializeField]
            private string m_ActionBottomRow2;

            [SerializeField]
            private string m_ActionTopRow1;
            [SerializeField]
            private string m_ActionTopRow2;

            [SerializeField]
            private string m_LeftShoulder;
            [SerializeField]
            private string m_LeftTrigger;

            [SerializeField]
            private string m_RightShoulder;
            [SerializeField]
            private string m_RightTrigger;

            [SerializeField]
            private string m_Center1;
            [SerializeField]
            private string m_Center2;

            [SerializeField]
            private string m_Dpad;
            [SerializeField]
            private string m_DpadCross;
            [SerializeField]
            private string m_DpadUp;
            [SerializeField]
            private string m_DpadRight;
            [SerializeField]
            private string m_DpadDown;
            [SerializeField]
            private string m_DpadLeft;

            public HardwareJoystickMap Template { get { return (m_Template); } }

            /// <summary>
            /// Maps a Rewired element identifier id to this design's sprite name. Both axes of a
            /// stick (0 and 1, or 2 and 3) share one glyph. Ids with no case, such as 6, 9 or 16,
            /// throw NotImplementedException, so every id passed in from bindings or actions must
            /// be listed here.
            /// </summary>
            public string ElementIdentifierIdToGlyph(int elementId)
            {
                string outputString = "";

                switch (elementId)
                {
                    case 0:
                    case 1:
                        outputString = m_LeftStick;
                        break;
                    case 2:
                    case 3:
                        outputString = m_RightStick;
                        break;
                    case 4: outputString = m_ActionBottomRow1;
                        break;
                    case 5: outputString = m_ActionBottomRow2;
                        break;
                    case 7: outputString = m_ActionTopRow1;
                        break;
                    case 8: outputString = m_ActionTopRow2;
                        break;
                    case 10: outputString = m_LeftShoulder;
                        break;
                    case 11: outputString = m_LeftTrigger;
                        break;
                    case 12: outputString = m_RightShoulder;
                        break;
                    case 13: outputString = m_RightTrigger;
                        break;
                    case 14: outputString = m_Center1;
                        break;
                    case 15: outputString = m_Center2;
                        break;
                    case 19: outputString = m_DpadUp;
                        break;
                    case 20: outputString = m_DpadRight;
                        break;
                    case 21: outputString = m_DpadDown;
                        break;
                    case 22: outputString = m_DpadLeft;
                        break;
                    case 25: outputString = m_Dpad;
                        break;
                    case 100: outputString = m_DpadCross;
                        break;
                    default:
                        throw new NotImplementedException("No element identifier glyph with the ID " + elementId);
                }

                return (outputString);
            }
        }

        public enum UILocation
        {
            Horizontal,
            OnTop
        }

        /// <summary>
        /// Polled through ModifierKey by the GetModifierKey calls with Unity's Input, not through
        /// Rewired.
        /// </summary>
        [SerializeField]
        private KeyCode m_OSXRuntimeModifierKey = KeyCode.LeftCommand;
        public KeyCode OSXRuntimeModifierKey { get { return (m_OSXRuntimeModifierKey); } set { m_OSXRuntimeModifierKey = value; } }
        [Header("UI")]
        [SerializeField]
        private TextMeshProUGUI m_ButtonsText;
        [SerializeField]
        private TextMeshProUGUI m_AxisText;

        /// <summary>
        /// Index 0 is the fallback design, so glyph lookups need at least one entry here.
        /// </summary>
        [SerializeField]
        private ControllerDesign[] m_ControllerDesigns = new ControllerDesign[0];
        
        public static event DeviceEvent OnDeviceChange;

        /// <summary>
        /// Publicly settable; setting it from outside neither toggles the prompt texts nor raises
        /// OnDeviceChange, which only OnGUI does.
        /// </summary>
        public static InputDevice CurrentDevice { get; set; }
        public static ControllerType CurrentControllerType { get; set; }

        public static GameInputManager Instance { get; private set; }

        private Player m_RewiredPlayer;

        public static Player RewiredPlayer { get { return (Instance.m_RewiredPlayer); } }
        public static KeyCode ModifierKey { get { return Instance.OSXRuntimeModifierKey; } }

        /// <summary>
        /// Index into m_ControllerDesigns, chosen by ApplyDesign.
        /// </summary>
        private int m_SelectedControllerDesign = 0;

        private const int PLAYER_ID = 0; // The Rewired player id

        private RectTransform m_AxisTextRect;
        private RectTransform m_ButtonTextRect;

        /// <summary>
        /// Reused buffer for template element lookups in GetCurrentDesignGlyph, so a new list is
        /// not made on each call.
        /// </summary>
        private List<ControllerTemplateElementTarget> m_TempTemplateElementTargets = new List<ControllerTemplateElementTarget>();

        private void Awake()
        {
            // A second manager, for example from reloading a scene that contains one, destroys its
            // own GameObject so the first instance stays the single Instance.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);

            m_AxisTextRect = m_AxisText.GetComponent<RectTransform>();
            m_ButtonTextRect = m_ButtonsText.GetComponent<RectTransform>();

            // Player 0 is fetched once and kept for the lifetime of the persistent instance.
            if (Instance.m_RewiredPlayer == null)
                Instance.m_RewiredPlayer = ReInput.players.GetPlayer(PLAYER_ID);

            // Prompt texts are only visible while a controller is the current device.
            ToggleUIElements(CurrentDevice == InputDevice.Controller);

            ApplyDesign();
        }

        private void OnEnable()
        {
            ReInput.ControllerConnectedEvent += ControllerConnectedDisconnected;
            ReInput.ControllerDisconnectedEvent += ControllerConnectedDisconnected;
        }

        private void OnDisable()
        {
            ReInput.ControllerConnectedEvent -= ControllerConnectedDisconnected;
            ReInput.ControllerDisconnectedEvent -= ControllerConnectedDisconnected;
        }

        /// <summary>
        /// Any joystick connecting or disconnecting may change the last active joystick, so the
        /// design is chosen again.
        /// </summary>
        private void ControllerConnectedDisconnected(ControllerStatusChangedEventArgs args)
        {
            ApplyDesign();
        }

        /// <summary>
        /// Resets to design 0, then takes the first design whose template Guid equals the hardware
        /// type of the last active joystick. With designs [A, B] and a joystick matching B, index 1
        /// is chosen. With no joystick or no match, index stays 0.
        /// </summary>
        private void ApplyDesign()
        {
            m_SelectedControllerDesign = 0;
            Controller last = m_RewiredPlayer.controllers.GetLastActiveController(ControllerType.Joystick);

            if (last != null)
            {
                for (int index = 0; index < m_ControllerDesigns.Length; index++)
                {
                    // The cast holds because the controller was requested with
                    // ControllerType.Joystick.
                    if (((Joystick)last).hardwareTypeGuid == m_ControllerDesigns[index].Template.Guid)
                    {
                        m_SelectedControllerDesign = index;
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Device switching is polled here, so it can run more than once per frame; the event fires
        /// only on a real change because each branch checks the opposite device. Mouse activity
        /// counts as keyboard.
        /// </summary>
        private void OnGUI()
        {
            switch (CurrentDevice)
            {
                case InputDevice.Keyboard:
                    if (IsControllerBeingUsed())
                    {
                        CurrentDevice = InputDevice.Controller;
                        ToggleUIElements(true);
                        OnDeviceChange?.Invoke(CurrentDevice);
                    }
                    break;
                case InputDevice.Controller:
                    if (IsKeyboardBeingUsed())
                    {
                        CurrentDevice = InputDevice.Keyboard;
                        ToggleUIElements(false);
                        OnDeviceChange?.Invoke(CurrentDevice);
                    }
                    break;
            }
        }

        /// <summary>
        /// Horizontal puts the axis prompt on the left half and the button prompt on the right
        /// half, both 20 units up. Any other value stacks them in the right half, axis at 60 above
        /// buttons at 20, right-aligned. Needs the rects cached in Awake.
        /// </summary>
        public static void SetUILocation(UILocation location)
        {
            switch (location)
            {
                case UILocation.Horizontal:
                    Instance.m_AxisTextRect.anchorMin = new Vector2(0, 0);
                    Instance.m_AxisTextRect.anchorMax = new Vector2(0.5f, 0);
                    Instance.m_AxisTextRect.anchoredPosition = new Vector2(0, 20);
                    Instance.m_AxisTextRect.sizeDelta = new Vector2(0, 40);
                    Instance.m_AxisTextRect.pivot = new Vector2(0.5f, 0);
                    Instance.m_AxisText.alignment = TextAlignmentOptions.Left;

                    Instance.m_ButtonTextRect.anchorMin = new Vector2(0.5f, 0);
                    Instance.m_ButtonTextRect.anchorMax = new Vector2(1, 0);
                    Instance.m_ButtonTextRect.anchoredPosition = new Vector2(0, 20);
                    Instance.m_ButtonTextRect.sizeDelta = new Vector2(0, 40);
                    Instance.m_ButtonTextRect.pivot = new Vector2(0.5f, 0);
                    Instance.m_ButtonsText.alignment = TextAlignmentOptions.Right;
                    break;
                default:
                    Instance.m_AxisTextRect.anchorMin = new Vector2(0.5f, 0);
                    Instance.m_AxisTextRect.anchorMax = new Vector2(1, 0);
                    Instance.m_AxisTextRect.anchoredPosition = new Vector2(0, 60);
                    Instance.m_AxisTextRect.sizeDelta = new Vector2(0, 40);
                    Instance.m_AxisTextRect.pivot = new Vector2(1, 0);
                    Instance.m_AxisText.alignment = TextAlignmentOptions.Right;

                    Instance.m_ButtonTextRect.anchorMin = new Vector2(0.5f, 0);
                    Instance.m_ButtonTextRect.anchorMax = new Vector2(1, 0);
                    Instance.m_ButtonTextRect.anchoredPosition = new Vector2(0, 20);
                    Instance.m_ButtonTextRect.sizeDelta = new Vector2(0, 40);
                    Instance.m_ButtonTextRect.pivot = new Vector2(1, 0);
                    Instance.m_ButtonsText.alignment = TextAlignmentOptions.Right;
                    break;
            }
        }

        /// <summary>
        /// Hides or shows both prompt texts together, keeping their visibility tied to the current
        /// device.
        /// </summary>
        private void ToggleUIElements(bool toggle)
        {
            m_AxisText.gameObject.SetActive(toggle);
            m_ButtonsText.gameObject.SetActive(toggle);
        }

        public static void SetButtons(params ControllerDesignBinding[] buttons)
        {
            SetUI(Instance.m_ButtonsText, buttons);
        }

        public static void SetAxis(params ControllerDesignBinding[] axis)
        {
            SetUI(Instance.m_AxisText, axis);
        }

        /// <summary>
        /// The text is cleared first, so null or empty bindings leave it blank. Each binding adds a
        /// sprite tag, its label and two spaces, and Trim removes the trailing spaces. Two bindings
        /// labelled Jump and Fire give a sprite tag, Jump, two spaces, a sprite tag, Fire. Glyphs
        /// come from the selected design, so an unmapped id throws.
        /// </summary>
        private static void SetUI(TextMeshProUGUI targetText, params ControllerDesignBinding[] buttons)
        {
            targetText.text = string.Empty;

            if (buttons == null || buttons.Length == 0)
                return;

            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < buttons.Length; i++)
            {
                builder.Append("<sprite name=\"" + Instance.m_ControllerDesigns[Instance.m_SelectedControllerDesign].ElementIdentifierIdToGlyph(buttons[i].ElementIdentifierID) + "\">" + buttons[i].ButtonText + "  ");
            }

            targetText.text = builder.ToString().Trim();
        }

        /// <summary>
        /// Axes are not blocked by a focused input field, unlike the button and modifier queries
        /// below.
        /// </summary>
        public static float GetAxis(string axis)
        {
            return Instance.m_RewiredPlayer.GetAxis(axis);
        }

        public static float GetAxisRaw(string axis)
        {
            return Instance.m_RewiredPlayer.GetAxisRaw(axis);
        }

        /// <summary>
        /// Returns false while a TMP input field is focused, so typing text does not fire gameplay
        /// actions; the same guard is repeated in the button and modifier methods below.
        /// </summary>
        public static bool GetButtonDown(string buttonName)
        {
            if (IsInputFieldSelected())
                return false;
            return Instance.m_RewiredPlayer.GetButtonDown(buttonName);
        }

        public static bool GetButton(string buttonName)
        {
            if (IsInputFieldSelected())
                return false;
            return Instance.m_RewiredPlayer.GetButton(buttonName);
        }

        public static bool GetButtonUp(string buttonName)
        {
            if (IsInputFieldSelected())
                return false;
            return Instance.m_RewiredPlayer.GetButtonUp(buttonName);
        }

        /// <summary>
        /// The modifier key is read from Unity's Input directly, so it does not follow Rewired
        /// remapping.
        /// </summary>
        public static bool GetModifierKeyDown()
        {
            if (IsInputFieldSelected())
                return false;
            return Input.GetKeyDown(ModifierKey);
        }

        public static bool GetModifierKey()
        {
            if (IsInputFieldSelected())
                return false;
            return Input.GetKey(ModifierKey);
        }

        public static bool GetModifierKeyUp()
        {
            if (IsInputFieldSelected())
                return false;
            return Input.GetKeyUp(ModifierKey);
        }

        /// <summary>
        /// Returns false while the pointer is over a UI object, so clicks on UI don't reach the
        /// scene. With no EventSystem the raw mouse state is returned.
        /// </summary>
        public static bool GetMouseButtonInScene(int button)
        {
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
                return false;
            return Input.GetMouseButton(button);
        }

        public static bool GetMouseButtonDownInScene(int button)
        {
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
                return false;
            return Input.GetMouseButtonDown(button);
        }

        public static bool GetMouseButtonUpInScene(int button)
        {
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
                return false;
            return Input.GetMouseButtonUp(button);
        }

        /// <summary>
        /// True when the named axis is currently being driven by the mouse rather than another
        /// controller type.
        /// </summary>
        public static bool IsAxisMouse(string axis)
        {
            return Instance.m_RewiredPlayer.IsCurrentInputSource(axis, ControllerType.Mouse);
        }

        /// <summary>
        /// Motor 0 only, and only while a controller is current and vibrations are enabled in
        /// settings; otherwise the call does nothing.
        /// </summary>
        public static void Vibrate(float motorLevel, float duration)
        {
            if (CurrentDevice == InputDevice.Controller && SettingsManager.CurrentSettings.EnableVibrations)
                Instance.m_RewiredPlayer.SetVibration(0, motorLevel, duration);
        }

        /// <summary>
        /// Cache of the last selected object and its input field, so GetComponent runs only when
        /// the selection changes.
        /// </summary>
        private static GameObject m_SelectedGameObject;
        private static TMP_InputField m_SelectedInputField;

        /// <summary>
        /// Returns false with no EventSystem. When nothing is selected the cache is not cleared, so
        /// the previously cached field's isFocused still decides the result. A selected object
        /// without a TMP_InputField caches null and gives false.
        /// </summary>
        private static bool IsInputFieldSelected()
        {
            if (EventSystem.current == null)
                return false;

            if (EventSystem.current.currentSelectedGameObject != null)
            {
                if (m_SelectedGameObject != EventSystem.current.currentSelectedGameObject)
                {
                    m_SelectedGameObject = EventSystem.current.currentSelectedGameObject;
                    m_SelectedInputField = m_SelectedGameObject.GetComponent<TMP_InputField>();
                }
            }

            return m_SelectedInputField != null ? m_SelectedInputField.isFocused : false;
        }

        /// <summary>
        /// Uses the last active controller of any type; with no input yet it returns false, and
        /// neither this nor IsControllerBeingUsed switches the device.
        /// </summary>
        private bool IsKeyboardBeingUsed()
        {
            Controller last = m_RewiredPlayer.controllers.GetLastActiveController();
            if (last == null)
                return false;
            return (last.type == ControllerType.Keyboard || last.type == ControllerType.Mouse);
        }

        private bool IsControllerBeingUsed()
        {
            Controller last = m_RewiredPlayer.controllers.GetLastActiveController();
            if (last == null)
                return false;
            return last.type == ControllerType.Joystick;
        }

        /// <summary>
        /// Returns a prompt for an action on the current device. With a controller it is a single
        /// sprite tag from the selected design. With the keyboard it is plain key names, or an
        /// empty string when the action has no keyboard mapping. It returns UNKNOWN when no
        /// joystick is active, the action name is unknown, or the device is neither of the two.
        /// </summary>
        public static string GetCurrentDesignGlyph(string actionName)
        {
            string outputString = "UNKNOWN";

            if (CurrentDevice == InputDevice.Controller)
            {
                Controller last = Instance.m_RewiredPlayer.controllers.GetLastActiveController(ControllerType.Joystick);
                if (last != null)
                {
                    InputAction action = ReInput.mapping.GetAction(actionName);

                    if (action != null)
                    {
                        // Throws when the action exists but has no mapping on the last active
                        // joystick.
                        ActionElementMap elementMap = Instance.m_RewiredPlayer.controllers.maps.GetFirstElementMapWithAction(last, action.id, true);

                        if (elementMap == null)
                            throw new NullReferenceException("No action map with the name '" + actionName + "'!");

                        // The joystick's element is turned into a generic template element through
                        // its first template, so one design can serve every joystick that shares
                        // the template; a joystick without templates keeps UNKNOWN.
                        if (last.templateCount > 0 && last.Templates[0].GetElementTargets(elementMap, Instance.m_TempTemplateElementTargets) > 0)
                        {
                            // Only the first template target is used when one element maps to
                            // several.
                            outputString = GetCurrentDesignGlyph(Instance.m_TempTemplateElementTargets[0].element.id);
                        }
                    }
                }
            }
            else if (CurrentDevice == InputDevice.Keyboard)
            {
                Controller keyboard = Instance.m_RewiredPlayer.controllers.GetController(ControllerType.Keyboard, 0);

                if (keyboard != null)
                {
                    InputAction action = ReInput.mapping.GetAction(actionName);

                    if (action != null)
                    {
                        // Starts empty instead of UNKNOWN, so a known action with no keyboard keys
                        // yields an empty string.
                        outputString = "";

                        var elementMaps = Instance.m_RewiredPlayer.controllers.maps.ElementMapsWithAction(keyboard, action.id, true);

                        // Key names are joined with " and ": two mapped keys named A and B give "A
                        // and B".
                        for (int i = 0; i < elementMaps.Count(); i++)
                        {
                            ActionElementMap keyboardKey = elementMaps.ElementAt(i);

                            if (keyboardKey == null)
                                throw new NullReferenceException("No action map with the name '" + actionName + "'!");

                            if (i == 0)
                                outputString = keyboardKey.elementIdentifierName;
                            else
                                outputString += " and " + keyboardKey.elementIdentifierName;
                        }
                    }
                }

            }

            return outputString;
        }

        /// <summary>
        /// Returns only the sprite tag with no label text. It uses the selected design and throws
        /// for ids that design does not map.
        /// </summary>
        public static string GetCurrentDesignGlyph(int elementIdentifierId)
        {
            return "<sprite name=\"" + Instance.m_ControllerDesigns[Instance.m_SelectedControllerDesign].ElementIdentifierIdToGlyph(elementIdentifierId) + "\">";
        }
    }
}
