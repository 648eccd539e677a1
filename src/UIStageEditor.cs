/// <summary>
/// The developer mode's stage tools over a game (GlobalVars.EditStageMode while open); the heads show it and the HUD
/// hides it.
/// </summary>
public class UIStageEditor : UIWindow
{
}
