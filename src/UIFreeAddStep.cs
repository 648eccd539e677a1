/*
 * A window, centred and drawn by the UI camera, that offers free extra steps. Showing it records
 * the NoMoreMove hard score for the local user. The accept and refuse buttons only send analytics
 * design events, and only when GA is enabled.
 */
using UnityEngine;

public class UIFreeAddStep : UIWindow
{
    private Transform m_dialog;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Center;
    }

    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.UICamera;
    }

    public override void OnCreate()
    {
        base.OnCreate();

        m_dialog = this.GetChildComponent<Transform>("DialogBoard");

        AddChildComponentMouseClick("RefuseBtn", OnRefuse);

        AddChildComponentMouseClick("AceptBtn", OnAcept);
    }

    private void OnAcept()
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            // The stage number is appended with no separator, so on stage 12 the event ends with
            // "Level12".
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GameLogic:AcceptFreeSteps in Level" + GlobalVars.CurStageNum);
        }
    }

    private void OnRefuse()
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GameLogic:RefuseFreeSteps in Level" + GlobalVars.CurStageNum);
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        LocalUser.Current.ChangeHardScore(HardScores.NoMoreMove);
    }
}
