/// <summary>
/// A blocker on the map after a stage: it opens with enough stars or friends' help (Blockers.txt).
/// </summary>
public class BlockerData
{
    public int Stage;
    public int UnLockStar;
    public int UnLockUser;
}
