/*
 * Builds a rebinding list from every user-assignable Rewired action and lets the player rebind the
 * player's first keyboard and first joystick in their "Default"/"Default" maps. Initialize loads
 * any saved JSON maps from persistent storage, creates one row per button action and three per
 * axis action, draws the current bindings and wires explicit navigation between the row buttons.
 * Clicking a row button disables the EventSystem and starts the InputMapper. While it listens,
 * GameUpdate drains that row's timer; OnInputMapped writes the maps to disk, and OnStopped
 * redraws, re-enables the EventSystem and raises OnFinishRemap. Connecting or disconnecting a
 * controller stops listening and redraws.
 */
using Rewired;
using Rewired.ControllerExtensions;
using Rewired.Data.Mapping;
using System.Collections.Generic;
using System.IO;

namespace Evtenix.QuibleSphere.UI
{
	using Evtenix.HertzLib;
	using TMPro;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;

	/// <summary>
	/// Registers with UpdateManager while enabled so GameUpdate runs each frame. Initialize must
	/// run before any row is clicked, because it captures the EventSystem that a click disables.
	/// </summary>
	internal class SettingsRemapControllers : MonoBehaviour, IUpdate
	{
		public delegate void RemapEvent();

		/// <summary>
		/// Raised just before the mapper starts listening, after the click guards pass.
		/// </summary>
		public static event RemapEvent OnStartRemap;
		/// <summary>
		/// Raised from OnStopped and from OnControllerChanged.
		/// </summary>
		public static event RemapEvent OnFinishRemap;

		private Player Player => GameInputManager.RewiredPlayer;
		/// <summary>
		/// Re-queried on every access, so it turns null as soon as the player has no joystick at
		/// index 0.
		/// </summary>
		private Controller Gamepad => Player.controllers.GetController(ControllerType.Joystick, 0);
		private Controller Keyboard => Player.controllers.GetController(ControllerType.Keyboard, 0);
		/// <summary>
		/// Null when the controller is missing. Because the map is also looked up on every access,
		/// click listeners get whatever map exists when they run.
		/// </summary>
		private ControllerMap KeyboardMap => Keyboard != null ? Player.controllers.maps.GetMap(Keyboard.type, Keyboard.id, "Default", "Default") : null;
		private ControllerMap GamepadMap => Gamepad != null ? Player.controllers.maps.GetMap(Gamepad.type, Gamepad.id, "Default", "Default") : null;

		#region Serialize Fields
		[SerializeField]
		private Transform m_Headers;
		[SerializeField]
		private SettingsRemapRow m_RemappingRow;
		[SerializeField]
		private float m_MapperTimeout = 5;
		#endregion

		private InputMapper m_InputMapper = new InputMapper();

		/// <summary>
		/// Filled once by InitializeUI, in action order. Click listeners capture positions in this
		/// list.
		/// </summary>
		private List<Row> m_Rows = new List<Row>();

		private Selectable m_UpperSelectable;
		private Selectable m_BackButton;

		private EventSystem m_ES;

		public Selectable FirstSelectable { get; private set; }

		/// <summary>
		/// Row being remapped. It is set on click and read by GameUpdate and OnStopped, and it is
		/// not cleared afterwards.
		/// </summary>
		private SettingsRemapRow m_SelectedRow;

		/// <summary>
		/// Chooses which column's timer GameUpdate drives. Only Keyboard or Joystick is assigned.
		/// </summary>
		private ControllerType m_ListeningTo;

		/// <summary>
		/// Links one UI row to the action and axis range it edits. Button actions always use
		/// AxisRange.Positive.
		/// </summary>
		private struct Row
		{
			public InputAction action;
			public AxisRange actionRange;
			public SettingsRemapRow remapRow;
		}

