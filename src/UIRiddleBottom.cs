/*
 * Draws the reward strip below the riddle window as eight item slots for the current stage.
 * Refresh sorts the slots into claimed, timing and locked. Claimed icons come from GetStageRewards
 * and timing icons from the stored sprite-name list for the stage. Locked slots get a placeholder
 * and are collected in listToFly, which UIRiddle uses as fly targets. The window also owns the
 * dark overlay that ShowDark toggles.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIRiddleBottom : UIWindow
{
    UILabel m_starTxt;
    Transform[] m_items = new Transform[8];
    public List<Transform> listToFly = new List<Transform>();
    List<GameRewards.RewardValue> m_rewards;

    UISprite m_progress;
    int[] m_boxRewardCount;

    Transform m_dark;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }

    public override void OnCreate()
    {
        base.OnCreate();

        for (int i = 0; i < 8; ++i)
        {
            m_items[i] = GetChildComponent<Transform>("Item" + (i + 1));
        }

        m_dark = GetChildComponent<Transform>("DarkScreen");
    }

    public override void OnShow()
    {
        base.OnShow();

        Refresh();
    }


    public override void OnHide()
    {
        base.OnHide();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
    }

    /// <summary>
    /// m_boxRewardCount holds running reward totals per box; for example, boxes with 2, 3 and 3
    /// rewards give [2, 5, 8]. Progress 1 then means slots 0 and 1 are claimed, the next
    /// items.Count slots show stored timing icons, and the rest are locked. listToFly is cleared
    /// first so it lists only this pass's locked slots, in slot order.
    /// </summary>
    public void Refresh()
    {
        listToFly.Clear();
        m_rewards = RiddleManager.Singleton.GetStageRewards();
        m_boxRewardCount = new int[RiddleManager.Singleton.GetCurStageRewardCount()];
        int _count = 0;
        for (int i = 0; i < m_boxRewardCount.Length; ++i)
        {
            _count = _count + RiddleManager.Singleton.GetBoxRewards(i + 1).Count;
            m_boxRewardCount[i] = _count;
        }

        int _progress;
        if (RiddleManager.Singleton.GetCurrentRewardProgress() == 0)
            _progress = 0;
        else
            _progress = m_boxRewardCount[RiddleManager.Singleton.GetCurrentRewardProgress() - 1];

        var items = new List<string>(DB.GetStringArray("RiddleWillGetItems" + RiddleManager.Singleton.CurStageNum));
        int itemCount = 0;
        for (int i = 0; i < m_items.Length; ++i)
        {
            if (i < _progress)
            {
                RefreshUnlocked(i);
            }
            else
            {
                if (i < (_progress + items.Count))
                {
                    RefreshTiming(i, items[itemCount]);
                    ++itemCount;
                }
                else
                {
                    RefreshLocked(i);
                }
            }
        }
    }

    /// <summary>
    /// A claimed slot gets an icon chosen by reward type and shows its Done mark; the reward index
    /// equals the slot index.
    /// </summary>
    void RefreshUnlocked(int index)
    {
        var icon = m_items[index].FindChild<UniIcon>("ItemIcon");

        switch (m_rewards[index].Type)
        {
            case GameRewardType.Gold:
                icon.SetIcon("UISingle:BoxGold", false);
                break;

            case GameRewardType.Item:
                icon.SetIcon("UISingle:" + m_rewards[index].ItemId.ToString(), false);
                break;
            case GameRewardType.PetPoint:
                icon.SetIcon("UISingle:BoxPetPoint", false);
                break;
        }

        m_items[index].FindChild<Transform>("Timeing").gameObject.SetActive(false);
        m_items[index].FindChild<Transform>("Done").gameObject.SetActive(true);
    }

    void RefreshTiming(int index,string img)
    {
        var icon = m_items[index].FindChild<UniIcon>("ItemIcon");
        icon.SetIcon("UISingle:" + img, false);

        m_items[index].FindChild<Transform>("Timeing").gameObject.SetActive(true);
        m_items[index].FindChild<Transform>("Done").gameObject.SetActive(false);
    }

    /// <summary>
    /// A locked slot shows the empty placeholder and is queued as the next fly target.
    /// </summary>
    void RefreshLocked(int index)
    {
        var icon = m_items[index].FindChild<UniIcon>("ItemIcon");
        icon.SetIcon("UISingle:BoxNoItem", false);

        listToFly.Add(icon.transform);

        m_items[index].FindChild<Transform>("Done").gameObject.SetActive(false);
        m_items[index].FindChild<Transform>("Timeing").gameObject.SetActive(false);
    }

    public void ShowDark(bool b)
    {
        m_dark.gameObject.SetActive(b);
    }
}
