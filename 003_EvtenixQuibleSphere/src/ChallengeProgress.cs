/*
 * Serializable record of one challenge run's outcome: whether it was finished, the best time and
 * the death count.
 */
using System;

using UnityEngine;

namespace Evtenix.QuibleSphere
{
	[Serializable]
	public struct ChallengeProgress
	{
		public bool Finished { get; set; }

		public float BestTime { get; set; }

		public int Deaths { get; set; }

		public ChallengeProgress(bool finished, float bestTime, int deaths)
		{
			Finished = finished;
			BestTime = bestTime;
			Deaths = deaths;
		}

		public override string ToString()
		{
			// Formats all three values on one line, e.g. "Finished: True | Best time: 12.5 |
			// Deaths: 3".
			return $"Challenge progress (Finished: {Finished} | Best time: {BestTime} | Deaths: {Deaths})";
		}
	}
}
