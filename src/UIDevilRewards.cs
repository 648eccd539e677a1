/*
 * Shows the rewards of hard stage 18 and pays them out when the player takes the plain or the
 * ad-doubled option. OnCreate collects two reward slots and wires both buttons, and OnShow fills
 * the slots from the stage config and sets the double button from ad availability. Both buttons
 * lead to GetReward, which disables the next-level button as a one-shot guard, credits the rewards
 * through GetRewards and plays fly animations. It then opens the retry window, either from the
 * first item's fly callback or, when there are no items, after a delay.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class UIDevilRewards : UIWindow
{    
    private UIButton                m_nextLevelBtn;
    private UIButton                m_doubleBtn;

    /// <summary>
    /// Running totals that GetRewards adds to. GetReward passes them as the amounts shown by the
    /// gold and pet-point fly effects.
    /// </summary>
    private int                     m_goldWhenGetReward = 0;
    private int                     m_CPWhenGetReward = 0;
    private HardStage               m_hardStage;
    private List<Transform>         m_rewards = new List<Transform>();

    /// <summary>
    /// Stays empty unless the skin is JellyJam. It is the key used to check for and show the gift
    /// ad.
    /// </summary>
    private string videoId = string.Empty;

    public override void OnCreate()
    {
        base.OnCreate();


        // There are only two slots, "Reward0" and "Reward1", so stage rewards past the second are
        // never shown.
        for (int i = 0; i < 2; i++)
        {
            m_rewards.Add(GetChildComponent<Transform>("Reward" + i));
        }

        m_nextLevelBtn = GetChildComponent<UIButton>("NextLevelBtn");
        m_doubleBtn = GetChildComponent<UIButton>("DoubleBtn");

        AddChildComponentMouseClick("NextLevelBtn", OnNormalReward);
        AddChildComponentMouseClick("DoubleBtn", OnDoubleReward);

        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            videoId = "hardLevelReward";
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        // Re-enabled on each show because GetReward disables it to block a second claim.
        m_nextLevelBtn.isEnabled = true;        
        m_hardStage = CapsConfig.GetHardStage(18);

        // Runs to the larger of the reward count and the slot count. Slots with a matching reward
        // are filled, slots without one are hidden, and extra rewards are skipped. For example,
        // one reward and two slots shows Reward0 and hides Reward1.
        for (int i = Math.Max(m_hardStage.Rewards.Items.Count, m_rewards.Count), index = 0; index < i; index++)
        {  
            if (index < m_rewards.Count && index < m_hardStage.Rewards.Items.Count)
            {
                m_rewards[index].gameObject.SetActive(true);
                UIMission.RefreshReward(m_rewards[index], m_hardStage.Rewards.Items[index]);

                if(m_hardStage.Rewards.Items[index].Type == GameRewardType.Item)
                {
                    UILabel itemNameLabel = UIToolkits.FindComponent<UILabel>(m_rewards[index], "ItemName");
                    itemNameLabel.text = Localization.Get("ItemName" + ((int)m_hardStage.Rewards.Items[index].ItemId));

                }
                else if(m_hardStage.Rewards.Items[index].Type == GameRewardType.Gold)
                {
                    UILabel itemNameLabel = UIToolkits.FindComponent<UILabel>(m_rewards[index], "ItemName");
                    itemNameLabel.text = Localization.Get("TxtGold");
                }
            }
            else if (m_rewards.Count > index)
            {
                m_rewards[index].gameObject.SetActive(false);
            }
        }

        // One reward moves the container to x=123, while two rewards put it at 0. Any other count
        // leaves the position as it was.
        if(m_hardStage.Rewards.Items.Count == 1)
        {
            GetChildComponent<Transform>("RewardTrans").LocalPositionX(123f);
        }
        else if (m_hardStage.Rewards.Items.Count == 2)
        {
            GetChildComponent<Transform>("RewardTrans").LocalPositionX(0f);
        }

        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            m_doubleBtn.isEnabled = GlobalVars.Ads.IsGiftAdAvailable(videoId);
        }
    }

    private void GetRewards(GameRewards reward, bool isDouble = false)
    {
        int multiple = isDouble ? 2 : 1;
        foreach (GameRewards.RewardValue item in reward.Items)
        {
            // Local copy that the delayed lambdas capture.
            GameRewards.RewardValue rewardValue = item;
            if (item.Type == GameRewardType.Gold)
            {
                // The total grows at once, but the coins are credited one second later by the
                // timer. For example, a value of 50 doubled adds 100 here and calls AddCoins(100).
                m_goldWhenGetReward += rewardValue.Value * multiple;
                Timer.AddDelayFunc(1f, (() =>
                {
                    PaymentManager.CoinsEvent = "HardLevel";
                    PaymentManager.GetInstance().AddCoins(rewardValue.Value * multiple);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source , "Coins", rewardValue.Value * multiple, "DevilStage", "DevilStage" + GlobalVars.CurStageNum);
                    }
                    TDGAVirtualCurrency.OnReward(rewardValue.Value, "DevilStage");
                }));
            }
            else if (item.Type == GameRewardType.PetPoint)
            {
                m_CPWhenGetReward += rewardValue.Value * multiple;
                Timer.AddDelayFunc(1f, (() =>
                {
                    PetManager.Singleton.AddPetPoint(rewardValue.Value * multiple);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", rewardValue.Value * multiple, "DevilStage", "DevilStage" + GlobalVars.CurStageNum);
                    }
                }));
            }
            else if (item.Type == GameRewardType.Item)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    // Uses the item id with its underscores removed as the analytics resource
                    // name.
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, item.ItemId.ToString().Replace("_", string.Empty), rewardValue.Value * multiple, "DevilStage", "DevilStage" + GlobalVars.CurStageNum);
                }
                GameUserItemManager.ItemEvent = "HardLevel";
                // Unlike gold and pet points, items are credited at once, with no delay.
                GameUserItemManager.Instance.AddItem(item.ItemId, rewardValue.Value * multiple, item.TimeLimit);
            }
        }
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
    }

    private void OnNormalReward()
    {
        GetReward();
    }

    private void OnDoubleReward()
    {
        // Requires the next-level button to be enabled, so a reward already claimed cannot be
        // doubled. The ad callback checks again because a plain claim could happen while the ad
        // plays.
        if (m_nextLevelBtn.isEnabled && GlobalVars.Ads.IsGiftAdAvailable(videoId))
        {
            GlobalVars.Ads.ShowGiftAd(() => { if (m_nextLevelBtn.isEnabled) GetReward(true); }, videoId);
        }
    }

    private void GetReward(bool isDouble = false)
    {
        // Disabled first, which makes OnDoubleReward and the ad callback refuse any further claim.
        m_nextLevelBtn.isEnabled = false;
        bool noItemFly = false;
        int multiple = isDouble ? 2 : 1;
        
        GetRewards(m_hardStage.Rewards, isDouble);
        for (int index = 0; index < m_rewards.Count && index < m_hardStage.Rewards.Items.Count; index++)
        {
            if (m_hardStage.Rewards.Items[index].Type == GameRewardType.Item)
            {
                System.Action callback = null;
                // Only the first item fly gets FlyItemEnd, because noItemFly becomes true after
                // it. This way the retry window opens once.
                if (!noItemFly)
                {
                    callback = (FlyItemEnd);

                }
                HudManager.Instance.PlayFlyItem(m_hardStage.Rewards.Items[index].ItemId, m_rewards[index], m_hardStage.Rewards.Items[index].Value * multiple, callback);
                noItemFly = true;
            }
            else if (m_hardStage.Rewards.Items[index].Type == GameRewardType.PetPoint)
            {
                HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, m_rewards[index], m_CPWhenGetReward);
            }
            else if (m_hardStage.Rewards.Items[index].Type == GameRewardType.Gold)
            {
                HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, m_rewards[index], m_goldWhenGetReward);
            }
        }

        // With no item reward, no fly callback would open the retry window, so a timer opens it
        // instead.
        if (!noItemFly)
        {
            Timer.AddDelayFunc(1.5f, () =>
            {                
                GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRetry>());
            });
        }
    }

    /// <summary>
    /// Fly-end callback of the first item reward. It moves on to the retry window.
    /// </summary>
    private void FlyItemEnd()
    {
        GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRetry>());
    }    
}
