/// <summary>
/// The bottom of the stage window on the first stages (up to 12): how many stages are left to the gift the
/// player gets at stage 12.
/// </summary>
public class UIGiftGuide : UIWindow
{
    const int GiftStage = 12;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }

    public override void OnShow()
    {
        base.OnShow();
        GetChildComponent<UILabel>("GuideLabel").text = string.Format(Localization.Get("GiftGuideTip"), GiftStage - LocalUser.Current.FinishedStageCount);
    }
}
