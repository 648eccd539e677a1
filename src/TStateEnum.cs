/// <summary>The state names UIChallengeList compares with BaseApplication.CurStateEnum.</summary>
public static class TStateEnum
{
    public const StateEnum Loading = StateEnum.Loading;
    public const StateEnum Game = StateEnum.Game;
}
