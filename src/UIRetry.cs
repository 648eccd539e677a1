using System.Linq;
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
        GetChildComponent<UILabel>("StageLabel").text = string.Format(Localization.Get("UILevel"), GlobalVars.CurStageNum);
        GetChildComponent<Transform>("ReduceHeart").gameObject.SetActive(m_showReduceHeart);
        m_showReduceHeart = false;
        RefreshFriendsRank();
    }

    /// <summary>The friends who reached the stage, best stars first.</summary>
    public void RefreshFriendsRank()
    {
        int stage = GlobalVars.CurStageNum;
        var friends = CloudLoginManager.Instance.CurrentUser.Friends ?? new System.Collections.Generic.List<CloudFriendData>();
        var ranked = friends.Where(p => p.Stars != null && p.Stars.Length >= stage).OrderByDescending(p => p.Stars[stage - 1]).Take(3).ToList();
        for (int i = 0; i < 3; i++)
        {
            Transform item = GetChildComponent<Transform>("Friend" + (i + 1));
            item.gameObject.SetActive(i < ranked.Count);
            if (i >= ranked.Count)
                continue;
            item.FindComponent<UILabel>("Name").text = ranked[i].DisplayName;
            item.FindComponent<UISprite>("Star").spriteName = "Star" + ranked[i].Stars[stage - 1];
            item.FindComponent<SocialHeadTexture>("Head").TryDisplayHead(ranked[i].HeadUrl);
        }
    }
}
