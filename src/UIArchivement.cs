/*
 * Lists every achievement as a row, with unfinished ones first and each group in its order. Rows
 * built earlier are reused, and the template row is cloned for new ones. Each row shows the target
 * and the reward of the achievement's current progress step. A claim goes through
 * ArchivementManager.GetArchivementReward. On success the reward's fly effect plays, items are
 * added to the inventory, and the whole list is rebuilt, which can move rows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The achievements (ArchivementManager): each with its icon, name, progress to its next target and reward; the
/// claim button of one that can be claimed gives its reward, which flies to the HUD.
/// </summary>
public class UIArchivement : UIWindow
{
    Transform m_item;
    readonly List<Transform> m_items = new List<Transform>();

    public override void OnCreate()
    {
        base.OnCreate();
        m_item = GetChildComponent<Transform>("Item");
        AddChildComponentMouseClick("CloseBtn", () => LoginState.Instance.ClosePopUpWindow());
    }

    public override void OnShow()
    {
        base.OnShow();
        Refresh();
    }

    void Refresh()
    {
        // OrderBy on a bool puts false before true, so finished achievements sink to the end.
        List<ArchivementData> list = ArchivementManager.Instance.ArchivementList.OrderBy(p => p.state == ArchivementState.Finished).ThenBy(p => p.order).ToList();
        // Rows left over from an earlier, longer list stay hidden; RefreshItem shows again only
        // the rows used now.
        foreach (Transform item in m_items)
            item.gameObject.SetActive(false);
        for (int i = 0; i < list.Count; i++)
        {
            if (m_items.Count <= i)
            {
                // Row 0 is the template itself; each later row is a clone placed 120 units lower,
                // e.g. row 3 at the template's y minus 360.
                Transform copy = i == 0 ? m_item : UIToolkits.Instantiate(m_item.gameObject).transform;
                copy.LocalPositionY(m_item.localPosition.y - 120 * i);
                m_items.Add(copy);
            }
            RefreshItem(m_items[i], list[i]);
        }
    }

    void RefreshItem(Transform item, ArchivementData data)
    {
        item.gameObject.SetActive(true);
        // currentProgress indexes both targets and rewards.
        int target = data.targets[data.currentProgress];
        GameRewards.RewardValue reward = data.rewards.Items[data.currentProgress];
        item.FindComponent<UISprite>("Icon").spriteName = data.targetImg;
        item.FindComponent<UILabel>("Name").text = Localization.Get("ArchivementName" + (int)data.id);
        item.FindComponent<UILabel>("Describe").text = string.Format(Localization.Get("ArchivementDes" + (int)data.id), target);
        // The count is capped at the target, e.g. 15 collected of 10 shows "10/10".
        item.FindComponent<UILabel>("Progress").text = data.showProgress ? Mathf.Min(data.getNum, target) + "/" + target : string.Empty;
        item.FindComponent<UILabel>("RewardNum").text = reward.Value.ToString();
        UIButton getBtn = item.FindComponent<UIButton>("GetBtn");
        // The button is visible for every unfinished achievement but enabled only when its reward
        // can be claimed.
        getBtn.isEnabled = data.state == ArchivementState.CanGetReward;
        getBtn.gameObject.SetActive(data.state != ArchivementState.Finished);
        item.FindComponent<Transform>("FinishedImg").gameObject.SetActive(data.state == ArchivementState.Finished);
        getBtn.gameObject.AddChildComponentMouseClick(() => OnGetReward(data, getBtn.transform));
    }

    void OnGetReward(ArchivementData data, Transform from)
    {
        GameRewards.RewardValue reward;
        if (!ArchivementManager.Instance.GetArchivementReward(data.id, out reward))
            return;
        if (reward.Type == GameRewardType.Gold)
        {
            HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, from, reward.Value);
        }
        else if (reward.Type == GameRewardType.PetPoint)
        {
            HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, from, reward.Value);
        }
        else if (reward.Type == GameRewardType.Item)
        {
            GameUserItemManager.ItemEvent = "Archivement";
            GameUserItemManager.Instance.AddItem(reward.ItemId, reward.Value);
            HudManager.Instance.PlayFlyItem(reward.ItemId, from, reward.Value, null);
        }
        // The list is rebuilt, so a claimed row may move or turn finished.
        Refresh();
    }
}
