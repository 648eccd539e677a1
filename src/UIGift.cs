/*
 * Shows one gift-bag offer window, and through the static PopGitBag decides whether a bag is
 * offered and which one. PopGitBag runs a chain of gates: the feature switch, stage progress, a
 * possible interstitial ad, the coin balance and an earlier timed-bag pop. It then starts a timed
 * bag saved in DB under TimeBag, uses a stored or requested bag, or picks one from
 * CapsConfig.GiftBags by price range. Type 1 bags open UIGiftTime; other bags set m_BagId on the
 * shared UIGift window before it pops, and OnShow and OnConfirm read that id. The static
 * m_callback goes with the store purchase and is run and cleared by OnBack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

public class UIGift : UIWindow
{
	private Transform m_rewardBoard;

	private Transform m_rewardBoard2;

	private UILabel m_priceOld;

	private UILabel m_priceNow;

	private UILabel m_priceSale;

	private UILabel m_titletxt;

	private UISprite m_title;

	private UISprite m_limitImg;

	private UISprite m_bg;

	private UILabel m_okText;

	private Transform m_noAds;

	/// <summary>
	/// Id of the bag to display, written by PopGitBag before the window is shown.
	/// </summary>
	private int m_BagId;

	/// <summary>
	/// Time OnShow ran, compared in OnHide to detect a quick close.
	/// </summary>
	private float m_showTime;

	public static string analyticsPosition;

	private Transform m_limitTrans1;

	private Transform m_limitTrans2;

	/// <summary>
	/// Shared by all instances; passed to the store purchase, and invoked then cleared in OnBack.
	/// </summary>
	public static Action m_callback;

	private bool m_isPop = true;

	/// <summary>
	/// One shared generator used to pick a random candidate bag in PopGitBag.
	/// </summary>
	private static System.Random m_seed = new System.Random();

	/// <summary>
	/// Set once a timed bag has popped; after that PopGitBag only proceeds when no button is
	/// current or the current button is GiftBagBtn.
	/// </summary>
	private static bool m_hasPopTimeBag = false;

	public override void OnCreate()
	{
		base.OnCreate();
		m_title = GetChildComponent<UISprite>("Title");
		m_limitImg = GetChildComponent<UISprite>("BuyLimit");
		m_bg = GetChildComponent<UISprite>("BG");
		m_noAds = GetChildComponent<Transform>("AdsBoard");
		m_rewardBoard = GetChildComponent<Transform>("RewardBoard");
		m_rewardBoard2 = GetChildComponent<Transform>("RewardBoard2");
		m_priceNow = GetChildComponent<UILabel>("PriceNow");
		m_priceOld = GetChildComponent<UILabel>("PriceOld");
		m_priceSale = GetChildComponent<UILabel>("PriceSale");
		m_limitTrans1 = GetChildComponent<Transform>("LimitImg");
		m_limitTrans2 = GetChildComponent<Transform>("TopRight");
		m_titletxt = GetChildComponent<UILabel>("TitleTxt");
		m_okText = GetChildComponent<UILabel>("OKText");
		AddChildComponentMouseClick("ConfirmBtn", OnConfirm);
		AddChildComponentMouseClick("CancelBtn", OnBack);
		// Shrinks the window on screens shorter than 1136; a height of 852 gives 852 / 1136 =
		// 0.75, while taller screens keep scale 1.
		float num = BaseApplication.BaseSingleton.Height / 1136f;
		if (num < 1f)
		{
			mUIObject.transform.localScale = new Vector3(num, num, num);
		}
	}

	/// <summary>
	/// Runs the pending callback at most once, clears it and the analytics position, and closes the
	/// popup only if this window is the one currently popped.
	/// </summary>
	public void OnBack()
	{
		if (m_callback != null)
		{
			m_callback();
		}
		m_callback = null;
		analyticsPosition = string.Empty;
		if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() == this)
		{
			BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
		}
	}

	public override void OnShow()
	{
		base.OnShow();
		GiftBag giftBag = CapsConfig.GiftBags.Find((GiftBag p) => p.Id == m_BagId);
		m_titletxt.text = giftBag.Name;
		m_limitTrans1.gameObject.SetActive(giftBag.type == 2);
		m_limitTrans2.gameObject.SetActive(giftBag.type == 2);
		m_showTime = Timer.GetSysTimeSinceStartUp();
		m_noAds.gameObject.SetActive(false);
		// The no-ads board appears when a positive remove-ads threshold is configured, the bag's
		// pay price reaches it, and remove-ads has not been bought; bag 12 shows it regardless of
		// price.
		if (GameEnviroment.Instance.PurchaseRemoveAds > 0.1f && giftBag.PayPrice >= GameEnviroment.Instance.PurchaseRemoveAds && !GlobalVars.Ads.HasBuyRemoveAds)
		{
			m_noAds.gameObject.SetActive(true);
		}
		else if (giftBag.Id == 12 && !GlobalVars.Ads.HasBuyRemoveAds)
		{
			m_noAds.gameObject.SetActive(true);
		}
		Transform transform;
		// Up to four rewards use RewardBoard2 and more use RewardBoard; the loop below fills up to
		// six slots on whichever board is active.
		if (giftBag.Rewards.Items.Count <= 4)
		{
			transform = m_rewardBoard2;
			m_rewardBoard.gameObject.SetActive(false);
			m_rewardBoard2.gameObject.SetActive(true);
		}
		else
		{
			transform = m_rewardBoard;
			m_rewardBoard.gameObject.SetActive(true);
			m_rewardBoard2.gameObject.SetActive(false);
		}
		m_priceNow.text = string.Format(Localization.Get("PriceFormat"), giftBag.PayPrice);
		m_priceOld.text = Localization.Get("UIGiftOriginPrice") + string.Format(Localization.Get("PriceFormat"), giftBag.Price);
		// Discount shown as a whole percentage of the original price, computed from (Price -
		// PayPrice) / Price.
		m_priceSale.text = ((giftBag.Price - giftBag.PayPrice) / giftBag.Price).ToString("P0");
		// Prefers the store's price string for the payment item and falls back to the configured
		// pay price when the payment manager has no entry.
		if (PaymentManager.GetInstance().GetPaymentSubItem(giftBag.PayIndex) != null)
		{
			m_okText.text = PaymentManager.GetInstance().GetPaymentSubItem(giftBag.PayIndex).PriceStr;
		}
		else
		{
			m_okText.text = string.Format(Localization.Get("PriceFormat"), giftBag.PayPrice);
		}
		for (int i = 0; i < 6; i++)
		{
			Transform transform2 = transform.Find("RewardItem" + (i + 1));
			if (i < giftBag.Rewards.Items.Count)
			{
				transform2.gameObject.SetActive(true);
				UISprite uISprite = UI_Extensions.FindChild<UISprite>(transform2, "RewardIcon");
				switch (giftBag.Rewards.Items[i].Type)
				{
				case GameRewardType.Gold:
					uISprite.spriteName = "BoxGold";
					break;
				case GameRewardType.PetPoint:
					uISprite.spriteName = "BoxPetPoint";
					break;
				case GameRewardType.Item:
					// Item rewards use the item id as the sprite name; Gold and PetPoint use fixed
					// sprites.
					uISprite.spriteName = giftBag.Rewards.Items[i].ItemId.ToString();
					break;
				}
				UI_Extensions.FindChild<UILabel>(transform2, "Num").text = "x" + giftBag.Rewards.Items[i].Value;
				// Marks rewards with a positive TimeLimit as time-limited.
				transform2.Find("LimitTimeImg").gameObject.SetActive(giftBag.Rewards.Items[i].TimeLimit > 0);
			}
			else if (transform2 != null)
			{
				transform2.gameObject.SetActive(false);
			}
		}
	}

	public override void OnHide()
	{
		base.OnHide();
		m_isPop = true;
		// Closing within 2 seconds of showing changes the user's pay score.
		if (Timer.GetSysTimeSinceStartUp() - m_showTime < 2f)
		{
			LocalUser.Current.ChangePayScore(PayScores.CloseGiftIn2Sec, 0);
		}
	}

	private void OnConfirm()
	{
		GiftBag bag = CapsConfig.GiftBags.Find((GiftBag p) => p.Id == m_BagId.ToInt());
		if (bag != null)
		{
			// Pay type 0 is paid in coins using Price; on failure the coin tab of the store opens
			// with the cart tagged UIGift. Other pay types go straight to the store purchase.
			if (bag.PayType == 0)
			{
				if (PaymentManager.GetInstance().ConsumeCoins((int)bag.Price))
				{
					BuyGiftBag(bag);
					return;
				}
				PaymentManager.GetInstance().CartType = "UIGift";
				LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
			}
			else
			{
				BuyGiftBag(bag);
			}
		}
	}

	/// <summary>
	/// Logs the attempt when analytics is enabled, then hands the bag id and the shared callback to
	/// UIStore, which carries out the purchase.
	/// </summary>
	private void BuyGiftBag(GiftBag bag)
	{
		if (GameEnviroment.Instance.EnableGA)
		{
			GA_Wrapper.AddDesignEvent("GiftBag:TryToBuy_" + bag.Name, bag.PayPrice);
		}
		PaymentManager.GetInstance().CartType = "UIGift";
		UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(bag.Id, m_callback);
	}

	/// <summary>
	/// Uses the same stage and feature gates as PopGitBag. A stored timed bag counts as available
	/// even with many coins; otherwise the user needs 100 coins or fewer and at least one type 2
	/// bag still under its purchase limit.
	/// </summary>
	public static bool IsLimitGiftBagAvailable()
	{
		if (!GameEnviroment.Instance.OpenGift)
		{
			return false;
		}
		if (LocalUser.Current.StageAvailableCount < CustomConfig.OpenGiftStage)
		{
			return false;
		}
		int @int = DB.GetInt("TimeBag", -1);
		if (@int != -1)
		{
			return true;
		}
		if (LocalUser.Current.Coins > 100)
		{
			return false;
		}
		List<GiftBag> list = (from p in CapsConfig.GiftBags
			where p.type == 2 && LocalUser.Current.HasBuyGiftBags[p.Id] < p.BuyCount
			select p).OrderBy((GiftBag p) => p.PayPrice).ToList();
		return list.Count > 0;
	}

	private static bool PopAds()
	{
		// Free-tier users past stage 40 have a 50% chance of this branch. It returns true even
		// when no ad is shown, which makes PopGitBag skip the gift.
		if (LocalUser.Current.GetPayLevel() == PayLevel.Free && LocalUser.Current.StageAvailableCount > 40 && GlobalVars.Seed.NextDouble() > 0.5)
		{
			string arg = string.Empty;
			if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
			{
				arg = "discount";
			}
			if (!GlobalVars.Ads.HasBuyRemoveAds && GlobalVars.Ads.ShowInsertAD(true, arg) && GameEnviroment.Instance.EnableGA)
			{
				GA_Wrapper.AddDesignEvent("Ads:GiftBag Replace");
			}
			return true;
		}
		return false;
	}

	public static bool PopGitBag(int bagId = -1, bool bLimit = false, bool bRandom = true, bool bPopAD = true)
	{
		if (!GameEnviroment.Instance.OpenGift)
		{
			return false;
		}
		if (LocalUser.Current.StageAvailableCount < CustomConfig.OpenGiftStage)
		{
			return false;
		}
		if (bPopAD && PopAds())
		{
			return false;
		}
		DateTime dt;
		bool festival = GlobalVars.IsFestival(out dt);
		// Outside festivals, users holding more than 100 coins see no bag unless a timed bag is
		// already stored.
		if (!festival && LocalUser.Current.Coins > 100 && DB.GetInt("TimeBag", -1) == -1)
		{
			return false;
		}
		if (m_hasPopTimeBag && UIButton.current != null && UIButton.current.name != "GiftBagBtn")
		{
			return false;
		}
		bool flag = false;
		// A stored timed bag id overrides the requested bagId; the argument is only the default.
		bagId = DB.GetInt("TimeBag", bagId);
		if (GameEnviroment.Instance.CurSkin == SkinName.Default || GameEnviroment.Instance.CurSkin == SkinName.CandyWorld)
		{
			bool flag2 = false;
			// A missing PopTimeBagDate gives DateTime at tick 0, so the 3-day test passes on first
			// use.
			DateTime dateTime = new DateTime(DB.GetLong("PopTimeBagDate", 0L));
			if (festival)
			{
				// During a festival, a last pop before the festival date qualifies at once;
				// otherwise more than 3 days must have passed.
				if (dateTime < dt)
				{
					flag2 = true;
				}
				else
				{
					flag2 = (GlobalVars.TimeNow - dateTime).TotalDays > 3.0;
				}
			}
			else if (PaymentManager.PurchaseInTotal > 0f)
			{
				// For paying users outside festivals, both conditions are needed. LowCoinsTime
				// defaults to now, so when it was never stored the 36-hour test fails.
				flag2 = (GlobalVars.TimeNow - new DateTime(DB.GetLong("PopTimeBagDate", 0L))).TotalDays > 3.0 && (GlobalVars.TimeNow - new DateTime(DB.GetLong("LowCoinsTime", GlobalVars.TimeNow.Ticks))).TotalHours > 36.0;
			}
			if (flag2 && bagId == -1)
			{
				flag = true;
			}
		}
		GiftBag giftBag = null;
		List<GiftBag> list = new List<GiftBag>();
		if (bagId > -1)
		{
			giftBag = CapsConfig.GiftBags.FirstOrDefault((GiftBag p) => p.Id == bagId);
			if (giftBag == null)
			{
				Debug.LogError("bagid " + bagId + " not found!please check config!");
				return false;
			}
			if (giftBag.type == 2)
			{
				// A type 2 bag whose purchase count has reached BuyCount is dropped, and selection
				// falls through to the price-range search.
				if (LocalUser.Current.HasBuyGiftBags[bagId] >= giftBag.BuyCount)
				{
					giftBag = null;
				}
			}
		}
		// Price window used for candidates, both bounds exclusive. Non-payers get (0, 5), payers
		// whose largest purchase is under 1 get (1, 999), and others start just below their
		// largest purchase; for example 4.99 gives (4.89, 999).
		float minPrice = 0f;
		float maxPrice = 999f;
		if (!LocalUser.Current.GameStatistics.HasPayment)
		{
			maxPrice = 5f;
		}
		else if (LocalUser.Current.GameStatistics.MaxPurchase < 1f)
		{
			minPrice = 1f;
		}
		else
		{
			minPrice = LocalUser.Current.GameStatistics.MaxPurchase - 0.1f;
		}
		if (giftBag == null)
		{
			if (flag)
			{
				// Chooses the timed bag by largest purchase: up to 0.99 gives bag 13, exactly 4.99
				// or 9.99 gives 14, and anything else gives 15.
				if (LocalUser.Current.GameStatistics.MaxPurchase <= 0.99f)
				{
					giftBag = CapsConfig.GiftBags.FirstOrDefault((GiftBag p) => p.Id == 13);
				}
				else if (LocalUser.Current.GameStatistics.MaxPurchase == 4.99f || LocalUser.Current.GameStatistics.MaxPurchase == 9.99f)
				{
					giftBag = CapsConfig.GiftBags.FirstOrDefault((GiftBag p) => p.Id == 14);
				}
				else
				{
					giftBag = CapsConfig.GiftBags.FirstOrDefault((GiftBag p) => p.Id == 15);
				}
				if (giftBag != null)
				{
					if (GameEnviroment.Instance.EnableGA)
					{
						GA_Wrapper.AddDesignEvent("GiftBag:LimitStart_" + giftBag.Name);
					}
					UIGiftTime.m_flyTime = true;
					UIGiftTime.timeBag = giftBag;
					// Stores the timed bag with a one-day expiry and records the pop time for the
					// 3-day spacing above.
					DB.SetInt("TimeBag", giftBag.Id);
					DB.SetLong("TimeBagExpireDate", GlobalVars.TimeNow.AddDays(1.0).Ticks);
					DB.SetLong("PopTimeBagDate", GlobalVars.TimeNow.Ticks);
					m_hasPopTimeBag = true;
					if (GlobalVars.CurAppFlow == TAppFlow.Map)
					{
						GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIGiftTime>());
					}
					else
					{
						BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGiftTime>());
					}
					return true;
				}
			}
			else if (bLimit)
			{
				list = (from p in CapsConfig.GiftBags
					where p.type == 2 && LocalUser.Current.HasBuyGiftBags[p.Id] < p.BuyCount && p.PayPrice > minPrice && p.PayPrice < maxPrice
					select p).OrderBy((GiftBag p) => p.PayPrice).ToList();
			}
			else
			{
				list = (from p in CapsConfig.GiftBags
					where p.type == 0 && p.PayPrice > minPrice && p.PayPrice < maxPrice
					select p).ToList();
			}
			// Random pick when bRandom is set; otherwise the first candidate, which for limited
			// bags is the cheapest because of the ordering.
			if (list.Count > 0)
			{
				if (bRandom)
				{
					giftBag = list[m_seed.Next(0, list.Count)];
				}
				else
				{
					giftBag = list[0];
				}
			}
		}
		if (giftBag == null)
		{
			return false;
		}
		if (GameEnviroment.Instance.EnableGA)
		{
			GA_Wrapper.AddDesignEvent("GiftBag:ShowGift_" + giftBag.Name);
		}
		// Type 1 bags are shown through UIGiftTime; all other types use this window with m_BagId
		// set first.
		if (giftBag.type == 1)
		{
			m_hasPopTimeBag = true;
			UIGiftTime.timeBag = giftBag;
			if (GlobalVars.CurAppFlow == TAppFlow.Map)
			{
				GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIGiftTime>());
			}
			else
			{
				BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGiftTime>());
			}
		}
		else
		{
			UIGift uIWindow = UIWindowManager.Singleton.GetUIWindow<UIGift>();
			uIWindow.m_BagId = giftBag.Id;
			if (GlobalVars.CurAppFlow == TAppFlow.Map)
			{
				GlobalVars.SetPopWindowInMap(uIWindow);
			}
			else
			{
				BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(uIWindow);
			}
		}
		return true;
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
	}
}
