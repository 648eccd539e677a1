/// <summary>
/// The phase of a match-3 game (GameLogic.GetGameFlow()), in the order a game goes through them.
/// </summary>
public enum TGameFlow
{
    EGameState_Playing,
    EGameState_SugarCrushAnim,
    EGameState_End,
}
