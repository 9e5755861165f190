using System;
using System.Collections.Generic;

using UnityEngine;

namespace Evtenix.QuibleSphere
{
	[Serializable]
	public class GameProgress
	{
		/// <summary>
		///     Contains progress for all levels.
		/// </summary>
		public Dictionary<string, LevelProgress> Progress => m_Progress;

		/// <summary>
		///     Contains progress for all challenges.
		/// </summary>
		public Dictionary<string, ChallengeProgress> Challenges => m_Challenges;

		/// <summary>
		///     Contains all unlocked achievements.
		/// </summary>
		public List<string> Achievements => m_Achievements;

		/// <summary>
		///     Contains information about overall stats.
		/// </summary>
		public Dictionary<string, int> Stats => m_Stats;

		/// <summary>
		///     Gets or sets the continue game info. If this is empty, it'll be ignored.
		/// </summary>
		public string Continue { get; set; }

		public ChallengeContinue ContinueChallenge { get; set; }

		/// <summary>
		/// These fields lack SerializeField and Unity does not serialize dictionaries, so
		/// persistence relies on another serializer.
		/// </summary>
		private Dictionary<string, LevelProgress> m_Progress = new Dictionary<string, LevelProgress>();
		private Dictionary<string, ChallengeProgress> m_Challenges = new Dictionary<string, ChallengeProgress>();
		private List<string> m_Achievements = new List<string>();
		private Dictionary<string, int> m_Stats = new Dictionary<string, int>();

		/// <summary>
		///     Adds an achievement to the current save data.
		/// </summary>
		/// <param name="id">The id of the achievement. It needs to be globally unique.</param>
		public void AddAchievement(string id)
		{
			// Duplicate ids are ignored, so calling this repeatedly for one achievement is
			// harmless.
			if (!m_Achievements.Contains(id))
			{
				m_Achievements.Add(id);
			}
		}

		/// <summary>
		///     Adds a stat to the save data.
		/// </summary>
		/// <param name="id">The id of the stat.</param>
		/// <param name="amount">The amount this stat will increase by.</param>
		public void AddStat(string id, int amount)
		{
			// A missing stat starts at the given amount, so the first add behaves like a set.
			if (!m_Stats.ContainsKey(id))
			{
				m_Stats.Add(id, amount);
				return;
			}

			// No overflow check; int addition wraps past int.MaxValue in an unchecked context.
			m_Stats[id] += amount;
		}

		/// <summary>
		///     Sets a the new stat of the current id.
		/// </summary>
		/// <param name="id">The id of the stat.</param>
		/// <param name="amount">The new value this stat will get set to.</param>
		public void SetStat(string id, int amount)
		{
			if (!m_Stats.ContainsKey(id))
			{
				m_Stats.Add(id, amount);
				return;
			}

			m_Stats[id] = amount;
		}

		/// <summary>
		///     Gets a stat with the id.
		/// </summary>
		/// <param name="id">The id of the stat.</param>
		public int GetStat(string id)
		{
			if (m_Stats.ContainsKey(id))
			{
				return m_Stats[id];
			}

			// An unknown id reads as 0, the same as a stat that was set to 0.
			return 0;
		}
		
		/// <summary>
		/// Where a saved challenge run goes on: its level, and the time and deaths so far.
		/// </summary>
		[Serializable]
		public struct ChallengeContinue
		{
			public ChallengeContinue(string challengeID, string levelIdentifier, float time, int deaths)
			{
				// Every field must be assigned before the properties can be used inside a struct
				// constructor.
				m_ChallengeID = null;
				m_LevelIdentifier = null;
				m_Time = 0;
				m_Deaths = 0;

				ChallengeID = challengeID;
				LevelIdentifier = levelIdentifier;
				Time = time;
				Deaths = deaths;
			}

			public string ChallengeID
			{
				get => m_ChallengeID;
				set => m_ChallengeID = value;
			}

			private string m_ChallengeID;

			public string LevelIdentifier
			{
				get => m_LevelIdentifier;
				set => m_LevelIdentifier = value;
			}

			private string m_LevelIdentifier;
		
			public float Time
			{
				get => m_Time;
				set => m_Time = value;
			}

			public int Deaths
			{
				get => m_Deaths;
				set => m_Deaths = value;
			}
			
			private float m_Time;
			private int m_Deaths;
		}
	}
}
