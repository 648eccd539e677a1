/*
 * Popup that shows the tip for the current blocker and the player's stars against the stars needed
 * to unlock it. OnCreate caches widgets, loads tip data and wires the buttons, while OnShow
 * refills the text each time it opens. Confirm unlocks the blocker and refreshes portals before
 * closing; Cancel only closes.
 */
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;


public class UIBlockComplete : UIWindow
{
    private UILabel m_starCount;
    private UISprite m_dialogImg;
    private UILabel m_dialogContent;
    public override void OnCreate()
    {
        base.OnCreate();
        m_starCount = GetChildComponent<UILabel>("StarCount");

        m_dialogContent = GetChildComponent<UILabel>("DialogContent");
        m_dialogImg = GetChildComponent<UISprite>("DialogImg");
        // Tips load once at creation, so LoadTips can read CapsConfig.BlockerTips on every show.
        CapsConfig.Instance.LoadBlockerTips();
        AddChildComponentMouseClick("ConfirmBtn", () =>
        {
            if (GlobalVars.TDAccount != null)
            {
                GlobalVars.TDAccount.SetLevel(LocalUser.Current.StageAvailableCount);
            }
            if (MapController.Instance.IsAreaFirstStage())
            {
                GlobalVars.NeedPlayArearTip = 1;
                // Saving to DB keeps the flag beyond the in-memory GlobalVars value.
                DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
            }
            MapController.Instance.UnlockBlocker();
            MapController.Instance.RefreshPortals();
            LoginState.Instance.ClosePopUpWindow();
        });
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }

    private void LoadTips()
    {
        if (CapsConfig.BlockerTips != null)
        {
            var data = CapsConfig.BlockerTips[GlobalVars.CurBlockerIndex];
            // A null entry keeps the image and text from the previous showing.
            if (data != null)
            {
                m_dialogImg.spriteName = data.Img;
                m_dialogContent.text = data.Content;
            }
        }
    }


    public override void OnShow()
    {
        base.OnShow();
        LoadTips();
        // Only the first StageAvailableCount stages count: stars {3,2,1,0} with count 3 sum to 6,
        // shown in green before "/" and the blocker's UnLockStar.
        m_starCount.text = "[88ff88]" + LocalUser.Current.StageStars.Take(LocalUser.Current.StageAvailableCount).Sum() + "[-]/" + CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar;
    }
}
