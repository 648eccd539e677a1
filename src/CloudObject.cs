using System;
using BestHTTP;
using Newtonsoft.Json.Linq;

/// <summary>
/// One JSON object of a cloud bucket: its fields by key, and Save (create or replace), Refresh, Delete, and its body.
/// </summary>
public class CloudObject : CloudJson
{
    public CloudBucket Bucket { get; set; }
    /// <summary>The object's id on the server; null until it is first saved.</summary>
    public string Id { get; set; }

    public CloudObject()
    {
    }

    public CloudObject(CloudBucket bucket)
    {
        Bucket = bucket;
    }

    internal void Load(JObject json)
    {
        m_data = json;
        Id = (string)json["_id"];
    }

    public void Save(Action<CloudObject, CloudRequestState> callback)
    {
        bool create = string.IsNullOrEmpty(Id);
        CloudRequestState.Send(Bucket.Pars(), create ? HTTPMethods.Post : HTTPMethods.Put,
            Bucket.ObjectUrl(create ? "objects" : "objects/" + Id), m_data, state =>
        {
            if (state.ResponseSuccess && create)
            {
                Id = (string)state.Json["objectID"];
                m_data["_id"] = Id;
                m_data["_created"] = state.Json["createdAt"];
            }
            if (callback != null)
                callback(this, state);
        });
    }

    public void Refresh(Action<CloudObject, CloudRequestState> callback)
    {
        CloudRequestState.Send(Bucket.Pars(), HTTPMethods.Get, Bucket.ObjectUrl("objects/" + Id), null, state =>
        {
            if (state.ResponseSuccess)
                Load(state.Json);
            if (callback != null)
                callback(this, state);
        });
    }

    public void Delete(Action<CloudRequestState> callback = null)
    {
        CloudRequestState.Send(Bucket.Pars(), HTTPMethods.Delete, Bucket.ObjectUrl("objects/" + Id), null, state =>
        {
            if (callback != null)
                callback(state);
        });
    }

    public ObjectBody Body
    {
        get { return new ObjectBody(this); }
    }

    /// <summary>
    /// The file attached to a saved object (e.g. a head image), and its public address.
    /// </summary>
    public class ObjectBody
    {
        readonly CloudObject m_owner;

        public ObjectBody(CloudObject owner)
        {
            m_owner = owner;
        }

        public void UploadImgBody(byte[] bytes, Action<CloudObject, CloudRequestState> callback)
        {
            CloudRequestState.Send(m_owner.Bucket.Pars(), HTTPMethods.Put, m_owner.Bucket.ObjectUrl("objects/" + m_owner.Id + "/body"), null,
                state => callback(m_owner, state), bytes, "image/jpeg");
        }

        /// <summary>Makes the body readable at a public URL and hands that URL on (nothing when publishing fails).</summary>
        public void Publish(Action<string> callback)
        {
            CloudRequestState.Send(m_owner.Bucket.Pars(), HTTPMethods.Post, m_owner.Bucket.ObjectUrl("objects/" + m_owner.Id + "/body/publish"),
                new JObject(), state =>
            {
                if (state.ResponseSuccess)
                    callback((string)state.Json["url"]);
                else
                    CloudLog.LogError("[Cloud] publish body failed: " + state.ResponseCode);
            });
        }
    }
}
