/*
 * Asset holding an array of placeable object entries, each with a name, ID, hidden flag and
 * prefab. GetObject finds an entry by ID with a linear scan.
 */
using System;

using UnityEngine;

namespace Evtenix.QuibleSphere
{
	[CreateAssetMenu(fileName = "ObjectList", menuName = "Quible Sphere 2/Object List")]
	public class ObjectList : ScriptableObject
	{
		public ObjectData[] Objects
		{
			get => m_Objects;
			set => m_Objects = value;
		}
		
		[SerializeField] private ObjectData[] m_Objects = new ObjectData[0];

		public ObjectData GetObject(string id)
		{
			for (int i = 0; i < m_Objects.Length; i++)
			{
				if (m_Objects[i].ID.Equals(id))
				{
					return m_Objects[i];
				}
			}

			// Null when no ID matches, including on an empty array. With duplicate IDs the
			// earliest entry is returned.
			return null;
		}
	}

	[Serializable]
	public class ObjectData
	{
		[SerializeField] private string m_ObjectName = string.Empty;
		[SerializeField] private string m_ID = string.Empty;

		[SerializeField] private bool m_Hidden;
		
		[SerializeField] private GameObject m_Prefab;

		public string ObjectName => m_ObjectName;

		public string ID => m_ID;

		public bool Hidden => m_Hidden;

		public GameObject Prefab => m_Prefab;
	}
}
