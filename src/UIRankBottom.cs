using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The bottom of the stage window: the player and the friends who reached the stage, most stars on it first; its
/// button changes to the time stages (UITimeStage) while they run.
/// </summary>
public class UIRankBottom : UIWindow
{
    class RankEntry
    {
        public string Name;
        public string HeadUrl;
        public int Stars;
    }

    const int ShowCount = 5;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("BtnTimeStage", () =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIStageInfo>().ChangeBottom(UIWindowManager.Singleton.GetUIWindow<UITimeStage>());
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        GetChildComponent<UIButton>("BtnTimeStage").gameObject.SetActive(LocalUser.Current.StageAvailableCount > 29 && TimeStageManager.Instance.Active);
        RefreshFriendsRank();
    }

    public void RefreshFriendsRank()
    {
        int stage = GlobalVars.CurStageNum;
        var entries = new List<RankEntry>
        {
            new RankEntry { Name = LocalUser.Current.DisplayName, HeadUrl = CloudLoginManager.Instance.CurrentUser.HeadUrl, Stars = LocalUser.Current.StageStars[stage - 1] },
        };
        if (CloudLoginManager.Instance.CurrentUser.Friends != null)
        {
            entries.AddRange(CloudLoginManager.Instance.CurrentUser.Friends.Where(p => p.Stars != null && p.Stars.Length >= stage)
                .Select(p => new RankEntry { Name = p.DisplayName, HeadUrl = p.HeadUrl, Stars = p.Stars[stage - 1] }));
        }
        entries = entries.OrderByDescending(p => p.Stars).Take(ShowCount).ToList();
        for (int i = 0; i < ShowCount; i++)
        {
            Transform item = GetChildComponent<Transform>("Rank" + (i + 1));
            item.gameObject.SetActive(i < entries.Count);
            if (i >= entries.Count)
                continue;
            item.FindComponent<UILabel>("Name").text = entries[i].Name;
            item.FindComponent<UISprite>("Star").spriteName = "Star" + entries[i].Stars;
            item.FindComponent<SocialHeadTexture>("Head").TryDisplayHead(entries[i].HeadUrl);
        }
    }
}
