/// <summary>
/// The banner over the board with the stage's target, or (GameFailed) that the stage is lost. Its callers show it and
/// hide it again.
/// </summary>
public class UIStageTarget : UIWindow
{
    public enum TargetMode
    {
        StageTarget,
        GameFailed,
    }

    public TargetMode Mode = TargetMode.StageTarget;

    public override void OnShow()
    {
        base.OnShow();
        GetChildComponent<UILabel>("TargetLabel").text = Mode == TargetMode.GameFailed
            ? Localization.Get("StageFailed")
            : string.Format(Localization.Get("StageTarget"), GlobalVars.CurStageNum);
    }

    public override void OnHide()
    {
        base.OnHide();
        Mode = TargetMode.StageTarget;
    }
}
