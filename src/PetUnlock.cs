/// <summary>
/// How a pet that does not open with a stage is unlocked (PetData.txt: gold_N, petpoint_N, challengerank_N).
/// </summary>
public class PetUnlock
{
    public enum PetUnlockCondition
    {
        Gold,
        PetPoint,
        ChallengeRank,
    }

    public PetUnlockCondition condition;
    public int param;
}
