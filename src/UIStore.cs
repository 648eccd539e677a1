/*
 * Runs the store popup, which has three tabs: gift bags, items bought with coins, and coin
 * packages. Each tab's rows are built from game config and payment data whenever that tab is
 * selected. OnCreate loads the tab-separated StoreSetting table, caches the store items and finds
 * the child widgets; OnShow reloads the timed bag state from local storage, and OnUpdate counts it
 * down. SetTab switches the visible panel and calls RefreshGiftBag, RefreshItems or RefreshGold,
 * which reuse or clone template rows and lay them out on fixed grids. Gift bag purchases go
 * through BuyGiftBag, which stores the bag and callback in fields that ProcessBuyGiftBag later
 * reads to grant rewards, save counts and redraw.
 */
using GameAnalyticsSDK.Wrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIStore : UIWindow
{
    /// <summary>
    /// Gift bag row transforms. Element 0 is the template found in OnCreate, and RefreshGiftBag
    /// appends clones so the list grows to the number of listed bags.
    /// </summary>
    private List<Transform> m_giftBagList = new List<Transform>();

	/// <summary>
	/// Heart icon sprites under the gold panel. RefreshGold shows or hides all of them together
	/// with the HeartTips node.
	/// </summary>
	private List<UISprite> m_heartIconList = new List<UISprite>();

	/// <summary>
	/// Six slots for the BuyItem1Btn to BuyItem6Btn transforms, filled in OnCreate.
	/// </summary>
	private Transform[] m_coinBtnList = new Transform[6];

	private float m_lastConnectTime;

	private Transform m_itemTrans;

	private Transform m_goldTrans;

	private Transform m_giftTrans;

	private Transform m_timeGiftBagBtn;

	private Transform m_body;

	private UIButton m_tab1;

	private UIButton m_tab2;

	private UIButton m_tab3;

	private TweenPosition m_slidePos;

	/// <summary>
	/// Game items flagged for the store with a positive StoreOrder, sorted by that order.
	/// RefreshItems draws one grid cell per entry.
	/// </summary>
	private List<GameItem> m_storeItems;

    private TweenAlpha m_wifiAlpha;

    private UILabel m_videoCountDownLabel;

    /// <summary>
    /// Cooldown in minutes between rewarded videos, read from a server flag on each
    /// RefreshWatchVideoBtn call.
    /// </summary>
    private int m_watchVideoAD;

    /// <summary>
    /// Time since startup, on the Timer clock, when the last video was watched. It is compared
    /// against the cooldown.
    /// </summary>
    public double LastWatchVideoTime;

    /// <summary>
    /// Time since startup when the window was last shown. OnHide uses it to measure how long the
    /// store stayed open.
    /// </summary>
    private float m_showTime;

    private UILabel m_timePackCountDown;

    /// <summary>
    /// Set by BuyGiftBag and read by ProcessBuyGiftBag, which may run later as a payment callback.
    /// It therefore holds the bag of the most recent purchase attempt.
    /// </summary>
    private GiftBag m_curBuyingGiftBag;

    private Action m_buyGiftCallback;

    /// <summary>
    /// DateTime.MinValue means no countdown. OnUpdate ticks only while this differs from MinValue
    /// and m_timeBagId is above -1.
    /// </summary>
    private DateTime m_timeBagExpireDate;

    /// <summary>
    /// -1 means no timed bag. It is loaded from the "TimeBag" key in OnShow and reset to -1 when
    /// the countdown expires or a type 1 bag is bought.
    /// </summary>
    private int m_timeBagId;

    /// <summary>
    /// The tab button currently selected. SetTab compares against it so the old tab is reset only
    /// when the tab actually changes.
    /// </summary>
    private UIButton m_currentTap;

    private UIScrollView scrollview;

    /// <summary>
    /// The last tab passed to SetTab. CheckNetState reopens it once the connection warning has
    /// faded out.
    /// </summary>
    private StoreTab m_selectTabIndex;
    /// <summary>
    /// Pay index of the timed bag. RefreshGold hides the coin package whose display index equals
    /// it, and starts the grid lower when it is above zero.
    /// </summary>
    private int m_timeBagPayIndex;

    /// <summary>
    /// One row of the StoreSetting table: a purchase range, the display indices for the coin
    /// buttons, and the one index drawn with the highlighted sprite.
    /// </summary>
    private class StoreSettingItem
    {
        public int id { get; set; }
        public int type { get; set; }
        public List<float> condition { get; set; }
        public List<int> displays { get; set; }
        public int special { get; set; }
    }

    private List<StoreSettingItem> m_configs = new List<StoreSettingItem>();
    private List<Transform> m_items = new List<Transform>();
    /// <summary>
    /// Parses StoreSetting as tab-separated rows, splitting columns 2 to 4 on commas and colons.
    /// For example, "payment:0,10" gives condition [0, 10], "money:1,2,3,4,5,6" gives six displays
    /// and "money:3" gives special 3. A column whose first token is something else leaves that list
    /// empty, or special at 0.
    /// </summary>
    private void LoadStoreSetting()
    {
        ConfigOperator operatorConfig = new ConfigOperator();
        List<string[]> configs = operatorConfig.ReadTextTable(ResourceManager.Singleton.LoadTextFile("StoreSetting"), new string[] { "\t" });
        foreach (string[] arrayConfig in configs)
        {
            var item = new StoreSettingItem();
            item.id = arrayConfig[0].ToInt();
            item.type = arrayConfig[1].ToInt();
            item.condition = new List<float>();
            var text = arrayConfig[2].Split(new string[]{ ",", ":"}, StringSplitOptions.RemoveEmptyEntries);
            if (text[0] == "payment")
            {
                item.condition.Add(text[1].ToSingle());
                item.condition.Add(text[2].ToSingle());
            }
            item.displays = new List<int>();
            text = arrayConfig[3].Split(new string[] { ",", ":" }, StringSplitOptions.RemoveEmptyEntries);
            if (text[0] == "money")
            {
                // A "money" display column needs at least six values after its tag, since
                // text[i+1] is read for i up to 5.
                for (int i = 0; i < 6; i++)
                {
                    item.displays.Add(text[i+1].ToInt());
                }
            }
            text = arrayConfig[4].Split(new string[] { ",", ":" }, StringSplitOptions.RemoveEmptyEntries);
            if (text[0] == "money")
            {
                item.special = text[1].ToInt();
            }
            m_configs.Add(item);
        }
    }
    public override void OnCreate()
    {
        base.OnCreate();

        LoadStoreSetting();
        // Lets the window fade out the connection warning as soon as the login state changes to
        // success.
        CloudLoginManager.Instance.OnLoginStateChange += Instance_OnLoginStateChange;

        m_storeItems = (from p in CapsConfig.GameItems
                        where p.IsStore && p.StoreOrder > 0
                        orderby p.StoreOrder
                        select p).ToList();

        m_body = GetChildComponent<Transform>("Other");
        if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush) {
            var changeBg = GetChildComponent<Transform>("India");
            if (changeBg != null) {
                changeBg.gameObject.SetActive(false);
            }
        }
        m_body.gameObject.SetActive(true);

        m_videoCountDownLabel = GetChildComponent<UILabel>("VideoCountDown");
        m_videoCountDownLabel.gameObject.SetActive(false);

        m_itemTrans = UIToolkits.FindComponent<Transform>(m_body, "StoreItemTrans");
        m_goldTrans = UIToolkits.FindComponent<Transform>(m_body, "GoldTrans");
        m_giftTrans = UIToolkits.FindComponent<Transform>(m_body, "GiftBagTrans");
        m_tab1 = GetChildComponent<UIButton>("TabBtn1");
        m_tab2 = GetChildComponent<UIButton>("TabBtn2");
        m_tab3 = GetChildComponent<UIButton>("TabBtn3");
        m_timeGiftBagBtn = GetChildComponent<Transform>("BuyItem0Btn");
        m_timePackCountDown = GetChildComponent<UILabel>("TimeBagCountDown");
        // Fades the connection warning out and deactivates it only after the reverse tween ends.
        // onFinished is cleared first so an earlier handler, such as the tab restore set by
        // CheckNetState, does not also fire.
        AddChildComponentMouseClick("CloseWifiBtn", delegate
        {
            if (m_wifiAlpha.gameObject.activeSelf)
            {
                m_wifiAlpha.PlayReverse();
                m_wifiAlpha.onFinished.Clear();
                EventDelegate.Set(m_wifiAlpha.onFinished, delegate
                {
                    m_wifiAlpha.gameObject.SetActive(false);
                });
            }
        });
		// Closing goes through the current game state's popup handling rather than hiding this
		// window directly.
		UIToolkits.AddChildComponentMouseClick(m_body, "CloseBtn", delegate
		{
			BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
		});
		var coinsPkg = PaymentManager.GetInstance().GetShopStoreCoinsPackage();
		for (int i = 1; i <= coinsPkg.Count; i++)
		{
			// Copies the 1-based counter so each closure keeps its own value; for example,
			// CoinBtn3 buys package 3. One button is wired per package returned.
			int index = i;
			UIToolkits.AddChildComponentMouseClick(m_body, "CoinBtn" + index, delegate
			{
				PaymentManager.GetInstance().BuyCoins(index);
			});
		}

		// Only the gift tab click also changes the pay score.
		AddChildComponentMouseClick("TabBtn1", delegate
		{
            SetTab(StoreTab.GIFT);
            LocalUser.Current.ChangePayScore(PayScores.ClickGiftInStore);
		});
		AddChildComponentMouseClick("TabBtn2", delegate
		{
            SetTab(StoreTab.ITEM);
		});
		AddChildComponentMouseClick("TabBtn3", delegate
		{
			SetTab(StoreTab.COIN);
		});
		UIToolkits.FindComponents(m_goldTrans, "HeartIcon", m_heartIconList);
		for (int i = 0; i < 6; i++)
		{
			m_coinBtnList[i] = UIToolkits.FindComponent<Transform>(m_goldTrans, "BuyItem" + (i + 1) + "Btn");
		}
		// Only the first item cell is found here; RefreshItems clones it for the rest.
		m_items.Add(UIToolkits.FindComponent<Transform>(m_itemTrans, "Item"));
		m_slidePos = GetChildComponent<TweenPosition>("SlideBtn");
		m_wifiAlpha = GetChildComponent<TweenAlpha>("WifiTrans");
		m_giftBagList.Add(UIToolkits.FindComponent<Transform>(m_giftTrans, "GiftItem1"));
        // Scales the window down on screens shorter than 1136 units and never up. For example, a
        // height of 960 gives 960/1136 ≈ 0.845 on all axes.
        float num = BaseApplication.BaseSingleton.Height / 1136.0f;
        if (num < 1)
        {
            mUIObject.transform.localScale = new Vector3(num, num, num);
        }
	}
    /// <summary>
    /// Grants a fixed 10 coins for a finished rewarded video, shows a message, logs analytics and
    /// changes the pay score. It then refreshes the video button so the cooldown state is shown.
    /// </summary>
    public void OnGetVideoReward()
    {
        int num = 10;
        PaymentManager.CoinsEvent = "StoreVideo";
        PaymentManager.GetInstance().AddCoins(num);
        UIMessageBox.Show(string.Format(Localization.Get("VideoRewarded"), num), true, null, "UIMessageTitle");
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("Ads:GetCoinsFromRewardedVideo");
            GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", (float)num, "Ads", "StoreVideo");
        }
        TDGAVirtualCurrency.OnReward(num, "Ads");

        LocalUser.Current.ChangePayScore(PayScores.WatchRewardedVideo);
        RefreshWatchVideoBtn();
    }

	private void RefreshWatchVideoBtn()
	{
		Transform bg = GetChildComponent<Transform>("WatchVideoBoard");
        m_watchVideoAD = ServerFlag.Instance.GetIntFlag("WatchVideoAD");

        // Cooldown in seconds; for example, a flag of 30 gives 1800 s.
        double cd = m_watchVideoAD * 60.0;
        bg.gameObject.SetActive(false);
        m_videoCountDownLabel.gameObject.SetActive(false);
        // The offer applies only to players with no payment whose ads can play a video. It also
        // needs either the test-ad switch, or a positive flag together with a pay score below the
        // NormalScore threshold.
        if ((GameEnviroment.Instance.TestAD || (
            m_watchVideoAD > 0 && 
            LocalUser.Current.PayScore < CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val
            )) 
            && !LocalUser.Current.GameStatistics.HasPayment
            && GlobalVars.Ads.CanPlayVideo())
        {
            // Once the cooldown has passed the board is shown, otherwise the countdown label is
            // shown instead. The board is always hidden when the offer does not apply.
            if (Timer.GetSysTimeSinceStartUp() - LastWatchVideoTime > cd)
            {
                bg.gameObject.SetActive(true);
                m_videoCountDownLabel.gameObject.SetActive(false);
            }
            else
            {
                m_videoCountDownLabel.gameObject.SetActive(true);
                bg.gameObject.SetActive(false);
            }
        }
        else
        {
            bg.gameObject.SetActive(false);
        }
	}
    private void Instance_OnLoginStateChange(KiiLoginState state)
    {
        // Only LoginSuccess hides the warning; other states leave it as it is.
        if (state == KiiLoginState.LoginSuccess)
        {
            if (m_wifiAlpha.gameObject.activeSelf)
            {
                m_wifiAlpha.PlayReverse();
                m_wifiAlpha.onFinished.Clear();
                EventDelegate.Set(m_wifiAlpha.onFinished, delegate
                {
                    m_wifiAlpha.gameObject.SetActive(false);
                });

            }
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (this.m_timePackCountDown != null && this.m_timePackCountDown.gameObject.activeSelf
            && this.m_timeBagExpireDate != DateTime.MinValue && this.m_timeBagId > -1)
        {
            this.m_timePackCountDown.text = (this.m_timeBagExpireDate - GlobalVars.TimeNow).ToString();
            long num = 0L;
            bool flag = false;
            // GetTimeCountDownString writes the remaining-time text and returns the remaining
            // amount in num; zero means the bag has expired.
            this.m_timePackCountDown.text = StringHelper.GetTimeCountDownString(GlobalVars.TimeNow, this.m_timeBagExpireDate, out num, out flag);
            // On expiry the stored key is deleted and RefreshGold reruns, so the timed button is
            // rebuilt from the now empty storage.
            if (num == 0L)
            {
                this.m_timeBagId = -1;
                DB.DeleteKey("TimeBag");
                this.m_timeBagExpireDate = DateTime.MinValue;
                this.RefreshGold();
            }
        }            
    }

    private void RefreshGiftBag()
    {
        var allGiftBags = (from p in CapsConfig.GiftBags
                           where p.ShowInStore
                           orderby p.Order
                           select p).ToList();
        // Visible rows stack down from y 320 in steps of 220, giving 320, 100, -120 and so on.
        // Hidden bags take no slot.
        int curY = 320;
        int count = allGiftBags.Count;
        for (int i = 0; i < count; i++)
        {
            Transform item = null;
            // Reuses existing rows and clones row 0 for any new ones.
            if (i < m_giftBagList.Count)
            {
                item = m_giftBagList[i];
            }
            else if (m_giftBagList.Count < count && i >= m_giftBagList.Count)
            {
                item = UIToolkits.Instantiate(m_giftBagList[0].gameObject).transform;
                m_giftBagList.Add(item);
            }
            else
            {
                continue;
            }

            var bag = allGiftBags[i];

            // A BuyCount of -1 means unlimited. Otherwise the bag hides once the player's purchase
            // count for its Id reaches BuyCount; for example, BuyCount 1 hides it after one
            // purchase.
            if (bag.BuyCount != -1 && bag.BuyCount <= LocalUser.Current.HasBuyGiftBags[allGiftBags[i].Id])
            {
                item.gameObject.SetActive(false);
                continue;
            }
            if (!allGiftBags[i].IsOpen)
            {
                item.gameObject.SetActive(false);
                continue;
            }
            item.gameObject.SetActive(true);
            
            item.LocalPositionY(curY);
            curY -= 220;
            var texture = UIToolkits.FindComponent<UIButton>(item, "Texture");
            var salePrice = UIToolkits.FindComponent<UILabel>(item, "SalePrice");
            var oldPrice = UIToolkits.FindComponent<UILabel>(item, "Price");
            var description = UIToolkits.FindComponent<UILabel>(item, "SmallTitle");
            var title = UIToolkits.FindComponent<UILabel>(item, "GiftBagName");
            // The old price comes from the payment table entry at PayIndex and the sale price from
            // the bag itself. Both use the same localized format.
            var priceTable = PaymentManager.GetInstance().GetPaymentSubItem(bag.PayIndex);
            oldPrice.text = string.Format(Localization.Get("PriceFormat"), priceTable.Price);
            salePrice.text = string.Format(Localization.Get("PriceFormat"), bag.Price);
            title.text = bag.Name;

            var itemsList = UIToolkits.FindComponent<Transform>(item, "List");
            // Six icon slots; slots past the bag's reward count are hidden, so three rewards leave
            // Item4 to Item6 inactive.
            for (int j = 0; j < 6; j++)
            {
                var iconItem = UIToolkits.FindComponent<UISprite>(itemsList, "Item" + (j + 1));
                if (j >= bag.Rewards.Items.Count)
                {
                    iconItem.gameObject.SetActive(false);
                    continue;
                }
                iconItem.gameObject.SetActive(true);
                var num = UIToolkits.FindComponent<UILabel>(iconItem.transform, "ItemNum");
                // Reward types other than Gold and Item keep the slot's previous sprite but still
                // get their count text.
                if (bag.Rewards.Items[j].Type == GameRewardType.Gold)
                {
                    iconItem.spriteName = "BoxGold";
                }
                else if (bag.Rewards.Items[j].Type == GameRewardType.Item)
                {
                    iconItem.spriteName = bag.Rewards.Items[j].ItemId.ToString();
                }
                num.text = ("x" + bag.Rewards.Items[j].Value);
            }
            texture.normalSprite = bag.ImgBg;
            UIToolkits.AddChildComponentMouseClick(texture.gameObject, delegate
            {
                // Clicks are ignored unless the login state is LoginSuccess or OffLine.
                if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess
                    && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
                {
                    return;
                }
                // PayType 0 bags are paid with coins and need a confirmation. Other types go
                // straight to BuyGiftBag, which hands them to the payment manager.
                if (bag.PayType == 0)
                {
                    if (LocalUser.Current.Coins >= bag.Price)
                    {
                        string message = string.Format(Localization.Get("PurchaseGiftConfirm"), bag.Name);
                        if (GameEnviroment.Instance.CurLanguage == SupportLanguageEnum.SLE_French)
                        {
                            UIMessageBox.SetFontSize(40);
                        }
                        else
                        {
                            UIMessageBox.SetFontSize(30);
                        }
                        UIMessageBox.ShowConfirm(message, false, delegate
                        {
                            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                        }, delegate
                        {
                            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                            BuyGiftBag(bag.Id);
                        }, Localization.Get("Cancel"), Localization.Get("Confirm"), "UIMessageTitle");
                    }
                    else {
                        // Without enough coins, the confirm button opens the coin tab instead of
                        // buying.
                        UIMessageBox.ShowConfirm(Localization.Get("BuyGoldConfirm"), true, delegate
                        {
                            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                        }, delegate
                        {
                            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                            SetTab(StoreTab.COIN);
                        }, Localization.Get("Cancel"), Localization.Get("Confirm"), "UIMessageTitle");
                    }
                }
                else
                {
                    BuyGiftBag(bag.Id);
                }

            });
        }
    }

    /// <summary>
    /// Looks up the bag by Id among all configured bags, not only store-visible ones, and remembers
    /// it and the callback for ProcessBuyGiftBag. Coin bags are charged and processed at once;
    /// others pass ProcessBuyGiftBag to PaymentManager as the completion callback. An unknown Id
    /// does nothing.
    /// </summary>
    public void BuyGiftBag(int giftBagID, Action callback = null)
    {
        foreach (var gift in CapsConfig.GiftBags)
        {
            if (gift.Id == giftBagID)
            {
                m_curBuyingGiftBag = gift;
                m_buyGiftCallback = callback;
                if (gift.PayType == 0)
                {
                    // If ConsumeCoins returns false, nothing is granted and the tab stays as it
                    // is.
                    if (PaymentManager.GetInstance().ConsumeCoins((int)gift.Price))
                    {
                        ProcessBuyGiftBag();
                        if (!GlobalVars.DeveloperMode)
                        {
                            TDGAItem.OnPurchase(gift.Name, 1, gift.Price);
                            TDGAItem.OnUse(gift.Name, 1);
                        }
                        // After a coin purchase the item tab opens.
                        SetTab(StoreTab.ITEM);
                        if (GlobalVars.UseSFX)
                        {
                            AudioController.Play("Purchase");
                        }
                    }
                }
                else
                {
                    PaymentManager.GetInstance().BuyGiftBag(m_curBuyingGiftBag.PayIndex, ProcessBuyGiftBag);

                }
            }
        }
    }

    /// <summary>
    /// Grants each reward of m_curBuyingGiftBag, so BuyGiftBag must have set it first. Gold adds
    /// coins, PetPoint adds pet points and Item adds inventory with its time limit; other types
    /// grant nothing. Then the purchase count is raised and saved locally and to the cloud, the
    /// gift list is redrawn, and the stored callback is passed to UINewItem.ShowItems.
    /// </summary>
    public void ProcessBuyGiftBag()
    {
        foreach (var item in m_curBuyingGiftBag.Rewards.Items)
        {
            if (item.Type == GameRewardType.Gold)
            {
                if (GameEnviroment.Instance.EnableGA) {
                    GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", item.Value, "Purchase", "GiftBag");
                }
                PaymentManager.CoinsEvent = "Store_GiftPack";
                PaymentManager.GetInstance().AddCoins(item.Value);
                UINewItem.AppendGold(item.Value);
            }
            if (item.Type == GameRewardType.PetPoint)
            {
                if (GameEnviroment.Instance.EnableGA) {
                    GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", item.Value, "Purchase", "GiftBag");
                }
                PetManager.Singleton.AddPetPoint(item.Value);
            }
            if (item.Type == GameRewardType.Item)
            {
                GameUserItemManager.ItemEvent = "Store_GiftPack";
                GameUserItemManager.Instance.AddItem(item.ItemId, item.Value, item.TimeLimit);

                if (GameEnviroment.Instance.EnableGA) {
                    // The analytics resource name is the item id text with underscores removed, so
                    // A_B becomes AB.
                    GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, item.ItemId.ToString().Replace("_", string.Empty), item.Value, "Purchase", "GiftBag");
                }
                UINewItem.AppendItem(item.ItemId, item.Value);
            }
        }
        // The count is kept per bag Id and is what RefreshGiftBag compares with BuyCount.
        LocalUser.Current.HasBuyGiftBags[m_curBuyingGiftBag.Id]++;
        // Bag Id 12 also sets the remove-ads state, hides the banner and stores "AdsRemoved" as 1.
        if (m_curBuyingGiftBag.Id == 12)
        {
            GlobalVars.Ads.HasBuyRemoveAds = true;
            GlobalVars.Ads.HideBanner();
            DB.SetInt("AdsRemoved", 1);
        }
        DB.SetIntArray("HasBuyGiftBags", LocalUser.Current.HasBuyGiftBags);
        CloudLoginManager.Instance.UploadUserData();
        // Redrawn after the count update so a limited bag that was just used up disappears.
        RefreshGiftBag();
        UINewItem.ShowItems(m_buyGiftCallback);
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("Purchase");
        }
        if (GameEnviroment.Instance.EnableGA) {
            GA_Wrapper.AddDesignEvent("GiftBag:Buy_" + m_curBuyingGiftBag.Name, m_curBuyingGiftBag.PayPrice);
        }
        if (GameEnviroment.Instance.EnableGA) {
            GA_Wrapper.AddDesignEvent("GiftBag:" + UIGift.analyticsPosition + ":Buy_" + m_curBuyingGiftBag.Name, m_curBuyingGiftBag.PayPrice);
        }
        // Type 1 bags end the timed offer: the HUD countdown, the stored key and both timed fields
        // are reset, and the gold tab is rebuilt.
        if (m_curBuyingGiftBag.type == 1)
        {
            var hud = HudManager.Instance as CookyHudManager;
            hud.m_giftCountDownTime = DateTime.MinValue;
            DB.DeleteKey("TimeBag");
            m_timeBagId = -1;
            m_timeBagPayIndex = 0;
            RefreshGold();
        }
    }

    /// <summary>
    /// When the state is neither logged in nor offline, retries auto login and fades the warning
    /// in. Otherwise it fades an open warning out, then reapplies the saved tab so its content
    /// refreshes.
    /// </summary>
    private void CheckNetState()
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess
            && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {
            CloudLoginManager.Instance.RetryAutoLogin();
            m_wifiAlpha.gameObject.SetActive(true);
            m_wifiAlpha.onFinished.Clear();
            m_wifiAlpha.PlayForward();
        }
        else if (m_wifiAlpha.gameObject.activeSelf)
        {
            m_wifiAlpha.PlayReverse();
            m_wifiAlpha.onFinished.Clear();
            EventDelegate.Set(m_wifiAlpha.onFinished, delegate
            {
                m_wifiAlpha.gameObject.SetActive(false);
                SetTab(m_selectTabIndex);
            });
        }
    }

    public enum StoreTab
    {
        GIFT,
        ITEM,
        COIN,
        NONE
    }

    /// <summary>
    /// Shows one of the three panels, refreshes it and marks its button; any value other than GIFT
    /// and ITEM, NONE included, opens the coin tab. The branch for the skin tested here animates a
    /// slider and scale tweens, while other skins swap button sprites instead.
    /// </summary>
    public void SetTab(StoreTab tabindex = StoreTab.COIN)
	{
        if (GameEnviroment.Instance.CurSkin == SkinName.FishCrush)
        {
            UIButton cur = null;
            if (tabindex == StoreTab.GIFT)
            {
                cur = m_tab1;
                
                m_itemTrans.gameObject.SetActive(false);
                m_giftTrans.gameObject.SetActive(true);
                m_goldTrans.gameObject.SetActive(false);
                scrollview = m_giftTrans.GetComponent<UIScrollView>();
                RefreshGiftBag();
            }
            else if (tabindex == StoreTab.ITEM)
            {
                cur = m_tab2;
                m_itemTrans.gameObject.SetActive(true);
                m_giftTrans.gameObject.SetActive(false);
                m_goldTrans.gameObject.SetActive(false);
                scrollview = m_itemTrans.GetComponent<UIScrollView>();
                RefreshItems();
            }
            else
            {
                cur = m_tab3;
                m_itemTrans.gameObject.SetActive(false);
                m_giftTrans.gameObject.SetActive(false);
                m_goldTrans.gameObject.SetActive(true);
                scrollview = UIToolkits.FindComponent<UIScrollView>(m_goldTrans, "GoldItemTrans");
                RefreshGold();
            }
            // Only a real tab change resets the scroll position and shrinks the old button. The
            // old button is re-enabled when that reverse tween ends; it is captured in currentBt
            // because m_currentTap is replaced next.
            if (m_currentTap != null && m_currentTap != cur)
            {
                if (scrollview != null) {
                    scrollview.ResetPosition();
                }
                var currentBt = m_currentTap;
                var tagScaleCur = m_currentTap.GetComponent<TweenScale>();
                tagScaleCur.PlayReverse();
                EventDelegate.Set(tagScaleCur.onFinished, delegate
                {
                    currentBt.enabled = true;
                });
            }
            m_currentTap = cur;
            m_selectTabIndex = tabindex;

            var tagScale = cur.GetComponent<TweenScale>();
            // The selected button is disabled so it cannot be clicked again until another tab is
            // chosen.
            cur.enabled = false;
            m_slidePos.ResetToBeginning();
            // The slider starts from its previous target and moves to the new button's x at y 65.
            // The button's scale tween plays only after the slide ends.
            m_slidePos.from = m_slidePos.to;
            m_slidePos.to = new Vector3(cur.transform.localPosition.x, 65, cur.transform.localPosition.z);
            m_slidePos.PlayForward();
            EventDelegate.Set(m_slidePos.onFinished, delegate
            {
                tagScale.PlayForward();
            });
        }
        else
        {
            UIButton cur = null;
            // All three buttons get their normal sprite first, then the chosen one gets its bright
            // sprite.
            m_tab3.normalSprite = "store_button_Coins_page";
            m_tab2.normalSprite = "store_button_Items_page";
            m_tab1.normalSprite = "store_button_Packs_page";
            if (tabindex == StoreTab.GIFT)
            {
                cur = m_tab1;
                
                m_itemTrans.gameObject.SetActive(false);
                m_giftTrans.gameObject.SetActive(true);
                m_goldTrans.gameObject.SetActive(false);
                scrollview = m_giftTrans.GetComponent<UIScrollView>();
                RefreshGiftBag();
                cur.normalSprite = "store_button_PacksBright_page";
            }
            else if (tabindex == StoreTab.ITEM)
            {
                cur = m_tab2;
                m_itemTrans.gameObject.SetActive(true);
                m_giftTrans.gameObject.SetActive(false);
                m_goldTrans.gameObject.SetActive(false);
                scrollview = m_itemTrans.GetComponent<UIScrollView>();
                RefreshItems();
                cur.normalSprite = "store_button_ItemsBright_page";
            }
            else
            {
                cur = m_tab3;
                m_itemTrans.gameObject.SetActive(false);
                m_giftTrans.gameObject.SetActive(false);
                m_goldTrans.gameObject.SetActive(true);
                scrollview = UIToolkits.FindComponent<UIScrollView>(m_goldTrans, "GoldItemTrans");
                RefreshGold();
                cur.normalSprite = "store_button_CoinsBright_page";
            }
            if (m_currentTap != null && m_currentTap != cur)
            {
                if (scrollview != null) {
                    scrollview.ResetPosition();
                }
            }
            m_currentTap = cur;
            m_selectTabIndex = tabindex;
        }

	}

    /// <summary>
    /// Rebuilds the coin tab. The timed bag button comes first via RefreshGoldPackage, then the
    /// first type 1 config whose purchase range holds the player's MaxPurchase decides which
    /// package sits in each slot. If no range matches, the buttons keep their previous layout.
    /// </summary>
    private void RefreshGold()
    {
        var coinsPackage = PaymentManager.GetInstance().GetShopStoreCoinsPackage();
        // For this skin and channel only the first package is listed, and the timed index is reset
        // before RefreshGoldPackage may set it again.
        if (GameEnviroment.Instance.CurSkin == SkinName.CandyWorld 
            && GameEnviroment.Instance.EditorChannel == Channel.oppo_India) {
            m_timeBagPayIndex = 0;
            coinsPackage = new List<PaymentManager.PaymentSubItem>() { coinsPackage[0] };
        }
        RefreshGoldPackage();
        var storeConfig = m_configs.Where(p => p.type == 1);
        foreach (var config in storeConfig)
        {
            // The range is half open, so a MaxPurchase of 10 matches [10, 20) but not [0, 10).
            if (LocalUser.Current.GameStatistics.MaxPurchase >= config.condition[0]
                && LocalUser.Current.GameStatistics.MaxPurchase < config.condition[1])
            {
                // When a timed bag is set, the grid starts lower, at y 60; otherwise it starts at
                // 270.
                int offsetY = 0;
                if (m_timeBagPayIndex > 0) {
                    offsetY = 60;
                }
                else {
                    offsetY = 270;
                }
                int offset = -285;
                int index = 0;
                for (int i = 0; i < coinsPackage.Count; i++)
                {
                    // Slot i shows the 1-based package displays[i], so displays needs at least as
                    // many entries as there are packages. The package equal to the timed bag's pay
                    // index is hidden and takes no grid slot.
                    var packageIndex = config.displays[i];
                    var item = this.GetChildComponent<Transform>("BuyItem" + packageIndex + "Btn");
                    if (packageIndex == m_timeBagPayIndex) {
                        item.gameObject.SetActive(false);
                        continue;
                    }
                    item.gameObject.SetActive(true);
                    var label = UIToolkits.FindComponent<UILabel>(m_body, "PriceBtnText" + packageIndex);
                    label.text = coinsPackage[packageIndex - 1].PriceStr;
                    var coinBtn = UIToolkits.FindComponent<UIButton>(item, "CoinBtn" + packageIndex);
                    var extraLabel = UIToolkits.FindComponent<UILabel>(item, "ExtraLabel");
                    if (packageIndex == config.special)
                    {
                        coinBtn.normalSprite = "BtnMidOrange";
                    }
                    else
                    {
                        coinBtn.normalSprite = "BtnMid";
                    }

                    
                    // Two columns at x -150 and 150 with rows 285 apart, counted by the visible
                    // index. For example, with offsetY 270, index 2 lands at (-150, -15).
                    item.LocalPositionY(offsetY + offset * (index / 2));
                    item.LocalPositionX(-150 + 300 * (index % 2));
                    var coinLabel = UIToolkits.FindComponent<UILabel>(item, "LabelCoin");
                    int coinsCount = CustomConfig.CoinBase[packageIndex - 1];
                    int count2 = CustomConfig.CoinExtra[packageIndex - 1];
                    if (coinLabel != null)
                    {
                        coinLabel.text = "x " + (coinsCount + count2).ToString();
                    }
                    
                    if (GameEnviroment.Instance.PurchaseRemoveAds > 0.1f) { 
                        if (extraLabel != null)
                        {
                            // The text is the extra coins' share of the total. For example, base
                            // 100 and extra 25 give 25/125 = 20, shown as "20% off". It appears
                            // only when PurchaseRemoveAds is above 0.1.
                            extraLabel.text = string.Format("{0:D2}% off", (int)((float)count2 / (float)(coinsCount + count2) * 100f));
                        }
                    }
                    else {
                        if (extraLabel != null) {
                            extraLabel.text = string.Empty;
                        }

                    }
                    index ++;
                }
                // Heart hints appear only when the max heart count is 5 and extra-heart purchases
                // are on.
                if (HeartManager.MaxHeartCount == 5 && GameEnviroment.Instance.PurchaseExtraHeart)
                {
                    GetChildComponent<Transform>("HeartTips").gameObject.SetActive(true);
                    foreach (UISprite item in m_heartIconList)
                    {
                        item.gameObject.SetActive(true);
                    }
                }
                else
                {
                    GetChildComponent<Transform>("HeartTips").gameObject.SetActive(false);
                    foreach (UISprite item in m_heartIconList)
                    {
                        item.gameObject.SetActive(false);
                    }
                }
                
                // Only the first matching config is applied.
                break;
            }
        }

        var removeAds = new List<UISprite>();
        UIToolkits.FindComponents(mUIObject.transform, "RemoveAds", removeAds);
        // RemoveAds sprites are hidden once ads are removed or when PurchaseRemoveAds is below
        // 0.1; nothing here shows them again.
        if (GlobalVars.Ads.HasBuyRemoveAds || GameEnviroment.Instance.PurchaseRemoveAds < 0.1f)
        {
            foreach (var item in removeAds)
            {
                item.gameObject.SetActive(false);
            }
        }
    }

    private void SetHeartIconVisible(bool bVis)
    {
    }

    /// <summary>
    /// Lays out one cell per store item on a four-column grid, cloning cell 0 as needed, and wires
    /// a buy click for each cell.
    /// </summary>
    private void RefreshItems()
    {
        for (int i = 0; i < m_storeItems.Count; i++)
        {
            Transform item = null;
            // Clones are added only while there are fewer cells than items, so later calls reuse
            // existing cells.
            if (i > 0 && m_items.Count < m_storeItems.Count)
            {
                item = UIToolkits.Instantiate(m_items[0].gameObject).transform;
                m_items.Add(item);
            }
            
            item = m_items[i];
            item.name = "Item" + i;
            // Cells step 140 right and 200 down from cell 0; for example, i = 5 is one column
            // right and one row down.
            item.LocalPositionX(m_items[0].localPosition.x + i % 4 * 140);
            item.LocalPositionY(m_items[0].localPosition.y - i / 4 * 200);

            item.FindComponent<UILabel>("ItemName").text = Localization.Get("ItemName" + ((int)m_storeItems[i].Item).ToInt());
            item.FindComponent<UISprite>("ItemIcon").spriteName = m_storeItems[i].Item.ToString();
            item.FindComponent<UILabel>("ItemPrice").text = m_storeItems[i].Price.ToString();

            // Copied so each click handler keeps its own item.
            var bindItem = m_storeItems[i];
            var btn = item.FindComponent<UIButton>("ItemBtn");
            UIToolkits.AddChildComponentMouseClick(btn.gameObject, delegate
            {
                // The coin check only opens the UIGetItem window with the item in
                // GlobalVars.UsingItem; no coins are charged here.
                if (LocalUser.Current.Coins >= bindItem.Price)
                {
                    GlobalVars.UsingItem = bindItem.Item;
                    PaymentManager.GetInstance().CartType = "UIStore";
                    UIWindowManager.Singleton.GetUIWindow<UIGetItem>().ShowItems();
                }
                else
                {
                    UIMessageBox.ShowConfirm(Localization.Get("BuyGoldConfirm"), true, delegate
                    {
                        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                    }, delegate
                    {
                        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                        SetTab(StoreTab.COIN);
                    }, Localization.Get("Cancel"), Localization.Get("Confirm"), "UIMessageTitle");
                }
            });
        }
	}

    public override void OnShow()
	{
        base.OnShow();
        // Reads the timed bag from storage on each show. The expire date is stored as ticks under
        // "TimeBagExpireDate".
        this.m_timeBagId = DB.GetInt("TimeBag", -1);
        if (m_timeBagId > -1)
        {
            m_timeBagExpireDate = new DateTime(DB.GetLong("TimeBagExpireDate"));
        }

        if (scrollview != null) {
            scrollview.ResetPosition();
        }
        m_showTime = Timer.GetSysTimeSinceStartUp();
	}

    /// <summary>
    /// Fills the timed bag button from a stored bag when its Id is above 0. Otherwise, when double
    /// coins are on and total purchases lie between 0.1 and 99.99, it picks bag 13, 14 or 15 by
    /// spend; in all other cases it hides the button. Either shown case sets m_timeBagPayIndex,
    /// which RefreshGold uses to hide the matching coin package.
    /// </summary>
    private void RefreshGoldPackage()
    {
        if (m_timeGiftBagBtn != null)
        {
            int bagId = DB.GetInt("TimeBag", -1);
            if (bagId > 0)
            {
                if (m_timeBagExpireDate == DateTime.MinValue)
                {
                    this.m_timeBagExpireDate = new DateTime(DB.GetLong("TimeBagExpireDate"));
                }
                var bag = CapsConfig.GiftBags.FirstOrDefault(p => p.Id == bagId);
                m_timeBagPayIndex = bag.PayIndex;
                m_timeGiftBagBtn.gameObject.SetActive(true);
                m_timeGiftBagBtn.FindComponent<UILabel>("TimeBagBtnTxt").text = PaymentManager.GetInstance().GetPaymentSubItem(bag.PayIndex).PriceStr;
                m_timeGiftBagBtn.FindComponent<UISprite>("Img1").spriteName = "Coins" + m_timeBagPayIndex + "_1";
                m_timeGiftBagBtn.FindComponent<UISprite>("Img2").spriteName = "Coins" + m_timeBagPayIndex + "_1";
                m_timeGiftBagBtn.FindComponent<UILabel>("LabelCoin").text = "" + bag.Rewards.Items[0].Value;
                AddChildComponentMouseClick("TimeBagBtn", delegate
                {
                    BuyGiftBag(bagId);
                });
            }
            else if (
                GameEnviroment.Instance.OpenDoubleCoins
                && PaymentManager.PurchaseInTotal > 0.1f && PaymentManager.PurchaseInTotal < 99.99f) {
                // For example, a total of 5 selects 13, 15 selects 14 and 50 selects 15.
                if (PaymentManager.PurchaseInTotal < 9.99f) {
                    bagId = 13;
                }
                else if (PaymentManager.PurchaseInTotal < 19.99f) {
                    bagId = 14;
                }
                else if (PaymentManager.PurchaseInTotal < 99.99f) {
                    bagId = 15;
                }
                var bag = CapsConfig.GiftBags.FirstOrDefault(p => p.Id == bagId);
                m_timeBagPayIndex = bag.PayIndex;

                m_timeGiftBagBtn.gameObject.SetActive(true);
                // The button shows double the bag's first reward, such as 500 x 2 = 1000.
                int totalValue = bag.Rewards.Items[0].Value * 2;
                m_timeGiftBagBtn.FindComponent<UILabel>("TimeBagBtnTxt").text = PaymentManager.GetInstance().GetPaymentSubItem(bag.PayIndex).PriceStr;
                m_timeGiftBagBtn.FindComponent<UISprite>("Img1").spriteName = "Coins" + m_timeBagPayIndex + "_1";
                m_timeGiftBagBtn.FindComponent<UISprite>("Img2").spriteName = "Coins" + m_timeBagPayIndex + "_1";
                m_timeGiftBagBtn.FindComponent<UILabel>("LabelCoin").text = bag.Rewards.Items[0].Value + " x 2 = " + totalValue;
                // The percent is totalValue over (price / 0.99 × 100 + totalValue). For example, a
                // price of 0.99 and a total of 200 give 200/300, shown as "66% off".
                m_timeGiftBagBtn.FindComponent<UILabel>("ExtraLabel").text = string.Format("{0:D2}% off", (int)((float)totalValue / (PaymentManager.GetInstance().GetPaymentSubItem(bag.PayIndex).Price / 0.99d * 100d + totalValue) * 100d));

                AddChildComponentMouseClick("TimeBagBtn", delegate
                {
                    BuyGiftBag(bagId);
                });
            }
            else
            {
                m_timeGiftBagBtn.gameObject.SetActive(false);
            }
            if (scrollview != null)
            {
                scrollview.ResetPosition();
            }
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        // Whole seconds since OnShow. Closing after 1.7 s truncates to 1, which is under 2 and
        // changes the pay score.
        int close_btn_time = (int)(Timer.GetSysTimeSinceStartUp() - m_showTime);
        if (close_btn_time < 2) {
            LocalUser.Current.ChangePayScore(PayScores.CloseMallIn2Sec);
        }
    }
}
