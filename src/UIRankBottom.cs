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
        ShowFriendsRank(this, "Rank", ShowCount, true);
    }

    /// <summary>
    /// In the window's items &lt;itemName&gt;1..count: the friends who reached the stage (and the player first, withPlayer),
    /// most stars on it first.
    /// </summary>
    public static void ShowFriendsRank(UIWindow window, string itemName, int count, bool withPlayer)
    {
        int stage = GlobalVars.CurStageNum;
        var entries = CloudLoginManager.Instance.CurrentUser.Friends.Where(p => p.Stars.Length >= stage)
            .Select(p => new RankEntry { Name = p.DisplayName, HeadUrl = p.HeadUrl, Stars = p.Stars[stage - 1] }).ToList();
        if (withPlayer)
            entries.Insert(0, new RankEntry { Name = LocalUser.Current.DisplayName, HeadUrl = CloudLoginManager.Instance.CurrentUser.HeadUrl, Stars = LocalUser.Current.StageStars[stage - 1] });
        entries = entries.OrderByDescending(p => p.Stars).Take(count).ToList();
        for (int i = 0; i < count; i++)
        {
            Transform item = window.GetChildComponent<Transform>(itemName + (i + 1));
            item.gameObject.SetActive(i < entries.Count);
            if (i >= entries.Count)
                continue;
            item.FindComponent<UILabel>("Name").text = entries[i].Name;
            item.FindComponent<UISprite>("Star").spriteName = "Star" + entries[i].Stars;
            item.FindComponent<SocialHeadTexture>("Head").TryDisplayHead(entries[i].HeadUrl);
        }
    }
}
