/// <summary>
/// The end of a special stage: its result, then back to the map.
/// </summary>
public class UIGameEndSpecial : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("OKBtn", () =>
        {
            GameState.Instance.ClosePopUpWindow();
            GlobalVars.GotoMap();
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        GetChildComponent<UILabel>("StageLabel").text = string.Format(Localization.Get("UILevel"), GlobalVars.CurStageNum);
        GetChildComponent<UILabel>("MessageLabel").text = Localization.Get(GameLogic.Singleton.GetFailReason() == TGameFailReason.None ? "StageFinished" : "StageFailed");
    }
}
