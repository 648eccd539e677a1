/// <summary>
/// State of the player's login to the cloud (Kii) server.
/// </summary>
public enum KiiLoginState
{
    UnLogin,
    Logining,
    LoginSuccess,
    LoginFailed,
    OffLine,
}
