/*
 * A popup that shows up to three reward entries and hands them out when dismissed. OnCreate clones
 * one template "Item" child into three slots. A caller stores the reward list with SetRewards, and
 * OnShow then fills the slots and spreads them horizontally by reward count. On the riddle screen,
 * pressing OK flies every reward and closes the popup, with RiddleGetReward scheduled separately;
 * elsewhere only the first reward flies and FlyItemEnd closes it. OnCloseWindow adds the first
 * reward to the inventory outside the riddle screen and clears the reward list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 解锁物品信息
/// </summary>
public class UIUnlockItem : UIWindow
{
    private UILabel m_msgLabel;
    /// <summary>
    /// Read by OnShow, OnOk, RefreshItem and OnCloseWindow; it is null until SetRewards runs and is
    /// reset to null on close.
    /// </summary>
    private List<GameRewards.RewardValue> m_rewards = null;
    private UIButton m_okBtn;
    private UILabel m_titleLabel;
    private UISprite m_background;
    /// <summary>
    /// 展示的三个物品
    /// </summary>
    private Transform[] m_items = new Transform[3];

    public UIUnlockItem()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();

        m_background = GetChildComponent<UISprite>("Background");
        m_msgLabel = GetChildComponent<UILabel>("MessageLabel");
        m_okBtn = GetChildComponent<UIButton>("OKBtn");
        m_titleLabel = GetChildComponent<UILabel>("TitleLabel");
        AddChildComponentMouseClick("OKBtn", OnOk);

        //初始化三个物品
        m_items[0] = GetChildComponent<Transform>("Item");
        // Slots 1 and 2 are copies of the template under the same parent, hidden until RefreshItem
        // activates them.
        for (int i = 1; i < m_items.Length; i++)
        {
            GameObject child = Instantiate(m_items[0].gameObject);
            child.transform.parent = m_items[0].parent;
            child.transform.localPosition = Vector3.zero;
            child.transform.localScale = Vector3.one;
            child.SetActive(false);
            m_items[i] = child.transform;
        }
    }

    /// <summary>
    /// 设置领取的内容
    /// </summary>
    public void SetRewards(GameRewards rewards)
    {
        // A null Items list is only logged and is still stored, so OnShow fills no slots and
        // OnCloseWindow adds nothing.
        if (rewards.Items == null)
        {
            Debug.LogError("rewards is null");
        }
        m_rewards = rewards.Items;
    }

    /// <summary>
    /// 设置领取的内容
    /// </summary>
    public void SetRewards(List<GameRewards.RewardValue> rewards)
    {
        m_rewards = rewards;
    }

    public override void OnShow()
    {
        base.OnShow();
        if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
        {
            m_titleLabel.text = Localization.Get("UIRiddleGetItemTitle");
            m_msgLabel.text = string.Empty;
            m_msgLabel.gameObject.SetActive(false);
        }
        else
        {
            m_msgLabel.gameObject.SetActive(true);
            m_titleLabel.text = Localization.Get("UITitleunBoosterLock");
            if (m_rewards != null && m_rewards.Count > 0 && m_rewards[0] != null)
            {
                // The key is built from the first reward's numeric item id, e.g. id 5 gives
                // "UnlockItem5"; with no reward the label keeps its previous text.
                m_msgLabel.text = Localization.Get("UnlockItem" + (int) m_rewards[0].ItemId);
            }
            m_background.gameObject.SetActive(true);
        }
        m_okBtn.isEnabled = true;

        if (m_rewards != null)
        {
            //设置物品图片，文本
            for (int i = 0; i < m_rewards.Count && i < m_items.Length; i++)
            {
                RefreshItem(i);
            }
            // Placement uses the full count while only three slots are filled: four rewards take
            // the default case and sit at -185, 0 and 185.
            switch (m_rewards.Count)
            {
                case 0:
                    break;
                case 1:
                    {
                        // A single reward is centred on the parent.
                        m_items[0].localPosition = Vector3.zero;
                    }
                    break;
                case 2:
                    {
                        m_items[0].localPosition = new Vector3(-100, 0);
                        m_items[1].localPosition = new Vector3(100, 0);
                    }
                    break;
                default:
                    {
                        m_items[0].localPosition = new Vector3(-185, 0);
                        m_items[1].localPosition = new Vector3(0, 0);
                        m_items[2].localPosition = new Vector3(185, 0);
                    }
                    break;
            }
        }
    }

    public override void OnHide()
    {
        base.OnHide();
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        if (m_rewards != null)
        {
            // Only the first reward is added here; on the riddle screen nothing is added in this
            // method.
            if (GlobalVars.CurAppFlow != TAppFlow.RiddleScreen)
            {
                GameUserItemManager.ItemEvent = "UnLockItem";
                GameUserItemManager.Instance.AddItem(m_rewards[0].ItemId, m_rewards[0].Value);
            }
        }
        // Because the list is cleared, SetRewards must be called again before the next OnShow.
        m_rewards = null;

        // Hiding every slot lets a later, shorter list show only its own slots.
        for (int i = 0; i < m_items.Length; i++)
        {
            m_items[i].gameObject.SetActive(false);
        }
    }

    private void OnOk()
    {
        // Disabling OK blocks a second press while the effects play; OnShow enables it again.
        m_okBtn.isEnabled = false;
        if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
        {
            var items = new List<PurchasedItem>();
            var temp = new List<Transform>();
            var tempvalue = new List<int>();
            for (int i = 0; i < m_rewards.Count; i++)
            {
                // Rewards past the third reuse the last slot as their effect origin, e.g. index 4
                // maps to slot 2.
                Transform item = m_items[Math.Min(i, m_items.Length - 1)];
                switch (m_rewards[i].Type)
                {
                    case GameRewardType.Gold:
                        {
                            HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, item, m_rewards[i].Value);
                            break;
                        }
                    case GameRewardType.PetPoint:
                        {
                            HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, item, m_rewards[i].Value);
                            break;
                        }
                    case GameRewardType.Item:
                        {
                            items.Add(m_rewards[i].ItemId);
                            temp.Add(item);
                            tempvalue.Add(m_rewards[i].Value);
                            break;
                        }
                }
            }
            // Item rewards fly together and close the popup when they finish; if there are only
            // gold or pet points, the popup closes after a delay of 2 instead.
            if (items.Count > 0)
            {
                HudManager.Instance.PlayFlyItems(items, temp, tempvalue, () =>
                {
                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                });
            }
            else
            {
                Timer.AddDelayFunc(2, () =>
                {
                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                });
            }
            // This is scheduled with delay 1 in both branches, so it can run before the popup
            // closes.
            Timer.AddDelayFunc(1, RiddleGetReward);
        }
        else
        {
            HudManager.Instance.PlayFlyItem(m_rewards[0].ItemId, m_items[0], m_rewards[0].Value, FlyItemEnd);
        }
    }

    private void FlyItemEnd()
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        // Runs as the callback of the first reward's fly effect, after the popup closes.
        MapController.Instance.OnStageClicked(0);
    }

    private void RiddleGetReward()
    {
        RiddleManager.Singleton.GetReward();
        // Both riddle windows are refreshed after GetReward, so they are redrawn after it runs.
        UIWindowManager.Singleton.GetUIWindow<UIRiddle>().Refresh();
        UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>().Refresh();
    }

    private void RefreshItem(int index)
    {
        m_items[index].gameObject.SetActive(true);
        UILabel unlockitemCount = m_items[index].FindChild<UILabel>("UnlockitemCount");
        UISprite unlockitemImg = m_items[index].FindChild<UISprite>("UnlockitemImg");
        // English uses a lowercase " x " and other languages " X "; a value of 3 gives " x 3".
        if (GameEnviroment.Instance.CurLanguage == Language.English)
        {
            unlockitemCount.text = " x " + m_rewards[index].Value;
        }
        else
        {
            unlockitemCount.text = " X " + m_rewards[index].Value;
        }
        if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
        {
            // On the riddle screen the sprite is chosen by reward type; any other type leaves the
            // sprite unchanged.
            switch (m_rewards[index].Type)
            {
                case GameRewardType.Gold:
                    {
                        unlockitemImg.spriteName = "BoxGold";
                        break;
                    }
                case GameRewardType.Item:
                    {
                        unlockitemImg.spriteName = m_rewards[index].ItemId.ToString();
                        break;
                    }
                case GameRewardType.PetPoint:
                    {
                        unlockitemImg.spriteName = "BoxPetPoint";
                        break;
                    }
            }
        }
        else
        {
            // Outside the riddle screen, the sprite name is the PurchasedItem enum member name for
            // the item id, whatever the reward type.
            unlockitemImg.spriteName = Enum.GetName(typeof(PurchasedItem), m_rewards[index].ItemId);
        }
    }
}
