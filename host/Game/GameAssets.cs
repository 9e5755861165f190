/*
 * Lazily builds and caches the game's shared settings objects. Levels, challenges, achievements
 * and input data are read from named JSON files through Text and Asset, while LevelSettings, the
 * gamepad template and the audio mixer are made empty in code. Each property builds its object on
 * first access and returns the same instance afterwards, and nothing here clears the caches.
 */
using System.IO;
using Evtenix.QuibleSphere;
using Rewired.Data.Mapping;
using UnityEngine;
using UnityEngine.Audio;
using static Host.Game.Wiring;

namespace Host.Game {

    /// <summary>
    /// The game's assets, read from the data that ships with it (003_EvtenixQuibleSphere/Data) as
    /// the engine loads assets: once, kept for the whole run.
    /// </summary>
    internal static class GameAssets {

        private static LevelList s_LevelList;
        private static LevelSettings s_LevelSettings;
        private static ChallengeSettings s_ChallengeSettings;
        private static AchievementSettings s_AchievementSettings;
        private static TextAsset s_InputData;
        private static HardwareJoystickMap s_GamepadTemplate;
        private static AudioMixer s_Mixer;
        private static AudioMixerGroup s_Master, s_Music, s_Effects;

        public static TextAsset InputData { get { return s_InputData ?? (s_InputData = Text("InputData.json")); } }

        /// <summary>The campaign: each level's file is Levels/&lt;identifier&gt;.json.</summary>
        public static LevelList LevelList {
            get {
                if(s_LevelList != null) return s_LevelList;
                // The list is cached before the level files are attached; each item then gets the
                // text of Levels/<identifier>.json under m_LevelFile, so an identifier level1
                // gives Levels/level1.json where paths use forward slashes.
                s_LevelList = Asset<LevelList>("LevelList.json");
                foreach(LevelList.LevelItem item in s_LevelList.Levels) {
                    Set(item, "m_LevelFile", Text(Path.Combine("Levels", item.LevelIdentifier + ".json")));
                }
                return s_LevelList;
            }
        }

        public static ChallengeSettings ChallengeSettings {
            get { return s_ChallengeSettings ?? (s_ChallengeSettings = Asset<ChallengeSettings>("Challenges.json")); }
        }

        public static LevelSettings LevelSettings {
            get {
                if(s_LevelSettings != null) return s_LevelSettings;
                // Not read from data: an empty instance whose challenge settings are set from the
                // ChallengeSettings property, so both hand out the same ChallengeSettings object.
                s_LevelSettings = ScriptableObject.CreateInstance<LevelSettings>();
                s_LevelSettings.name = "LevelSettings";
                Set(s_LevelSettings, "m_ChallengeSettings", ChallengeSettings);
                return s_LevelSettings;
            }
        }

        public static AchievementSettings AchievementSettings {
            get { return s_AchievementSettings ?? (s_AchievementSettings = Asset<AchievementSettings>("Achievements.json")); }
        }

        /// <summary>
        /// The gamepad the glyph designs are drawn for: controllers the input library knows no map
        /// of (their type GUID is empty).
        /// </summary>
        public static HardwareJoystickMap GamepadTemplate {
            get {
                // Made empty in code, with no data file behind it.
                if(s_GamepadTemplate == null) s_GamepadTemplate = ScriptableObject.CreateInstance<HardwareJoystickMap>();
                return s_GamepadTemplate;
            }
        }

        /// <summary>
        /// Each mix property calls Mixer first, so the groups exist whichever of the three is read
        /// first.
        /// </summary>
        public static AudioMixerGroup MasterMix { get { Mixer(); return s_Master; } }
        public static AudioMixerGroup MusicMix { get { Mixer(); return s_Music; } }
        public static AudioMixerGroup EffectsMix { get { Mixer(); return s_Effects; } }

        private static void Mixer() {
            // One check guards all four objects, as they are always made together; the three
            // groups each name the same mixer and none is nested under another.
            if(s_Mixer != null) return;
            s_Mixer = new AudioMixer { name = "Mixer" };
            s_Master = new AudioMixerGroup { name = "Master", audioMixer = s_Mixer };
            s_Music = new AudioMixerGroup { name = "Music", audioMixer = s_Mixer };
            s_Effects = new AudioMixerGroup { name = "Effects", audioMixer = s_Mixer };
        }
    }
}
