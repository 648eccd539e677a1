/// <summary>
/// The developer mode's stage tools over a game (GlobalVars.EditStageMode while open): undo the last move, add
/// steps, and the stage version loaded (GlobalVars.StageMode).
/// </summary>
public class UIStageEditor : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("UndoBtn", () => GameLogic.Singleton.CtrlZ());
        AddChildComponentMouseClick("AddStepBtn", () => GameLogic.Singleton.AddStep(5));
        AddChildComponentMouseClick("CloseBtn", () => HideWindow(true));
    }

    public override void OnShow()
    {
        base.OnShow();
        GetChildComponent<UILabel>("StageLabel").text = GlobalVars.CurStageNum + " " + GlobalVars.StageMode;
    }

    public override void OnHide()
    {
        base.OnHide();
        GlobalVars.EditStageMode = false;
    }
}