		#region Unity Methods
		private void OnEnable()
		{
			// Returns before any subscription or UpdateManager registration, so GameUpdate never
			// runs for this enable.
			if (!ReInput.isReady)
			{
				return;
			}

			m_InputMapper.options.timeout = m_MapperTimeout;
			// Mouse movement is ignored, so nudging the mouse while listening can't become a
			// binding.
			m_InputMapper.options.ignoreMouseXAxis = true;
			m_InputMapper.options.ignoreMouseYAxis = true;
			// Handlers are added with += on every enable. OnDisable strips the mapper's listeners
			// with RemoveAllEventListeners and removes this options callback.
			m_InputMapper.options.isElementAllowedCallback += ElementAllowedCallback;
			m_InputMapper.options.checkForConflicts = true;
			ReInput.ControllerConnectedEvent += OnControllerChanged;
			ReInput.ControllerDisconnectedEvent += OnControllerChanged;
			m_InputMapper.InputMappedEvent += OnInputMapped;
			m_InputMapper.StoppedEvent += OnStopped;

			// Starts the per-frame GameUpdate calls, which stop in OnDisable.
			UpdateManager.AddUpdate(this);
		}

		private void OnDisable()
		{
			// Stops any listening in progress before the handlers are stripped.
			m_InputMapper.Stop();
			m_InputMapper.RemoveAllEventListeners();
			m_InputMapper.options.isElementAllowedCallback -= ElementAllowedCallback;

			ReInput.ControllerConnectedEvent -= OnControllerChanged;
			ReInput.ControllerDisconnectedEvent -= OnControllerChanged;

			UpdateManager.RemoveUpdate(this);
		}

		/// <summary>
		/// Returning false keeps Escape from ever being assigned as a binding.
		/// </summary>
		private bool ElementAllowedCallback(ControllerPollingInfo info)
		{
			return info.keyboardKey != KeyCode.Escape;
		}

		public void GameUpdate()
		{
			// Works only while a row is selected and the mapper is listening. For example, with a
			// 5 s timeout and 3 s left, the fill is 0.6.
			if (m_SelectedRow != null && m_InputMapper.status == InputMapper.Status.Listening)
			{
				switch (m_ListeningTo)
				{
					case ControllerType.Keyboard:
						m_SelectedRow.KeyboardTimerFill = m_InputMapper.timeRemaining / m_MapperTimeout;
						break;
					case ControllerType.Joystick:
						m_SelectedRow.ControllerTimerFill = m_InputMapper.timeRemaining / m_MapperTimeout;
						break;
					default: throw new System.NotImplementedException(string.Format("Input Mapper listening to {0} which is not supported!", m_ListeningTo));
				}
			}
		}
		#endregion

		/// <summary>
		/// Each call appends another set of rows to m_Rows, which is never cleared. The two
		/// selectables become the navigation ends above the first row and below the last row.
		/// </summary>
		public void Initialize(Selectable upperSelectable, Selectable backButton)
		{
			m_ES = EventSystem.current;
			m_UpperSelectable = upperSelectable;
			m_BackButton = backButton;
			InitializeUI();
		}

		/// <summary>
		/// Setting enabled to false triggers OnDisable, which stops the mapper and unregisters from
		/// updates.
		/// </summary>
		public void Hide()
		{
			m_Headers.gameObject.SetActive(false);
			m_RemappingRow.gameObject.SetActive(false);
			enabled = false;
		}

		#region UI Logic
		#region Main

		private void InitializeUI()
		{
			// Runs first so RedrawUI shows the saved bindings rather than the defaults.
			LoadControllerMaps();

			// Moving the headers to the end before cloning means rows cloned into the same parent
			// are placed after them. The template stays hidden and each clone is activated on its
			// own.
			m_Headers.SetAsLastSibling();
			m_RemappingRow.gameObject.SetActive(false);

			for (int i = 0; i < ReInput.mapping.Actions.Count; i++)
			{
				InputAction action = ReInput.mapping.Actions[i];

				if (action.userAssignable)
				{
					if (action.type == InputActionType.Axis)
					{
						// The full-axis row is gamepad-only (keyboard hidden), and the half-axis
						// rows below are keyboard-only. Labels fall back to the axis name plus a
						// sign, so "Move" yields "Move +" and "Move -".
						CreateRow(action, AxisRange.Full, action.descriptiveName, false);
						CreateRow(action, AxisRange.Positive, !string.IsNullOrEmpty(action.positiveDescriptiveName) ? action.positiveDescriptiveName : action.descriptiveName + " +", true, false);
						CreateRow(action, AxisRange.Negative, !string.IsNullOrEmpty(action.negativeDescriptiveName) ? action.negativeDescriptiveName : action.descriptiveName + " -", true, false);
					}
					else if (action.type == InputActionType.Button)
					{
						// Button actions get one row with both columns enabled.
						CreateRow(action, AxisRange.Positive, action.descriptiveName);
					}
					else
					{
						// Any other action type aborts building the UI.
						throw new System.NotImplementedException(string.Format("{0} is not a valid action type!", action.type));
					}
				}
			}

			// Navigation depends on which buttons are active, which CreateRow already set. It also
			// depends on which controller buttons are interactable, which RedrawUI sets.
			RedrawUI();
			SetupNavigation();
		}

