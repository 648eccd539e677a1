using System;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json.Linq;

/// <summary>
/// A bucket of JSON objects on the cloud server: new objects and queries. The server, app and token are
/// CloudInitializing's unless HeadPars gives others.
/// </summary>
public class CloudBucket
{
    protected string m_url;

    public string Name { get; set; }
    public BucketScope Scope { get; set; }
    public HeadParameters HeadPars { get; set; }

    public CloudBucket(string name, BucketScope scope = BucketScope.Application)
    {
        Name = name;
        Scope = scope;
        m_url = "{0}/api/apps/{1}/buckets/{2}/{3}";
    }

    internal HeadParameters Pars()
    {
        return HeadPars ?? HeadParameters.Current();
    }

    internal string ObjectUrl(string rest)
    {
        var pars = Pars();
        return string.Format(m_url, pars.Url, pars.AppId, Name, rest);
    }

    public CloudObject CreateNewObj()
    {
        return new CloudObject(this);
    }

    public void Query(CloudQuery query, Action<List<CloudObject>, CloudRequestState> callback)
    {
        Query<CloudObject>(query, callback);
    }

    /// <summary>Runs the query page by page and hands on the objects found as Ts (an empty list when it fails).</summary>
    public void Query<T>(CloudQuery query, Action<List<T>, CloudRequestState> callback) where T : CloudObject, new()
    {
        QueryPage(query ?? new CloudQuery(null), null, new List<T>(), callback);
    }

    void QueryPage<T>(CloudQuery query, string paginationKey, List<T> found, Action<List<T>, CloudRequestState> callback) where T : CloudObject, new()
    {
        CloudRequestState.Send(Pars(), HTTPMethods.Post, ObjectUrl("query"), query.ToJson(paginationKey), state =>
        {
            if (!state.ResponseSuccess)
            {
                callback(new List<T>(), state);
                return;
            }
            var json = state.Json;
            foreach (JObject item in (JArray)json["results"])
            {
                var obj = new T();
                obj.Bucket = this;
                obj.Load(item);
                found.Add(obj);
            }
            string next = (string)json["nextPaginationKey"];
            if (next != null && (query.Limit == 0 || found.Count < query.Limit))
                QueryPage(query, next, found, callback);
            else
                callback(found, state);
        });
    }
}
