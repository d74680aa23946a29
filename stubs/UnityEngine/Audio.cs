// Stand-in for the Unity engine's audio types: AudioSource (play state over game time, no sound), AudioClip, AudioListener, AudioRolloffMode.
namespace UnityEngine {
    public enum AudioRolloffMode {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public class AudioClip : Object {
        float m_Length;

        public float length {
            get { return m_Length; }
        }

        /// A silent clip of the given length in samples at the given frequency.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream) {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f;
            return clip;
        }
    }

    public class AudioListener : Behaviour {
    }

    public class AudioSource : Behaviour {
        bool m_Playing;
        // Game time when playback last started, and the clip position it started from.
        float m_StartTime;
        float m_Offset;

        public AudioClip clip { get; set; }
        public float volume { get; set; }
        public float pitch { get; set; }
        public bool loop { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; }
        public float maxDistance { get; set; }

        public AudioSource() {
            volume = 1f;
            pitch = 1f;
            minDistance = 1f;
            maxDistance = 500f;
        }

        float Elapsed {
            get { return m_Offset + (Time.time - m_StartTime) * (pitch != 0f ? System.Math.Abs(pitch) : 1f); }
        }

        /// Playing from Play until Stop, or until a non-looping clip's end is reached in game time.
        public bool isPlaying {
            get { return m_Playing && clip != null && (loop || Elapsed < clip.length); }
        }

        /// The playback position in seconds; set before Play to start from there.
        public float time {
            get {
                if (!m_Playing || clip == null) {
                    return m_Offset;
                }
                float t = Elapsed;
                if (loop && clip.length > 0f) {
                    t %= clip.length;
                }
                return System.Math.Min(t, clip.length);
            }
            set {
                m_Offset = value;
                m_StartTime = Time.time;
            }
        }

        public void Play() {
            if (clip == null) {
                return;
            }
            if (m_Playing) {
                m_Offset = 0f;
            }
            m_StartTime = Time.time;
            m_Playing = true;
        }

        public void Stop() {
            m_Playing = false;
            m_Offset = 0f;
        }
    }
}
