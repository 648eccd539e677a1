// Stand-in for UnityEngine.ParticleSystem (Unity engine): there is no renderer, so playing or stopping particles shows nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public void Play() { }
        public void Play(bool withChildren) { }
        public void Stop() { }
    }
}
