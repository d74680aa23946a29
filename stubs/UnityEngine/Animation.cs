// Stand-in for the Unity engine's legacy Animation component: named states that play over game time (nothing moves).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum PlayMode {
        StopSameLayer = 0,
        StopAll = 4
    }

    public enum QueueMode {
        CompleteOthers = 0,
        PlayNow = 2
    }

    public enum WrapMode {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public class AnimationClip : Object {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public class AnimationState {
        bool m_Playing;
        // The state's time when it was last started or set, and the game time of that moment.
        float m_Time;
        float m_StartTime;

        internal AnimationState(string name, AnimationClip clip) {
            this.name = name;
            this.clip = clip;
            speed = 1f;
            wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
        }

        public string name { get; private set; }
        public AnimationClip clip { get; private set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public int layer { get; set; }
        public float speed { get; set; }

        /// The transforms this state animates; none added means the whole hierarchy.
        public readonly System.Collections.Generic.List<Transform> MixingTransforms = new System.Collections.Generic.List<Transform>();

        public void AddMixingTransform(Transform mix, bool recursive = true) {
            MixingTransforms.Add(mix);
        }
        public WrapMode wrapMode { get; set; }

        /// The clip's length; a state without a clip has length 0.
        public float length {
            get { return clip != null ? clip.length : 0f; }
        }

        public float time {
            get { return m_Playing ? m_Time + (Time.time - m_StartTime) * speed : m_Time; }
            set {
                m_Time = value;
                m_StartTime = Time.time;
            }
        }

        public float normalizedTime {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        internal void Start() {
            if (m_Playing) {
                // A running state continues; a finished one starts over.
                m_Time = IsPlaying ? time : (speed < 0f ? length : 0f);
            }
            m_StartTime = Time.time;
            m_Playing = true;
            enabled = true;
            weight = 1f;
        }

        internal void Stop() {
            m_Playing = false;
            enabled = false;
            m_Time = 0f;
        }

        /// Playing until stopped, or, unless looping, until its time leaves 0..length (so a state
        /// without a clip plays only in the frame it was started).
        internal bool IsPlaying {
            get {
                if (!m_Playing || !enabled) {
                    return false;
                }
                if (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever) {
                    return true;
                }
                float t = time;
                return t >= 0f && t <= length;
            }
        }
    }

    public class Animation : Behaviour {
        readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
        readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        readonly List<string> m_Queue = new List<string>();

        public AnimationClip clip { get; set; }

        /// Adds a clip under a name (the host builds animated objects with this).
        public void AddClip(AnimationClip clip, string newName) {
            m_Clips[newName] = clip;
            m_States.Remove(newName);
            if (this.clip == null) {
                this.clip = clip;
            }
        }

        /// The state of the named clip; the stand-in makes one on first use, since scenes hold no clip data.
        public AnimationState this[string name] {
            get {
                AnimationState state;
                if (!m_States.TryGetValue(name, out state)) {
                    AnimationClip c;
                    m_Clips.TryGetValue(name, out c);
                    state = new AnimationState(name, c);
                    m_States[name] = state;
                }
                return state;
            }
        }

        string DefaultName {
            get {
                if (clip != null) {
                    foreach (KeyValuePair<string, AnimationClip> pair in m_Clips) {
                        if (pair.Value == clip) {
                            return pair.Key;
                        }
                    }
                    return clip.name;
                }
                return "";
            }
        }

        public bool isPlaying {
            get {
                UpdateQueue();
                foreach (AnimationState state in m_States.Values) {
                    if (state.IsPlaying) {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsPlaying(string name) {
            UpdateQueue();
            AnimationState state;
            return m_States.TryGetValue(name, out state) && state.IsPlaying;
        }

        public bool Play() {
            return Play(DefaultName, PlayMode.StopSameLayer);
        }

        public bool Play(string animation) {
            return Play(animation, PlayMode.StopSameLayer);
        }

        public bool Play(string animation, PlayMode mode) {
            AnimationState state = this[animation];
            foreach (AnimationState other in m_States.Values) {
                if (other != state && (mode == PlayMode.StopAll || other.layer == state.layer)) {
                    other.Stop();
                }
            }
            state.Start();
            return true;
        }

        /// Plays the clip at the given weight, leaving the others playing; the fade is immediate.
        public void Blend(string animation, float targetWeight, float fadeLength) {
            AnimationState state = this[animation];
            if (!state.IsPlaying) {
                state.Start();
            }
            state.weight = targetWeight;
        }

        public void CrossFade(string animation, float fadeLength, PlayMode mode) {
            Play(animation, mode);
        }

        /// Plays the clip once the others have finished; the returned state stands for the queued play.
        public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode) {
            if (queue == QueueMode.PlayNow || !isPlaying) {
                Play(animation, mode);
            } else {
                m_Queue.Add(animation);
            }
            return this[animation];
        }

        void UpdateQueue() {
            while (m_Queue.Count > 0) {
                foreach (AnimationState state in m_States.Values) {
                    if (state.IsPlaying) {
                        return;
                    }
                }
                string next = m_Queue[0];
                m_Queue.RemoveAt(0);
                Play(next, PlayMode.StopAll);
            }
        }

        public void Rewind(string name) {
            this[name].time = 0f;
        }

        public void Stop() {
            m_Queue.Clear();
            foreach (AnimationState state in m_States.Values) {
                state.Stop();
            }
        }

        public void Stop(string name) {
            AnimationState state;
            if (m_States.TryGetValue(name, out state)) {
                state.Stop();
            }
        }
    }
}
