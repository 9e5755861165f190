using System;
using UnityEngine;
using UnityEngine.UI;

namespace Evtenix.QuibleSphere.LevelEditor
{
	/// <summary>
	/// The build mode's list of placeable objects: one item button per object that is not hidden.
	/// </summary>
	internal class LevelEditorItemBox : MonoBehaviour
	{
		/// <summary>
		/// An inactive item with a Button on the same object; each entry gets a copy beside it.
		/// </summary>
		[SerializeField]
		private LevelEditorItemButton m_ItemTemplate = null;
		[SerializeField]
		private Camera m_PreviewCamera = null;
		[SerializeField]
		private Vector3 m_PreviewAngle = new Vector3(30, 45, 0);
		[SerializeField]
		private int m_PreviewLayer = 31;

		/// <summary>
		/// A click hands back the object's index in the list, hidden objects counted.
		/// </summary>
		public void Init(ObjectList objectList, Action<int> onClickItem)
		{
			m_ItemTemplate.gameObject.SetActive(false);

			for (int i = 0; i < objectList.Objects.Length; i++)
			{
				if (objectList.Objects[i].Hidden)
				{
					continue;
				}

				int index = i;
				LevelEditorItemButton item = Instantiate(m_ItemTemplate, m_ItemTemplate.transform.parent);

				item.gameObject.SetActive(true);
				item.Init(objectList.Objects[i], m_PreviewCamera, Quaternion.Euler(m_PreviewAngle), m_PreviewLayer);
				item.GetComponent<Button>().onClick.AddListener(() => onClickItem(index));
			}
		}
	}
}
