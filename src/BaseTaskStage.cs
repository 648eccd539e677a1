/// <summary>
/// App states as ChangeStateNextFrame takes them (int).
/// </summary>
public static class BaseTaskStage
{
    /// <summary>The match-3 game state.</summary>
    public const int MATCH3_TASK = (int)StateEnum.Game;
}
