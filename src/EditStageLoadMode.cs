/// <summary>
/// Which version of the stages the developer mode loads (GlobalVars.StageMode): the normal ones or those of A/B test B.
/// </summary>
public enum EditStageLoadMode
{
    Normal,
    TestB,
}
