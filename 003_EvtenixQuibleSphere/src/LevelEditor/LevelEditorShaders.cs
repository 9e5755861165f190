/*
 * Finds hidden level editor shaders by name on first use and caches them in static fields shared
 * by all callers. The six properties all follow the same pattern.
 */
using UnityEngine;

namespace Evtenix.QuibleSphere.LevelEditor
{
	internal static class LevelEditorShaders
	{
		private static Shader m_Handles;
		private static Shader m_VertexColor;
		private static Shader m_VertexColorBillboard;
		private static Shader m_VertexColorClip;
		private static Shader m_Grid;
		private static Shader m_Shape;

		public static Shader Handles
		{
			get
			{
				// Unity's bool conversion treats a destroyed shader like null, so a lost shader is
				// looked up again. If Shader.Find returns null, the property returns null and
				// retries on the next access.
				if (!m_Handles)
				{
					m_Handles = Shader.Find("Hidden/LevelEditor/Handles");
				}
				return m_Handles;
			}
		}

		public static Shader VertexColor
		{
			get
			{
				if (!m_VertexColor)
				{
					m_VertexColor = Shader.Find("Hidden/LevelEditor/VertexColor");
				}
				return m_VertexColor;
			}
		}

		public static Shader VertexColorBillboard
		{
			get
			{
				if (!m_VertexColorBillboard)
				{
					m_VertexColorBillboard = Shader.Find("Hidden/LevelEditor/VertexColorBillboard");
				}
				return m_VertexColorBillboard;
			}
		}

		public static Shader VertexColorClip
		{
			get
			{
				if (!m_VertexColorClip)
				{
					m_VertexColorClip = Shader.Find("Hidden/LevelEditor/VertexColorClip");
				}
				return m_VertexColorClip;
			}
		}

		public static Shader Grid
		{
			get
			{
				if (!m_Grid)
				{
					m_Grid = Shader.Find("Hidden/LevelEditor/Grid");
				}
				return m_Grid;
			}
		}

		public static Shader Shape
		{
			get
			{
				if (!m_Shape)
				{
					m_Shape = Shader.Find("Hidden/LevelEditor/Shape");
				}
				return m_Shape;
			}
		}
	}
}
