using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.LevelEditor
{
	/// <summary>
	/// Lists the level's objects that have a component of the asked type. Picking one raises
	/// OnSelectItem with that component; "None" raises it with null.
	/// </summary>
	internal class SelectObjectWindow : LevelEditorWindow
	{
		/// <summary>
		/// An inactive button with a text child; each object gets a copy beside it.
		/// </summary>
		[SerializeField]
		private Button m_ItemTemplate = null;
		[SerializeField]
		private Button m_NoneButton = null;
		[SerializeField]
		private Button m_CancelButton = null;

		private readonly List<Button> m_Items = new List<Button>();

		public delegate void SelectItemEvent(UnityEngine.Object item);
		public event SelectItemEvent OnSelectItem;

		public override void Init()
		{
			base.Init();

			m_ItemTemplate.gameObject.SetActive(false);
			m_NoneButton.onClick.AddListener(() => SelectItem(null));
			m_CancelButton.onClick.AddListener(Dismiss);
		}

		public void Show(Type filter, bool closeOnOverlayClick, Color overlayColor)
		{
			for (int i = 0; i < m_Items.Count; i++)
			{
				Destroy(m_Items[i].gameObject);
			}

			m_Items.Clear();

			// Only active objects are offered, as pooled (deleted) objects stay inactive.
			LevelEditorObject[] objects = FindObjectsOfType<LevelEditorObject>();

			for (int i = 0; i < objects.Length; i++)
			{
				Component component = objects[i].GetComponent(filter);

				if (component == null)
				{
					continue;
				}

				Button item = Instantiate(m_ItemTemplate, m_ItemTemplate.transform.parent);

				item.GetComponentInChildren<TextMeshProUGUI>(true).text = objects[i].name;
				item.onClick.AddListener(() => SelectItem(component));
				item.gameObject.SetActive(true);

				m_Items.Add(item);
			}

			Show(closeOnOverlayClick, overlayColor);
		}

		private void SelectItem(UnityEngine.Object item)
		{
			Dismiss();

			OnSelectItem?.Invoke(item);
		}
	}
}
