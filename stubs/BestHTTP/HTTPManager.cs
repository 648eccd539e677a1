// Stand-in for BestHTTP's BestHTTP.HTTPManager (BestHTTP plugin): sends each request with System.Net.Http.HttpClient
// (BestHTTP.Extensions.HttpClientBridge) and hands the callback to the game's main thread (UnityEngine.EngineLoop.Post).
using BestHTTP.Extensions;

namespace BestHTTP
{
    public static class HTTPManager
    {
        static int s_inFlight;

        public static bool KeepAliveDefaultValue { get; set; }

        /// <summary>Requests sent whose answer (or failure) has not come yet; a host may wait for 0 between frames.</summary>
        public static int RequestsInFlight
        {
            get { return System.Threading.Volatile.Read(ref s_inFlight); }
        }

        static HTTPManager()
        {
            KeepAliveDefaultValue = true;
        }

        public static HTTPRequest SendRequest(HTTPRequest request)
        {
            request.State = HTTPRequestStates.Queued;
            System.Threading.Interlocked.Increment(ref s_inFlight);
            HttpClientBridge.Send(request, () =>
            {
                UnityEngine.EngineLoop.Post(() =>
                {
                    if (request.Callback != null)
                        request.Callback(request, request.Response);
                });
                System.Threading.Interlocked.Decrement(ref s_inFlight);
            });
            return request;
        }
    }
}
