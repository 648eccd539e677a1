// Stand-in for BestHTTP's BestHTTP.HTTPUpdateDelegator (BestHTTP plugin): in the plugin a MonoBehaviour that pumps
// finished requests' callbacks on Unity's main thread; here UnityEngine.EngineLoop does that, so there is nothing to make.
namespace BestHTTP
{
    public static class HTTPUpdateDelegator
    {
        public static void CheckInstance()
        {
        }
    }
}
