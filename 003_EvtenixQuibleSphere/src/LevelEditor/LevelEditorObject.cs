/*
 * Marks a placed editor object with its data ID and instance ID and drives outline highlights on
 * its renderers. Awake collects the outlines, and ToggleOutline collects them itself if that has
 * not happened yet. Equality needs both IDs to match.
 */
using System;
using cakeslice;
using UnityEngine;

namespace Evtenix.QuibleSphere.LevelEditor
{
    public class LevelEditorObject : MonoBehaviour, IEquatable<LevelEditorObject>
	{
		public string ID { get; private set; } = "";
        public int InstanceID { get; set; } = -1;
		private bool m_GotOutlines;
        private Outline[] m_Outlines;

		private void Awake()
		{
			GetOutlines();
		}

		public void Init(ObjectData data, int instanceID)
		{
			Init(data.ID, instanceID);
		}

		public void Init(string id, int instanceID)
		{
			ID = id;
			InstanceID = instanceID;
		}

		/// <summary>
		/// Toggles the outline.
		/// </summary>
		/// <param name="toggle"></param>
		/// <param name="color">0 = Yellow, 1 = Red</param>
		public void ToggleOutline(bool toggle, int color = 0)
		{
			// If outlines were already gathered but none exist, the list is not rescanned and the
			// loop below does nothing.
			if (m_Outlines == null || m_Outlines.Length == 0)
			{
				if (!m_GotOutlines)
				{
					GetOutlines();
				}
			}

			for (int i = 0; i < m_Outlines.Length; i++)
			{
				m_Outlines[i].color = color;
				m_Outlines[i].enabled = toggle;
			}
		}

		private void GetOutlines()
		{
			Renderer[] renderers = GetComponentsInChildren<Renderer>(true);

			// One slot per renderer, including inactive children. An existing Outline is reused,
			// otherwise one is added, and each starts disabled with color 0.
			m_Outlines = new Outline[renderers.Length];
			for (int i = 0; i < renderers.Length; i++)
			{
				Outline outline = renderers[i].GetComponent<Outline>();
				m_Outlines[i] = outline != null ? outline : renderers[i].gameObject.AddComponent<Outline>();
				m_Outlines[i].color = 0;
				m_Outlines[i].enabled = false;
			}

			m_GotOutlines = true;
		}

        public bool Equals(LevelEditorObject other)
        {
            return other != null && other.InstanceID == this.InstanceID && other.ID == this.ID;
        }
    }
}
