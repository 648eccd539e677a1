/// <summary>
/// Named app flows compared with GlobalVars.CurAppFlow.
/// </summary>
public static class AppFlow
{
    /// <summary>A fresh start: no screen has been entered yet.</summary>
    public const TAppFlow NewInstall = TAppFlow.Global;
}
