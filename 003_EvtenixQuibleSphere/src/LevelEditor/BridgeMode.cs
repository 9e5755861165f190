/*
 * Lets the user join two level objects with a bridge in two clicks. The first click records the
 * clicked transform's position and outlines its LevelEditorObject. A second click on a transform
 * at a different position spawns a bridge between the two points. OnUpdate handles both the clicks
 * and the hover outline, and the hover outline is never allowed to clear the start object's
 * outline. Disable and the "LE Stop Playing" button cancel a pending first click.
 */
using Evtenix.QuibleSphere.Data;
using UnityEngine;

namespace Evtenix.QuibleSphere.LevelEditor
{
	internal class BridgeMode : LevelEditorMode
	{
		[SerializeField]
		private string m_BridgeID = "bridge";
		[SerializeField]
		private LayerMask m_HitLayer = 1 << 1;

		/// <summary>
		/// Looked up once in OnInit from m_BridgeID and reused for every bridge spawned.
		/// </summary>
		private ObjectData m_BridgeData;
		private RaycastHit m_Hit;
		private Vector3 m_StartPosition;
		private Vector3 m_EndPosition;
		/// <summary>
		/// True between the first and second click, so the next click is treated as the end point.
		/// </summary>
		private bool m_PlacedFirst;
		private LevelEditorObject m_StartObject;
		private LevelEditorObject m_HoverOver;

		protected override void OnInit()
		{
			m_BridgeData = ObjectList.GetObject(m_BridgeID);
		}

		public override void Disable()
		{
			m_PlacedFirst = false;

			if (m_HoverOver)
			{
				m_HoverOver.ToggleOutline(false);
			}

			m_HoverOver = null;

			if (m_StartObject)
			{
				m_StartObject.ToggleOutline(false);
			}

			m_StartObject = null;
		}

		public override void OnUpdate()
		{
			// Runs before GetMouseHit, so the hover outline follows the hit from the previous
			// frame.
			DrawCursor();

			GetMouseHit(out m_Hit, m_HitLayer);

			if (GameInputManager.GetMouseButtonDownInScene(0) && m_Hit.transform != null && !IsOverUI())
			{
				if (!m_PlacedFirst)
				{
					// Stores the hit transform's pivot rather than m_Hit.point, so both bridge
					// ends attach at object origins.
					m_StartPosition = m_Hit.transform.position;
					m_StartObject = m_Hit.transform.GetComponentInParent<LevelEditorObject>();

					if (m_StartObject)
					{
						m_StartObject.ToggleOutline(true, 2);
					}

					m_PlacedFirst = true;
				}
				else
				{
					// Make sure the points aren't the same.
					if (m_Hit.transform.position != m_StartPosition)
					{
						// The test compares positions, so two distinct objects at the same
						// position cannot be joined; that click is ignored and the start stays
						// pending.
						m_EndPosition = m_Hit.transform.position;
						m_PlacedFirst = false;

						SpawnBridge(m_StartPosition, m_EndPosition);
					}
				}
			}

			if (GameInputManager.GetButtonDown("LE Stop Playing") && m_PlacedFirst)
			{
				m_PlacedFirst = false;

				if (m_StartObject)
				{
					m_StartObject.ToggleOutline(false);
				}

				m_StartObject = null;
			}
		}

		private void DrawCursor()
		{
			if (m_Hit.transform != null && !IsOverUI())
			{
				// Picks up a new hover target only when the ray is not on the start object's own
				// transform, so the start keeps its outline.
				if (m_HoverOver == null && (m_StartObject == null || (m_StartObject != null && m_Hit.transform != m_StartObject.transform)))
				{
					m_HoverOver = m_Hit.transform.GetComponentInParent<LevelEditorObject>();

					if (m_HoverOver)
					{
						m_HoverOver.ToggleOutline(true, 1);
					}
				}
				else if (m_HoverOver && m_HoverOver.transform != m_Hit.transform)
				{
					// Leaves the start object's outline alone; only spawning or cancelling removes
					// it.
					if ((m_StartObject == null || (m_StartObject != null && m_StartObject.transform != m_HoverOver.transform)))
					{
						m_HoverOver.ToggleOutline(false);
					}

					if ((m_StartObject == null || (m_StartObject != null && m_StartObject.transform != m_Hit.transform)))
					{
						m_HoverOver = m_Hit.transform.GetComponentInParent<LevelEditorObject>();

						if (m_HoverOver)
						{
							m_HoverOver.ToggleOutline(true, 1);
						}
					}
					else
					{
						m_HoverOver = null;
					}
				}
			}
			else if (m_Hit.transform == null && m_HoverOver != null)
			{
				if ((m_StartObject == null || (m_StartObject != null && m_StartObject.transform != m_HoverOver.transform)))
				{
					m_HoverOver.ToggleOutline(false);
				}

				m_HoverOver = null;
			}
		}

		private void SpawnBridge(Vector3 start, Vector3 end)
		{
			Bridge bridge = LevelManager.CreateObject(m_BridgeData, Vector3.zero, Quaternion.identity, false).GetComponent<Bridge>();

			// Both ends are raised 3 units above the picked origins, e.g. a start at (4, 0, 2)
			// gives Point1 (4, 3, 2).
			bridge.Point1 = start + new Vector3(0f, 3f, 0f);
			bridge.Point2 = end + new Vector3(0f, 3f, 0f);

			if (m_StartObject)
			{
				m_StartObject.ToggleOutline(false);
			}

			m_StartObject = null;
		}
	}
}
