/*
 * Drives the end-of-stage popup shown when a stage is lost, offering ways to keep playing.
 * OnCreate wires buttons and builds the quit-confirm window. OnShow picks the continue item from
 * the fail reason and sets the price display. RefreshBoard then chooses one of three layouts: a
 * one-off paid offer, a video discount offer, or the normal board. The continue paths (owned item,
 * coins, discounted coins, paid gift bag) all end in Add5StepAndResumeGame. Quitting goes through
 * OnEndGameClicked, which may ask for confirmation before the static GiveUp plays the failure
 * sequence and opens the retry or challenge screen.
 */
using UnityEngine;
using System;

public class UIGameEnd : UIWindow
{
    private NumberDrawer m_GoldNum;
    private UILabel m_info;

    public UISprite m_itemimg;

    public UISprite m_noAdsImg;

    Transform m_BombAndStep;

    /// <summary>
    /// Item the continue buttons consume or sell. OnShow resets it to None and sets it from the
    /// fail reason. RefreshBoard, CalcItemPrice and every continue handler read it, so OnShow must
    /// run before any of them for the current failure.
    /// </summary>
    PurchasedItem m_needToBuyItem;

    UIButton m_playWithItem;

    UIButton m_playWithGold;

    UILabel m_itemNum;

    /// <summary>
    /// Ad placement id passed to the video calls. It stays empty unless the skin is JellyJam.
    /// </summary>
    private string videoId = string.Empty;

    UIButton m_playWithVideo;

    UILabel m_goldNumWatchVideo;

    private Transform m_body;

    private Transform m_buy1Board;

    private Transform m_NormalBoard;

    private Transform m_VideoBoard;

    UIChallengeMap m_map;

    private UIButton m_giveUpChallengeBtn;

    private UIButton m_giveUpBtn;

    private Transform m_watchVideoHintBoard;

    private UILabel m_watchADHint;

    private UIButton m_playADBtn;

    /// <summary>
    /// Local y of the challenge give-up button as laid out at creation. SetShowMap offsets from it
    /// so repeated calls do not accumulate.
    /// </summary>
    private float m_originGiveUpChallengePos;

    /// <summary>
    /// True when RefreshBoard shows the one-off paid board. OnEndGameClicked reads it to undo the
    /// board's tween-up.
    /// </summary>
    bool m_buy1Mode = false;

    public static int m_failedCount = 0;

    /// <summary>
    /// True when RefreshBoard shows the watch-video discount board. OnPlayWithGold reads it to log
    /// that a shown discount was ignored.
    /// </summary>
    private bool m_AdOffMode = false;

    /// <summary>
    /// Coins taken off CalcItemPrice after a video is watched. RefreshBoard resets it to 0 on each
    /// call before picking a new amount, and OnPlayWithDiscount and OnPlayVideo read it.
    /// </summary>
    private int m_reducePlusStepCoin = 0;

    /// <summary>
    /// Static flag: set true when the quit confirmation is cancelled, false when it is confirmed.
    /// Add5StepAndResumeGame only reads it for analytics and does not reset it.
    /// </summary>
    public static bool m_confirmCanceled = false;

    public UIGameEnd()
    {

    }

