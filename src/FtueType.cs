/// <summary>
/// Where a first-time guide runs: in a stage (Game), on the map (Map), or both (Common; the game's menu is locked
/// while it runs).
/// </summary>
public enum FtueType
{
    Game,
    Map,
    Common,
}