		private void CreateRow(InputAction action, AxisRange actionRange, string label, bool enableKeyboard = true, bool enableController = true)
		{
			// Clones the hidden template into its own parent.
			SettingsRemapRow newRow = Instantiate(m_RemappingRow, m_RemappingRow.transform.parent);
			newRow.Initialize(label, enableKeyboard, enableController);
			newRow.gameObject.SetActive(true);
			m_Rows.Add(new Row() { action = action, actionRange = actionRange, remapRow = newRow });
		}

		/// <summary>
		/// For each row, each column shows the first element map bound to the action whose
		/// ShowInField accepts the row's range. That map's id is kept for replacement, or -1 if
		/// none matches.
		/// </summary>
		private void RedrawUI()
		{
			// With no devices, only the texts are blanked. Listeners and interactable states are
			// left as they were.
			if (Keyboard == null && Gamepad == null)
			{
				ClearUI();
				return;
			}

			for (int i = 0; i < m_Rows.Count; i++)
			{
				Row row = m_Rows[i];
				InputAction action = m_Rows[i].action;
				string keyboardElementDisplayName = string.Empty;
				string controllerElementDisplayName = string.Empty;
				int keyboardActionElementMapId = -1;
				int gamepadActionElementMapId = -1;

				if (Keyboard != null)
				{
					foreach (ActionElementMap aem in KeyboardMap.ElementMapsWithAction(action.id))
					{
						if (aem.ShowInField(row.actionRange))
						{
							keyboardElementDisplayName = aem.elementIdentifierName;
							keyboardActionElementMapId = aem.id;
							break;
						}
					}
				}
				if (Gamepad != null)
				{
					foreach (ActionElementMap aem in GamepadMap.ElementMapsWithAction(action.id))
					{
						if (aem.ShowInField(row.actionRange))
						{
							controllerElementDisplayName = aem.elementIdentifierName;
							gamepadActionElementMapId = aem.id;
							break;
						}
					}
				}

				// Hides both countdowns, including the one shown by a click, once a remap ends.
				row.remapRow.KeyboardTimer.gameObject.SetActive(false);
				row.remapRow.ControllerTimer.gameObject.SetActive(false);

				// Listeners are cleared first so repeated redraws don't stack click handlers.
				row.remapRow.KeyboardButton.onClick.RemoveAllListeners();
				row.remapRow.ControllerButton.onClick.RemoveAllListeners();
				// Copies the index because a for-loop variable is shared by every lambda created
				// in the loop.
				int index = i;
				if (Keyboard != null)
				{
					row.remapRow.KeyboardButtonText = keyboardElementDisplayName;
					row.remapRow.KeyboardButton.interactable = true;
					// The map is read when the click happens, not when the listener is added.
					row.remapRow.KeyboardButton.onClick.AddListener(() => { OnInputFieldClicked(index, keyboardActionElementMapId, KeyboardMap); });
				}
				else
				{
					row.remapRow.KeyboardButtonText = string.Empty;
					row.remapRow.KeyboardButton.interactable = false;
				}

				if (Gamepad != null)
				{
					row.remapRow.ControllerButtonText = controllerElementDisplayName;
					row.remapRow.ControllerButton.interactable = true;
					row.remapRow.ControllerButton.onClick.AddListener(() => { OnInputFieldClicked(index, gamepadActionElementMapId, GamepadMap); });
				}
				else
				{
					row.remapRow.ControllerButtonText = string.Empty;
					row.remapRow.ControllerButton.interactable = false;
				}
			}
		}

