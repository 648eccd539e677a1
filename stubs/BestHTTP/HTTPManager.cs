// Stand-in for BestHTTP's BestHTTP.HTTPManager (BestHTTP plugin): sends each request with System.Net.Http.HttpClient
// (BestHTTP.Extensions.HttpClientBridge) and hands the callback to the game's main thread (UnityEngine.EngineLoop.Post).
using BestHTTP.Extensions;

namespace BestHTTP
{
    public static class HTTPManager
    {
        public static bool KeepAliveDefaultValue { get; set; }

        static HTTPManager()
        {
            KeepAliveDefaultValue = true;
        }

        public static HTTPRequest SendRequest(HTTPRequest request)
        {
            request.State = HTTPRequestStates.Queued;
            HttpClientBridge.Send(request, () => UnityEngine.EngineLoop.Post(() =>
            {
                if (request.Callback != null)
                    request.Callback(request, request.Response);
            }));
            return request;
        }
    }
}
