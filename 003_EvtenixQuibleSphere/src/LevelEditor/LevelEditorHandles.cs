using Evtenix.HertzLib;
using UnityEngine;

namespace Evtenix.QuibleSphere.LevelEditor
{
	/// <summary>
	/// Axis handles on the selected objects. Dragging an axis moves the targets along it in steps
	/// of the editor's snap settings, and raises OnDrag on every change.
	/// </summary>
	internal class LevelEditorHandles : MonoBehaviour, IUpdate, IGizmos
	{
		private static readonly Color[] AXIS_COLORS = { Color.red, Color.green, Color.blue };

		/// <summary>
		/// Axis length as a share of the distance to the camera, so the handles keep their size on
		/// screen.
		/// </summary>
		[SerializeField]
		private float m_Size = 0.15f;
		/// <summary>
		/// How near to an axis, in pixels, a click picks it.
		/// </summary>
		[SerializeField]
		private float m_PickDistance = 10f;

		private Transform[] m_Targets = new Transform[0];
		private HandleAxis m_Axis = HandleAxis.None;
		private Vector3 m_DragOrigin;
		private Vector3 m_DragDirection;
		private float m_DragStart;
		private Vector3[] m_StartPositions;
		private Material m_Material;

		public delegate void DragEvent();
		public event DragEvent OnDrag;

		public bool IsDragging { get; private set; }

		public Transform[] Targets { get { return m_Targets; } set { m_Targets = value; } }

		private Camera Camera => LevelEditorCamera.Instance.Camera;

		private void OnEnable()
		{
			UpdateManager.AddUpdate(this);
			LevelEditorGL.Add(this);
		}

		private void OnDisable()
		{
			UpdateManager.RemoveUpdate(this);
			LevelEditorGL.Remove(this);

			IsDragging = false;
			m_Axis = HandleAxis.None;
		}

		/// <summary>
		/// Runs before the modes' late update, so a click that picks an axis does not also select
		/// the object under it.
		/// </summary>
		public void GameUpdate()
		{
			if (m_Targets.Length == 0)
			{
				return;
			}

			if (IsDragging)
			{
				if (Input.GetMouseButton(0))
				{
					Drag();
				}
				else
				{
					IsDragging = false;
					m_Axis = HandleAxis.None;
				}
			}
			else if (GameInputManager.GetMouseButtonDownInScene(0))
			{
				StartDrag();
			}

			// The handles follow the targets, also when the inspector or a script moved them.
			transform.position = GetPivot();
		}

		public void DrawLevelEditorGizmos()
		{
			if (m_Targets.Length == 0)
			{
				return;
			}

			if (!m_Material)
			{
				m_Material = new Material(LevelEditorShaders.Handles);
			}

			Vector3 pivot = transform.position;
			float length = GetLength(pivot);

			m_Material.SetPass(0);
			GL.Begin(GL.LINES);

			for (int i = 0; i < 3; i++)
			{
				GL.Color(m_Axis == HandleAxis.X + i ? Color.yellow : AXIS_COLORS[i]);
				GL.Vertex(pivot);
				GL.Vertex(pivot + GetAxis(i) * length);
			}

			GL.End();
		}

		/// <summary>
		/// Picks the axis nearest the mouse on screen, if any is near enough.
		/// </summary>
		private void StartDrag()
		{
			Vector3 pivot = GetPivot();
			float length = GetLength(pivot);
			Vector3 mouse = Input.mousePosition;
			float nearest = m_PickDistance;

			mouse.z = 0;

			for (int i = 0; i < 3; i++)
			{
				Vector3 start = Camera.WorldToScreenPoint(pivot);
				Vector3 end = Camera.WorldToScreenPoint(pivot + GetAxis(i) * length);

				// An axis behind the camera, or pointing at it, cannot be dragged along.
				if (start.z <= 0 || end.z <= 0)
				{
					continue;
				}

				start.z = 0;
				end.z = 0;

				if (Vector3.Distance(start, end) < m_PickDistance)
				{
					continue;
				}

				float distance = DistanceToSegment(mouse, start, end);

				if (distance <= nearest)
				{
					nearest = distance;
					m_Axis = HandleAxis.X + i;
				}
			}

			if (m_Axis == HandleAxis.None)
			{
				return;
			}

			m_DragOrigin = pivot;
			m_DragDirection = GetAxis(m_Axis - HandleAxis.X);
			m_DragStart = GetMouseAlongAxis();

			m_StartPositions = new Vector3[m_Targets.Length];

			for (int i = 0; i < m_Targets.Length; i++)
			{
				m_StartPositions[i] = m_Targets[i].position;
			}

			IsDragging = true;
		}

		/// <summary>
		/// Moves the targets by the distance the mouse has moved along the axis since the drag
		/// began, snapped to whole steps.
		/// </summary>
		private void Drag()
		{
			int axis = m_Axis - HandleAxis.X;
			float amount = GetMouseAlongAxis() - m_DragStart;
			float step = GetSnapStep(axis);

			for (int i = 0; i < m_Targets.Length; i++)
			{
				m_Targets[i].position = m_StartPositions[i] + m_DragDirection * Snap(amount, step);
			}

			OnDrag?.Invoke();
			LevelEditor.MarkAsDirty();
		}

		/// <summary>
		/// The move step on this axis, or 0 when that snapping is off.
		/// </summary>
		private float GetSnapStep(int axis)
		{
			LevelEditor.LevelEditorSnapSettings snap = LevelEditor.Instance.SnapSettings;

			if (!snap.EnableSnapping)
			{
				return 0;
			}

			return snap.EnableMoveSnap ? new Vector3(snap.MoveSnapX, snap.MoveSnapY, snap.MoveSnapZ)[axis] : 0;
		}

		private static float Snap(float value, float step)
		{
			return step > 0 ? Mathf.Round(value / step) * step : value;
		}

		/// <summary>
		/// Where on the dragged axis the mouse ray passes closest, as a distance from the drag's
		/// origin.
		/// </summary>
		private float GetMouseAlongAxis()
		{
			Ray ray = Camera.ScreenPointToRay(Input.mousePosition);
			Vector3 offset = m_DragOrigin - ray.origin;
			float cos = Vector3.Dot(m_DragDirection, ray.direction);

			return (cos * Vector3.Dot(ray.direction, offset) - Vector3.Dot(m_DragDirection, offset)) / (1 - cos * cos);
		}

		/// <summary>
		/// The first target's position.
		/// </summary>
		private Vector3 GetPivot()
		{
			return m_Targets[0].position;
		}

		/// <summary>
		/// World axis 0, 1 or 2 (x, y, z).
		/// </summary>
		private Vector3 GetAxis(int axis)
		{
			return axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
		}

		private float GetLength(Vector3 pivot)
		{
			return Vector3.Distance(Camera.transform.position, pivot) * m_Size;
		}

		private static float DistanceToSegment(Vector3 point, Vector3 start, Vector3 end)
		{
			Vector3 segment = end - start;
			float along = Mathf.Clamp01(Vector3.Dot(point - start, segment) / Vector3.Dot(segment, segment));

			return Vector3.Distance(point, start + segment * along);
		}
	}
}
