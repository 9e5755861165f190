using System.Collections.Generic;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
	/// <summary>
	///     Contains settings for how challenges should be handled.
	/// </summary>
	[CreateAssetMenu(fileName = "ChallengeSettings", menuName = "Quible Sphere 2/Challenge Settings")]
	public class ChallengeSettings : ScriptableObject
	{
		/// <summary>
		///     Gets if a challenge is currently active.
		/// </summary>
		public bool DoingChallenge =>
			CurrentChallengeIndex != -1;
		
		/// <summary>
		///     Gets or sets what challenge is currently being played.
		/// </summary>
		public int CurrentChallengeIndex
		{
			get => m_CurrentChallengeIndex;
			set => m_CurrentChallengeIndex = value;
		}
		
		/// <summary>
		/// -1 marks no active challenge; LevelSettings.Reset writes it when a challenge is not
		/// kept.
		/// </summary>
		[SerializeField] private int m_CurrentChallengeIndex;
		
		/// <summary>
		///     Gets the current challenge that's being played. If index is less than 0, a default challenge is returned.
		/// </summary>
		public GameChallenge CurrentChallenge
		{
			get
			{
				// Any negative index yields an empty default challenge; an index at or past the
				// list count still throws.
				if (m_CurrentChallengeIndex < 0)
				{
					return default(GameChallenge);
				}

				return m_Challenges[m_CurrentChallengeIndex];
			}
		}

		/// <summary>
		///     The list of all challenges.
		/// </summary>
		public List<GameChallenge> Challenges
		{
			get => m_Challenges;
			set => m_Challenges = value;
		}
		
		[SerializeField] private List<GameChallenge> m_Challenges = new List<GameChallenge>();
	}
}
