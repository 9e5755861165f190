using System;

namespace Evtenix.QuibleSphere.Managers
{
    /// <summary>
    /// Achievements and stats, kept with the progress.
    /// </summary>
    public static class StatsManager
    {
        /// <summary>
        /// Raised the first time an achievement is unlocked, with its id.
        /// </summary>
        public static event Action<string> OnAchievementUnlocked;

        public static void UnlockAchievement(string achievementID)
        {
            if (ProgressManager.IsAchievementUnlocked(achievementID))
                return;

            ProgressManager.Progress.AddAchievement(achievementID);
            ProgressManager.Save();
            OnAchievementUnlocked?.Invoke(achievementID);
        }

        public static void AddStats(string statID, int amount)
        {
            ProgressManager.Progress.AddStat(statID, amount);
            ProgressManager.Save();
        }

        public static int GetInt(string statID)
        {
            return ProgressManager.Progress.GetStat(statID);
        }

        /// <summary>
        /// Stores the stats as they stand.
        /// </summary>
        public static void UpdateStats()
        {
            ProgressManager.Save();
        }
    }
}
