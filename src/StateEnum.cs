/// <summary>
/// The application's states. The map screen's state is reached as Login (Match3Application), Lobby (UIStageInfo)
/// and Loading (UIChallengeList): one state under three names.
/// </summary>
public enum StateEnum
{
    Login,
    Game,
    Lobby = Login,
    Loading = Login,
}
