/// <summary>
/// The reasons that change LocalUser.HardScore (CapsConfig.HardScoresMap gives each its change), and the two
/// thresholds EasyScore and HardScore. LosePayScore..DailyPayReward only count up to stage 12.
/// </summary>
public enum HardScores
{
    EasyScore,
    HardScore,
    NoMoreMove,
    Challenge20,
    Challenge100,
    LightUser,
    HaveyUser,
    LosePayScore,
    DailyPayReward,
}
