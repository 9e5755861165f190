/*
 * Keeps one GameProgress in memory, read lazily from a JSON file in the persistent data folder
 * with Newtonsoft.Json, and writes the whole object back, indented, after each change. Every
 * member except ResetProgress goes through the Progress property, so the first call of any of them
 * triggers the load. Lookups of levels and challenges with no entry return fresh defaults without
 * storing them; the Update and Set methods store and save. StatsManager uses the same object and
 * the same Save.
 */
using System.IO;

using Newtonsoft.Json;

using UnityEngine;

namespace Evtenix.QuibleSphere.Managers
{
    /// <summary>
    /// The player's progress: levels, challenges, continue points, achievements and stats, kept in
    /// one GameProgress and saved to a file after every change.
    /// </summary>
    public static class ProgressManager
    {
        private const string PROGRESS_FILE = "progress.json";

        /// <summary>
        /// Null until the first successful load or a reset; a failed load leaves it null, so the
        /// next access reads the file again.
        /// </summary>
        private static GameProgress m_Progress;

        private static string FilePath => Path.Combine(Application.persistentDataPath, PROGRESS_FILE);

        /// <summary>
        /// The progress, read from its file on first use. A file that can't be read as progress
        /// throws IOException until ResetProgress replaces it.
        /// </summary>
        internal static GameProgress Progress
        {
            get
            {
                if (m_Progress == null)
                    m_Progress = Load();

                return m_Progress;
            }
        }

        private static GameProgress Load()
        {
            // With no file yet, fresh progress is returned; nothing is written until something
            // saves.
            if (!File.Exists(FilePath))
                return new GameProgress();

            try
            {
                GameProgress progress = JsonConvert.DeserializeObject<GameProgress>(File.ReadAllText(FilePath));

                // Newtonsoft gives null for text such as an empty file or the word null; this
                // turns that into an IOException like corrupt JSON, so callers never receive null
                // progress.
                if (progress == null)
                    throw new IOException("The save file is empty.");

                return progress;
            }
            catch (JsonException e)
            {
                // Other failures, such as an error reading the file, pass through unwrapped.
                throw new IOException("The save file is corrupt.", e);
            }
        }

        internal static void Save()
        {
            // Overwrites the whole file each time. Because it reads Progress, a Save before any
            // read first loads the file, and throws the same IOException if that file is
            // unreadable.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Progress, Formatting.Indented));
        }

        public static void ResetProgress()
        {
            // The field is set before Save so that Save's Progress getter does not try to load the
            // unreadable file again.
            m_Progress = new GameProgress();
            Save();
        }

        /// <summary>
        /// True when every level of the game's level list is unlocked.
        /// </summary>
        public static bool AllLevelsUnlocked()
        {
            // Only the first LevelList found in memory is checked, since the loop returns on its
            // first pass; no list at all, or a list with no levels, gives false.
            GameProgress progress = Progress;

            foreach (LevelList list in Resources.FindObjectsOfTypeAll<LevelList>())
            {
                if (list.Levels.Count == 0)
                    return false;

                foreach (LevelList.LevelItem level in list.Levels)
                {
                    if (!progress.Progress.TryGetValue(level.LevelIdentifier, out LevelProgress levelProgress) || !levelProgress.Unlocked)
                        return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// A level never played is locked, with a best time of -1.
        /// </summary>
        public static LevelProgress GetLevelProgress(string levelIdentifier)
        {
            if (Progress.Progress.TryGetValue(levelIdentifier, out LevelProgress progress))
                return progress;

            // The default is made anew on each call and is not stored.
            return new LevelProgress(false, -1);
        }

        public static void UpdateLevelProgress(string levelIdentifier, LevelProgress progress)
        {
            Progress.Progress[levelIdentifier] = progress;
            Save();
        }

        public static void SetUnlocked(string levelIdentifier, bool unlocked)
        {
            // Starts from the stored entry or the locked default and stores the result either way,
            // so unlocking a level with no entry adds one with best time -1.
            LevelProgress progress = GetLevelProgress(levelIdentifier);
            progress.Unlocked = unlocked;
            UpdateLevelProgress(levelIdentifier, progress);
        }

        public static string GetContinue()
        {
            return Progress.Continue;
        }

        public static void SetContinue(string levelIdentifier)
        {
            Progress.Continue = levelIdentifier;
            Save();
        }

        public static GameProgress.ChallengeContinue GetChallengeContinue()
        {
            return Progress.ContinueChallenge;
        }

        public static void SetChallengeContinue(GameChallenge challenge, string levelIdentifier, float time, int deaths)
        {
            // Replaces any earlier challenge continue point; a null challenge throws before
            // anything is stored.
            Progress.ContinueChallenge = new GameProgress.ChallengeContinue(challenge.ID, levelIdentifier, time, deaths);
            Save();
        }

        public static ChallengeProgress GetChallengeProgress(string challengeID)
        {
            if (Progress.Challenges.TryGetValue(challengeID, out ChallengeProgress progress))
                return progress;

            // Like the level default, this one is made per call and not stored.
            return new ChallengeProgress(false, -1, 0);
        }

        public static void UpdateChallengeProgress(string challengeID, ChallengeProgress progress)
        {
            // The indexer adds a new entry or replaces the old one under the same id.
            Progress.Challenges[challengeID] = progress;
            Save();
        }

        public static bool IsAchievementUnlocked(string achievementID)
        {
            // StatsManager.UnlockAchievement checks this before adding, so through that path an id
            // is stored at most once.
            return Progress.Achievements.Contains(achievementID);
        }
    }
}
