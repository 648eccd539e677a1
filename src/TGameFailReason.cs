/// <summary>
/// Why a game was lost (GameLogic.GetFailReason()).
/// </summary>
public enum TGameFailReason
{
    None,
    StepLimit,
    TimeBombIsBombed,
    StepLimitAndTimeBombIsBombed,
    NoStep,
    QuitBySelf,
}