    /// <summary>
    /// Docks the window to the bottom of the screen.
    /// </summary>
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }

    public override void OnCreate()
    {
        base.OnCreate();

        // The three boards are mutually exclusive layouts that RefreshBoard switches between. The
        // hint board sits apart from them and is hidden again when the player quits.
        m_NormalBoard = GetChildComponent<Transform>("NormalBoard");
        m_buy1Board = GetChildComponent<Transform>("Buy1Board");
        m_VideoBoard = GetChildComponent<Transform>("WatchVideoBoard");
        m_watchVideoHintBoard = GetChildComponent<Transform>("WatchVideoHintBoard");
        m_watchADHint = m_watchVideoHintBoard.FindComponent<UILabel>("MessageLabel");
        m_playADBtn = m_watchVideoHintBoard.FindComponent<UIButton>("PlayVideoBtn");

        // The item button and the gold button share one handler. OnPlayWithGold tries the owned
        // item first and falls back to coins, so the visible button only changes the look.
        m_NormalBoard.AddChildComponentMouseClick("PlayOnWithPayBtn", OnPlayWithGold);
        m_NormalBoard.AddChildComponentMouseClick("PlayOnWithItem", OnPlayWithGold);

        m_VideoBoard.AddChildComponentMouseClick("PlayOnWithVideo", OnPlayWithDiscount);
        m_VideoBoard.AddChildComponentMouseClick("PlayVideoBtn", OnPlayVideo);

        // Registered on the window itself rather than on the buy1 board.
        AddChildComponentMouseClick("PlayOnWithBuy1", OnPlayWithBuy1);

        m_GoldNum = m_NormalBoard.FindComponent<NumberDrawer>("GoldNum");
        m_BombAndStep = m_NormalBoard.FindComponent<Transform>("BombAndStep");
        m_info = mUIObject.transform.FindComponent<UILabel>("AlertInfo");

        mUIObject.transform.AddChildComponentMouseClick("GiveUpBtn", OnEndGameClicked);
        mUIObject.transform.AddChildComponentMouseClick("GiveUpChallengeBtn", OnEndGameClicked);
        mUIObject.transform.AddChildComponentMouseClick("ConfirmQuitBtn", OnEndGameClicked);

        m_playWithItem = GetChildComponent<UIButton>("PlayOnWithItem");
        m_playWithGold = GetChildComponent<UIButton>("PlayOnWithPayBtn");
        m_itemNum = GetChildComponent<UILabel>("ItemNum");

        m_giveUpChallengeBtn = GetChildComponent<UIButton>("GiveUpChallengeBtn");
        m_giveUpBtn = GetChildComponent<UIButton>("GiveUpBtn");
        // Captured once here so SetShowMap can reposition the button relative to its designed
        // place.
        m_originGiveUpChallengePos = m_giveUpChallengeBtn.transform.localPosition.y;

        m_playWithVideo = GetChildComponent<UIButton>("PlayOnWithVideo");
        m_goldNumWatchVideo = m_playWithVideo.transform.FindChild<UILabel>("GoldNumWatchVideo");

        UISprite back = GetChildComponent<UISprite>("BackBoard");
        // One pixel wider than the screen width reported by BaseApplication.
        back.width = BaseApplication.BaseSingleton.Width + 1;

        // The confirmation window is created once here and fetched again by name in
        // OnEndGameClicked. If creation returns null, no handlers are attached and
        // OnEndGameClicked quits directly.
        UIWindow confirmWindow = UIWindowManager.Singleton.CreateWindow("UIGameEndConfirm", UIWindowManager.Anchor.Center, false, true);
        if (confirmWindow != null) {
            // Confirm closes the confirm popup and runs the full failure sequence.
            confirmWindow.AddChildComponentMouseClick("ConfirmBtn", () => {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                GiveUp();
                m_confirmCanceled = false;
            });

            // Cancel only closes the confirm popup and records the cancel. The end-game window
            // stays up so the player can still continue.
            confirmWindow.AddChildComponentMouseClick("CancelBtn", () => {
                if (GameEnviroment.Instance.EnableGA) {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("AddStep:QuitConfirmCancel");
                }
                m_confirmCanceled = true;
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            });
        }

        // JellyJam uses a named video placement. RefreshBoard also makes its video discount cover
        // the whole price.
        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam) {
            videoId = "fiveMoves";
        }
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();



    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();


    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Nothing runs per frame unless the window is fully shown.
        if (uiWindowState != UIWindowStateEnum.Show)
        {
            return;
        }



    }

    public override void OnShow()
    {

        base.OnShow();

        // Stages numbered below 15 record the no-more-moves hard score on every show.
        if (GlobalVars.CurStageNum < 15) {
            LocalUser.Current.ChangeHardScore(HardScores.NoMoreMove);
        }

        // Under the IAP A/B test, failures are counted in two stage bands, 1–15 and 16–30, and
        // persisted immediately. Stages 30 and above are not counted.
        if (GameEnviroment.Instance.ABTestIncreaseIAP) {
            if (GlobalVars.CurStageNum < 15) {
                LocalUser.Current.IAPTest_FailedCount1_15++;
                DB.SetInt("IAPTest_FailedCount1_15", LocalUser.Current.IAPTest_FailedCount1_15);
            }
            else if (GlobalVars.CurStageNum < 30) {
                LocalUser.Current.IAPTest_FailedCount16_30++;
                DB.SetInt("IAPTest_FailedCount16_30", LocalUser.Current.IAPTest_FailedCount16_30);
            }
        }

        
        // Reset first so any fail reason outside the three handled cases leaves no stale item from
        // an earlier failure.
        m_needToBuyItem = PurchasedItem.None;

		var reason = GameLogic.Singleton.GetFailReason ();
		int num = 0;
		// Each fail reason sets the alert text and the item. Only the step-limit case can switch
		// to the owned-item button; the bomb cases always show the gold button.
		switch (reason) {
		case TGameFailReason.TimeBombIsBombed:
                m_info.text = Localization.Get ("UIBombisBomb");
                m_itemimg.spriteName = "5MoreMoveBomb";
                m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusBombTime;
			m_itemimg.gameObject.SetActive (true);
			m_BombAndStep.gameObject.SetActive (false);
			m_playWithGold.gameObject.SetActive (true);
			m_playWithItem.gameObject.SetActive (false);
			break;
		// The combined bomb-and-step case hides the single item image and shows the combined
		// BombAndStep graphic instead.
		case TGameFailReason.StepLimitAndTimeBombIsBombed:
                m_info.text = Localization.Get ("UIBombisBomb");
                m_itemimg.gameObject.SetActive (false);
			m_BombAndStep.gameObject.SetActive (true);
			m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusBombTimeAndStep;
			m_playWithGold.gameObject.SetActive (true);
			m_playWithItem.gameObject.SetActive (false);
			break;
		case TGameFailReason.StepLimit:
                m_info.text = Localization.Get ("UINoMoreMoves");
                m_itemimg.spriteName = PurchasedItem.ItemAfterGame_PlusStep.ToString ();
			m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusStep;
			m_itemimg.gameObject.SetActive (true);
			m_BombAndStep.gameObject.SetActive (false);
			// When the player owns at least one plus-step item, the item button with its count
			// replaces the gold button.
			num = GameUserItemManager.Instance.GetItemCount (m_needToBuyItem);
			if (num > 0) {
				m_playWithGold.gameObject.SetActive (false);
				m_playWithItem.gameObject.SetActive (true);
				m_itemNum.text = num.ToString ();
                    // Counts stages failed three or more times with no win where the player still
                    // had the item to continue.
                    if (LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount >= 3 && LocalUser.Current.GameStatistics.GetStageStatistics().WinCount == 0)
                    {
                        LocalUser.Current.GameStatistics.Failed3TimesWithItemCount++;
                    }
			} else {
				m_playWithGold.gameObject.SetActive (true);
				m_playWithItem.gameObject.SetActive (false);
			}
			break;
		}
        // Statistic for the gold path: gold button shown, three or more failures with no win, and
        // more than 90 coins.
        if (m_playWithGold.gameObject.activeInHierarchy && LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount >= 3 && LocalUser.Current.GameStatistics.GetStageStatistics().WinCount == 0 && LocalUser.Current.Coins > 90)
            LocalUser.Current.GameStatistics.Failed3TimesWithGoldCount++;
        
        // Owning the item makes the displayed price 0 and shows the "FirstFree" badge. Otherwise
        // the price comes from CalcItemPrice.
        num = GameUserItemManager.Instance.GetItemCount (m_needToBuyItem);
		if (num > 0) {
			m_GoldNum.SetNumberRapid (0);
			GetChildComponent<UISprite> ("FirstFree").gameObject.SetActive (true);
		} else {
			m_GoldNum.SetNumberRapid (CalcItemPrice());
			GetChildComponent<UISprite> ("FirstFree").gameObject.SetActive (false);
		}
    }

	public override void OnHide()
	{
		if (m_map != null) {
			m_map.HideWindow (true);
		}
	}

    /// <summary>
    /// Price grows with the number of continues already bought this game (AddStepCount). Integer
    /// arithmetic is used throughout.
    /// </summary>
    private int CalcItemPrice()
    {
        int basePrice = CapsConfig.GetItemPrice(m_needToBuyItem);
        // The first continue costs the configured base price.
        if (GameLogic.Singleton.AddStepCount == 0)
            return basePrice;
        if (GameLogic.Singleton.AddStepCount == 1)
        {
            // The second continue costs base × 130 / 90, truncated. For example, a base of 90
            // gives 130, and a base of 100 gives 13000 / 90 = 144.
            return basePrice * 130 / 90;
        }
        // The third and later continues cost double. A negative count falls through to the base
        // price.
        if (GameLogic.Singleton.AddStepCount >= 2)
            return basePrice * 2;
        return basePrice;
    }

    public void RefreshBoard()
    {
        // Every mode flag and the discount are cleared so each refresh decides afresh.
        m_reducePlusStepCoin = 0;

        m_buy1Mode = false;
        m_AdOffMode = false;
        
		m_giveUpChallengeBtn.gameObject.SetActive(false);
		m_giveUpBtn.gameObject.SetActive(true);

        var reason = GameLogic.Singleton.GetFailReason();

        // Buy1 mode applies only to step-limit failures for players who have never paid, with the
        // starter pack enabled, no plus-step item owned and fewer than 90 coins.
        if (reason == TGameFailReason.StepLimit
            && LocalUser.Current.GameStatistics.HasPayment == false
            && GameEnviroment.Instance.EnableStarterPack
			&& GameUserItemManager.Instance.GetItem(PurchasedItem.ItemAfterGame_PlusStep).Count == 0
			&& LocalUser.Current.Coins < 90) {
            m_buy1Mode = true;
        }

        // The video discount is offered only outside buy1 mode, when a video can play, for the
        // plus-step item, and only before the first continue of the game.
        if (!m_buy1Mode && GlobalVars.Ads.CanPlayVideo(videoId) 
            && m_needToBuyItem == PurchasedItem.ItemAfterGame_PlusStep 
            && GameLogic.Singleton.AddStepCount == 0) {
            
			// Owned item count: the discount board is set up only when the player owns none. The
			// TestAD path below skips this check.
			int num = GameUserItemManager.Instance.GetItemCount (m_needToBuyItem);

            // TestAD forces the discount board on without setting a discount amount. Otherwise the
            // player must have finished more stages than the config threshold, or interval control
            // must be disabled.
            if (GameEnviroment.Instance.TestAD)
            {
                m_AdOffMode = true;
            }
            else if (LocalUser.Current.FinishedStageCount > CustomConfig.OpenFailWatchVideoStage || GameEnviroment.Instance.DisableRewardedVideoIntervalControll)
            {
                if (num == 0)
                {
                    m_AdOffMode = true;
                    int cost = CalcItemPrice();
                    // Until the player has completed one discount video (OnPlayVideo sets this
                    // key), the discount equals the full price, making that continue free.
                    if (!DB.HasKey("UIGameEndFirstWatchVideo"))
                    {
                        m_reducePlusStepCoin = cost;
                    }
                    else
                    {
                        PayLevel payLevel = LocalUser.Current.GetPayLevel();
                        int coins = LocalUser.Current.Coins;
                        // Unity's int Random.Range excludes the maximum, so this roll is 0..98 and
                        // each Range(a, b) below yields a..b-1.
                        int random = UnityEngine.Random.Range(0, 99);

                        // Normal or non-paying players under 100 coins: a roll under 25 makes it
                        // free; otherwise the discount is 10..44 coins.
                        if ((payLevel == PayLevel.Normal || payLevel == PayLevel.None) && coins < 100)
                        {
                            if (random < 25)
                            {
                                m_reducePlusStepCoin = cost;
                            }
                            else
                            {
                                m_reducePlusStepCoin = UnityEngine.Random.Range(10, 45);
                            }
                        }
                        else if (coins < 30)
                        {
                            // Other pay levels under 30 coins: 10 of 99 rolls make it free, 20
                            // give 50..69, and the rest give 10..19. For example, a roll of 20
                            // lands in 50..69.
                            if (random < 10)
                            {
                                m_reducePlusStepCoin = cost;
                            }
                            else if (random < 30)
                            {
                                m_reducePlusStepCoin = UnityEngine.Random.Range(50, 70);
                            }
                            else
                            {
                                m_reducePlusStepCoin = UnityEngine.Random.Range(10, 20);
                            }
                        }
                        else if (coins < 90)
                        {
                            // Under 90 coins: rolls 0..9 make it free, 10..89 give 5..14, and
                            // 90..98 give 50..59.
                            if (random < 10)
                            {
                                m_reducePlusStepCoin = cost;
                            }
                            else if (random < 90)
                            {
                                m_reducePlusStepCoin = UnityEngine.Random.Range(5, 15);
                            }
                            else
                            {
                                m_reducePlusStepCoin = UnityEngine.Random.Range(50, 60);
                            }
                        }
                        else if (coins < 200)
                        {
                            // Under 200 coins: rolls 0..4 make it free, 5..94 give 5..14, and
                            // 95..98 give 50..59.
                            if (random < 5)
                            {
                                m_reducePlusStepCoin = cost;
                            }
                            else if (random < 95)
                            {
                                m_reducePlusStepCoin = UnityEngine.Random.Range(5, 15);
                            }
                            else
                            {
                                m_reducePlusStepCoin = UnityEngine.Random.Range(50, 60);
                            }
                        }
                        else
                        {
                            // 200 coins or more: only a roll of 0 makes it free, 1..90 give 5..14,
                            // and 91..98 give 50..59.
                            if (random < 1)
                            {
                                m_reducePlusStepCoin = cost;
                            }
                            else if (random < 91)
                            {
                                m_reducePlusStepCoin = UnityEngine.Random.Range(5, 15);
                            }
                            else
                            {
                                m_reducePlusStepCoin = UnityEngine.Random.Range(50, 60);
                            }
                        }
                        
                    }

                    
                }
            }
        }
			
		
        // Buy1 layout: only the paid offer board shows, raised by the game-end tween. m_itemimg is
        // repointed to that board's sprite so later code hides the right image.
        if (m_buy1Mode) {
            m_NormalBoard.gameObject.SetActive (false);
            m_buy1Board.gameObject.SetActive (true);

            GameLogic.Singleton.GameEndTweenUp(true);

            m_VideoBoard.gameObject.SetActive(false);

            m_itemimg = m_buy1Board.FindComponent<UISprite>("Item");

            m_noAdsImg = m_buy1Board.FindComponent<UISprite>("RemoveAds");
            UILabel lb = GetChildComponent<UILabel> ("Buy1Price");
            // The price label uses the store's price string when a payment item exists, and falls
            // back to the literal "1.00" otherwise.
            if (PaymentManager.GetInstance ().GetPaymentItemByIndex (15) != null) {
                lb.text = string.Format (Localization.Get ("ContinueWith1"), PaymentManager.GetInstance ().GetPaymentItemByIndex (0).GetDefaultSubItem ().PriceStr);
            } else {
                lb.text = string.Format (Localization.Get ("ContinueWith1"), "1.00");
            }

            // The remove-ads badge is hidden if ads are already removed, or if total purchases
            // plus this price stay below the remove-ads threshold.
            if (m_noAdsImg != null) {
                if (GlobalVars.Ads.HasBuyRemoveAds ||
                    PaymentManager.PurchaseInTotal + PaymentManager.GetInstance ().GetPaymentItemByIndex (0).GetDefaultSubItem ().Price < GameEnviroment.Instance.PurchaseRemoveAds) {
                    m_noAdsImg.gameObject.SetActive (false);
                } else {
                    m_noAdsImg.gameObject.SetActive (true);
                }
            }
        } else if (m_AdOffMode) {
            // Discount layout: the normal board stays visible beside the video board. Only the
            // play-video button shows until OnPlayVideo swaps in the discounted continue button.
            if (GameEnviroment.Instance.EnableGA) {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("AddStep:ShowDiscount");
            }

            m_watchADHint.text = Localization.Get("UIGameEndAdHint");

            m_NormalBoard.gameObject.SetActive(true);
            m_buy1Board.gameObject.SetActive(false);
            m_VideoBoard.gameObject.SetActive(true);

            m_itemimg = m_NormalBoard.FindComponent<UISprite>("Item");

            m_watchVideoHintBoard.gameObject.SetActive(true);
            m_playADBtn.gameObject.SetActive(true);
            m_playWithVideo.gameObject.SetActive(false);

            int cost = CalcItemPrice();

            // JellyJam always makes the watched-video continue free, overriding the random
            // discount.
            if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam) {
                m_reducePlusStepCoin = cost;
            }

            // Shows the price left after the discount. For example, a cost of 130 with a discount
            // of 12 shows 118, and a full discount shows 0.
            m_goldNumWatchVideo.text = (cost - m_reducePlusStepCoin).ToString();
        }
        else
        {
            // Default layout: only the normal board, with m_itemimg pointing at its sprite.
            m_NormalBoard.gameObject.SetActive(true);
            m_buy1Board.gameObject.SetActive(false);
            m_VideoBoard.gameObject.SetActive(false);
            m_itemimg = m_NormalBoard.FindComponent<UISprite>("Item");
        }

		// Challenge mode swaps the give-up button for the challenge one and brings up the
		// challenge map.
		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge) {
			SetShowMap ();
		}
    }

	/// <summary>
	/// Shows the challenge map in its game-end state and refreshes its progress and rank.
	/// </summary>
	private void SetShowMap(){
		m_giveUpChallengeBtn.gameObject.SetActive(true);
		m_giveUpBtn.gameObject.SetActive(false);
		m_map = UIWindowManager.Singleton.GetUIWindow<UIChallengeMap>();
		m_map.ShowGameEnd();
		m_map.Refresh(false);
		m_map.RefreshRank ();
		// Shifts the button by the screen height's difference from 1136. For example, a height of
		// 1280 with an original y of -400 gives -256.
		UI_Extensions.LocalPositionY(m_giveUpChallengeBtn.transform, BaseApplication.BaseSingleton.Height - 1136 + m_originGiveUpChallengePos);
	}

    /// <summary>
    /// Handles all three quit buttons. A bomb failure quits at once; otherwise a confirmation is
    /// shown when exactly one collect target is nearly met.
    /// </summary>
    void OnEndGameClicked()
    {
        // Closes the video hint so it does not stay over the next screen.
        if (m_watchVideoHintBoard.gameObject.activeSelf) {
            m_watchVideoHintBoard.gameObject.SetActive(false);
        }
        
        AudioController.Play ("Button");

        if (GameLogic.Singleton.GetFailReason() == TGameFailReason.TimeBombIsBombed ||
            GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimitAndTimeBombIsBombed) {

            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow (true, false);

            if (m_buy1Mode)
            {
                GameLogic.Singleton.GameEndTweenUp(false);
            }

            // After closing the popup, GiveUp is delayed by the duration returned from the bomb
            // animation so the explosion plays first.
            Timer.AddDelayFunc(GameLogic.Singleton.PlayTimeBombBombedAnimation(), GiveUp);

        } else {
            int num = 0;
            int type = -1;
            // Looks for exactly one unfinished collect target. Targets of 0 and targets whose two
            // counts match are skipped. A second unfinished target resets type to -1, which forces
            // a direct give-up.
            for (int i = 0; i < GameLogic.Singleton.PlayingStageData.CollectCount.Length; i++) {
                if (GlobalVars.CurStageData.CollectCount[i] == 0)
                    continue;
                if (GlobalVars.CurStageData.CollectCount [i] == GameLogic.Singleton.PlayingStageData.CollectCount [i])
                    continue;
                if (type == -1) {
                    // Remaining amount is the stage value minus the playing value. For example, 10
                    // and 7 give 3, which still qualifies for the confirmation.
                    num = GlobalVars.CurStageData.CollectCount [i] - GameLogic.Singleton.PlayingStageData.CollectCount [i];
                    type = (int)GlobalVars.CurStageData.CollectColors [i];
                } else {
                    type = -1;
                    break;
                }
            }
            TBlockColor cType = (TBlockColor)type;
            UIWindow confirmWindow = UIWindowManager.Singleton.GetUIWindow("UIGameEndConfirm");
            // Confirmation appears only with a single unfinished target of at most 3 and an
            // existing confirm window. Any other case quits immediately.
            if (type > -1 && confirmWindow != null && num <= 3) {

				BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(confirmWindow);

                if (GameEnviroment.Instance.EnableGA) {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("AddStep:ShowQuitConfirm");
                }

                var label = confirmWindow.GetChildComponent<UILabel>("TargetLabel");
                if (label != null) {
                    label.text = string.Format(Localization.Get("UITargetCount"), num);
                }

                var collectImg = confirmWindow.GetChildComponent<UISprite>("CollectImg");
                if (collectImg != null) {
                    collectImg.spriteName = GameUitil.CollectColorToIcon(cType, false);
                }
            } else {
                GiveUp();
            }       
        }
    }

	/// <summary>
	/// Failure sequence: plays the lose animation, hides the game UI, sets the stage-target panel
	/// to its failed mode and schedules the follow-up screens. Being static, it uses no window
	/// state, so the confirm callback can call it.
	/// </summary>
	private static void GiveUp(){
		GameLogic.Singleton.PlayEndGameAnim (false);
		GameLogic.Singleton.HideUI ();
		UIWindowManager.Singleton.GetUIWindow <UIStageTarget> ().Mode = UIStageTarget.TargetMode.GameFailed;

        // Under the IAP A/B test, a negative step-change counter moves one toward zero per give-up
        // and is persisted.
        if (GameEnviroment.Instance.ABTestIncreaseIAP && LocalUser.Current.IAPTest_StepChange < 0)
        {
            LocalUser.Current.IAPTest_StepChange++;
            DB.SetInt("IAPTest_StepChange", LocalUser.Current.IAPTest_StepChange);
        }

        // Pauses the music for the failure sound and resumes it after two seconds.
        if (GlobalVars.UseSFX)
        {
            AudioController.PauseMusic(1.0f);
            AudioController.Play("GameFailed");
            Timer.AddDelayFunc(2.0f, () =>
            {
                AudioController.UnpauseMusic(2.0f);
            });
        }

        // The target panel hides 0.3 s after its show effect ends. Independently of that, the
        // retry or challenge screen opens 1.3 s after this call.
        UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().ShowWindow(() => {
			Timer.AddDelayFunc (0.3f, () => {
				UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().HideWindow (true); 
			});
		});

		Timer.AddDelayFunc (1.3f, () => {
			if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge) {
				GameState.Instance.PopUpChallengeStageUI (true);
			} else {
				GameState.Instance.PopUpRetryUI (true);
			}
		} );
	}

    /// <summary>
    /// Shared ending for every continue path: bumps the continue counter (which raises the next
    /// CalcItemPrice), grants five steps and/or five bomb countdown steps, clears the fail reason
    /// and resumes play.
    /// </summary>
    void Add5StepAndResumeGame()
    {
        // Only records that the player continued after cancelling the quit confirmation.
        if (m_confirmCanceled && GameEnviroment.Instance.EnableGA) {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("AddStep:AddStepAfterConfirmCanceled");
        }

        GameLogic.Singleton.GameEndTweenUp(false);
		GameLogic.Singleton.AddStepCount ++;

        switch (m_needToBuyItem)
        {
            case PurchasedItem.ItemAfterGame_PlusBombTimeAndStep:
                GameLogic.Singleton.AddStep(5);
                GameLogic.Singleton.AddTimeBombCountDownStep(5);
                break;
            // Both branches add five steps and set m_extraStepAdded to 5; they differ only in
            // whether the flag is set before or after AddStep.
            case PurchasedItem.ItemAfterGame_PlusStep:
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                {
                    GameLogic.Singleton.AddStep(5);
                    GameLogic.Singleton.m_extraStepAdded = 5;
                }
                else
                {
                    GameLogic.Singleton.m_extraStepAdded = 5;                    
                    GameLogic.Singleton.AddStep(5);                    
                }
                break;
            case PurchasedItem.ItemAfterGame_PlusBombTime:
                GameLogic.Singleton.AddTimeBombCountDownStep(5);
                break;
        }
        
        // Clearing the fail reason first keeps the resumed game from still being treated as
        // failed.
        GameLogic.Singleton.SetGameFailReason(TGameFailReason.None);
		UIButton click = UIButton.current;

        // After a step purchase the step animation plays, the flag is reset, and the head counter
        // and item image are refreshed. A bomb-only purchase just resumes.
        if (GameLogic.Singleton.m_extraStepAdded > 0) {
            GameLogic.Singleton.PlayAddStepAnim();
            GameLogic.Singleton.m_extraStepAdded = 0;
            GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_Playing);
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().OnChangeStep(0);
            m_itemimg.gameObject.SetActive(false);
        }
        else {
            GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_Playing);
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);
        }

        // Continue counters by stage band. The below-40 check stands apart from the chain above,
        // so a stage under 30 increments two counters.
        if (GlobalVars.CurStageNum < 15)
        {
            LocalUser.Current.IAPTest_UseCoinsIn1_15++;
            DB.SetInt("IAPTest_UseCoinsIn1_15", LocalUser.Current.IAPTest_UseCoinsIn1_15);
        }
        else if (GlobalVars.CurStageNum < 30)
        {
            LocalUser.Current.IAPTest_UseCoinsIn16_30++;
            DB.SetInt("IAPTest_UseCoinsIn16_30", LocalUser.Current.IAPTest_UseCoinsIn16_30);
        }
        if (GlobalVars.CurStageNum < 40)
        {
            LocalUser.Current.IAPTest_UseCoinsIn31_40++;
            DB.SetInt("IAPTest_UseCoinsIn31_40", LocalUser.Current.IAPTest_UseCoinsIn31_40);
        }
    }

    /// <summary>
    /// Closes this window, then buys the gift bag at index 11 from the store. The continue and
    /// item-button refresh run only in the purchase callback.
    /// </summary>
    void  OnPlayWithBuy1()
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        PaymentManager.GetInstance().CartType = "UIGameEnd";

        UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(11, () => {
            Add5StepAndResumeGame();

			UIGameBottom bottom = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
			if (bottom.Visible) {
				bottom.UpdateItemButtons ();
			}
        });
    }

    /// <summary>
    /// Charges the price minus the video discount. A remaining cost of 0 skips coin consumption
    /// through short-circuit evaluation, so a free continue never touches the balance.
    /// </summary>
    void OnPlayWithDiscount()
    {
        int cost = CalcItemPrice() - m_reducePlusStepCoin ; 
        // When coins cannot cover the cost, the else branch tags the cart with the game mode and
        // opens the coin store, leaving this window in place.
        if (cost == 0 || PaymentManager.GetInstance().ConsumeCoins(cost))
        {
            Add5StepAndResumeGame();
			LocalUser.Current.GameStatistics.MaxUse5MoreStepInGame ++;

            if (cost == 0)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("AddStep:AddStepsFree");
                }
            }
            else if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("AddStep:AddStepsWithDiscount", m_reducePlusStepCoin);
            }
            
            // Spending analytics are grouped by game mode: normal stages by stage number, riddles
            // by riddle id, and everything else as challenge progress + 1.
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                string key = string.Format("{0}Stage", GlobalVars.CurStageNum);
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByItem:" + m_needToBuyItem, cost);
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByStage:" + key, cost);
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", cost, "InGame", m_needToBuyItem.ToString());
            }
            else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                string key = string.Format("{0}Stage", RiddleManager.Singleton.GetCurrentRiddleId());
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Riddle:BuyItem:" + m_needToBuyItem, cost);
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Riddle:BuyItemInStage:" + key, cost);
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", cost, "InRiddle", m_needToBuyItem.ToString());
            }
            else
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyItem" + m_needToBuyItem, cost);
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyItemInStage" + (ChallengeManager.CurrChallengeProgress + 1), cost);
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", cost, "InChallenge", m_needToBuyItem.ToString());
            }

            LocalUser.Current.ChangePayScore(PayScores.WatchRewardedVideo, 0);
        }
        else
        {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                PaymentManager.GetInstance().CartType = "UIGameEnd-Riddle";
            }
            else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                PaymentManager.GetInstance().CartType = "UIGameEnd-Challenge";
            }
            else
            {
                PaymentManager.GetInstance().CartType = "UIGameEnd-Normal";
            }
            GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
        }
    }



    /// <summary>
    /// Continue via owned item, else via coins, else open the coin store. Both the item and gold
    /// buttons land here.
    /// </summary>
    void OnPlayWithGold()
    {
        // Guard: if play is still running with steps left, or the flow is neither End nor Playing,
        // the popup is just closed without any purchase.
        if ((GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_Playing && GlobalVars.CurStageData.StepLimit > 0 && 
                GameLogic.Singleton.PlayingStageData.StepLimit > 0)
             || (GameLogic.Singleton.GetGameFlow() != TGameFlow.EGameState_End && GameLogic.Singleton.GetGameFlow() != TGameFlow.EGameState_Playing)) {

            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);
        }
        else
        {
            GameUserItemManager.ItemEvent = "GameEnd";
            // Consuming one owned item is tried first. Only when UseItem fails does the coin price
            // apply.
            if (GameUserItemManager.Instance.UseItem(m_needToBuyItem, 1))
            {
                Add5StepAndResumeGame();
				LocalUser.Current.GameStatistics.MaxUse5MoreStepInGame ++;
                if (LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount == 3 && LocalUser.Current.GameStatistics.GetStageStatistics().WinCount == 0)
                {
                    LocalUser.Current.GameStatistics.UseAddStepItemAfterFail3Times++;
                }
            }
            else
            {
                // Price depends on how many continues were already bought; see CalcItemPrice.
                int cost = CalcItemPrice();

				// Coin spend inside challenge mode is also added to the challenge total.
				if (PaymentManager.GetInstance().ConsumeCoins(cost))
                {                                                           
					if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge) {
						ChallengeManager.CostCoinsInChallenge += cost;
                    }

                    if (GlobalVars.UseSFX)
                    {
                        AudioController.Play("Purchase");
                    }

                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Item:BuyAddStep" + (GameLogic.Singleton.AddStepCount + 1), cost);

                        if (m_AdOffMode)
                        {
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("AddStep:IgnoreDiscount");
                        }

                        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
                        {
                            string key = string.Format("{0}Stage", GlobalVars.CurStageNum);
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByItem:" + m_needToBuyItem, cost);
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByStage:" + key, cost);
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", cost, "InGame", m_needToBuyItem.ToString());
                        }
                        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                        {
                            string key = string.Format("{0}Stage", RiddleManager.Singleton.GetCurrentRiddleId());
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Riddle:BuyItem:" + m_needToBuyItem, cost);
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Riddle:BuyItemInStage:" + key, cost);
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", cost, "InRiddle", m_needToBuyItem.ToString());
                        }
                        else
                        {
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyItem" + m_needToBuyItem, cost);
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:BuyItemInStage" + (ChallengeManager.CurrChallengeProgress + 1), cost);
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", cost, "InChallenge", m_needToBuyItem.ToString());
                        }
                    }

					TDGAItem.OnPurchase (m_needToBuyItem.ToString (), 1, cost);
					TDGAItem.OnUse (m_needToBuyItem.ToString (), 1);
					// The continue is granted only after the coin spend and its analytics succeed.
					Add5StepAndResumeGame ();
                    if (LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount == 3 && LocalUser.Current.GameStatistics.GetStageStatistics().WinCount == 0)
                    {
                        LocalUser.Current.GameStatistics.UseGoldAfterFail3Times++;
                    }
                    LocalUser.Current.GameStatistics.MaxUse5MoreStepInGame++;
                }
                else
                {                    
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("OpenShop:NotEnoughMoney");
                    }

                    // Not enough coins: the cart is tagged with the game mode and the coin store
                    // opens while this window stays.
                    if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                    {
                        PaymentManager.GetInstance().CartType = "UIGameEnd-Riddle";
                    }
                    else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                    {
                        PaymentManager.GetInstance().CartType = "UIGameEnd-Challenge";
                    }
                    else
                    {
                        PaymentManager.GetInstance().CartType = "UIGameEnd-Normal";
                    }
                    GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
                }
            }
        }    
    }

    /// <summary>
    /// Plays the rewarded video. Everything inside the callback runs only after the ads layer
    /// reports success.
    /// </summary>
    void OnPlayVideo()
    {

		GlobalVars.Ads.ShowVideo(() => {

            // Marks the first completed discount video, so later RefreshBoard calls use the random
            // tiers instead of a free continue.
            if (!DB.HasKey("UIGameEndFirstWatchVideo"))
            {
                DB.SetInt("UIGameEndFirstWatchVideo", 1);
            }

            m_NormalBoard.gameObject.SetActive(false);
            // A discount of exactly 90 shows the free text; any other value fills the amount into
            // the discount text. The play-video button is then replaced by the discounted continue
            // button.
            if (m_reducePlusStepCoin == 90)
            {
                m_watchADHint.text = Localization.Get("UIGameEndAdFree");
            }
            else
            {
                m_watchADHint.text = string.Format(Localization.Get("UIGameEndAdDiscount"), m_reducePlusStepCoin);
            }
            m_playWithVideo.gameObject.SetActive(true);

            m_playADBtn.gameObject.SetActive(false);

            if (GameEnviroment.Instance.EnableGA) {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:GetStepDiscount");
            }
        }, videoId);
    }
}
