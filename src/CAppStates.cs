/// <summary>
/// App states as the cloud sync code names them (BaseApplication.CurStateEnum).
/// </summary>
public static class CAppStates
{
    /// <summary>Still on the login state, waiting for the cloud login.</summary>
    public const StateEnum WaitingForLogInCloud = StateEnum.Login;
}
