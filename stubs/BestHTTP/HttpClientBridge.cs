// Stand-in for BestHTTP's BestHTTP.Extensions namespace (BestHTTP plugin): here it holds the bridge that carries an
// HTTPRequest over System.Net.Http.HttpClient and fills in its HTTPResponse and end state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace BestHTTP.Extensions
{
    public static class HttpClientBridge
    {
        static readonly HttpClient s_client = new HttpClient(new SocketsHttpHandler { ConnectTimeout = TimeSpan.FromSeconds(20) })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        public static void Send(HTTPRequest request, Action onDone)
        {
            Task.Run(async () =>
            {
                request.State = HTTPRequestStates.Processing;
                request.Cancel.CancelAfter(request.Timeout);
                try
                {
                    var message = new HttpRequestMessage(new HttpMethod(request.MethodType.ToString().ToUpperInvariant()), request.Uri);
                    if (request.RawData != null)
                        message.Content = new ByteArrayContent(request.RawData);
                    foreach (var header in request.Headers)
                    {
                        // A Content-Type header is set only on a body and only from its first
                        // value, so it is dropped from a request without RawData, unlike BestHTTP,
                        // which writes every header added to the request.
                        if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            if (message.Content != null)
                                message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value[0]);
                        }
                        else
                            message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    if (!request.IsKeepAlive)
                        message.Headers.ConnectionClose = true;
                    if (request.DisableCache)
                        message.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };

                    using (var reply = await s_client.SendAsync(message, request.Cancel.Token))
                    {
                        var headers = new Dictionary<string, List<string>>();
                        foreach (var h in reply.Headers.Concat(reply.Content.Headers))
                            headers[h.Key.ToLowerInvariant()] = h.Value.ToList();
                        request.Response = new HTTPResponse
                        {
                            StatusCode = (int)reply.StatusCode,
                            Message = reply.ReasonPhrase,
                            Headers = headers,
                            Data = await reply.Content.ReadAsByteArrayAsync(request.Cancel.Token),
                        };
                    }
                    request.State = HTTPRequestStates.Finished;
                }
                catch (Exception e)
                {
                    request.Exception = e;
                    if (request.Cancel.IsCancellationRequested)
                        request.State = HTTPRequestStates.TimedOut;
                    else if (e is TimeoutException || e.InnerException is TimeoutException)
                        request.State = HTTPRequestStates.ConnectionTimedOut;
                    else
                        request.State = HTTPRequestStates.Error;
                }
                finally
                {
                    onDone();
                }
            });
        }
    }
}
