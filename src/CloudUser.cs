using System;
using BestHTTP;
using Newtonsoft.Json.Linq;

/// <summary>
/// A cloud account: login name and password, its attributes on the server, register, login (by password or token),
/// update and delete. A login keeps the access token in CloudInitializing.Instance.Token.
/// </summary>
public class CloudUser : CloudJson
{
    public string Passward { get; set; }

    public string Account
    {
        get { return Get<string>("loginName"); }
        set { this["loginName"] = value; }
    }

    public string UserId
    {
        get { return Get<string>("userID"); }
    }

    /// <summary>The short number the server gives each account.</summary>
    public long NumberId
    {
        get { return Get<long>("internalUserID"); }
    }

    public string DisplayName
    {
        get { return Get<string>("displayName"); }
        set { this["displayName"] = value; }
    }

    public DateTime ServerTime
    {
        get { return CloudRequestState.ServerTime; }
    }

    protected static string UsersUrl(string rest)
    {
        var pars = HeadParameters.Current();
        return pars.Url + "/api/apps/" + pars.AppId + "/users" + rest;
    }

    /// <summary>Creates the account with its attributes; hands on the HTTP status (409: the login name exists).</summary>
    public void Register(Action<int, CloudRequestState> callback)
    {
        var body = (JObject)m_data.DeepClone();
        body["password"] = Passward;
        CloudRequestState.Send(HeadParameters.Current(), HTTPMethods.Post, UsersUrl(string.Empty), body, state =>
        {
            if (state.ResponseSuccess)
            {
                m_data["userID"] = state.Json["userID"];
                m_data["internalUserID"] = state.Json["internalUserID"];
            }
            callback(state.ResponseCode, state);
        });
    }

    public void Login(Action<CloudUser, CloudRequestState> callback)
    {
        var pars = HeadParameters.Current();
        pars.Token = null;
        var body = new JObject { ["username"] = Account, ["password"] = Passward, ["grant_type"] = "password" };
        CloudRequestState.Send(pars, HTTPMethods.Post, pars.Url + "/api/oauth2/token", body, state =>
        {
            if (!state.ResponseSuccess)
            {
                callback(null, state);
                return;
            }
            LoginWithToken((string)state.Json["access_token"], callback);
        });
    }

    public void LoginWithToken(string token, Action<CloudUser, CloudRequestState> callback)
    {
        CloudInitializing.Instance.Token = token;
        Refresh(callback);
    }

    /// <summary>Reads the logged-in account's attributes from the server.</summary>
    public void Refresh(Action<CloudUser, CloudRequestState> callback)
    {
        CloudRequestState.Send(HeadParameters.Current(), HTTPMethods.Get, UsersUrl("/me"), null, state =>
        {
            if (state.ResponseSuccess)
                m_data = state.Json;
            if (callback != null)
                callback(state.ResponseSuccess ? this : null, state);
        });
    }

    /// <summary>Writes the attributes (login name and display name included) to the logged-in account; 409: the login name is taken.</summary>
    public void Update(Action<CloudUser, CloudRequestState> callback)
    {
        var body = (JObject)m_data.DeepClone();
        foreach (var key in new[] { "userID", "internalUserID", "password", "_created", "_modified" })
            body.Remove(key);
        CloudRequestState.Send(HeadParameters.Current(), HTTPMethods.Post, UsersUrl("/me"), body, state =>
        {
            if (callback != null)
                callback(state.ResponseSuccess ? this : null, state);
        });
    }

    /// <summary>Deletes the logged-in account and all it keeps on the server.</summary>
    public void Clear(Action onSuccess, Action onError)
    {
        CloudRequestState.Send(HeadParameters.Current(), HTTPMethods.Delete, UsersUrl("/me"), null, state =>
        {
            if (state.ResponseSuccess)
            {
                if (onSuccess != null)
                    onSuccess();
            }
            else if (onError != null)
                onError();
        });
    }
}
