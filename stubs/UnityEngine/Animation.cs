// Stand-in for UnityEngine.Animation and AnimationState (Unity engine): clips have no frames here, so a clip plays for its length (0 unless set).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationState
    {
        internal float m_Start;
        internal bool m_Playing;
        public string name { get; internal set; }
        public float length { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get { return m_Playing ? (Time.time - m_Start) * speed : 0f; } set { m_Start = Time.time - (speed != 0 ? value / speed : 0f); } }
        internal bool Playing => m_Playing && time < length;
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();

        // There are no clip assets: asking for a clip by name makes its state.
        public AnimationState this[string name]
        {
            get
            {
                if (!m_States.TryGetValue(name, out var s)) m_States[name] = s = new AnimationState { name = name };
                return s;
            }
        }
        public bool isPlaying { get { foreach (var s in m_States.Values) if (s.Playing) return true; return false; } }
        public bool Play() => Play("Default");
        public bool Play(string animation)
        {
            Stop();
            var st = this[animation]; st.m_Playing = true; st.time = 0f;
            return true;
        }
        public void Stop() { foreach (var s in m_States.Values) s.m_Playing = false; }
        public void Rewind() { foreach (var s in m_States.Values) s.time = 0f; }
        public void Sample() { }
    }
}
