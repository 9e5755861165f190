using System;

using UnityEngine;

namespace Evtenix.QuibleSphere
{
	[Serializable]
	public struct LevelProgress
	{
		/// <summary>
		///     Gets or sets if the level is unlocked.
		/// </summary>
		public bool Unlocked { get; set; }

		/// <summary>
		///     Gets or sets if the current level has been finished.
		/// </summary>
		public bool Finished { get; set; }

		/// <summary>
		///     Gets or sets the time this level was finished at. 0 will count as not being finished.
		/// </summary>
		public float BestTime { get; set; }

		/// <summary>
		/// Each goal flag is set independently, matching the three bools reported when a level
		/// finishes.
		/// </summary>
		public bool GoalPoints { get; set; }
		public bool GoalTime { get; set; }
		public bool GoalDeaths { get; set; }

		/// <summary>
		/// Finished and all three goals always start false; only unlock state and best time come
		/// from the caller.
		/// </summary>
		public LevelProgress(bool unlocked, float bestTime)
		{
			Unlocked = unlocked;
			BestTime = bestTime;
			
			Finished = false;
			
			GoalPoints = false;
			GoalTime = false;
			GoalDeaths = false;
		}

		public override string ToString()
		{
			return $"(Unlocked: {Unlocked}, time: {BestTime}, goal points: {GoalPoints}, goal time: {GoalTime}, goal deaths: {GoalDeaths})";
		}
	}
}
