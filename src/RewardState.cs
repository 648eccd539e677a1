/// <summary>
/// The answer of the server to a reward code (UISetting).
/// </summary>
public enum RewardState
{
    GetRewardSuccess,
    CodeNotExist,
    CodeHasBeenUsed,
    UnLogin,
    SeverError,
}
