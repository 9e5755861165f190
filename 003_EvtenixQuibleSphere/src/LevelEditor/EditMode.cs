/*
 * Selection tool: left click selects the LevelEditorObject under the mouse, outlines it, points
 * the inspector at its ObjectVariables and puts the transform handles on it. Key bindings delete,
 * focus or duplicate the selection. For a bridge, two helper transforms stand in for its
 * endpoints. The handles move those helpers and OnHandlesDrag copies their positions into the
 * bridge, while OnLateUpdate copies the bridge back into them when no handle is dragging. The
 * selection survives Disable and Enable restores it unless the object became inactive; a new level
 * clears it.
 */
using Evtenix.QuibleSphere.Data;
using UnityEngine;

namespace Evtenix.QuibleSphere.LevelEditor
{
	internal class EditMode : LevelEditorMode
	{
		[SerializeField]
		private LayerMask m_HitLayer = 1 << 1;

		private RaycastHit m_MouseHit;
		private LevelEditorObject m_SelectedObject = null;
		private Bridge m_SelectedBridge = null;

		private Transform m_BridgePoint1;
		private Transform m_BridgePoint2;

		/// <summary>
		/// Unity's OnEnable and OnDisable keep these subscriptions for the component's lifetime,
		/// independent of the mode-switching Enable and Disable overrides.
		/// </summary>
		private void OnEnable()
		{
			LevelManager.OnNewLevel += OnNewLevel;

			LevelEditor.Handle1.OnDrag += OnHandlesDrag;
			LevelEditor.Handle2.OnDrag += OnHandlesDrag;
		}

		private void OnDisable()
		{
			LevelManager.OnNewLevel -= OnNewLevel;

			LevelEditor.Handle1.OnDrag -= OnHandlesDrag;
			LevelEditor.Handle2.OnDrag -= OnHandlesDrag;
		}

		private void OnNewLevel(LevelData data)
		{
			if (m_SelectedObject)
			{
				m_SelectedObject.ToggleOutline(false);
			}

			m_SelectedObject = null;
			m_SelectedBridge = null;

			SetHandle(null);

			UI.Inspector.SetInspector(null);
		}

		public override void Enable()
		{
			if (!m_BridgePoint1)
			{
				// Created once and parented to this mode; they are the handle targets whenever a
				// bridge is selected.
				m_BridgePoint1 = new GameObject("Bridge Point 1").transform;
				m_BridgePoint1.SetParent(transform);
			}

			if (!m_BridgePoint2)
			{
				m_BridgePoint2 = new GameObject("Bridge Point 2").transform;
				m_BridgePoint2.SetParent(transform);
			}

			UI.Inspector.gameObject.SetActive(true);

			// A selection that became inactive while the mode was off is dropped instead of
			// restored.
			if (m_SelectedObject == null || (m_SelectedObject != null && !m_SelectedObject.gameObject.activeSelf))
			{
				if (m_SelectedObject)
				{
					m_SelectedObject.ToggleOutline(false);
				}

				m_SelectedObject = null;
				m_SelectedBridge = null;
				SetHandle(null);
			}
			else if (m_SelectedObject)
			{
				SetHandle(m_SelectedObject.transform);
			}

			if (m_SelectedObject)
			{
				m_SelectedObject.ToggleOutline(true);
			}

			UI.Inspector.SetInspector(m_SelectedObject ? m_SelectedObject.GetComponent<ObjectVariables>() : null, m_SelectedObject ? m_SelectedObject.gameObject : null);
		}

		public override void Disable()
		{
			// Only the outline is removed; m_SelectedObject is kept so Enable can restore the
			// selection.
			if (m_SelectedObject)
			{
				m_SelectedObject.ToggleOutline(false);
			}

			UI.Inspector.gameObject.SetActive(false);
			UI.ColorPickerWindow.Dismiss();

			SetHandle(null);
		}

