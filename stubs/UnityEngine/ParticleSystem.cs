// Stand-in for UnityEngine.ParticleSystem (Unity engine): no particles are drawn; it keeps its playing state and duration.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float m_Start = float.NegativeInfinity;
        bool m_Playing, m_Paused;
        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public float startDelay { get; set; }
        public int particleCount => 0;
        public bool isPlaying => m_Playing && !m_Paused && (loop || Time.time - m_Start < startDelay + duration);
        public bool isStopped => !m_Playing;
        public bool isPaused => m_Paused;
        public bool IsAlive() => isPlaying;

        ParticleSystem[] All(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in All(withChildren)) { if (!p.m_Paused) p.m_Start = Time.time; p.m_Playing = true; p.m_Paused = false; } }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { foreach (var p in All(withChildren)) { p.m_Playing = false; p.m_Paused = false; } }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var p in All(withChildren)) if (p.m_Playing) p.m_Paused = true; }
        public void Clear() { }
        public void Emit(int count) { }
    }
}