		private void ClearUI()
		{
			for (int i = 0; i < m_Rows.Count; i++)
			{
				m_Rows[i].remapRow.KeyboardButtonText = string.Empty;
				m_Rows[i].remapRow.ControllerButtonText = string.Empty;
			}
		}
		#endregion

		#region Setup
		/// <summary>
		/// Rows are linked to their neighbours. The first row's up goes to m_UpperSelectable and
		/// the last row's down goes to m_BackButton. FirstSelectable is the first row with an
		/// active keyboard button, or else an active, interactable controller button. Without a
		/// gamepad, full-axis rows are therefore skipped.
		/// </summary>
		private void SetupNavigation()
		{
			for (int i = 0; i < m_Rows.Count; i++)
			{
				if (i == 0)
				{
					if (m_Rows[i].remapRow.KeyboardButton.gameObject.activeSelf)
					{
						FirstSelectable = m_Rows[i].remapRow.KeyboardButton;
					}
					else if (m_Rows[i].remapRow.ControllerButton.gameObject.activeSelf && m_Rows[i].remapRow.ControllerButton.interactable)
					{
						FirstSelectable = m_Rows[i].remapRow.ControllerButton;
					}

					if (m_Rows.Count > 1)
					{
						// Each row is wired twice: once for its keyboard button and once for its
						// controller button.
						SetButtonNavigation(m_Rows[i].remapRow, null, m_Rows[i + 1].remapRow, false, m_UpperSelectable, null);
						SetButtonNavigation(m_Rows[i].remapRow, null, m_Rows[i + 1].remapRow, true, m_UpperSelectable, null);
					}
					else
					{
						// A single row gets an up link but no down link.
						SetButtonNavigation(m_Rows[i].remapRow, null, null, false, m_UpperSelectable);
						SetButtonNavigation(m_Rows[i].remapRow, null, null, true, m_UpperSelectable);
					}
				}
				else if (i == m_Rows.Count - 1)
				{
					if (FirstSelectable == null)
					{
						if (m_Rows[i].remapRow.KeyboardButton.gameObject.activeSelf)
						{
							FirstSelectable = m_Rows[i].remapRow.KeyboardButton;
						}
						else if (m_Rows[i].remapRow.ControllerButton.gameObject.activeSelf && m_Rows[i].remapRow.ControllerButton.interactable)
						{
							FirstSelectable = m_Rows[i].remapRow.ControllerButton;
						}
					}

					SetButtonNavigation(m_Rows[i].remapRow, m_Rows[i - 1].remapRow, null, false, null, m_BackButton);
					SetButtonNavigation(m_Rows[i].remapRow, m_Rows[i - 1].remapRow, null, true, null, m_BackButton);
				}
				else
				{
					if (FirstSelectable == null)
					{
						if (m_Rows[i].remapRow.KeyboardButton.gameObject.activeSelf)
						{
							FirstSelectable = m_Rows[i].remapRow.KeyboardButton;
						}
						else if (m_Rows[i].remapRow.ControllerButton.gameObject.activeSelf && m_Rows[i].remapRow.ControllerButton.interactable)
						{
							FirstSelectable = m_Rows[i].remapRow.ControllerButton;
						}
					}

					SetButtonNavigation(m_Rows[i].remapRow, m_Rows[i - 1].remapRow, m_Rows[i + 1].remapRow, false);
					SetButtonNavigation(m_Rows[i].remapRow, m_Rows[i - 1].remapRow, m_Rows[i + 1].remapRow, true);
				}
			}
		}

