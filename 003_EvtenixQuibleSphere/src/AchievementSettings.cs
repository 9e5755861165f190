/*
 * Holds a serialized list of achievement entries, each with an ID, name, description, secret flag
 * and locked and unlocked icons, and finds an entry by its ID. Code can read the entries but
 * cannot change them, because every field is private and serialized.
 */
using System;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
	internal class AchievementSettings : ScriptableObject
	{
        [Serializable]
        public struct AchievementEntry
        {
            public string AchievementID { get { return m_AchievementID; } }
            [SerializeField]
            private string m_AchievementID;

            public string Name { get { return m_Name; } }
            [SerializeField]
            private string m_Name;

            public string Description { get { return m_Description; } }
            [SerializeField]
            private string m_Description;

            public bool IsSecret { get { return m_IsSecret; } }
            [SerializeField]
            private bool m_IsSecret;

            public Sprite UnlockedIcon { get { return m_UnlockedIcon; } }
            [SerializeField]
            private Sprite m_UnlockedIcon;

            public Sprite LockedIcon { get { return m_LockedIcon; } }
            [SerializeField]
            private Sprite m_LockedIcon;
        }

        [SerializeField]
        private AchievementEntry[] m_Achievements = new AchievementEntry[0];
        public AchievementEntry[] Achievements => m_Achievements;

        /// <summary>
        /// Scans the array in order and returns the first entry whose ID equals the identifier, so
        /// with duplicate IDs the earlier entry wins. The comparison is ordinal and case-sensitive.
        /// With no match, including an empty array, it throws rather than returning a default
        /// entry.
        /// </summary>
        public AchievementEntry GetAchievementEntry(string identifier)
        {
            for (int i = 0; i < m_Achievements.Length; i++)
            {
                if (m_Achievements[i].AchievementID.Equals(identifier))
                {
                    return m_Achievements[i];
                }
            }

            throw new NullReferenceException("There's no achievement with the ID " + identifier);
        }
	}
}
