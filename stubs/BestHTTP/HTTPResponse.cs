// Stand-in for BestHTTP's BestHTTP.HTTPResponse (BestHTTP plugin): status, headers and body of a finished request.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace BestHTTP
{
    public class HTTPResponse
    {
        Texture2D m_texture;

        public int StatusCode { get; internal set; }
        public string Message { get; internal set; }
        public byte[] Data { get; internal set; }
        internal Dictionary<string, List<string>> Headers { get; set; }
        public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300 || StatusCode == 304; } }
        public string DataAsText { get { return Data == null ? string.Empty : Encoding.UTF8.GetString(Data); } }

        public Texture2D DataAsTexture2D
        {
            get
            {
                if (m_texture == null && Data != null)
                {
                    m_texture = new Texture2D(0, 0);
                    m_texture.LoadImage(Data);
                }
                return m_texture;
            }
        }

        public List<string> GetHeaderValues(string name)
        {
            List<string> values;
            return Headers != null && Headers.TryGetValue(name.ToLowerInvariant(), out values) ? values : null;
        }

        public string GetFirstHeaderValue(string name)
        {
            var values = GetHeaderValues(name);
            return values == null || values.Count == 0 ? null : values[0];
        }
    }
}
