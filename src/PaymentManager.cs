/*
 * Keeps the catalogue of purchasable products and the player's coin balance, and runs a store
 * purchase from request to reward. Products are stored as PaymentItems keyed by a pay index, and
 * each holds one PaymentSubItem per PurchaseMethod. Init passes every product ID to an IAPManager
 * and starts it; OnInitSucceed later replaces the configured prices with the store's price
 * strings. Pay saves the chosen item, sub-item and success callback in shared fields and starts
 * the store purchase; OnPurchased only queues the product ID and receipt, and Update drains that
 * queue, sends statistics and runs the saved callback. Coins are cached in an ObscuredInt that is
 * mirrored to LocalUser.Current.Coins and to the "Coins" DB key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class PaymentManager
{
    /// <summary>
    /// The constructor assigns this, so GetInstance and any direct new PaymentManager() both
    /// replace the shared instance; the last one constructed is the one returned from then on.
    /// </summary>
    private static PaymentManager m_instance;

    /// <summary>
    /// Cached coin balance. Every change is copied to LocalUser.Current.Coins, and AddCoins and
    /// ConsumeCoins also write it to the "Coins" DB key.
    /// </summary>
    private ObscuredInt m_coinCount = 0;

    /// <summary>
    /// BuyCoins, BuyItem and BuyGiftBag refuse to purchase while this is false. Nothing in this
    /// class sets it, so the store side has to set it once setup succeeds.
    /// </summary>
    public bool InitPaymentSDKResult = false;
    /// <summary>
    /// Passed as the cart type of every GameAnalytics business event sent from
    /// PaymentSuccessStatistics.
    /// </summary>
    public string CartType;

    /// <summary>
    /// PayIndex values stay unique as long as items are added only through the AddPaymentItem
    /// overloads. RefreshAvailableProducts can remove entries.
    /// </summary>
    private List<PaymentItem> PaymentItems = new List<PaymentItem>();

	/// <summary>
	/// Success callbacks looked up by pay index. Update uses them when no buy callback is pending,
	/// for example for purchases reported after Restore.
	/// </summary>
	private Dictionary<int, Action> m_defaultCallBackMap = new Dictionary<int, Action>();

    /// <summary>
    /// When true, Init registers the products but does not call InitPayment; a later Reconnect call
    /// starts the store.
    /// </summary>
    public static bool DelayInit = false;

    private PayImplement m_payImplement = null;

    /// <summary>
    /// Order identifier taken from DateTime.UtcNow.Ticks at each Pay. The same value goes to
    /// OnChargeRequest and later to OnChargeSuccess, so the two events can be matched.
    /// </summary>
    public long CurPurchasingOrder = 0;

	/// <summary>
	/// Method used whenever a caller passes PurchaseMethod.None to AddPaymentItem, Pay or the Buy
	/// methods, and the method behind the single-argument lookups.
	/// </summary>
	private PurchaseMethod m_payingMethod;
    public PayPriority PaymentPriority;

    /// <summary>
    /// Callback for the purchase in flight. Update invokes it once and then clears it. Restore also
    /// clears it, so restored purchases are routed through m_defaultCallBackMap instead.
    /// </summary>
    private Action m_buyCallback;
    /// <summary>
    /// Set by RegisterSubscriptionCallBack. OnUpdateSubscriptionDate invokes this field and the
    /// next one with no null check, so registration has to happen before subscription dates arrive.
    /// </summary>
    private Action m_subscriptionCallback;
    private Action m_subscriptionCancelCallback;

    /// <summary>
    /// Set by the latest Pay. OnBuyCoinPackageSuccess and PaymentSuccessStatistics read these two
    /// fields, so a second Pay before the first purchase completes changes what those methods
    /// credit and report.
    /// </summary>
    private PaymentItem m_currentPayingItem = null;
    private PaymentSubItem m_currentPayingSubItem = null;

    /// <summary>
    /// Running total of money spent. Update adds to it and saves it under "PurchaseInTotal"; once
    /// it reaches GameEnviroment.Instance.PurchaseRemoveAds, ads are marked as removed.
    /// </summary>
    public static float PurchaseInTotal = 0;

    /// <summary>
    /// Queue that maps a product ID to its receipt. OnPurchased fills it and Update empties it.
    /// Because it is a Dictionary, each product ID can be queued only once between drains.
    /// </summary>
    private Dictionary<string, string> m_purchaseSucceedList = new Dictionary<string, string>();

    /// <summary>
    /// Set to "Store_Coins" right before coin-package coins are credited. It is read outside this
    /// class.
    /// </summary>
    public static string CoinsEvent = string.Empty;

    public PaymentManager()
    {
        m_instance = this;
    }

    /// <summary>
    /// Creates the instance on first use. The value returned is the one the constructor stores in
    /// m_instance.
    /// </summary>
    public static PaymentManager GetInstance()
    {
        if (m_instance == null)
        {
            new PaymentManager();
        }
        return m_instance;
    }

    /// <summary>
    /// Forwards straight to the implementation, so Init must have run first; until then
    /// m_payImplement is null.
    /// </summary>
    public void RenewSubscriptions()
    {
        m_payImplement.RenewSubscriptions();
    }

	public PurchaseMethod PayingMethod
	{
		get { return m_payingMethod; }
		set
		{
			m_payingMethod = value;
			// Every change of method is logged with a fixed "[Payment]" prefix.
			Debug.Log("[Payment]-------------------------------------- PayingMethod = " + value);
		}
	}

    /// <summary>
    /// Removes every sub-item whose product ID the store did not report, copies each reported value
    /// into the sub-item's Order, and drops items left with no sub-items. Removing an element
    /// during foreach invalidates the enumerator, so after any removal the loop breaks and the
    /// method calls itself to start over. The recursion ends on a pass that removes nothing.
    /// Example: an item holds sub-items A (reported with 3) and B (not reported). If A comes first,
    /// the first pass sets A.Order to 3, removes B and recurses. The second pass sets A again,
    /// finds nothing to remove and returns.
    /// </summary>
    public void RefreshAvailableProducts(Dictionary<string, int> productsMap)
    {
        bool hasChange = false;
        foreach (PaymentItem payItem in PaymentItems)
        {
            foreach(var subItemPair in payItem.SubItems)
            {
                int value = 0;
                if(!productsMap.TryGetValue(subItemPair.Value.ProductId, out value))
                {
                    payItem.SubItems.Remove(subItemPair.Key);
                    hasChange = true;
                    break;
                }
                // This changes a property of the sub-item object, not the dictionary, so the
                // enumeration stays valid.
                payItem.SubItems[subItemPair.Key].Order = value;
            }
            if(payItem.SubItems.Count == 0)
            {
                PaymentItems.Remove(payItem);
                hasChange = true;
                break;
            }
        }
        if (hasChange)
        {
            RefreshAvailableProducts(productsMap);
        }
    }

    /// <summary>
    /// Reloads the saved coin balance, creates the IAPManager, registers every known product ID and
    /// then starts it. Items must therefore be added with AddPaymentItem before Init; items added
    /// later are never passed to AddProduct.
    /// </summary>
    public void Init()
    {
        m_coinCount = DB.GetInt("Coins");
        LocalUser.Current.Coins = m_coinCount;

        m_payImplement = new IAPManager();

        AddProductsToPayImplement();

        if (m_payImplement != null && !DelayInit)
        {
            m_payImplement.InitPayment();
        }

    }

    /// <summary>
    /// Replaces each sub-item's configured PriceStr with the store's price string. When
    /// GetProductPrice returns an empty string, the configured text is kept.
    /// </summary>
    public void OnInitSucceed()
    {
        foreach (PaymentItem payItem in PaymentItems)
        {
            foreach (var pair in payItem.SubItems)
            {
                string dynamicPrice = m_payImplement.GetProductPrice(pair.Value.ProductId);
                if(dynamicPrice != string.Empty)
                {
                    pair.Value.PriceStr = dynamicPrice;
                }
            }
        }
    }

    private void AddProductsToPayImplement()
    {
        foreach (PaymentItem payItem in PaymentItems)
        {
            foreach (var pair in payItem.SubItems)
            {
                m_payImplement.AddProduct(pair.Value.ProductId);
            }
        }
    }

    public PayImplement CurremtPayImplement
    {
        get
        {
            return m_payImplement;
        }
    }

    /// <summary>
    /// Finds the item with this pay index (the last match if several exist) or creates it, then
    /// adds a sub-item for payType. CoinPackage is set only when the item is created, from coins
    /// &gt; 0. AddPaymentSubItem uses Dictionary.Add, so registering the same payType twice for one
    /// pay index throws ArgumentException. Example: (5, ..., 100 coins, method X) followed by (5,
    /// ..., 100 coins, method Y) gives one item with two sub-items.
    /// </summary>
    public PaymentItem AddPaymentItem(int payindex, string itemName, string productId, string priceStr, float price, int coins, PurchaseMethod payType = PurchaseMethod.None)
    {
        // PayingMethod is read at registration time. Changing it later does not move sub-items
        // that were already added.
        if (payType == PurchaseMethod.None)
        {
            payType = PayingMethod;
        }
        PaymentItem sameItem = null;
        for (int i = 0; i < PaymentItems.Count; i++)
        {
            if (PaymentItems[i].PayIndex == payindex)
            {
                sameItem = PaymentItems[i];
            }
        }

        PaymentSubItem sameSubItem = null;
        if (sameItem == null)
        {
            PaymentItems.Add(new PaymentItem() { ItemName = itemName, PayIndex = payindex, CoinPackage = coins > 0 });
            sameItem = PaymentItems[PaymentItems.Count - 1];
        }
        sameSubItem = sameItem.AddPaymentSubItem(productId, priceStr, price, payType, coins);
        sameSubItem.PayItem = sameItem;
        return sameItem;
    }

    /// <summary>
    /// Creates an item with no sub-items. showInStore becomes CoinPackage, which is the flag the
    /// coin-package queries filter on. Throws if the pay index is already in use.
    /// </summary>
    public PaymentItem AddPaymentItem(int payindex, string itemName, bool showInStore = false)
    {
        if (PaymentItems.Count(p => p.PayIndex == payindex) > 0)
        {
            throw new Exception("duplicate payindex!");
        }
        PaymentItems.Add(new PaymentItem() { ItemName = itemName, PayIndex = payindex, CoinPackage = showInStore });
        return PaymentItems[PaymentItems.Count - 1];
    }
    /// <summary>
    /// Linear search that returns null when no item has the index. Pay and GetMinOrderItem rely on
    /// it.
    /// </summary>
    public PaymentItem GetPaymentItemByIndex(int payindex)
    {
        for (int i = 0; i < PaymentItems.Count; i++)
        {
            if (PaymentItems[i].PayIndex == payindex)
            {
                return PaymentItems[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first item whose name matches by ordinal, case-sensitive string comparison, or
    /// null.
    /// </summary>
    public PaymentItem GetPaymentItemByName(string name)
    {
        for (int i = 0; i < PaymentItems.Count; i++)
        {
            if (PaymentItems[i].ItemName.Equals(name))
            {
                return PaymentItems[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null when the item is missing or has no sub-item for the current PayingMethod.
    /// </summary>
    public PaymentSubItem GetPaymentSubItem(int payindex)
    {
        return PaymentItems.Where(p => p.PayIndex == payindex && p.SubItems.ContainsKey(PayingMethod)).Select(p=>p.SubItems[PayingMethod]).FirstOrDefault();
    }



    /// <summary>
    /// Same lookup with an explicit method. A missing item and a missing method both return null.
    /// </summary>
    public PaymentSubItem GetPaymentSubItem(int payindex, PurchaseMethod payMethod)
    {
        PaymentItem targetPayItem = PaymentItems.FirstOrDefault(p => p.PayIndex == payindex);
        if (targetPayItem == null)
        {
            return null;
        }
        else if(targetPayItem.SubItems.ContainsKey(payMethod))
        {
            return targetPayItem.SubItems[payMethod];
        }
        return null;
    }

    /// <summary>
    /// Returns the first sub-item, across all items, with this product ID. Update uses it to map a
    /// store report back to a product. Returns null when none matches.
    /// </summary>
    public PaymentSubItem GetPaymentItemProductID(string id)
    {
        foreach (PaymentItem payItem in PaymentItems)
        {
            foreach (var pair in payItem.SubItems)
            {
                if (pair.Value.ProductId == id)
                {
                    return pair.Value;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Restarts store initialisation. Unlike Init, it ignores DelayInit.
    /// </summary>
    public void Reconnect()
    {
        if (m_payImplement != null)
        {
            m_payImplement.InitPayment();
        }
    }

    /// <summary>
    /// Replaces the cached balance with the stored "Coins" value and copies it to
    /// LocalUser.Current.Coins.
    /// </summary>
    public void ReloadCoins()
    {
        m_coinCount = DB.GetInt("Coins");
        LocalUser.Current.Coins = m_coinCount;
    }

    /// <summary>
    /// Zero and negative amounts are ignored. The new balance is saved at once with DB.Save. A
    /// balance above 100 clears the "LowCoinsTime" marker that ConsumeCoins sets.
    /// </summary>
    public void AddCoins(int count, bool bPlaySound = true)
    {
        if (count < 1)
        {
            return;
        }

        if (GlobalVars.UseSFX && bPlaySound)
            AudioController.Play("Purchase");
        m_coinCount = m_coinCount+count;//加算可能溢出
        DB.SetInt("Coins", m_coinCount);
        DB.Save();
        LocalUser.Current.Coins = m_coinCount;

        if (m_coinCount > 100)
        {
            DB.DeleteKey("LowCoinsTime");
        }
    }

    /// <summary>
    /// Returns true only when the full amount was deducted. A non-positive amount or too small a
    /// balance leaves everything unchanged and returns false. Each successful spend is added to
    /// GameStatistics.TotalCostGold.
    /// </summary>
    public bool ConsumeCoins(int count)
    {
        if (count <= 0)
        {
            return false;
        }
        // A balance above 100000000 is treated as invalid: the spend is refused, and an error is
        // logged when analytics are enabled.
        if (m_coinCount > 100000000)
        {
            if (GameEnviroment.Instance.EnableGA)
                Debug.LogError("Coins Error!!!");
            return false;
        }
        if (m_coinCount >= count)
        {
            m_coinCount = m_coinCount - count;
            LocalUser.Current.GameStatistics.TotalCostGold += count;
            DB.SetInt("Coins", m_coinCount);
            LocalUser.Current.Coins = m_coinCount;
            // Example: a balance of 150 minus 60 leaves 90, which is below 100, so with no marker
            // yet the current GlobalVars.TimeNow ticks are stored. Further spending keeps that
            // first timestamp until AddCoins raises the balance above 100. A balance of exactly
            // 100 neither sets nor clears the marker.
            if (m_coinCount < 100 && !DB.HasKey("LowCoinsTime"))
            {
                DB.SetLong("LowCoinsTime", GlobalVars.TimeNow.Ticks);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Blocked while the store is hidden or the SDK is not ready. With no callback given, success
    /// runs OnBuyCoinPackageSuccess, which credits the sub-item's coins and shows the success
    /// message.
    /// </summary>
    public void BuyCoins(int index, PurchaseMethod payType = PurchaseMethod.None,Action callback = null)
    {
        if (GameEnviroment.Instance.HideStore == 1)
        {
            UIMessageBox.Show(Localization.Get("StoreHided"), true, null, "UIMessageTitle");
            return;
        }

        if (!InitPaymentSDKResult)
        {
            // After the player dismisses the message, a level in Normal, Challenge or Riddle mode
            // is resumed. The exception is when PlayingStageData.StepLimit is 0 and the fail
            // reason is StepLimit; then the game-end UI is shown instead.
            UIMessageBox.Show(Localization.Get("PaymentNotReady"), true, () =>
            {
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                {
                    if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 && GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
                    {
                        GameState.Instance.PopUpGameEndUI();
                    }
                    else
                    { 
                            GameLogic.Singleton.ResumeGame(true);
                    }
                }

            }, "UIMessageTitle");
            return;
        }

        if (callback == null)
        {
            callback = this.OnBuyCoinPackageSuccess;
        }
        Pay(index, callback, payType);
    }

    /// <summary>
    /// Same gates as BuyCoins, but without a default callback. With a null callback, Update handles
    /// the success through m_defaultCallBackMap.
    /// </summary>
    public void BuyItem(int index, Action callback = null, PurchaseMethod payType = PurchaseMethod.None)
    {
        if (GameEnviroment.Instance.HideStore == 1)
        {
            UIMessageBox.Show(Localization.Get("StoreHided"), true, null, "UIMessageTitle");
            return;
        }
        if (!InitPaymentSDKResult)
        {
            UIMessageBox.Show(Localization.Get("PaymentNotReady"), true, () =>
            {
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                {
                    if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 && GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
                    {
                        GameState.Instance.PopUpGameEndUI();
                    }
                    else
                    {
                        GameLogic.Singleton.ResumeGame(true);
                    }
                }
                
            }, "UIMessageTitle");
            return;
        }

        Pay(index, callback, payType);
    }

    /// <summary>
    /// Same body as BuyItem.
    /// </summary>
    public void BuyGiftBag(int index, Action callback = null, PurchaseMethod payType = PurchaseMethod.None)
    {
        if (GameEnviroment.Instance.HideStore == 1)
        {
            UIMessageBox.Show(Localization.Get("StoreHided"), true, null, "UIMessageTitle");
            return;
        }
        if (!InitPaymentSDKResult)
        {
            UIMessageBox.Show(Localization.Get("PaymentNotReady"), true, () =>
            {
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                {
                    if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 && GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
                    {
                        GameState.Instance.PopUpGameEndUI();
                    }
                    else
                    {
                        GameLogic.Singleton.ResumeGame(true);
                    }
                }
                
            }, "UIMessageTitle");
            return;
        }

        Pay(index, callback, payType);
    }

    /// <summary>
    /// m_buyCallback is cleared first, so purchases reported during the restore take Update's
    /// default-callback path. They then add nothing to PurchaseInTotal and send no payment
    /// statistics.
    /// </summary>
    public void Restore()
    {
        m_buyCallback = null;
        m_payImplement.RestorePurchases();
    }

    public void RegisterSubscriptionCallBack(Action sucCallBack, Action cancelCallBack)
    {
        Debug.Log("RegisterSubscriptionCallBack");
        m_subscriptionCallback = sucCallBack;
        m_subscriptionCancelCallback = cancelCallBack;
    }

	public bool CheckBook(int index,Action callback = null)
    {
        return false;
    }

    public void RegisterDefaultCallBack(int index, Action callback)
    {
    }

    /// <summary>
    /// Starts a store purchase for the item at index, using payMethod or, when it is None,
    /// PayingMethod. The chosen item, sub-item and callback are kept in fields for Update and the
    /// success handlers, and the wait window stays open until a store result arrives.
    /// </summary>
    public void Pay(int index,Action callback = null, PurchaseMethod payMethod = PurchaseMethod.None )
    {
        // After a failed initialisation, the initialisation is retried and this call ends without
        // buying, so the player has to try again. While initialisation is still running, the
        // request is dropped without a message.
        if(m_payImplement != null && m_payImplement.GetInitState() == PayImplementState.InitFailue)
        {
            m_payImplement.InitPayment();
            return;
        }
        if(m_payImplement != null && m_payImplement.GetInitState() == PayImplementState.Initing)
        {
            return;
        }
        
        m_currentPayingItem = GetPaymentItemByIndex(index);


        if (payMethod == PurchaseMethod.None)
        {
            payMethod = PayingMethod;
        }
        // If the item has no sub-item for the method, the first sub-item in dictionary order is
        // used instead. An item with no sub-items at all ends the call.
        if(!m_currentPayingItem.SubItems.TryGetValue(payMethod, out m_currentPayingSubItem))
        {
            Debug.Log("PayingMethod " + payMethod.ToString() + "  in " + m_currentPayingItem.ItemName +"  is not available!");
            if (m_currentPayingItem.SubItems.Count > 0)
            {
                m_currentPayingSubItem = m_currentPayingItem.SubItems.Values.FirstOrDefault();
            }
            else
            {
                return;
            }
            Debug.Log("Change to " + m_currentPayingSubItem.PayType.ToString());
        }
        
        
        Debug.Log("[Payment] index = " + index + "  itemName = " + m_currentPayingItem.ItemName + "  payindex = " + m_currentPayingItem.PayIndex);
        // Saved before the purchase starts so Update can run it when the store reports success.
        m_buyCallback = callback;
        if (m_currentPayingItem == null)
        {
            throw new Exception("Payment method =" + PayingMethod.ToString() + " index=" + index + "  not found");
        }
        if (GameEnviroment.Instance.EnableGA)
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("WantToPurchase", m_currentPayingSubItem.Price);
        CurPurchasingOrder = DateTime.UtcNow.Ticks;
        // giveCoins only feeds the TalkingData charge request. It is the sub-item's GiveCoins when
        // positive; otherwise it is the sum of the Gold rewards of the first CapsConfig gift bag
        // with this PayIndex. Example: a bag with Gold rewards of 50 and 30 gives 80. A config
        // error is logged and keeps whatever was summed before it.
        int giveCoins = 0;
        if(m_currentPayingSubItem.GiveCoins > 0)
        {
            giveCoins = m_currentPayingSubItem.GiveCoins;
        }
        else
        {
            try
            {
                var gifts = CapsConfig.GiftBags.Where(p => p.type == (int)PurchaseProductType.GiftBag && p.PayIndex == m_currentPayingItem.PayIndex).ToList();
                if (gifts.Count > 0)
                {
                    for (int i = 0; i < gifts[0].Rewards.Items.Count; i++)
                    {
                        if (gifts[0].Rewards.Items[i].Type == GameRewardType.Gold)
                        {
                            giveCoins += gifts[0].Rewards.Items[i].Value;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Debug.LogError(ex.ToString());
            }
        }
        // In Challenge mode, the item name in the charge request gets a "Challenge_" prefix.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            TDGAVirtualCurrency.OnChargeRequest(CurPurchasingOrder.ToString(), "Challenge_" + m_currentPayingItem.ItemName, m_currentPayingSubItem.Price, GameEnviroment.Instance.Currency, giveCoins, m_currentPayingSubItem.PayType.ToString());
        else
            TDGAVirtualCurrency.OnChargeRequest(CurPurchasingOrder.ToString(), m_currentPayingItem.ItemName, m_currentPayingSubItem.Price, GameEnviroment.Instance.Currency, giveCoins, m_currentPayingSubItem.PayType.ToString());
        if (m_payImplement.IsShowWaitUI())
        {
            // The wait window lasts up to 60 seconds. EndWait in Update, OnPurchaseFailed,
            // OnPurchaseCanceled and OnUpdateSubscriptionDate closes it.
            UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWait(60f, Localization.Get("UIPayWait"), null, null);
        }
        
        // Resume ads are switched off before the store purchase starts.
        GlobalVars.Ads.SetResumeAdOff(true);
        m_payImplement.Purchase(m_currentPayingSubItem.ProductId, m_currentPayingSubItem.PayType, string.Empty);
    }

   //返回包体类型是金币包的列表
    public List<PaymentSubItem> GetShopStoreCoinsPackage()
    {
        // Uses the current PayingMethod. Coin-package items without a sub-item for that method are
        // left out.
        return PaymentItems.Where(p => p.CoinPackage)         .Where(p => p.SubItems.ContainsKey(PayingMethod)).Select(p => p.SubItems[PayingMethod]).ToList();
    }

    public List<PaymentSubItem> GetShopStoreCoinsPackage(PurchaseMethod method)
    {
        return PaymentItems.Where(p => p.CoinPackage)         .Where(p => p.SubItems.ContainsKey(method)).Select(p => p.SubItems[method]).ToList();
    }

    /// <summary>
    /// Returns the largest GiveCoins minus ten times the price (truncated) over the method's coin
    /// packages, or 0 when there are none. Example: 120 coins for 9.99 gives 120 - 99 = 21. The
    /// result can be negative when every package gives fewer coins than that.
    /// </summary>
    public int GetMaxGiveGold(PurchaseMethod method)
    {
        var packages = GetShopStoreCoinsPackage(method);
        if (packages.Count > 0)
        {
            return packages.Max(p => p.GiveCoins - (int)(p.Price * 10));
        }
        return 0;
    }

    /// <summary>
    /// Counts coin-package items whatever their methods, so it can exceed the size of the list
    /// GetShopStoreCoinsPackage returns.
    /// </summary>
    public int GetShopStoreCoinsPackageCount()
    {
        return PaymentItems.Where(p => p.CoinPackage).Count();
    }

    /// <summary>
    /// Only queues the result; all reward handling waits for Update. Dictionary.Add throws
    /// ArgumentException if the same product ID is already queued.
    /// </summary>
    public void OnPurchased(string productID, string receipt = "")
    {
        m_purchaseSucceedList.Add(productID, receipt);      
    }

    /// <summary>
    /// The checks run in order and the first match wins. A cancellation fires the cancel callback.
    /// Otherwise an expired subscription while still VIP fires the cancel callback. Otherwise a
    /// non-VIP player fires the success callback. Returns false when nothing fired, for example
    /// when the subscription is active and the player is already VIP.
    /// </summary>
    public bool OnUpdateSubscriptionDate(DateTime expiredDate, DateTime cancelDate)
    {
        Debug.Log("OnUpdateSubscriptionDate + ex=" + expiredDate.ToString() + " cancel = " + cancelDate.ToString());
        UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
        // A cancel date at or after the year threshold counts as a cancellation, so a default or
        // early DateTime means not cancelled.
        if(cancelDate.Year >= 2017)
        {
            m_subscriptionCancelCallback();
            return true;
        }
        // GetVipDays above -1 is taken as still being VIP; a negative value means not VIP.
        if (expiredDate < DateTime.Now && LocalUser.Current.GetVipDays() > -1)
        {
            m_subscriptionCancelCallback();
            return true;
        }
        if (LocalUser.Current.GetVipDays() < 0)
        {
            m_subscriptionCallback();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Apart from closing the wait window, everything runs after the player dismisses the failure
    /// message: resuming the level or showing the game-end UI, updating the pay score and possibly
    /// showing an interstitial ad.
    /// </summary>
    public void OnPurchaseFailed(string productID, string receipt = "")
    {

        UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
        UIMessageBox.Show(Localization.Get("PurchaseFailed"), true, () =>
        {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 && GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
                {
                    GameState.Instance.PopUpGameEndUI();
                }
                else
                {
                    GameLogic.Singleton.ResumeGame(true);
                }
            }
            
            LocalUser.Current.ChangePayScore(PayScores.TryToBuy, 0);

            string adFlag = string.Empty;
            // Only the JellyJam skin passes an ad flag; other skins pass an empty one.
            if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
                adFlag = "purchaseFailed";
            if (!GlobalVars.Ads.HasBuyRemoveAds)
            {
                if (GlobalVars.Ads.ShowInsertAD(false, adFlag))
                {
                    if (GameEnviroment.Instance.EnableGA)
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:PurchaseFailed");
                }
            }
        }, "UIMessageTitle");
    }

    /// <summary>
    /// Unlike OnPurchaseFailed, the level is resumed and the ad is tried immediately, while the
    /// message is still on screen.
    /// </summary>
    public void OnPurchaseCanceled()
    {
        UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
        UIMessageBox.Show(Localization.Get("PurchaseCancelled"), true, null, "UIMessageTitle");

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 && GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
            {
                GameState.Instance.PopUpGameEndUI();
            }
            else
            {
                GameLogic.Singleton.ResumeGame(true);
            }
        }
        

        LocalUser.Current.ChangePayScore(PayScores.TryToBuy, 0);
        string adFlag = string.Empty;
        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
            adFlag = "purchaseCancel";
        if (!GlobalVars.Ads.HasBuyRemoveAds)
        {
            if (GlobalVars.Ads.ShowInsertAD(false, adFlag))
            {
                if (GameEnviroment.Instance.EnableGA)
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:PurchaseCancel");
            }
        }
    }

    public void OnBuyCoinPackageSuccess()
    {
        OnBuyCoinPackageSuccess(true);
    }

    /// <summary>
    /// Credits the current sub-item's GiveCoins; oldCoin ends up holding the coins granted, which
    /// the message shows. The heart cap is raised only when the feature is enabled and the purchase
    /// offers a higher cap. Example: cap 5 and a sub-item cap of 6 set the cap to 6 and save it
    /// under "MaxHeartCount"; a cap already at 6 stays unchanged, and the plain success message is
    /// shown.
    /// </summary>
    public void OnBuyCoinPackageSuccess(bool isShowMessage)
    {
        int oldCoin = 0;
        CoinsEvent = "Store_Coins";
        AddCoins(m_currentPayingSubItem.GiveCoins);
        oldCoin += m_currentPayingSubItem.GiveCoins;
        int extraAddMaxHeart = 0;
        if (m_currentPayingSubItem.AddMaxHeartCount > 0
            && GameEnviroment.Instance.PurchaseExtraHeart
            && HeartManager.MaxHeartCount < m_currentPayingSubItem.AddMaxHeartCount
            )
        {
            HeartManager.MaxHeartCount = m_currentPayingSubItem.AddMaxHeartCount;
            extraAddMaxHeart = m_currentPayingSubItem.AddMaxHeartCount;
            DB.SetInt("MaxHeartCount", HeartManager.MaxHeartCount);
        }

        if (isShowMessage)
        {
            if (extraAddMaxHeart > 0)
            {
                UIMessageBox.Show(string.Format(Localization.Get("PurchaseSucceedAndAddHeardTo6"), oldCoin), false, null, "UIMessageTitle");
            }
            else
            {
                UIMessageBox.Show(string.Format(Localization.Get("PurchaseSucceed"), oldCoin), false, null, "UIMessageTitle");
            }
        }
    }

    public PaymentItem GetCurrentPaymentItem()
    {
        return m_currentPayingItem;
    }

    public PaymentSubItem GetCurrentPaymentSubItem()
    {
        return m_currentPayingSubItem;
    }

    /// <summary>
    /// Drains the purchase queue. For each product it records statistics, runs the pending buy
    /// callback or the default one, updates the pay score and resumes a running level.
    /// </summary>
    public void Update()
    {
        if (m_purchaseSucceedList.Count > 0)
        {
            UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
            foreach (KeyValuePair<string, string> pair in m_purchaseSucceedList)
            {
                PaymentSubItem purchaseSucceedSubItem = null;
                try
                {
                    // The product the current Pay was for is matched directly; any other queued
                    // product is looked up in the catalogue, and unknown IDs are skipped.
                    if (m_currentPayingSubItem.ProductId == pair.Key)
                    {
                        purchaseSucceedSubItem = m_currentPayingSubItem;
                    }
                    else
                    {
                        purchaseSucceedSubItem = GetPaymentItemProductID(pair.Key);
                    }
                    if (purchaseSucceedSubItem == null)
                    {
                        continue;
                    }
                    if (LocalUser.Current.GameStatistics != null)
                    {
                        LocalUser.Current.GameStatistics.HasPayment = true;
                        LocalUser.Current.GameStatistics.PayGetGolds(purchaseSucceedSubItem.PayItem.PayIndex, purchaseSucceedSubItem.GiveCoins);
                        if (purchaseSucceedSubItem.Price > LocalUser.Current.GameStatistics.MaxPurchase)
                            LocalUser.Current.GameStatistics.MaxPurchase = purchaseSucceedSubItem.Price;
                    }
                    // Because the callback is cleared after its first use, only the first matched
                    // entry in a drain uses it; later entries fall back to m_defaultCallBackMap.
                    if (m_buyCallback != null)
                    {
                        PurchaseInTotal += purchaseSucceedSubItem.Price;
                        DB.SetFloat("PurchaseInTotal", PurchaseInTotal);
                        PaymentSuccessStatistics(pair.Value);
                        // Example: with PurchaseRemoveAds at 10, purchases of 4.99 and 4.99 give
                        // 9.98 and keep ads; a third purchase reaches the threshold and removes
                        // them.
                        if (PurchaseInTotal >= GameEnviroment.Instance.PurchaseRemoveAds)
                        {
                            GlobalVars.Ads.HasBuyRemoveAds = true;
                        }
                        m_buyCallback();
                        m_buyCallback = null;
                    }
                    else
                    {
                        Action onBuySuccessAction = null;
                        if (m_defaultCallBackMap.TryGetValue(purchaseSucceedSubItem.PayItem.PayIndex, out onBuySuccessAction))
                        {
                            onBuySuccessAction();
                        }
                    }
                    LocalUser.Current.ChangePayScore(PayScores.Buy, (int)purchaseSucceedSubItem.Price);
                    if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                    {
                        GameLogic.Singleton.ResumeGame(true);
                    }
                    
                }
                catch (Exception e)
                {
                    // An exception skips only the current entry; the other queued purchases are
                    // still handled.
                    Debug.LogError(e.ToString());
                }
            }//end foreach
            // Cleared after the loop rather than inside it, because removing entries during
            // foreach would break the enumeration.
            m_purchaseSucceedList.Clear();
        }
    }

    /// <summary>
    /// Counts the payment in "PaymentCount" and reports it to GameAnalytics (only when enabled),
    /// TalkingData and Adjust, using the item and sub-item chosen by the latest Pay.
    /// </summary>
    void PaymentSuccessStatistics(string receipt = "")
    {
        DB.SetInt("PaymentCount", DB.GetInt("PaymentCount", 0) + 1);
        // Zero-padded to three digits, so 7 available stages give "Stage007".
        string levelStr = string.Format("Stage{0:D3}", LocalUser.Current.StageAvailableCount);

            string payType;
            // Items flagged CoinPackage are reported as "CoinPack", all others as "GiftBag".
            if (m_currentPayingItem.CoinPackage)
            {
                payType = "CoinPack";
            }
            else
            {
                payType = "GiftBag";
            }

        if (GameEnviroment.Instance.EnableGA)
        {
            if (!string.IsNullOrEmpty(receipt))
            {
                Debug.Log("receipt = " + receipt);
                // The receipt is JSON whose "Payload" field holds a second JSON object. That
                // object's "json" and "signature" fields go to the Google Play business event.
                JObject googleReceipt = JObject.Parse(receipt);
                JObject googlePlayReceipt = JObject.Parse(googleReceipt["Payload"].ToString());

                Debug.Log("json = " + googlePlayReceipt["json"].ToString());
                Debug.Log("signature = " + googlePlayReceipt["signature"].ToString());
                // Facebook purchase logging happens only for the JewelMania skin, and only for
                // three exact prices.
                if (GameEnviroment.Instance.CurSkin == SkinName.JewelMania && Facebook.Unity.FB.IsInitialized)
                {
                    if (m_currentPayingSubItem.Price == 4.99f)
                    {
                        Facebook.Unity.FB.LogPurchase((m_currentPayingSubItem.Price), "USD");
                    }
                    else if (m_currentPayingSubItem.Price == 9.99f)
                    {
                        Facebook.Unity.FB.LogPurchase((m_currentPayingSubItem.Price), "USD");
                    }
                    else if (m_currentPayingSubItem.Price == 19.99f)
                    {
                        Facebook.Unity.FB.LogPurchase((m_currentPayingSubItem.Price), "USD");
                    }
                }
                // The amount is sent in cents with truncation, so a price of 2.5 is sent as 250.
                GameAnalyticsSDK.GameAnalytics.NewBusinessEventGooglePlay(GameEnviroment.Instance.Currency,
                    (int)(m_currentPayingSubItem.Price * 100),
                    payType,
                    m_currentPayingItem.ItemName,
                    CartType,
                    googlePlayReceipt["json"].ToString(),
                    googlePlayReceipt["signature"].ToString());
            }
            else
            {
                GameAnalyticsSDK.GameAnalytics.NewBusinessEvent(GameEnviroment.Instance.Currency,
                    (int)(m_currentPayingSubItem.Price * 100),
                    payType,
                    m_currentPayingItem.ItemName,
                    CartType);
            }
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyCoins:Challenge" + ChallengeManager.CurrChallengeProgress, m_currentPayingSubItem.Price); //统计付费金额和付费时关卡图片
            else
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyCoins:" + levelStr, m_currentPayingSubItem.Price); //统计付费金额和付费时关卡图片
            if (PurchaseInTotal < 0.01f)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("FirstPay"); //首次付费时关卡图片
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("FirstBuyPlayTime:" + m_currentPayingItem.ItemName, BaseApplication.BaseSingleton.GetPlayTime()); //首次付费时游戏时间
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("FirstBuyStageCount:" + levelStr);

                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:FirstPay");

                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("TimeStage:FirstPay" + GlobalVars.ABTest);
            }
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", m_currentPayingSubItem.GiveCoins, "Purchase", "goldPack");
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("TimeStage:Pay" + GlobalVars.ABTest);
        }
        // Uses the same order identifier as the charge request Pay sent.
        TDGAVirtualCurrency.OnChargeSuccess(CurPurchasingOrder.ToString());
        // Reports the price of the item's sub-item for the current PayingMethod under the item's
        // adjustKey.
        Adjust.Instance.TrackRevenue(m_currentPayingItem.adjustKey, m_currentPayingItem.GetDefaultSubItem().Price);
    }

    /// <summary>
    /// Returns the item with the lowest minimum sub-item Order among the given indexes. Indexes
    /// with no item are skipped, ties keep the earlier item, and an empty result gives null.
    /// Example: orders 4 and 2 choose the second item.
    /// </summary>
    public PaymentItem GetMinOrderItem(PayIndex[] indexes)
    {
        List<PaymentItem> items = new List<PaymentItem>();
        for (int i = 0; i < indexes.Length; i++)
        {
            PaymentItem item = GetPaymentItemByIndex((int)indexes[i]);
            if (item != null)
            {
                items.Add(item);
            }
        }
        PaymentItem ret = null;
        foreach (PaymentItem item in items)
        {
            if (ret == null)
            {
                ret = item;
            }
            else if (item.GetMinSubOrder() < ret.GetMinSubOrder())
            {
                ret = item;
            }
        }
        return ret;
    }

    /// <summary>
    /// Same selection as the PayIndex overload, for plain integer indexes.
    /// </summary>
    public PaymentItem GetMinOrderItem(List<int> indexes)
    {
        List<PaymentItem> items = new List<PaymentItem>();
        for (int i = 0; i < indexes.Count; i++)
        {
            PaymentItem item = GetPaymentItemByIndex(indexes[i]);
            if (item != null)
            {
                items.Add(item);
            }
        }
        PaymentItem ret = null;
        foreach (PaymentItem item in items)
        {
            if (ret == null)
            {
                ret = item;
            }
            else if (item.GetMinSubOrder() < ret.GetMinSubOrder())
            {
                ret = item;
            }
        }
        return ret;
    }

    /// <summary>
    /// One product for one purchase method. Order comes from RefreshAvailableProducts, and PayItem
    /// links back to the owning PaymentItem.
    /// </summary>
    public class PaymentSubItem
    {
        /// <summary>
        /// Heart cap granted by the purchase; OnBuyCoinPackageSuccess applies it only if it is
        /// larger than the current cap.
        /// </summary>
        public int AddMaxHeartCount = 0;
        public PaymentItem PayItem;
        public string ProductId { get; set; }
        public string PriceStr { get; set; }
        public float Price { get; set; }
        public PurchaseMethod PayType { get; set; }
        public int GiveCoins { get; set; }
        public int Order { get; set; }
        public string SdkPayType { get; set; }
    }

    /// <summary>
    /// A store entry, identified by PayIndex, with at most one sub-item per PurchaseMethod.
    /// </summary>
    public class PaymentItem
    {
        public PaymentItem()
        {
            SubItems = new Dictionary<PurchaseMethod, PaymentSubItem>();
        }

        public int PayIndex { get; set; }
        public string ItemName { get; set; }

        public Dictionary<PurchaseMethod, PaymentSubItem> SubItems { get; set; }

        public bool CoinPackage { get; set; }

        public string adjustKey { get; set; }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the item already has a sub-item for
        /// payType.
        /// </summary>
        public PaymentSubItem AddPaymentSubItem(string productId, string priceStr, float price, 
            PurchaseMethod payType, int coins)
        {
            PaymentSubItem subItem = new PaymentSubItem();
            subItem.ProductId = productId;
            subItem.PriceStr = priceStr;
            subItem.Price = price;
            subItem.GiveCoins = coins;
            subItem.PayItem = this;
            subItem.PayType = payType;
            SubItems.Add(payType, subItem);
            return subItem;
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException when the item has no sub-item for the current
        /// PayingMethod.
        /// </summary>
        public PaymentSubItem GetDefaultSubItem()
        {
            return SubItems[PaymentManager.GetInstance().PayingMethod];
        }

        /// <summary>
        /// Returns null when there are no sub-items; ties keep the first one in dictionary order.
        /// </summary>
        public PaymentSubItem GetMinOrderSubItem()
        {
            PaymentSubItem ret = null;
            foreach (PaymentSubItem subItem in SubItems.Values)
            {
                if (ret == null)
                {
                    ret = subItem;
                }
                else if (subItem.Order < ret.Order)
                {
                    ret = subItem;
                }
            }
            return ret;
        }

        /// <summary>
        /// Starts from 9999, so an item without sub-items reports 9999 and sorts after any item
        /// with a smaller order.
        /// </summary>
        public int GetMinSubOrder()
        {
            int ret = 9999;
            foreach (PaymentSubItem subItem in SubItems.Values)
            {
                if (subItem.Order < ret)
                {
                    ret = subItem.Order;
                }
            }
            return ret;
        }
    }

    public enum PaymentGiveType
    {
        Gold = 0,
        HeartLimit = 3
    }
}
