/// <summary>
/// The first-run steps a new player goes through (GlobalVars.InvokeStarterStep), in order.
/// </summary>
public enum StarterStep
{
    /// <summary>
    /// Each value is its position: GameInited is 0, StartChallenge 9.
    /// </summary>
    GameInited,
    ClickPlayBtn,
    FinishComic,
    SawMap,
    Stage2Clicked,
    ShowChallengeNotice,
    ClickNoticeBtn,
    ShowChallengeUI,
    ClickStartBtn,
    StartChallenge,
}
