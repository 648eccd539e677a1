/*
 * Builds one HTTP request through BestHTTP, adds the app id, key and optional bearer token
 * headers, attaches a JSON or raw body, and records the outcome in a CloudRequestState passed to
 * the callback. Each answer's Date header resets a shared clock offset, which ServerTime adds to
 * the local clock. Callers check ResponseSuccess before reading Json.
 */
using System;
using System.Text;
using BestHTTP;
using Newtonsoft.Json.Linq;

/// <summary>
/// What came of one cloud request; Send carries a request to the cloud server through BestHTTP.
/// </summary>
public class CloudRequestState
{
    /// <summary>
    /// All requests share this offset and the last parsed Date header wins; it stays zero until one
    /// arrives.
    /// </summary>
    static TimeSpan s_serverTimeOffset = TimeSpan.Zero;

    public string Url { get; private set; }
    public string Method { get; private set; }
    public string RequestData { get; private set; }
    public HTTPRequestStates State { get; private set; }
    /// <summary>HTTP status of the answer, -1 when no answer came.</summary>
    public int ResponseCode { get; private set; }
    public string DataText { get; private set; }
    public string Message { get; private set; }

    public bool ResponseSuccess
    {
        // A 3xx or 4xx answer, or an aborted, failed or timed-out request, counts as failure, even
        // though the callback still runs.
        get { return State == HTTPRequestStates.Finished && ResponseCode >= 200 && ResponseCode < 300; }
    }

    /// <summary>The answer as JSON.</summary>
    public JObject Json
    {
        // Parses DataText on every read. It throws when the body is empty or not a JSON object, so
        // check ResponseSuccess first.
        get { return JObject.Parse(DataText); }
    }

    /// <summary>The server's clock, as its last answer told it.</summary>
    public static DateTime ServerTime
    {
        get { return DateTime.Now + s_serverTimeOffset; }
    }

    public static void Send(HeadParameters pars, HTTPMethods method, string url, JToken json, Action<CloudRequestState> callback,
        byte[] raw = null, string contentType = "application/json")
    {
        // ResponseCode starts at -1 and keeps that value when no response arrives.
        var state = new CloudRequestState { Url = url, Method = method.ToString(), ResponseCode = -1 };
        var request = new HTTPRequest(new Uri(url), method, (req, resp) =>
        {
            state.State = req.State;
            if (resp != null)
            {
                state.ResponseCode = resp.StatusCode;
                state.DataText = resp.DataAsText;
                state.Message = resp.Message;
                DateTime date;
                if (DateTime.TryParse(resp.GetFirstHeaderValue("date"), out date))
                    s_serverTimeOffset = date - DateTime.Now;
            }
            else
                state.Message = req.Exception != null ? req.Exception.Message : req.State.ToString();
            if (CloudInitializing.Instance != null)
                CloudInitializing.Instance.Log(state);
            if (callback != null)
                callback(state);
        });
        request.AddHeader("X-Kii-AppID", pars.AppId ?? string.Empty);
        request.AddHeader("X-Kii-AppKey", pars.Appkey ?? string.Empty);
        if (!string.IsNullOrEmpty(pars.Token))
            request.AddHeader("Authorization", "Bearer " + pars.Token);
        // A JSON body replaces any raw bytes passed in, so raw is sent only when json is null.
        if (json != null)
        {
            state.RequestData = json.ToString(Newtonsoft.Json.Formatting.None);
            raw = Encoding.UTF8.GetBytes(state.RequestData);
        }
        if (raw != null)
        {
            request.RawData = raw;
            request.AddHeader("Content-Type", contentType);
        }
        request.Send();
    }
}
