/// <summary>
/// "Quit the stage?" in a game: quitting loses the stage (GameState.QuitGame); continuing closes the window.
/// </summary>
public class UIQuitGame : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("QuitBtn", () => GameState.Instance.QuitGame());
        AddChildComponentMouseClick("ContinueBtn", () => GameState.Instance.ClosePopUpWindow());
    }
}
