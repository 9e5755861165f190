/*
 * Places copies of the selected ObjectList entry where the mouse ray hits the build layers. A
 * preview of the prefab, with its colliders and scripts turned off, shows the snapped position and
 * rotation. Clicking an item in the UI changes the selection and discards the preview, so the
 * preview is rebuilt from the new prefab. Camera buttons rotate the placement in 90 degree steps.
 * Left click places an object, and releasing the middle button deletes the LevelEditorObject under
 * a separate all-layers ray.
 */
using Evtenix.QuibleSphere.Data;
using Evtenix.QuibleSphere.Enemies;
using UnityEngine;

namespace Evtenix.QuibleSphere.LevelEditor
{
	internal class BuildMode : LevelEditorMode
	{
		[SerializeField]
		private LayerMask m_BuildHitLayer = 1 << 1;
		[SerializeField]
		private LayerMask m_AllHitLayer = 1 << 1;

		private GameObject m_Cursor;
		private RaycastHit m_BuildMouseHit;
		private RaycastHit m_AllMouseHit;
		private ObjectData m_SelectedObject;
		private Vector3 m_Rotation = Vector3.zero;

		private Vector3 m_MousePosition;

		protected override void OnInit()
		{
			// Requires ObjectList to hold at least one entry; the first one is the default
			// selection.
			m_SelectedObject = ObjectList.Objects[0];
		}

		public override void Enable()
		{
			UI.OnItemClick += OnItemClick;

			UI.ItemBox.gameObject.SetActive(true);
		}

		public override void Disable()
		{
			UI.OnItemClick -= OnItemClick;

			UI.ItemBox.gameObject.SetActive(false);

			if (m_Cursor)
			{
				Destroy(m_Cursor.gameObject);
			}
		}

		private void OnItemClick(ObjectData data)
		{
			m_SelectedObject = data;

			if (m_Cursor)
			{
				Destroy(m_Cursor.gameObject);
			}
		}

		public override void OnUpdate()
		{
			GetMouseHit(out m_BuildMouseHit, m_BuildHitLayer);
			GetMouseHit(out m_AllMouseHit, m_AllHitLayer);

			// Drawn before m_MousePosition is updated, so the preview uses the previous frame's
			// snapped position.
			DrawCursor();

			m_MousePosition = m_BuildMouseHit.point;

			if (LevelEditor.SnapSettings.EnableSnapping && LevelEditor.SnapSettings.EnableMoveSnap)
			{
				// Rounds each axis to the nearest multiple of its step, e.g. x = 3.7 with a step
				// of 0.5 gives round(7.4) * 0.5 = 3.5.
				m_MousePosition.x = Mathf.Round(m_MousePosition.x / LevelEditor.SnapSettings.MoveSnapX) * LevelEditor.SnapSettings.MoveSnapX;
				m_MousePosition.y = Mathf.Round(m_MousePosition.y / LevelEditor.SnapSettings.MoveSnapY) * LevelEditor.SnapSettings.MoveSnapY;
				m_MousePosition.z = Mathf.Round(m_MousePosition.z / LevelEditor.SnapSettings.MoveSnapZ) * LevelEditor.SnapSettings.MoveSnapZ;
			}

			if (GameInputManager.GetButtonDown("Camera Ascend") && Camera.CameraState == LevelEditorCamera.ViewTool.None)
			{
				// Cycles through 0, 90, 180 and 270, then back to 0; values only move in 90 degree
				// steps from 0, so this test and the descend test agree.
				if (m_Rotation.y >= 270f)
				{
					m_Rotation.y = 0f;
				}
				else
				{
					m_Rotation.y += 90f;
				}
			}

			if (GameInputManager.GetButtonDown("Camera Descend") && Camera.CameraState == LevelEditorCamera.ViewTool.None)
			{
				if (m_Rotation.y == 0f)
				{
					m_Rotation.y = 270f;
				}
				else
				{
					m_Rotation.y -= 90f;
				}
			}

			// Placement is skipped while Alt is held or a camera view tool is active, and it needs
			// a hit on the build layers.
			if (GameInputManager.GetMouseButtonDownInScene(0) && Camera.CameraState == LevelEditorCamera.ViewTool.None && m_BuildMouseHit.transform != null && !GameInputManager.GetButton("Alt Modifier"))
			{
				LevelManager.CreateObject(m_SelectedObject, m_MousePosition, m_Rotation);
			}

			if (GameInputManager.GetMouseButtonUpInScene(2) && Camera.CameraState == LevelEditorCamera.ViewTool.None)
			{
				DeleteObject();
			}
		}

		private void DrawCursor()
		{
			if (!IsOverUI() && Camera.CameraState == LevelEditorCamera.ViewTool.None && m_SelectedObject.Prefab != null)
			{
				if (!m_Cursor)
				{
					// On the frame it is created, the preview appears at m_MousePosition even
					// without a hit; the next frame hides it if the ray misses.
					m_Cursor = Instantiate(m_SelectedObject.Prefab, m_MousePosition, Quaternion.Euler(m_Rotation));
					m_Cursor.gameObject.name = "Cursor (" + m_SelectedObject.Prefab.name + ")";

					// Disable colliders and all scripts.
					Collider[] cols = m_Cursor.GetComponentsInChildren<Collider>();

					// With its colliders off, the preview cannot be hit by the mouse raycasts;
					// with its scripts off, the object's behaviour does not run.
					for (int i = 0; i < cols.Length; i++)
					{
						cols[i].enabled = false;
					}

					MonoBehaviour[] scripts = m_Cursor.GetComponentsInChildren<MonoBehaviour>();

					for (int i = 0; i < scripts.Length; i++)
					{
						scripts[i].enabled = false;
					}
				}
				else
				{
					if (m_BuildMouseHit.transform != null)
					{
						if (!m_Cursor.activeSelf)
						{
							m_Cursor.SetActive(true);
						}

						m_Cursor.transform.position = m_MousePosition;
						m_Cursor.transform.eulerAngles = m_Rotation;
					}
					else
					{
						if (m_Cursor.activeSelf)
						{
							m_Cursor.SetActive(false);
						}
					}
				}
			}
			else
			{
				if (m_Cursor != null)
				{
					if (m_Cursor.activeSelf)
					{
						m_Cursor.SetActive(false);
					}
				}
			}
		}

		private void DeleteObject()
		{
			if (m_AllMouseHit.transform != null)
			{
				// Searches parents, so a click on a child collider deletes the owning object.
				LevelEditorObject obj = m_AllMouseHit.transform.GetComponentInParent<LevelEditorObject>();

				if (obj != null)
				{
					LevelManager.DeleteObject(obj);
				}
			}
		}
	}
}
