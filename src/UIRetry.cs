using UnityEngine;

/// <summary>
/// The stage is lost: play it again (the stage's window comes back; without a heart, the no-more-hearts window) or
/// go back to the map. Shows the heart the game cost and how the player's friends did on the stage.
/// </summary>
public class UIRetry : UIWindow
{
    bool m_showReduceHeart;

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("RetryBtn", () =>
        {
            if (HeartManager.CanUseHeart())
            {
                GameState.Instance.PopUpStageInfo();
            }
            else
            {
                UINoMoreHearts.ClickedStageNumber = GlobalVars.CurStageNum;
                GameState.Instance.PopNoMoreHeart();
            }
        });
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            GameState.Instance.ClosePopUpWindow();
            GlobalVars.GotoMap();
        });
    }

    /// <summary>The next show tells that the lost game cost a heart.</summary>
    public void SetShowReduceHeart()
    {
        m_showReduceHeart = true;
    }

    public override void OnShow()
    {
        base.OnShow();
        GetChildComponent<UILabel>("StageLabel").text = UIWindowManager.Singleton.GetUIWindow<UIGameHead>().GetChildComponent<UILabel>("StageLabel").text; // titled as the head, for each mode
        GetChildComponent<Transform>("ReduceHeart").gameObject.SetActive(m_showReduceHeart);
        m_showReduceHeart = false;
        RefreshFriendsRank();
    }

    /// <summary>The friends who reached the stage, best stars first.</summary>
    public void RefreshFriendsRank()
    {
        UIRankBottom.ShowFriendsRank(this, "Friend", 3, false);
    }
}