		/// <summary>
		/// Edits the button's existing navigation in place. A hidden button is left untouched and
		/// the default Navigation is returned. Up and down prefer the same column in the
		/// neighbouring row and fall back to the other column when that one is hidden; for example,
		/// a keyboard button above a gamepad-only row goes down to that row's controller button. An
		/// explicit selectable overrides the neighbour.
		/// </summary>
		private Navigation SetButtonNavigation(SettingsRemapRow currentRow, SettingsRemapRow rowAbove, SettingsRemapRow rowBelow, bool isController, Selectable aboveSelectable = null, Selectable belowSelectable = null)
		{
			Navigation navigation = new Navigation();
			if (isController && currentRow.ControllerButton.gameObject.activeSelf)
			{
				navigation = currentRow.ControllerButton.navigation;
				navigation.mode = Navigation.Mode.Explicit;
				// Left and right link only the two buttons within the same row.
				navigation.selectOnLeft = currentRow.KeyboardButton.gameObject.activeSelf ? currentRow.KeyboardButton : null;

				if (aboveSelectable == null)
				{
					if (rowAbove != null && rowAbove.ControllerButton.gameObject.activeSelf)
					{
						navigation.selectOnUp = rowAbove.ControllerButton;
					}
					else if (rowAbove != null && !rowAbove.ControllerButton.gameObject.activeSelf && rowAbove.KeyboardButton.gameObject.activeSelf)
					{
						navigation.selectOnUp = rowAbove.KeyboardButton;
					}
				}
				else
				{
					navigation.selectOnUp = aboveSelectable;
				}

				if (belowSelectable == null)
				{
					if (rowBelow != null && rowBelow.ControllerButton.gameObject.activeSelf)
					{
						navigation.selectOnDown = rowBelow.ControllerButton;
					}
					else if (rowBelow != null && !rowBelow.ControllerButton.gameObject.activeSelf && rowBelow.KeyboardButton.gameObject.activeSelf)
					{
						navigation.selectOnDown = rowBelow.KeyboardButton;
					}
				}
				else
				{
					navigation.selectOnDown = belowSelectable;
				}

				currentRow.ControllerButton.navigation = navigation;
			}
			else if (!isController && currentRow.KeyboardButton.gameObject.activeSelf)
			{
				navigation = currentRow.KeyboardButton.navigation;
				navigation.mode = Navigation.Mode.Explicit;
				navigation.selectOnRight = currentRow.ControllerButton.gameObject.activeSelf ? currentRow.ControllerButton : null;

				if (aboveSelectable == null)
				{
					if (rowAbove != null && rowAbove.KeyboardButton.gameObject.activeSelf)
					{
						navigation.selectOnUp = rowAbove.KeyboardButton;
					}
					else if (rowAbove != null && !rowAbove.KeyboardButton.gameObject.activeSelf && rowAbove.ControllerButton.gameObject.activeSelf)
					{
						navigation.selectOnUp = rowAbove.ControllerButton;
					}
				}
				else
				{
					navigation.selectOnUp = aboveSelectable;
				}

				if (belowSelectable == null)
				{
					if (rowBelow != null && rowBelow.KeyboardButton.gameObject.activeSelf)
					{
						navigation.selectOnDown = rowBelow.KeyboardButton;
					}
					else if (rowBelow != null && !rowBelow.KeyboardButton.gameObject.activeSelf && rowBelow.ControllerButton.gameObject.activeSelf)
					{
						navigation.selectOnDown = rowBelow.ControllerButton;
					}
				}
				else
				{
					navigation.selectOnDown = belowSelectable;
				}

				currentRow.KeyboardButton.navigation = navigation;
			}

			return navigation;
		}
		#endregion
		#region Button Logic
		/// <summary>
		/// The guards drop stale indices, a lack of devices and a missing map before any event is
		/// raised or the EventSystem is touched.
		/// </summary>
		private void OnInputFieldClicked(int index, int actionElementMapToReplaceId, ControllerMap map)
		{
			if (index < 0 || index >= m_Rows.Count)
			{
				return;
			}

			if (Keyboard == null && Gamepad == null)
			{
				return;
			}

			if (map == null)
			{
				return;
			}

			OnStartRemap?.Invoke();
			// The EventSystem is disabled so the key or button being captured doesn't also
			// navigate or click the UI. OnStopped turns it back on.
			m_ES.gameObject.SetActive(false);

			// The map's runtime type decides which column shows the prompt and timer; any other
			// map counts as the joystick column.
			if (map is Rewired.KeyboardMap)
			{
				m_Rows[index].remapRow.KeyboardButtonText = "Press Any Key";
				m_Rows[index].remapRow.KeyboardTimer.gameObject.SetActive(true);
				m_ListeningTo = ControllerType.Keyboard;
			}
			else if (map != null)
			{
				m_Rows[index].remapRow.ControllerButtonText = "Press Any Button";
				m_Rows[index].remapRow.ControllerTimer.gameObject.SetActive(true);
				m_ListeningTo = ControllerType.Joystick;
			}

			m_SelectedRow = m_Rows[index].remapRow;
			// Replaces the element map whose id RedrawUI recorded for this row, or -1 if the row
			// had no binding.
			m_InputMapper.Start(new InputMapper.Context()
			{
				actionId = m_Rows[index].action.id,
				controllerMap = map,
				actionRange = m_Rows[index].actionRange,
				actionElementMapToReplace = map.GetElementMap(actionElementMapToReplaceId),
			});
		}
		#endregion

