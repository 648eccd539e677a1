/// <summary>
/// The reasons that change LocalUser.PayScore (CapsConfig.PayScoresMap gives each its change, key "Pay" + name), and the
/// three thresholds MiserScore, NormalScore and PayTrendScore of LocalUser.GetPayLevel.
/// </summary>
public enum PayScores
{
    MiserScore,
    NormalScore,
    PayTrendScore,
    TryToBuy,
    OpenMall,
    ClickGiftInStore,
    PetUser,
    Challenger,
    WatchRewardedVideo,
    WatchGiftVideo,
    CloseGiftIn2Sec,
    CloseMallIn2Sec,
    NoHeartQuit,
    Buy,
}
