using Evtenix.HertzLib;
using UnityEngine;

namespace Evtenix.QuibleSphere.LevelEditor
{
	/// <summary>
	/// Axis handles on the selected objects. Dragging an axis moves, turns or scales the targets
	/// along it in steps of the editor's snap settings, and raises OnDrag on every change.
	/// </summary>
	internal class LevelEditorHandles : MonoBehaviour, IUpdate, IGizmos
	{
		private static readonly Color[] AXIS_COLORS = { Color.red, Color.green, Color.blue };

		[SerializeField]
		private HandleTool m_Tool = HandleTool.Move;
		[SerializeField]
		private HandleMovePivot m_MovePivot = HandleMovePivot.Pivot;
		[SerializeField]
		private HandleRotatePivot m_RotatePivot = HandleRotatePivot.Global;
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
		private float m_DragLength;
		private float m_DragStart;
		private Vector3[] m_StartPositions;
		private Quaternion[] m_StartRotations;
		private Vector3[] m_StartScales;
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
			if (m_Targets.Length == 0 || m_Tool == HandleTool.None)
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
			if (m_Targets.Length == 0 || m_Tool == HandleTool.None)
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
			m_DragLength = length;
			m_DragStart = GetMouseAlongAxis();

			m_StartPositions = new Vector3[m_Targets.Length];
			m_StartRotations = new Quaternion[m_Targets.Length];
			m_StartScales = new Vector3[m_Targets.Length];

			for (int i = 0; i < m_Targets.Length; i++)
			{
				m_StartPositions[i] = m_Targets[i].position;
				m_StartRotations[i] = m_Targets[i].rotation;
				m_StartScales[i] = m_Targets[i].localScale;
			}

			IsDragging = true;
		}

		/// <summary>
		/// Applies the distance the mouse has moved along the axis since the drag began, snapped to
		/// whole steps: a move by that distance, a turn of one radian per handle length, or a scale
		/// of one per handle length.
		/// </summary>
		private void Drag()
		{
			int axis = m_Axis - HandleAxis.X;
			float amount = GetMouseAlongAxis() - m_DragStart;
			float step = GetSnapStep(axis);

			for (int i = 0; i < m_Targets.Length; i++)
			{
				switch (m_Tool)
				{
					case HandleTool.Move:
						m_Targets[i].position = m_StartPositions[i] + m_DragDirection * Snap(amount, step);
						break;
					case HandleTool.Rotate:
						m_Targets[i].rotation = Quaternion.AngleAxis(Snap(amount / m_DragLength * Mathf.Rad2Deg, step), m_DragDirection) * m_StartRotations[i];
						break;
					case HandleTool.Scale:
						Vector3 scale = m_StartScales[i];
						scale[axis] += Snap(amount / m_DragLength, step);
						m_Targets[i].localScale = scale;
						break;
				}
			}

			OnDrag?.Invoke();
			LevelEditor.MarkAsDirty();
		}

		/// <summary>
		/// The step of the current tool on this axis, or 0 when that snapping is off.
		/// </summary>
		private float GetSnapStep(int axis)
		{
			LevelEditor.LevelEditorSnapSettings snap = LevelEditor.Instance.SnapSettings;

			if (!snap.EnableSnapping)
			{
				return 0;
			}

			switch (m_Tool)
			{
				case HandleTool.Move:
					return snap.EnableMoveSnap ? new Vector3(snap.MoveSnapX, snap.MoveSnapY, snap.MoveSnapZ)[axis] : 0;
				case HandleTool.Rotate:
					return snap.EnableRotateSnap ? new Vector3(snap.RotateSnapX, snap.RotateSnapY, snap.RotateSnapZ)[axis] : 0;
				case HandleTool.Scale:
					return snap.EnableScaleSnap ? new Vector3(snap.ScaleSnapX, snap.ScaleSnapY, snap.ScaleSnapZ)[axis] : 0;
				default:
					return 0;
			}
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
		/// The first target's position, or the middle of the targets' bounds.
		/// </summary>
		private Vector3 GetPivot()
		{
			if (m_MovePivot == HandleMovePivot.Pivot)
			{
				return m_Targets[0].position;
			}

			Vector3 sum = Vector3.zero;

			for (int i = 0; i < m_Targets.Length; i++)
			{
				Renderer renderer = m_Targets[i].GetComponentInChildren<Renderer>();
				sum += renderer != null ? renderer.bounds.center : m_Targets[i].position;
			}

			return sum / m_Targets.Length;
		}

		/// <summary>
		/// World axis 0, 1 or 2 (x, y, z), or the first target's own axis when local.
		/// </summary>
		private Vector3 GetAxis(int axis)
		{
			Vector3 direction = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;

			return m_RotatePivot == HandleRotatePivot.Local ? m_Targets[0].rotation * direction : direction;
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
