/// <summary>
/// A hard ("devil") stage and the rewards for trying it (CapsConfig.HardStages, from HardStages.txt).
/// </summary>
public class HardStage
{
    public int StageNum;
    public GameRewards Rewards;
}
