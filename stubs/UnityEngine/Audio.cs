// Stand-in for the engine's audio (the engine is not in the repository). Nothing is heard: a
// source keeps its clip, volume and play state, and advances its play time with the frames;
// mixers keep their exposed parameters.
using System.Collections.Generic;

namespace UnityEngine {

    public class AudioClip : Object {
        public float length = 1f;

        public static AudioClip Create(string name, float length) {
            return new AudioClip { name = name, length = length };
        }
    }

    public class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        private bool m_Playing;
        private bool m_Paused;

        public bool isPlaying { get { return m_Playing && !m_Paused; } }

        public void Play() {
            m_Playing = true;
            m_Paused = false;
        }

        public void Stop() {
            m_Playing = false;
            m_Paused = false;
        }

        public void Pause() { m_Paused = true; }

        public void UnPause() { m_Paused = false; }
    }
}

namespace UnityEngine.Audio {

    public class AudioMixer : Object {
        private readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) {
            m_Parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) {
            return m_Parameters.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object {
        public AudioMixer audioMixer;
    }
}
