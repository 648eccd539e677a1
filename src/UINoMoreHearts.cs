/*
 * Runs the out-of-hearts popup. It shows the heart count and refill countdown, lets the player
 * spend or buy single and multi-heart items, and may offer a rewarded video for a free heart. It
 * then routes back to the stage or to the map. OnCreate finds the child widgets and wires the
 * buttons. OnShow computes the video offer before refreshing the buttons, because its analytics
 * check reads that result. OnUpdate drives the countdown each frame and calls RefreshHeartDisplay
 * only when the max-board state stops matching the heart count. The static ClickedStageNumber
 * carries which stage to reopen from the map once a heart is available.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UINoMoreHearts : UIWindow
{
    /// <summary>
    /// Stage to reopen from the map once the player has a heart; -1 means none, and
    /// RefreshHeartDisplay treats any value above -1 as a reason to show the play button.
    /// </summary>
    public static int ClickedStageNumber = -1;
    /// <summary>
    /// Video placement passed to the ad calls; it stays empty unless the skin is JellyJam, where
    /// OnCreate sets it.
    /// </summary>
    string heartVideoId = string.Empty;
    UILabel m_MessageLabel;
    UILabel m_CountDown;
    UILabel m_CountDownShadow;
    UILabel m_AskFriendLabel;

    UIButton m_askfriendBtn;
    UIButton m_watchVideoBtn;
    Transform m_adBoard;
    UIButton m_askFriendHeartBtn;
    UISprite m_mapHeartFront;
    UISprite m_heartLine;
    UILabel m_heartNum;
    UILabel m_heartNumShadow;
    UIButton m_facebookBtn;
    UIButton m_1HeartBtn;
    UIButton m_5HeartBtn;
    UIButton m_playBtn;
    ParticleSystem m_getHeartParticle;
    Transform m_heartRecoveringBoard;
    Transform m_heartMaxBoard;

    /// <summary>
    /// Result of the last RefreshADBtn run; OnShow reads it for the no-coins analytics event, so
    /// RefreshADBtn must run before that check.
    /// </summary>
    bool m_showAD = false;

    public override void OnCreate()
    {
        base.OnCreate();

        // Cleared on creation so the play button does not reopen a stage picked before this window
        // existed.
        ClickedStageNumber = -1;
        m_MessageLabel = GetChildComponent<UILabel>("MessageLabel");
        m_CountDown = GetChildComponent<UILabel>("CountLabel");
        m_CountDownShadow = GetChildComponent<UILabel>("CountLabelShadow");
        m_AskFriendLabel = GetChildComponent<UILabel>("AskFriendLabel");

        m_mapHeartFront = GetChildComponent<UISprite>("HeartFront");
        m_heartLine = GetChildComponent<UISprite>("HeartLine");

        m_heartNum = GetChildComponent<UILabel>("HeartNum");
        m_heartNumShadow = GetChildComponent<UILabel>("HeartNumShadow");

        m_facebookBtn = GetChildComponent<UIButton>("FacebookBtn");
        m_watchVideoBtn = GetChildComponent<UIButton>("WatchVideoBtn");

        m_playBtn = GetChildComponent<UIButton>("PlayGameBtn");
        // The video button starts hidden; RefreshADBtn decides on each show whether it appears.
        m_watchVideoBtn.gameObject.SetActive(false);

        // Play closes the popup first, then either reopens the stage info inside a game or, on the
        // map, re-clicks the remembered stage; on the map with no remembered stage it only closes.
        AddChildComponentMouseClick("PlayGameBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game)
            {
                GameState.Instance.PopUpStageInfo();
            }
            else if (ClickedStageNumber > -1)
            {
                MapController.Instance.ClickStage(ClickedStageNumber);
            }
        });
        m_1HeartBtn = GetChildComponent<UIButton>("Heart1Btn");
        m_5HeartBtn = GetChildComponent<UIButton>("Heart5Btn");

        m_getHeartParticle = GetChildComponent<ParticleSystem>("HeartFullEffect");
        m_heartRecoveringBoard = GetChildComponent<Transform>("HeartRecovering");
        m_heartMaxBoard = GetChildComponent<Transform>("HeartMax");

        AddChildComponentMouseClick("Heart1Btn", () =>
        {
            GameUserItemManager.ItemEvent = "NoMoreHeart";
            // A true result means an owned one-heart item was spent; otherwise the else branch
            // opens the purchase window instead of granting anything.
            if (GameUserItemManager.Instance.UseItem(PurchasedItem.Item_AddOneHeart, 1))
            {
                AudioController.Play("Purchase");
                HeartManager.HeartEvent = "NoMoreHeart";
                HeartManager.AddHeart(1);
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Heart", 1, "UseItem", "AddOnHeart");
                }
                // Remembering the current stage lets RefreshHeartDisplay show the play button even
                // outside a game, now that a heart exists.
                ClickedStageNumber = GlobalVars.CurStageNum;
                m_getHeartParticle.gameObject.SetActive(true);
                m_getHeartParticle.Play(true);
                RefreshHeartDisplay();
            }
            else
            {
                // Without the item, the payment context (cart type, item being bought and event
                // tags) is filled in before UIGetItem pops up as a sub-window over this one.
                PaymentManager.GetInstance().CartType = "UINoMoreHeart";
                GlobalVars.UsingItem = PurchasedItem.Item_AddOneHeart;
                PaymentManager.CoinsEvent = "NoMoreHeart";
                GameUserItemManager.ItemEvent = "NoMoreHeart";
                BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
            }
        });
        AddChildComponentMouseClick("Heart5Btn", () =>
        {
            GameUserItemManager.ItemEvent = "NoMoreHeart";
            // Same use-or-buy split as the one-heart button, but it spends an Item_Hearts and
            // passes 6 to AddHeart.
            if (GameUserItemManager.Instance.UseItem(PurchasedItem.Item_Hearts, 1))
            {
                AudioController.Play("Purchase");
                m_getHeartParticle.gameObject.SetActive(true);
                m_getHeartParticle.Play(true);
                ClickedStageNumber = GlobalVars.CurStageNum;
                HeartManager.HeartEvent = "NoMoreHeart";
                HeartManager.AddHeart(6);
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Heart", HeartManager.MaxHeartCount - HeartManager.HeartCount, "UseItem", "Add5Heart");
                }
                RefreshHeartDisplay();
            }
            else
            {
                GlobalVars.UsingItem = PurchasedItem.Item_Hearts;
                PaymentManager.GetInstance().CartType = "UINoMoreHeart";
                PaymentManager.CoinsEvent = "NoMoreHeart";
                GameUserItemManager.ItemEvent = "NoMoreHeart";
                BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
            }
        });

        m_adBoard = GetChildComponent<Transform>("AdBoard");

        m_askFriendHeartBtn = GetChildComponent<UIButton>("AskFriendHeartBtn");

        // Both start hidden: RefreshHeartDisplay can show the ask-friend button and RefreshADBtn
        // the ad board when their conditions hold.
        m_askFriendHeartBtn.gameObject.SetActive(false);
        m_adBoard.gameObject.SetActive(false);
        
        // Closing from inside a game leaves the game for the map; on the map the popup just
        // closes.
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game)
            {
                GameState.Instance.BackToMap();
            }
        });
        AddChildComponentMouseClick("GotoStoreBtn", () =>
        {
            PaymentManager.GetInstance().CartType = "UINoMoreHeart";
            // The store opens on its coin tab through whichever state object is active, login or
            // game.
            if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Login)
            {
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            }
            else
            {
                GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            }
        });
        AddChildComponentMouseClick("FacebookBtn", () =>
        {
        });
        // Only the JellyJam skin uses a named video placement; other skins keep the empty id.
        if(GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            heartVideoId = "freeLife";
        }
        AddChildComponentMouseClick("WatchVideoBtn", () =>
        {
            // Everything below runs in the callback handed to ShowVideo, not at click time.
            GlobalVars.Ads.ShowVideo(() =>
            {
                string popUI = string.Empty;
                if(GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
                {
                    DateTime now = System.DateTime.Now;
                    string fistHeartkey = "firstViewHeartAd";
                    DateTime date = DateTime.MinValue;
                    // Days since the stored first-view tick; an unset key falls back to
                    // DateTime.MinValue, so the first view ever counts as more than a day ago.
                    // Example: stored yesterday at 09:00, now today at 10:00, gives about 1.04
                    // days, so the reward is the infinite-heart item.
                    bool isHeartLimit = ((now - new DateTime(DB.GetLong(fistHeartkey, date.Ticks))).TotalDays >= 1.0);
                    if (isHeartLimit)
                    {
                        // Storing now restarts the one-day window, so further views within 24
                        // hours grant a single heart instead.
                        DB.SetLong("firstViewHeartAd", System.DateTime.Now.Ticks);
                        popUI = "UIGotHeartLimit";
                        GameUserItemManager.ItemEvent = "NorMoreHeart_UnLimit";
                        GameUserItemManager.Instance.AddItem(PurchasedItem.Item_InfiniteHeart, 1, 1);
                        if (GameEnviroment.Instance.EnableGA)
                        {
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Heart", 1f, "Ads", "Limit_1_Hour");
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:GetLimitHeart");
                        }
                        // The infinite-heart item flies toward the map heart icon as visual
                        // feedback.
                        HudManager.Instance.FlyItem(PurchasedItem.Item_InfiniteHeart, m_mapHeartFront.transform, 1, null);
                    }
                    else 
                    {
                        popUI = "UIGotHeart";
                        HeartManager.HeartEvent = "NoMoreHeart";
                        HeartManager.AddHeart(1);
                        if (GameEnviroment.Instance.EnableGA)
                        {
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Heart", 1f, "Ads", "Add1Heart");
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:GetHeart");
                        }
                    }
                }
                else
                {
                    popUI = "UIGotHeart";
                    HeartManager.AddHeart(1);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Heart", 1f, "Ads", "Add1Heart");
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:GetHeart");
                    }
                }
                // Every branch above sets popUI, so the message key is either UIGotHeart or
                // UIGotHeartLimit.
                UIMessageBox.Show(Localization.Get(popUI));
                // The watch time is kept both on LocalUser and in DB; RefreshADBtn compares
                // against the LocalUser value to enforce its 600-second gap.
                LocalUser.Current.LastWatchHeartVideoTick = System.DateTime.Now.Ticks;
                DB.SetLong("LastWatchHeartVideoTickL", LocalUser.Current.LastWatchHeartVideoTick);
            }, heartVideoId);
        });
        AddChildComponentMouseClick("AskFriendHeartBtn", () =>
        {
            UIWindowManager.Singleton.CreateWindow<UIFriendsRequest>().ShowFriendRequestUI(0);
        });
        m_askfriendBtn = GetChildComponent<UIButton>("AskfriendsBtn");
        UISprite img = GetChildComponent<UISprite>("AdBoard");
        // The ad board is stretched to one unit wider than the screen width.
        img.width = BaseApplication.BaseSingleton.Width + 1;
    }

    /// <summary>
    /// Syncs the play and ask-friend buttons, the recovering/max boards, the two heart buttons and
    /// their count badges with the current hearts and owned items. It is called from OnShow, after
    /// a heart button succeeds, and from OnUpdate when the full/not-full state changes.
    /// </summary>
    void RefreshHeartDisplay()
    {
        // Play is offered only with at least one heart and somewhere to go: a running game or a
        // remembered stage. Example: on the map with ClickedStageNumber at -1 and 3 hearts, the
        // play button stays hidden.
        if ((BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game || ClickedStageNumber > -1) && HeartManager.HeartCount > 0)
        {
            m_playBtn.gameObject.SetActive(true);
            m_askFriendHeartBtn.gameObject.SetActive(false);
        }
        else
        {
            m_playBtn.gameObject.SetActive(false);
            // Ask-friend appears only with a successful cloud login; otherwise the button keeps
            // whatever active state it already had.
            if(CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
                m_askFriendHeartBtn.gameObject.SetActive(true);
        }
        // The recovering board shows below max and the max board when full; OnUpdate reads the max
        // board's active state to detect when a refresh is needed again.
        if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
        {
            m_heartMaxBoard.gameObject.SetActive(false);
            m_heartRecoveringBoard.gameObject.SetActive(true);
        }
        else
        {
            m_heartMaxBoard.gameObject.SetActive(true);
            m_heartRecoveringBoard.gameObject.SetActive(false);
        }
        var label = UIToolkits.FindComponent<UILabel>(m_1HeartBtn.transform, "Label");
        int itemCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart);
        // Owning the item makes this a Use button, enabled only while hearts are below max and
        // dimmed to half alpha when full; not owning it shows an orange Buy button.
        if (itemCount > 0)
        {
            label.text = Localization.Get("UIUse");
            // JewelMania uses its own button sprite for the Use state.
            if(GameEnviroment.Instance.CurSkin == SkinName.JewelMania)
            {
                m_1HeartBtn.normalSprite = "BtnMid1";
            }
            else
            {
                m_1HeartBtn.normalSprite = "BtnMid";
            }
            if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
            {
                SetButtonAlpha(m_1HeartBtn.transform, 1.0f);
                m_1HeartBtn.enabled = true;
            }
            else
            {
                m_1HeartBtn.enabled = false;
                SetButtonAlpha(m_1HeartBtn.transform, 0.5f);
            }
        }
        else
        {
            label.text = Localization.Get("UIBuy");
            m_1HeartBtn.normalSprite = "BtnMidOrange";
        }

        // The same label, sprite and enable logic applies to the multi-heart button, keyed on
        // Item_Hearts.
        label = UIToolkits.FindComponent<UILabel>(m_5HeartBtn.transform, "Label");
        itemCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts);
        if (itemCount > 0)
        {
            label.text = Localization.Get("UIUse");
            if (GameEnviroment.Instance.CurSkin == SkinName.JewelMania)
            {
                m_5HeartBtn.normalSprite = "BtnMid1";
            }
            else
            {
                m_5HeartBtn.normalSprite = "BtnMid";
            }
            if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
            {
                SetButtonAlpha(m_5HeartBtn.transform, 1.0f);
                m_5HeartBtn.enabled = true;
            }
            else
            {
                m_5HeartBtn.enabled = false;
                SetButtonAlpha(m_5HeartBtn.transform, 0.5f);
            }
        }
        else
        {
            label.text = Localization.Get("UIBuy");
            m_5HeartBtn.normalSprite = "BtnMidOrange";
        }

        // Count badges show how many of each item are owned and hide when the count is zero.
        UILabel freeItemLabel = GetChildComponent<UILabel>("FreeItem1");
        itemCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart);
        if (itemCount > 0)
        {
            freeItemLabel.text = itemCount.ToString();
            freeItemLabel.gameObject.SetActive(true);
        }
        else
        {
            freeItemLabel.gameObject.SetActive(false);
        }
        freeItemLabel = GetChildComponent<UILabel>("FreeItem5");
        itemCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts);
        if (itemCount > 0)
        {
            freeItemLabel.gameObject.SetActive(true);
            freeItemLabel.text = itemCount.ToString();
        }
        else
        {
            freeItemLabel.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Finds every UIWidget under the transform through UIToolkits.FindComponents and sets each
    /// one's alpha, so the whole button dims or restores together.
    /// </summary>
    void SetButtonAlpha(Transform trans, float alpha)
    {
        List<UIWidget> widgetArr = new List<UIWidget>();
        UIToolkits.FindComponents(trans, widgetArr);
        foreach (UIWidget widget in widgetArr)
        {
            widget.alpha = alpha;
        }
    }
    /// <summary>
    /// While below max, this derives the seconds until the next heart from HeartManager's interval
    /// and last heart time, then fills the heart icon and moves its line to match.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();

        if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
        {
            int heartInterval = HeartManager.GetHeartInterval();
            TimeSpan timeSpan = GlobalVars.TimeUtcNow - HeartManager.GetHeartTime;
            // Example: an interval of 1800 s with 600 s elapsed gives timeLeft 1200, shown as
            // 00:20:00, and a fillAmount of 600/1800 = 0.33.
            int timeLeft = heartInterval - (int)timeSpan.TotalSeconds;
            int minutes = timeLeft / 60;
            int seconds = timeLeft % 60;
            this.m_mapHeartFront.fillAmount = (heartInterval - timeLeft) / ((float)heartInterval);
            if (!this.m_heartLine.isVisible)
            {
                this.m_heartLine.gameObject.SetActive(true);
            }
            // The line rises with the fill: at 0.33 its y is -72 + 144 × 0.33 ≈ -24, and below its
            // x scale becomes 0.1 + 1.3 × 0.33 ≈ 0.53.
            this.m_heartLine.LocalPositionY(Mathf.Lerp(-72, 72, m_mapHeartFront.fillAmount));
            // Below a fill of 0.31 the line's x is interpolated from 25 toward 7; at or above it,
            // x is pinned at 7.
            if (m_mapHeartFront.fillAmount < 0.31)
            {
                this.m_heartLine.LocalPositionX(Mathf.Lerp(25f, 7f, this.m_mapHeartFront.fillAmount / 0.13f));
            }
            else
            {
                this.m_heartLine.LocalPositionX(7f);
            }
            this.m_heartLine.transform.LocalScaleX(Mathf.Lerp(0.1f, 1.4f, m_mapHeartFront.fillAmount));
            
            // The hour part is fixed at 00.
            m_CountDown.text = "00:" + minutes.ToString("D2") + ":" + seconds.ToString("D2");
            m_MessageLabel.text = string.Format(Localization.Get("NoMoreHeart"));

            // A max board still active while below max means hearts just dropped from full, so the
            // display is refreshed once; the else branch handles the reverse change when hearts
            // reach max.
            if (this.m_heartMaxBoard.gameObject.activeSelf)
            {
                RefreshHeartDisplay();
            }
        }
        else
        {
            if (!m_heartMaxBoard.gameObject.activeSelf)
            {
                RefreshHeartDisplay();
            }
        }
        // Shadow labels copy the main labels each frame; when full, the countdown keeps its last
        // text.
        m_CountDownShadow.text = this.m_CountDown.text;
        m_heartNum.text = HeartManager.HeartCount.ToString();
        m_heartNumShadow.text = HeartManager.HeartCount.ToString();
    }

    /// <summary>
    /// Decides whether to offer the rewarded video, stores the answer in m_showAD, and then shows
    /// either the video button or, for a heart cap of 5, the ad board.
    /// </summary>
    void RefreshADBtn()
    {
        m_showAD = false;
        // No video is offered when hearts are full, any heart item is owned, or coins exceed 200.
        if (HeartManager.HeartCount == HeartManager.MaxHeartCount ||
            GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart) > 0 ||
            GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) > 0 ||
            LocalUser.Current.Coins > 200)
        {
            m_showAD = false;
        }
        else if (GlobalVars.Ads.CanPlayVideo(heartVideoId))
        {
            if (LocalUser.Current.PayScore <= CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val)
            {
                // DateTime ticks are 100 ns, so dividing by 10,000,000 gives seconds. Example: a
                // last watch 5 minutes ago gives 300, which is not above 600, so no video is
                // offered.
                long lastWatchDiff = (DateTime.Now.Ticks - LocalUser.Current.LastWatchHeartVideoTick) / 10000000;
                if (lastWatchDiff > 600 || GameEnviroment.Instance.DisableRewardedVideoIntervalControll)
                {
                    m_showAD = true;
                }
                else
                {
                    m_showAD = false;
                }
            }
        }

        if (m_showAD)
        {
            m_watchVideoBtn.gameObject.SetActive(true);
            m_adBoard.gameObject.SetActive(false);
            // The JellyJam text uses the same one-day check as the video reward, announcing the
            // infinite-heart reward when it is due.
            if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
            {
                DateTime now = System.DateTime.Now;
                string fistHeartkey = "firstViewHeartAd";
                DateTime date = DateTime.MinValue;              
                if ((now - new DateTime(DB.GetLong(fistHeartkey, date.Ticks))).TotalDays >= 1.0)
                {                   
                    GetChildComponent<UILabel>("WatchVideoText").text = Localization.Get("UIWatchVideoClick1");
                }
                else
                {
                    GetChildComponent<UILabel>("WatchVideoText").text = Localization.Get("UIWatchVideoClick");
                    GetChildComponent<UILabel>("VideoBtnTxt").text = Localization.Get("UIWatchAdToGetHeart");
                }
            }
        }
        else
        {
            m_watchVideoBtn.gameObject.SetActive(false);
            // Without a video, the ad board is shown only when the heart cap is 5.
            if (HeartManager.MaxHeartCount == 5)
            {
                m_adBoard.gameObject.SetActive(true);
            }
            else
            {
                m_adBoard.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Resets the per-show visuals and runs RefreshADBtn before RefreshHeartDisplay, because the
    /// analytics check at the end reads m_showAD.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        m_getHeartParticle.gameObject.SetActive(false);
        m_askfriendBtn.gameObject.SetActive(false);
        m_AskFriendLabel.gameObject.SetActive(false);
        RefreshADBtn();
        RefreshHeartDisplay();
        // The rest applies only when the player has no hearts at all.
        if (HeartManager.HeartCount == 0)
        {
            // The flag lets the statistics below count once while it stays true. An owned heart
            // item counts a with-item case; otherwise more coins than the one-heart price counts a
            // with-coins case.
            if (GlobalVars.NoMoreHeartState == false)
            {
                GlobalVars.NoMoreHeartState = true;
                if (GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart) > 0 || GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) > 0)
                {
                    LocalUser.Current.GameStatistics.NoHeartWithItemCount++;
                }
                else if (LocalUser.Current.Coins > GameUserItemManager.Instance.GetItem(PurchasedItem.Item_AddOneHeart).ItemData.Price)
                {
                    LocalUser.Current.GameStatistics.NoHeartWithCoinsCount++;
                }
            }
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UI:NoMoreHeart Pop");
            }
            // This extra event needs no video on offer, fewer coins than the price of
            // CapsConfig.GameItems[21], and zero heart items of either kind.
            if (GameEnviroment.Instance.EnableGA && !m_showAD && LocalUser.Current.Coins < CapsConfig.GameItems[21].Price)
            {
                int itemCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart);
                itemCount += GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts);
                if (itemCount == 0)
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UI:MoreHeart Pop and No Coins and Items");
            }
        }
    }

    /// <summary>
    /// Picks at most one follow-up after the hide effect: a gift bag or the social login popup.
    /// </summary>
    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();

        // Day of year of the last gift-bag pop, compared below so the bag is offered at most once
        // per calendar day.
        int dayOfYear = DB.GetInt("LastPopHeartPackageDay");
        // The gift bag requires a cloud login, more than 30 available stages, under 20 coins, no
        // hearts and no heart items.
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess &&
            LocalUser.Current.StageAvailableCount > 30 &&
            LocalUser.Current.Coins < 20 &&
            HeartManager.HeartCount == 0 &&
            System.DateTime.Now.DayOfYear != dayOfYear &&
            GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart) == 0 &&
            GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) == 0
            )
        {
            UIGift.analyticsPosition = "NoMoHeart";
            if (LocalUser.Current.GameStatistics.HasPayment)
            {
                // Players with a payment history get the bag with 5 as the first argument, others
                // with 3.
                UIGift.PopGitBag(5, false, true, true);
            }
            else
            {
                UIGift.PopGitBag(3, false, true, true);
            }
            // Recording today's day blocks another gift-bag pop until the day changes.
            DB.SetInt("LastPopHeartPackageDay", System.DateTime.Now.DayOfYear);
        }
        else if (GameEnviroment.Instance.OffLineMode == false &&
            LocalUser.Current.StageAvailableCount >= 30 &&
            HeartManager.HeartCount == 0 && 
            SocialLoginManager.Instance.HasCreatedSocialLoginAdapter() &&
            CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess &&
            (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.None ||
            SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.Failed))
        {
            GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIFacebookPop>());
        }
    }
}
