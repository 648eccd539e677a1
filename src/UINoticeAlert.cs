/*
 * Shows a notification's message and its rewards as a row of item slots, and grants every reward
 * when MidBtn is clicked. SetPushItem stores the notification and lays out one slot per reward,
 * cloning the template slot as needed. The click handler walks the same reward list and uses each
 * index to pick the slot its fly effect starts from, so SetPushItem must run before the click.
 * After granting, the popup closes through LoginState two seconds later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UINoticeAlert : UIWindow
{
    /// <summary>
    /// Notification stored by SetPushItem and read again by the click handler.
    /// </summary>
    NotificationManager.NotificationItem m_noticeItem;
    Transform m_item;
    /// <summary>
    /// Slot transforms by reward index; the first entry is the template Item1, and later ones are
    /// clones kept for reuse.
    /// </summary>
    List<Transform> m_list = new List<Transform>();

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("MidBtn", () =>
        {
            // Disabling the button before granting means a second click cannot grant the rewards
            // twice.
            GetChildComponent<UIButton>("MidBtn").isEnabled = false;
            int index = 0;
            float waitTime = 0;
            // The index advances in step with the rewards, so m_list[index] is the slot
            // SetPushItem filled for that reward.
            foreach (var rewardItem in m_noticeItem.Rewards.Items)
            {
                if (rewardItem.Type == GameRewardType.Gold)
                {
                    PaymentManager.CoinsEvent = "Notice";
                    PaymentManager.GetInstance().AddCoins(rewardItem.Value);
                    waitTime = Mathf.Max(waitTime, HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, m_list[index], rewardItem.Value));
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", rewardItem.Value, "NoticeReward", "NoticeDay" + m_noticeItem.AlertDay);
                    }
                    TDGAVirtualCurrency.OnReward(rewardItem.Value, "NoticeReward");
                }
                else if (rewardItem.Type == GameRewardType.Item)
                {
                    GameUserItemManager.ItemEvent = "Notice";
                    GameUserItemManager.Instance.AddItem(rewardItem.ItemId, rewardItem.Value);
                    HudManager.Instance.PlayFlyItem(rewardItem.ItemId, m_list[index], rewardItem.Value, null);
                    waitTime = Mathf.Max(waitTime, 1.5f);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        // The resource name is the item enum name without underscores; for
                        // example, Item_Hearts becomes ItemHearts.
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, ((PurchasedItem)(rewardItem.ItemId)).ToString().Replace("_", ""), rewardItem.Value, "NoticeReward", "NoticeDay" + m_noticeItem.AlertDay);
                    }
                }
                else if (rewardItem.Type == GameRewardType.PetPoint)
                {
                    PetManager.Singleton.AddPetPoint(rewardItem.Value);
                    waitTime = Mathf.Max(waitTime, HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, m_list[index], rewardItem.Value));
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", rewardItem.Value, "NoticeReward", "NoticeDay" + m_noticeItem.AlertDay);
                    }
                }
                index++;
            }
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("PushBackRewards");
            }
            // The window closes through LoginState 2 seconds after the rewards are granted.
            Timer.AddDelayFunc(2.0f, () =>
            {
                LoginState.Instance.ClosePopUpWindow();
            });
        });
        m_item = GetChildComponent<Transform>("Item1");
        // The template becomes slot 0, and clones are positioned relative to it.
        m_list.Add(m_item);
    }

    public void SetPushItem(NotificationManager.NotificationItem notice)
    {
        m_noticeItem = notice;

        // Hiding every slot first keeps slots left over from a longer earlier list out of view.
        foreach (var trans in m_list)
        {
            trans.gameObject.SetActive(false);
        }
        for (int i = 0; i < notice.Rewards.Items.Count; i++)
        {
            Transform item = null;
            // Slots are cloned only when the list is shorter than the reward count, then reused on
            // later calls.
            if (m_list.Count <= i)
            {
                item = UIToolkits.Instantiate(m_item.gameObject).transform;
                m_list.Add(item);
            }
            else
            {
                item = m_list[i];
            }
            item.gameObject.SetActive(true);
            // Slots sit 170 units apart from the first: three rewards land at x0, x0 + 170 and x0
            // + 340.
            item.LocalPositionX(m_list[0].localPosition.x + 170 * i);
            if (notice.Rewards.Items[i].Type == GameRewardType.Gold)
            {
                UIToolkits.FindComponent<UISprite>(item, "Img").spriteName = "BoxGold";
            }
            if (notice.Rewards.Items[i].Type == GameRewardType.Item)
            {
                // Item rewards use the item enum name as their sprite name.
                UIToolkits.FindComponent<UISprite>(item, "Img").spriteName = ((PurchasedItem)(notice.Rewards.Items[i].ItemId)).ToString();
            }
            if (notice.Rewards.Items[i].Type == GameRewardType.PetPoint)
            {
                UIToolkits.FindComponent<UISprite>(item, "Img").spriteName = "BoxPetPoint";
            }
            UIToolkits.FindComponent<UILabel>(item, "Num").text = notice.Rewards.Items[i].Value.ToString();
        }

        GetChildComponent<UILabel>("MessageLabel").text = notice.Content;
    }
}
