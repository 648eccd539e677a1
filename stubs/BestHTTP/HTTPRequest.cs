// Stand-in for BestHTTP's BestHTTP.HTTPRequest (BestHTTP plugin): one request, sent through HTTPManager.
using System;
using System.Collections.Generic;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPRequest
    {
        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; set; }
        public bool IsKeepAlive { get; set; }
        public bool DisableCache { get; set; }
        public byte[] RawData { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public HTTPRequestStates State { get; internal set; }
        public HTTPResponse Response { get; internal set; }
        public Exception Exception { get; internal set; }
        public TimeSpan Timeout { get; set; }
        internal readonly Dictionary<string, List<string>> Headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        internal readonly System.Threading.CancellationTokenSource Cancel = new System.Threading.CancellationTokenSource();

        /// <summary>
        /// This constructor always starts with disableCache false, unlike BestHTTP, whose matching
        /// constructor takes it from HTTPManager.IsCachingDisabled, a setting this stub's
        /// HTTPManager does not have.
        /// </summary>
        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback) : this(uri, method, HTTPManager.KeepAliveDefaultValue, false, callback) { }

        public HTTPRequest(Uri uri, HTTPMethods method, bool isKeepAlive, bool disableCache, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = method;
            IsKeepAlive = isKeepAlive;
            DisableCache = disableCache;
            Callback = callback;
            Timeout = TimeSpan.FromSeconds(60);
        }

        public void AddHeader(string name, string value)
        {
            List<string> values;
            if (!Headers.TryGetValue(name, out values))
                Headers[name] = values = new List<string>();
            values.Add(value);
        }

        public HTTPRequest Send()
        {
            return HTTPManager.SendRequest(this);
        }
    }
}
