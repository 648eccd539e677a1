/// <summary>
/// How to play: the game's rules; the close button closes it.
/// </summary>
public class UIHowToPlay : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        GetChildComponent<UILabel>("ContentLabel").text = Localization.Get("HowToPlayContent");
        AddChildComponentMouseClick("CloseBtn", () => mCurGameState.ClosePopUpWindow());
    }
}
