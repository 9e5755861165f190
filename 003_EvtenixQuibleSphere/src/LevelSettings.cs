using UnityEngine;

namespace Evtenix.QuibleSphere
{
	[CreateAssetMenu(fileName = "LevelSettings", menuName = "Settings/Level Settings")]
	internal class LevelSettings : ScriptableObject
	{
		/// <summary>
		///     Gets or sets if the current level is custom or not. The game will treat custom levels differently.
		/// </summary>
		public bool CustomLevel { get; set; }

		/// <summary>
		///     Gets or sets if the current level has been played. This is used to track if a level has been played or not.
		/// </summary>
		public bool PlayedLevel { get; set; }

		/// <summary>
		///     Gets or sets what level should be loaded.
		/// </summary>
		public int LevelToLoad
		{
			get => m_LevelToLoad;
			set => m_LevelToLoad = value;
		}

		/// <summary>
		///     Gets or sets what build level should be loaded. This is the custom one.
		/// </summary>
		public string CustomLevelToLoad
		{
			get => m_CustomLevelToLoad;
			set => m_CustomLevelToLoad = value;
		}

		public string CustomLevelAuthor
		{
			get => m_CustomLevelAuthor;
			set => m_CustomLevelAuthor = value;
		}
		
		public ulong CustomLevelID
		{
			get => m_CustomLevelID;
			set => m_CustomLevelID = value;
		}
		
		/// <summary>
		///     Contains information about the current challenge.
		/// </summary>
		public ChallengeSettings ChallengeSettings => m_ChallengeSettings;

		/// <summary>
		///     Resets the level settings.
		/// </summary>
		/// <param name="keepChallenge">
		///     If true, the current challenge will be kept. It's used for current challenges.
		/// </param>
		public void Reset(bool keepChallenge = false)
		{
			// These values live on a ScriptableObject, so they persist across scene loads until
			// reset.
			CustomLevel = false;
			PlayedLevel = false;
			LevelToLoad = 0;
			CustomLevelToLoad = "";
			CustomLevelAuthor = "";
			CustomLevelID = 0;

			// Keeping the challenge index lets a challenge continue through its level sequence
			// across resets.
			if (!keepChallenge)
			{
				// Setting -1 makes DoingChallenge false and CurrentChallenge return the default
				// challenge.
				ChallengeSettings.CurrentChallengeIndex = -1;
			}
		}

		[SerializeField] private int m_LevelToLoad;
		[SerializeField] private string m_CustomLevelToLoad = "";
		[SerializeField] private string m_CustomLevelAuthor = "";
		/// <summary>
		/// 0 is the reset value and stands for no custom level id.
		/// </summary>
		[SerializeField] private ulong m_CustomLevelID = 0;

		[SerializeField] private ChallengeSettings m_ChallengeSettings;
	}
}
