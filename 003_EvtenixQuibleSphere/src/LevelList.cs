using System;
using System.Collections.Generic;

using UnityEngine;

namespace Evtenix.QuibleSphere
{
	/// <summary>
	///     ScriptableObject for containing a list of all levels to be played.
	/// </summary>
	[CreateAssetMenu(fileName = "LevelList", menuName = "Quible Sphere 2/Level List")]
	public class LevelList : ScriptableObject
	{
		[Serializable]
		public class LevelItem
		{
			/// <summary>
			///     Gets the name of the current level. The name of a level is simply the file name. The name of a level is used to
			///     reference it rather than using index. This makes sure that each level is unique.
			/// </summary>
			public string LevelName => m_LevelName;

			/// <summary>
			///     Gets the identifier of this level.
			/// </summary>
			public string LevelIdentifier => m_LevelIdentifier;

			/// <summary>
			///     Gets the TextAsset that contains all the level information.
			/// </summary>
			public TextAsset LevelFile => m_LevelFile;

			/// <summary>
			/// Defaults to empty strings so lookups by identifier never compare against null on
			/// inspector-created items.
			/// </summary>
			[SerializeField] private string m_LevelName = string.Empty;
			[SerializeField] private string m_LevelIdentifier = string.Empty;

			[SerializeField] private TextAsset m_LevelFile;

			/// <summary>
			/// Parameterless constructor kept for Unity serialization alongside the named one.
			/// </summary>
			public LevelItem() {}
			
			public LevelItem(string levelName, string levelIdentifier)
			{
				m_LevelName = levelName;
				m_LevelIdentifier = levelIdentifier;
			}
		}

		/// <summary>
		///     Gets or sets the internal list of levels.
		/// </summary>
		public List<LevelItem> Levels
		{
			get => m_Levels;
			set => m_Levels = value;
		}

		/// <summary>
		///     Gets a <see cref="LevelItem"/> with the desired <paramref name="identifier"/>.
		/// </summary>
		/// <param name="identifier">The identifier of the level.</param>
		public LevelItem GetLevel(string identifier)
		{
			// Returns the first match, so duplicate identifiers hide every later entry; null when
			// none match.
			for (int i = 0; i < m_Levels.Count; i++)
			{
				if (m_Levels[i].LevelIdentifier == identifier)
				{
					return m_Levels[i];
				}
			}

			return null;
		}
		
		/// <summary>
		///     Gets a <see cref="LevelItem"/> with the desired <paramref name="index"/>.
		/// </summary>
		/// <param name="index">The index of the level.</param>
		public LevelItem GetLevel(int index)
		{
			// Out-of-range indices, including any index into an empty list, return null instead of
			// throwing.
			if (index < 0 || index > m_Levels.Count - 1)
			{
				return null;
			}

			return m_Levels[index];
		}
		
		/// <summary>
		///     Gets the index of a <see cref="LevelItem"/> with the <paramref name="identifier"/>.
		/// </summary>
		/// <param name="identifier">The identifier of the level.</param>
		public int GetLevelIndex(string identifier)
		{
			for (int i = 0; i < m_Levels.Count; i++)
			{
				// Calls Equals on the stored identifier, so a null identifier on an item throws;
				// -1 is returned when none match.
				if (m_Levels[i].LevelIdentifier.Equals(identifier))
				{
					return i;
				}
			}

			return -1;
		}

		[SerializeField] private List<LevelItem> m_Levels = new List<LevelItem>();
	}
}
