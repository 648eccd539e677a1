/*
 * Popup for a box that is still counting down, offering two ways to shorten the wait: pay gold to
 * open it at once, or watch a gift ad to cut the remaining time. It shows the price and updates a
 * live countdown on every frame. On success it refreshes UIRiddle, and after a gold purchase also
 * UIRiddleBottom. Head objects in m_frientHead are destroyed when the popup hides.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIRiddleReduceTime : UIWindow
{
    UIButton m_watchVideoBtn;
    /// <summary>
    /// Ad placement id passed to the gift-ad calls; OnCreate sets it only for one skin.
    /// </summary>
    public static string videoId = string.Empty;

    public override void OnCreate()
    {
        m_watchVideoBtn = GetChildComponent<UIButton>("WatchVideoBtn");
        AddChildComponentMouseClick("CloseBtn", OnClose);
        AddChildComponentMouseClick("OpenImmediateBtn", OnOpenImmediate);
        AddChildComponentMouseClick("WatchVideoBtn", OnAskFriendHelp);


        m_timeCountDown = GetChildComponent<TimeNumber>("OpenBoxTimeTxt");

        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
            videoId = "cdReduce";
    }
    List<CloudFriendData> m_listFriendData;
    List<GameObject> m_frientHead = new List<GameObject>();
    TimeNumber m_timeCountDown;

    public override void OnShow()
    {
        base.OnShow();

        m_listFriendData = RiddleManager.Singleton.GetHelpedFriends();
        int helpCount = RiddleManager.Singleton.GetHelpFriendCount();




        int price = RiddleManager.Singleton.GetImmediateOpenGold();
        GetChildComponent<UILabel>("UnlockGoldTxt").text = price.ToString();
        GetChildComponent<UILabel>("UnlockGoldHintTxt").text = string.Format(Localization.Get("UIRiddleUnlockGoldHint"),price);
        
        RiddleRuleData ruleData = RiddleManager.Singleton.GetCurrentRuleData();

        // The ad button is enabled only if a gift ad for videoId is available when the popup is
        // shown.
        m_watchVideoBtn.isEnabled = GlobalVars.Ads.IsGiftAdAvailable(videoId);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // The countdown display is refreshed every frame from RiddleManager.
        m_timeCountDown.SetSecond(RiddleManager.Singleton.GetCountDownLeftTime());
    }

    public override void OnHide()
    {
        base.OnHide();

        // Head objects are destroyed and the list is cleared so the next show starts empty.
        for (int i = 0; i < m_frientHead.Count; ++i)
        {
            Destroy(m_frientHead[i]);
        }
        m_frientHead.Clear();
    }

    void OnClose()
    {
        LoginState.Instance.ClosePopUpWindow(true);
    }

    /// <summary>
    /// After a successful coin charge, the spend is added to OpenBoxUseGold at an index of four
    /// slots per stage plus the box progress; for example, stage 2 with progress 1 uses index 5.
    /// Analytics events follow, then the box is opened at once, the popup closes and both riddle
    /// windows refresh. If the charge fails, the store opens on the coin tab with CartType set to
    /// UIRiddle.
    /// </summary>
    void OnOpenImmediate()
    {
        var price = RiddleManager.Singleton.GetImmediateOpenGold();
        if(PaymentManager.GetInstance().ConsumeCoins(price))
        {
            var count = (RiddleManager.Singleton.CurStageNum - 1) * 4;
            count = count + RiddleManager.Singleton.GetCurrentRewardProgress();
            LocalUser.Current.GameStatistics.OpenBoxUseGold[count] = LocalUser.Current.GameStatistics.OpenBoxUseGold[count] + price;

            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Riddle:" + PurchasedItem.Item_OpenRiddle + "_Gold");
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", price, "InRiddle", PurchasedItem.Item_OpenRiddle.ToString());
            }
            TDGAItem.OnPurchase(PurchasedItem.Item_OpenRiddle.ToString(), 1, price);

            RiddleManager.Singleton.ImmediateGetReward();
            LoginState.Instance.ClosePopUpWindow(true);
            UIWindowManager.Singleton.GetUIWindow<UIRiddle>().Refresh();
            UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>().Refresh();
            
        }
        else
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("OpenShop:NotEnoughMoney");
            }
            PaymentManager.GetInstance().CartType = "UIRiddle";
            LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
        }
    }

    /// <summary>
    /// Shows the gift ad and, in its completion callback, calls ReduceTime(6). The popup closes and
    /// UIRiddle refreshes only if that brings the remaining time to zero. Nothing happens when no
    /// ad is available.
    /// </summary>
    void OnAskFriendHelp()
    {
        if (GlobalVars.Ads.IsGiftAdAvailable(videoId))
        {
            GlobalVars.Ads.ShowGiftAd(() =>
            {
                RiddleManager.Singleton.ReduceTime(6);
                if (RiddleManager.Singleton.GetCountDownLeftTime() == 0)
                {
                    LoginState.Instance.ClosePopUpWindow(true);
                    UIWindowManager.Singleton.GetUIWindow<UIRiddle>().Refresh();
                }
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:Reduce Riddle Time");
                }
                
            }, videoId);
        }
    }

    void RefreshHead(int index)
    {
        var friends = RiddleManager.Singleton.GetRecievedHelpFriends(RiddleManager.Singleton.CurStageNum);
        var nameTxt = UIToolkits.FindComponent<UILabel>(m_frientHead[index].transform, "NameLabel");
        var socialHead = UIToolkits.FindComponent<SocialHeadTexture>(m_frientHead[index].transform, "SocialHead");
        var isSelected = UIToolkits.FindComponent<Transform>(m_frientHead[index].transform, "Selected");

        m_frientHead[index].gameObject.SetActive(true);
        if (index < m_listFriendData.Count)
        {
            socialHead.TryDisplayHead(m_listFriendData[index].HeadUrl);
            nameTxt.text = m_listFriendData[index].DisplayName;
            isSelected.gameObject.SetActive(friends.Contains(m_listFriendData[index].FriendUserId));

        }
        else
        {
            socialHead.BeforeLoadingImg.spriteName = "Headunset";
            socialHead.LoadingImg.gameObject.SetActive(false);
            nameTxt.text = string.Empty;
            isSelected.gameObject.SetActive(false);
        }
    }

}
