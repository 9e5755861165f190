using UnityEngine;

namespace Evtenix.QuibleSphere.LevelEditor
{
	/// <summary>
	/// Helper shapes drawn as GL lines in world space. Only valid inside an IGizmos draw call,
	/// where LevelEditorGL has pushed the matrix.
	/// </summary>
	internal static class LevelEditorGizmos
	{
		private const int CIRCLE_SEGMENTS = 32;

		private static Material m_Material;

		private static Material Material
		{
			get
			{
				if (!m_Material)
				{
					m_Material = new Material(LevelEditorShaders.VertexColor);
				}
				return m_Material;
			}
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
			Material.SetPass(0);
			GL.Begin(GL.LINES);
			GL.Color(color);
			GL.Vertex(start);
			GL.Vertex(end);
			GL.End();
		}

		/// <summary>
		/// The three world axes through center, each length long and centred on it.
		/// </summary>
		public static void DrawCenterAxis(Vector3 center, float length, Color xColor, Color yColor, Color zColor)
		{
			float half = length * 0.5f;

			DrawLine(center - Vector3.right * half, center + Vector3.right * half, xColor);
			DrawLine(center - Vector3.up * half, center + Vector3.up * half, yColor);
			DrawLine(center - Vector3.forward * half, center + Vector3.forward * half, zColor);
		}

		/// <summary>
		/// A circle in the XY plane turned by the Euler angles, so (90, 0, 0) lies flat.
		/// </summary>
		public static void DrawCircle(Vector3 center, Vector3 rotation, Color color, float radius)
		{
			Quaternion turn = Quaternion.Euler(rotation);
			Vector3 previous = center + turn * new Vector3(radius, 0, 0);

			for (int i = 1; i <= CIRCLE_SEGMENTS; i++)
			{
				float angle = i * 2f * Mathf.PI / CIRCLE_SEGMENTS;
				Vector3 point = center + turn * new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0);

				DrawLine(previous, point, color);
				previous = point;
			}
		}
	}
}
