/// <summary>
/// Where and as whom a cloud request goes: the application's id and key, the user's token, the server.
/// </summary>
public class HeadParameters
{
    public string AppId { get; set; }
    public string Appkey { get; set; }
    public string Token { get; set; }
    public CloudServerType ServerType { get; set; }
    public string Url { get; set; }

    /// <summary>The parameters CloudInitializing holds now.</summary>
    public static HeadParameters Current()
    {
        var ci = CloudInitializing.Instance;
        return new HeadParameters { AppId = ci.AppID, Appkey = ci.AppKey, Token = ci.Token, ServerType = ci.ServerType, Url = ci.Url };
    }
}
