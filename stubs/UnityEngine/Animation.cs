// Stand-in for UnityEngine.Animation and AnimationState (Unity engine): clips have no frames here, so a clip plays for its length (0 unless set).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public sealed class AnimationState
    {
        internal float m_Start = float.NegativeInfinity;
        public string name { get; internal set; }
        public float length { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; } = 1f;
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }
        public float time { get { return enabled ? (Time.time - m_Start) * speed : 0f; } set { m_Start = Time.time - (speed != 0 ? value / speed : 0f); } }
        public float normalizedTime { get { return length > 0 ? time / length : 1f; } set { time = value * length; } }
        internal bool Playing => enabled && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || time < length);
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public string clipName { get; set; } = "Default";

        // There are no clip assets: asking for a clip by name makes its state.
        public AnimationState this[string name]
        {
            get
            {
                if (!m_States.TryGetValue(name, out var s)) m_States[name] = s = new AnimationState { name = name, wrapMode = wrapMode };
                return s;
            }
        }
        public bool isPlaying { get { foreach (var s in m_States.Values) if (s.Playing) return true; return false; } }
        public bool IsPlaying(string name) => m_States.TryGetValue(name, out var s) && s.Playing;
        public bool Play() => Play(clipName);
        public bool Play(string animation)
        {
            foreach (var s in m_States.Values) s.enabled = false;
            var st = this[animation]; st.enabled = true; st.time = 0f;
            return true;
        }
        public bool Play(PlayMode mode) => Play();
        public bool Play(string animation, PlayMode mode) => Play(animation);
        public void CrossFade(string animation) => Play(animation);
        public void CrossFade(string animation, float fadeLength) => Play(animation);
        public void Stop() { foreach (var s in m_States.Values) s.enabled = false; }
        public void Stop(string name) { if (m_States.TryGetValue(name, out var s)) s.enabled = false; }
        public void Rewind() { foreach (var s in m_States.Values) s.time = 0f; }
        public void Rewind(string name) { if (m_States.TryGetValue(name, out var s)) s.time = 0f; }
        public void Sample() { }
        public IEnumerator GetEnumerator() => new List<AnimationState>(m_States.Values).GetEnumerator();
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
}
