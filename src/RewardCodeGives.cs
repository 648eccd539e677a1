/// <summary>
/// What a reward code gives (UISetting).
/// </summary>
public enum RewardCodeGives
{
    Gold,
    CP,
    Heart,
    JumpStage,
    OpenDev,
}