		private void OnControllerChanged(ControllerStatusChangedEventArgs args)
		{
			// Listening is stopped so the mapper can't target a map for a device that just
			// vanished. The redraw then enables or disables columns to match the devices present.
			m_InputMapper.Stop();
			OnFinishRemap?.Invoke();
			RedrawUI();
		}

		private void OnInputMapped(InputMapper.InputMappedEventData data)
		{
			// Saves after each successful mapping rather than on closing the menu.
			SaveControllerMaps();
		}

		private void OnStopped(InputMapper.StoppedEventData data)
		{
			// Redrawing swaps the "Press Any" prompt for the binding and hides the timer.
			RedrawUI();
			m_ES.gameObject.SetActive(true);

			// Focus is restored only for controller users. It falls back to the keyboard button
			// when the controller column isn't active in the hierarchy.
			if (GameInputManager.CurrentDevice == InputDevice.Controller)
			{
				if (m_SelectedRow.ControllerButton.gameObject.activeInHierarchy)
				{
					m_SelectedRow.ControllerButton.Select();
				}
				else
				{
					m_SelectedRow.KeyboardButton.Select();
				}
			}

			OnFinishRemap?.Invoke();
		}

		public void SaveControllerMaps()
		{
			// Passing true limits the save data to user-assignable maps.
			PlayerSaveData saveData = Player.GetSaveData(true);

			bool skipKeyboard = false, skipGamepad = false;

			// A file is written only when exactly one map of that type exists. With zero maps, or
			// with maps for two joysticks, that file is skipped.
			if (saveData.keyboardMapSaveData.Length == 0)
			{
				skipKeyboard = true;
			}

			if (saveData.keyboardMapSaveData.Length > 1)
			{
				skipKeyboard = true;
			}

			if (saveData.joystickMapSaveData.Length == 0)
			{
				skipGamepad = true;
			}

			if (saveData.joystickMapSaveData.Length > 1)
			{
				skipGamepad = true;
			}

			if (!skipKeyboard)
			{
				string json = saveData.keyboardMapSaveData[0].map.ToJsonString();
				WriteData("keyboard.json", json);
			}

			if (!skipGamepad)
			{
				string json = saveData.joystickMapSaveData[0].map.ToJsonString();
				WriteData("joystick.json", json);
			}
		}

		private void WriteData(string fileName, string content)
		{
			// Overwrites any earlier file under Application.persistentDataPath.
			File.WriteAllText(Application.persistentDataPath + "/" + fileName, content);
		}

		public void LoadControllerMaps()
		{
			LoadMap("keyboard.json", ControllerType.Keyboard);
			LoadMap("joystick.json", ControllerType.Joystick);
		}

		private void LoadMap(string fileName, ControllerType type)
		{
			// A missing file leaves the current maps untouched.
			if (File.Exists(Application.persistentDataPath + "/" + fileName))
			{
				// Existing maps of this type are cleared before adding, so the JSON map replaces
				// them. If parsing fails, the defaults are reloaded so the controller isn't left
				// unmapped.
				Player.controllers.maps.ClearMaps(type, true);
				if (!Player.controllers.maps.AddMapFromJson(type, 0, File.ReadAllText(Application.persistentDataPath + "/" + fileName)))
				{
					Player.controllers.maps.LoadDefaultMaps(type);
				}
			}
		}
		#endregion
	}
}
