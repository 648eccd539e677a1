// Stand-in for UnityEngine.WWW (Unity engine): a URL download handed on to HttpClient; a coroutine can yield it until isDone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Constructing it starts a background GET whose headers, body and error are stored before the
    /// done flag is set, which keepWaiting reads so a coroutine can yield it.
    /// </summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient s_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        public string url { get; }
        public string error { get; private set; }
        public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();

        public WWW(string url)
        {
            this.url = url;
            Task.Run(async () =>
            {
                try
                {
                    using (var resp = await s_Http.GetAsync(url))
                    {
                        var headers = new Dictionary<string, string>();
                        foreach (var h in resp.Headers.Concat(resp.Content.Headers)) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        responseHeaders = headers;
                        m_Bytes = await resp.Content.ReadAsByteArrayAsync();
                        if (!resp.IsSuccessStatusCode) error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    }
                }
                catch (Exception e) { error = e.InnerException?.Message ?? e.Message; }
                m_Done = true;
            });
        }
        public override bool keepWaiting => !m_Done;
        public byte[] bytes => m_Bytes;
        public string text => Encoding.UTF8.GetString(m_Bytes);
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(m_Bytes); return t; } }
    }
}