		public override void OnLateUpdate()
		{
			GetMouseHit(out m_MouseHit, m_HitLayer);

			// Ignored while either handle is dragging, so grabbing a handle does not change the
			// selection.
			if (GameInputManager.GetMouseButtonDownInScene(0) && m_MouseHit.transform != null && !IsOverUI() && !LevelEditor.Handle1.IsDragging && !LevelEditor.Handle2.IsDragging)
			{
				SelectObject(m_MouseHit.transform.gameObject);
			}

			if (GameInputManager.GetButtonDown("LE Delete Object") && m_SelectedObject)
			{
				LevelManager.DeleteObject(m_SelectedObject);
				SelectObject(null);
			}

			if (GameInputManager.GetButtonDown("LE Focus") && m_SelectedObject)
			{
				LevelEditorCamera.Instance.Focus(m_SelectedObject.gameObject);
			}

			if (GameInputManager.GetModifierKey() && GameInputManager.GetButtonDown("LE Duplicate") && Camera.CameraState == LevelEditorCamera.ViewTool.None)
			{
				if (m_SelectedObject != null)
				{
					// The copy takes the original's position and rotation and becomes the new
					// selection.
					LevelEditorObject obj = LevelManager.DuplicateObject(m_SelectedObject, m_SelectedObject.transform.position, m_SelectedObject.transform.rotation);

					SelectObject(obj.gameObject);
				}
			}

			if (m_SelectedBridge != null)
			{
				// Copies the bridge into the helpers only when no drag is in progress, so changes
				// made to the bridge elsewhere reach the helpers without overriding a drag.
				if (!LevelEditor.Handle1.IsDragging && !LevelEditor.Handle2.IsDragging)
				{
					m_BridgePoint1.position = m_SelectedBridge.Point1;
					m_BridgePoint2.position = m_SelectedBridge.Point2;
				}
			}
		}

		public void SelectObject(GameObject target)
		{
			if (target)
			{
				if (m_SelectedObject)
				{
					m_SelectedObject.ToggleOutline(false);
				}

				// The nearest ObjectVariables in the parents decides the inspected object. Without
				// one, the clicked object itself is used, and it must carry LevelEditorObject
				// directly or the selection ends up null.
				ObjectVariables localVars = target.GetComponentInParent<ObjectVariables>();

				UI.Inspector.SetInspector(localVars, localVars == null ? target : localVars.gameObject);

				m_SelectedObject = localVars == null ? target.GetComponent<LevelEditorObject>() : localVars.GetComponent<LevelEditorObject>();

				if (m_SelectedObject)
				{
					m_SelectedObject.ToggleOutline(true);
				}

				// Check if it has a bridge attached.
				m_SelectedBridge = m_SelectedObject ? m_SelectedObject.GetComponentInParent<Bridge>() : null;

				if (m_SelectedBridge != null)
				{
					// Must run before SetHandle, which copies these helper positions onto the
					// handles.
					m_BridgePoint1.position = m_SelectedBridge.Point1;
					m_BridgePoint2.position = m_SelectedBridge.Point2;
				}

				SetHandle(m_SelectedObject ? m_SelectedObject.transform : null);
			}
			else
			{
				if (m_SelectedObject)
				{
					m_SelectedObject.ToggleOutline(false);
				}

				m_SelectedObject = null;
				m_SelectedBridge = null;
				UI.Inspector.SetInspector(null);
				SetHandle(null);
			}
		}

		private void SetHandle(Transform target)
		{
			if (target)
			{
				// The handles target the helper transforms rather than the bridge, so a drag moves
				// the helpers and OnHandlesDrag writes them into the bridge.
				if (m_SelectedBridge != null)
				{
					LevelEditor.Handle1.transform.position = m_BridgePoint1.position;
					LevelEditor.Handle2.transform.position = m_BridgePoint2.position;

					LevelEditor.Handle1.Targets = new Transform[] { m_BridgePoint1 };
					LevelEditor.Handle2.Targets = new Transform[] { m_BridgePoint2 };

					LevelEditor.Handle1.gameObject.SetActive(true);
					LevelEditor.Handle2.gameObject.SetActive(true);
				}
				else
				{
					LevelEditor.Handle1.transform.position = target.position;
					LevelEditor.Handle1.Targets = new Transform[] { target };
					LevelEditor.Handle1.gameObject.SetActive(true);

					// A plain object needs only one handle, so Handle2 is emptied and hidden.
					LevelEditor.Handle2.Targets = new Transform[0];
					LevelEditor.Handle2.gameObject.SetActive(false);
				}
			}
			else
			{
				LevelEditor.Handle1.Targets = new Transform[0];
				LevelEditor.Handle1.gameObject.SetActive(false);

				LevelEditor.Handle2.Targets = new Transform[0];
				LevelEditor.Handle2.gameObject.SetActive(false);
			}
		}

		private void OnHandlesDrag()
		{
			if (m_SelectedBridge != null)
			{
				m_SelectedBridge.Point1 = m_BridgePoint1.position;
				m_SelectedBridge.Point2 = m_BridgePoint2.position;
			}

			// Refreshes the inspector's transform fields after each drag, for bridges and plain
			// objects alike.
			LevelEditorInspector.Instance?.UpdateObjectTransform();
		}
	}
}
