using System;

using UnityEngine;

namespace Evtenix.QuibleSphere
{
	/// <summary>
	/// A struct, so copies taken from the Challenges list or CurrentChallenge do not write back to
	/// the asset.
	/// </summary>
	[Serializable]
	public struct GameChallenge
	{
		public const int DIFFICULTY_EASY = 0;
		public const int DIFFICULTY_NORMAL = 1;
		public const int DIFFICULTY_HARD = 2;

		/// <summary>
		///     Gets the name of the challenge.
		/// </summary>
		public string ChallengeName => m_ChallengeName;

		/// <summary>
		///     Gets a unique identifier for the challenge.
		/// </summary>
		public string ID => m_ID;

		/// <summary>
		///     Gets a short description of the challenge.
		/// </summary>
		public string ShortDescription => m_ShortDescription;

		/// <summary>
		///     Gets a long description of the challenge.
		/// </summary>
		public string LongDescription => m_LongDescription;

		/// <summary>
		///     Gets the difficulty of the challenge. This can be anything.
		/// </summary>
		public int Difficulty => m_Difficulty;

		/// <summary>
		///     Gets if the game can be saved while doing the challenge.
		/// </summary>
		public bool CanSave => m_CanSave;

		/// <summary>
		///     Gets if the player can restart the current level while doing the challenge.
		/// </summary>
		public bool CanRestartLevels => m_CanRestartLevels;
		
		/// <summary>
		///     Gets if checkpoints are disabled while doing the challenge.
		/// </summary>
		public bool NoCheckpoints => m_NoCheckpoints;
		
		/// <summary>
		///     Gets if the end menu is skipped after the last level.
		/// </summary>
		public bool NoEndMenu => m_NoEndMenu;
		
		/// <summary>
		///     Gets if oldschool rules apply.
		/// </summary>
		public bool OldSchool => m_OldSchool;

		/// <summary>
		///     Gets the achievement that is unlocked by this challenge.
		/// </summary>
		public string UnlockAchievement => m_UnlockAchievement;

		/// <summary>
		///     Contains what levels are to be played.
		/// </summary>
		public string[] LevelsToPlay => m_LevelsToPlay;

		[SerializeField] private string m_ChallengeName;
		/// <summary>
		/// Should be unique across challenges, since saved progress dictionaries may be keyed by
		/// it.
		/// </summary>
		[SerializeField] private string m_ID;

		[Space]
		[SerializeField, Multiline] private string m_ShortDescription;
		[SerializeField, Multiline] private string m_LongDescription;

		[Space]
		[SerializeField] private int m_Difficulty;
		
		[Space]
		[SerializeField] private bool m_CanSave;
		[SerializeField] private bool m_CanRestartLevels;
		[SerializeField] private bool m_NoCheckpoints;
		[SerializeField] private bool m_NoEndMenu;
		[SerializeField] private bool m_OldSchool;

		[Space]
		[SerializeField] private string m_LeaderboardName;
		[SerializeField] private string m_UnlockAchievement;
		
		[Space]
		[SerializeField] private int m_LevelsType;
		/// <summary>
		/// The order of these strings is the order the levels are to be played.
		/// </summary>
		[SerializeField] private string[] m_LevelsToPlay;
	}
}
