/// <summary>
/// Where the player is in the app (GlobalVars.CurAppFlow). Global is the flow of a fresh start, before any screen.
/// </summary>
public enum TAppFlow
{
    Global,
    LoginScreen,
    Map,
    GameMode_Normal,
    GameMode_Challenge,
    GameMode_Riddle,
    ChallengeScreen,
    RiddleScreen,
}
