/*
 * Drives the game's heads-up display as a subclass of HudManager: it looks up its widgets once in
 * InitMenu, then redraws them from the refresh overrides and from OnUpdate each frame. The
 * refreshes read player state (hearts, stars, stage progress, pay level, stored ticks) and show,
 * hide or relabel the side boards. RefreshLeftOrRightMenu then stacks whichever boards stayed
 * active. The reward fly animation runs in stages: PlayFlyItem or PlayFlyItems opens the main menu
 * and locks its buttons, FlyItem launches the sprites, and the last arrival schedules timers that
 * close the menu, unlock the buttons and call the caller's callback. Shared fields such as
 * m_menuBackDelay, m_timeBagId and m_isShowLuckyDrawWatchVideo carry state between these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;




/// <summary>
/// HUD subclass whose widget fields are only valid after InitMenu has run, since every refresh
/// method reads them without null checks.
/// </summary>
public class CookyHudManager : HudManager {
	UILabel m_heartTime;
	UIButton m_riddleBtn;
	UIButton m_videoADBtn;
	UILabel m_totalStar;
	float m_menuBackDelay;             //移动返回

	// for the ach count
	NumberDrawer m_achivementCount;
    UIButton m_scroeWallBtn;
	Transform m_luckDrawBoard;
	Transform m_inviteBoard;
	Transform m_magScoreBoard;
    Transform m_riddleBoard;
	Transform m_videBoard;
	UILabel m_luckyDrawBtnTxt;
	bool m_isShowLuckyDrawWatchVideo = false;
    public UILabel m_giftBagCountDownText;
    public DateTime m_giftCountDownTime;
    /// <summary>
    /// Id of the timed gift bag read from DB key "TimeBag"; -1 means no bag, and OnUpdate runs the
    /// countdown only while it is above -1.
    /// </summary>
    private int m_timeBagId = -1;

	/// <summary>
	/// Badge position captured in InitMenu, so HideMainMenuInMap can put the badge back after it
	/// was moved onto the achievement button.
	/// </summary>
	Vector3 m_achivementCountPos;

    /// <summary>
    /// Ad placement id passed to every gift-ad call for free coins; only the JellyJam skin assigns
    /// it, and other skins keep the initial value.
    /// </summary>
    public string goldVideoId = string.Empty;

    /// <summary>
    /// Looks up the HUD widgets by child name and registers click handlers; later refreshes depend
    /// on these lookups having run first.
    /// </summary>
    protected override void InitMenu()
    {
        base.InitMenu();

        m_heartTime = GetChildComponent<UILabel>("HeartTime");
        m_riddleBtn = GetChildComponent<UIButton>("RiddleBtn");
        m_videoADBtn = GetChildComponent<UIButton>("VideoADBtn");
		m_videBoard = GetChildComponent<Transform>("VideoADBoard");

        m_totalStar = GetChildComponent<UILabel>("TotalStarTxt");

        // for the achivement count
        m_achivementCount = GetChildComponent<NumberDrawer>("ArchivementCount");
        // Stored before any reparenting, so it is the badge's home position under the main image.
        m_achivementCountPos = m_achivementCount.transform.localPosition;

		m_luckDrawBoard = GetChildComponent<Transform>("LuckyDrawBoard");
		m_inviteBoard = GetChildComponent<Transform>("InviteBoard");
        m_riddleBoard = GetChildComponent<Transform>("RiddleBoard");
        m_magScoreBoard = GetChildComponent<Transform>("MGScroeWallBoard");

        AddChildComponentMouseClick("RiddleBtn", OnRiddleBtnClick);
		
        AddChildComponentMouseClick("LuckyDrawBtn", OnLuckyDrawBtnClick);
        
        m_giftBagCountDownText = GetChildComponent<UILabel>("GiftBagCountDown");

        // The placement id has to be set before the video button handler below reads it.
        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            goldVideoId = "freeCoins";
        }

        AddChildComponentMouseClick("GiftBagBtn", delegate()
        {
            UIGift.PopGitBag(3);
        });

        AddChildComponentMouseClick("VideoADBtn", delegate()
        {
            // The reward callback reads the coin count from the ad data for goldVideoId, passing 5
            // as the second argument, so the message, the coin grant and both analytics events
            // report the same amount.
            GlobalVars.Ads.ShowGiftAd(delegate()
            {
                int rewardCount = GlobalVars.Ads.GetAdData<int>(goldVideoId, 5);
                UIMessageBox.Show(string.Format(Localization.Get("TxtWatchADGetCoins"), rewardCount));
                PaymentManager.CoinsEvent = "FreeCoins";
                PaymentManager.GetInstance().AddCoins(rewardCount, true);
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:GetCoinsFromHudVideo");
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", rewardCount, "Ads", "HudADGetCoin");
                }
                TDGAVirtualCurrency.OnReward(rewardCount, "Ads");
                LocalUser.Current.ChangePayScore(PayScores.WatchRewardedVideo);
                // The watch time is saved both in memory and under "LastWatchFreeCoinsVideoTickL"
                // in DB. RefreshVideoADBtn measures the cooldown from this value, so the following
                // refresh disables or hides the button.
                LocalUser.Current.LastWatchFreeCoinsVideoTick = System.DateTime.Now.Ticks;
                DB.SetLong("LastWatchFreeCoinsVideoTickL", LocalUser.Current.LastWatchFreeCoinsVideoTick);
                this.RefreshVideoADBtn();
            }, this.goldVideoId);   
        });
        
        m_scroeWallBtn = GetChildComponent<UIButton>("ScoreWallBtn");
        // The score wall board starts hidden, and RefreshMgScoreBoard keeps it hidden on every
        // menu refresh.
        m_magScoreBoard.gameObject.SetActive(false);

        m_luckyDrawBtnTxt = m_luckDrawBoard.FindChild<UILabel>("LuckyDrawBtn/ContentLabel");
    }

    /// <summary>
    /// Hides the score wall board unconditionally; RefreshLeftOrRightMenu calls it so the board
    /// never takes a slot in the stacked side menu.
    /// </summary>
    void RefreshMgScoreBoard()
    {
        m_magScoreBoard.gameObject.SetActive(false);
    }

    /// <summary>
    /// ShowScoreWall is a delegate on the binding singleton, so it is checked for null before being
    /// invoked.
    /// </summary>
    void OnScroeWall()
    {
        if (WP_MGBinding.GetInstance().ShowScoreWall != null)
        {
            WP_MGBinding.GetInstance().ShowScoreWall();
        }
    }

	/// <summary>
	/// Draws the heart counter after the base refresh, in one of three states: unlimited hearts
	/// with the remaining free time, full hearts with the max marker, or a mm:ss countdown to the
	/// next heart.
	/// </summary>
	protected override void RefreshHeart()
	{
		base.RefreshHeart();
		
		int heartCount = HeartManager.HeartCount;
		// The fake heart only raises the displayed number and the full-heart comparison below;
		// HeartManager.HeartCount itself is not changed.
		if (m_bShowFakeHeart)   //这里需要多显示一个假的心
		{
			heartCount++;
		}
		
		UILabel heartNum = GetChildComponent<UILabel>("HeartNum");
		
		if (HeartManager.IsFreeHeart())
		{
			Heart.spriteName = "HeartLimit";
			heartNum.text = string.Empty;
		}
		else
		{
			Heart.spriteName = "IconHeart";
			heartNum.text = heartCount + "/" + HeartManager.MaxHeartCount;
		}
		
		// While hearts are unlimited, the add-heart button is hidden and the label shows the
		// free-heart time left instead of a regen countdown.
		if (HeartManager.IsFreeHeart())
		{
			m_heartTime.gameObject.SetActive(true);
			m_maxHeart.gameObject.SetActive(false);
			m_heartTime.text = HeartManager.GetFreeHeartRestTimeStr();
			m_addHeartBtn.gameObject.SetActive(false);
		}
		else
		{
			if (heartCount >= HeartManager.MaxHeartCount)
			{
				m_heartTime.gameObject.SetActive(false);
				m_maxHeart.gameObject.SetActive(true);
			}
			else
			{
				// for the heart time
				int heartInterval = HeartManager.GetHeartInterval();
				
				m_heartTime.gameObject.SetActive(true);
				m_maxHeart.gameObject.SetActive(false);
				
				
				// Seconds left = interval − seconds since the last heart time; e.g. interval 1800
				// and 125 s elapsed gives 1675, shown as "27:55" (1675/60 = 27, 1675%60 = 55).
				TimeSpan curTime = GlobalVars.TimeUtcNow - HeartManager.GetHeartTime;
				int restLife = heartInterval - (int)curTime.TotalSeconds;
				int min = restLife / 60;
				int sec = restLife % 60;
				m_heartTime.text = (string.Format("{0:D2}", min) + ":" + string.Format("{0:D2}", sec));
			}	
		}
	}
	
	/// <summary>
	/// Slides the main-menu items in or out, depending on whether the app is in a game mode or on
	/// the map. Opening the menu from a game mode also pauses the game.
	/// </summary>
	protected override void OnShowMenu(bool forward)
	{
		base.OnShowMenu(forward);

        if (forward)
        {
            // The native ad is only shown or hidden for players with more than 40 available
            // stages; the same check is used on both open and close, so the pair stays matched.
            if (LocalUser.Current.StageAvailableCount > 40)
            {
                GlobalVars.Ads.ShowNativeAD();
            }

            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge ||
                GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                ShowMainMenuItem(m_soundBtn.GetComponent<TweenPosition>());
                ShowMainMenuItem(m_musicBtn.GetComponent<TweenPosition>());
                ShowMainMenuItem(m_outBtn.GetComponent<TweenPosition>());
                ShowMainMenuItem(m_helpBtn.GetComponent<TweenPosition>());

				GameLogic.Singleton.PauseGame();
            }
            else if (GlobalVars.CurAppFlow == TAppFlow.Map)
            {
                ShowMainMenuInMap();
            }
        }
        else
        {
            if (LocalUser.Current.StageAvailableCount > 40)
            {
                GlobalVars.Ads.HideNativeAD();
            }

            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge ||
                GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                HideMainMenuItem(m_soundBtn.GetComponent<TweenPosition>());
                HideMainMenuItem(m_musicBtn.GetComponent<TweenPosition>());
				HideMainMenuItem(m_outBtn.GetComponent<TweenPosition>());
                HideMainMenuItem(m_helpBtn.GetComponent<TweenPosition>());
            }
            else if (GlobalVars.CurAppFlow == TAppFlow.Map)
            {
                HideMainMenuInMap();
            }
        }
	}

    /// <summary>
    /// Slides in the four map buttons and, after 0.2 s, reparents the achievement badge onto the
    /// achievement button at local (105, 105) so it rides with the button.
    /// </summary>
    public void ShowMainMenuInMap()
    {
        ShowMainMenuItem(m_achivementBtn.GetComponent<TweenPosition>());
        ShowMainMenuItem(m_bagBtn.GetComponent<TweenPosition>());
        ShowMainMenuItem(m_outBtn.GetComponent<TweenPosition>());
        ShowMainMenuItem(m_settingBtn.GetComponent<TweenPosition>());

        Timer.AddDelayFunc(0.2f, delegate()
        {
            m_achivementCount.transform.parent = m_achivementBtn.transform;
            m_achivementCount.transform.localPosition = new Vector3(105f, 105f, 0f);
        });
    }

    public void HideMainMenuInMap()
    {
        // The badge goes back to "MainImg" and its saved position only in the tween's completion
        // callback, so it keeps following the button until the slide-out has finished.
        HideMainMenuItem(m_achivementBtn.GetComponent<TweenPosition>(), () =>
        {
            m_achivementCount.transform.parent = GetChildComponent<Transform>("MainImg");
            m_achivementCount.transform.localPosition = m_achivementCountPos;
        }
        );
        
        HideMainMenuItem(m_bagBtn.GetComponent<TweenPosition>());
        HideMainMenuItem(m_outBtn.GetComponent<TweenPosition>());
        HideMainMenuItem(m_settingBtn.GetComponent<TweenPosition>());
    }

	/// <summary>
	/// Sets the main button to a pause icon in game modes and a main icon elsewhere, and sets the
	/// music and sound icons from the global toggles.
	/// </summary>
	protected override void RefreshIcons()
	{
		base.RefreshIcons();

		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge ||
            GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
		{
			m_mainBtn.normalSprite = "settings-Pause";
		}
		else
		{
			m_mainBtn.normalSprite = "settings-Main";
		}

        if (GlobalVars.UseMusic)
        {
			m_musicBtn.normalSprite = "OptionMusic";
        }
        else
        {
			m_musicBtn.normalSprite = "OptionMusic_Close";
        }

        if (GlobalVars.UseSFX)
        {
			m_soundBtn.normalSprite = "OptionSound";
        }
        else
        {
			m_soundBtn.normalSprite = "OptionSound_Close";
        }

        this.RefreshAchievementCount();
	}
	
	/// <summary>
	/// Refreshes each side board's visibility first, then stacks the active children of "LeftMenu"
	/// and "RightMenu" so hidden boards leave no gaps.
	/// </summary>
	protected override void RefreshLeftOrRightMenu()
	{
		base.RefreshLeftOrRightMenu();

        this.RefreshTotalStar();

        this.RefreshAchievementCount();

        this.RefreshLuckyDrawBtn();

        this.RefreshInviteBtn();

        this.RefreshGiftBoard();
        
        this.RefreshMgScoreBoard();

        this.RefreshTimeBag();

        // Active boards are placed 120 units apart starting at y = −150: the first at −150, the
        // second at −270, the third at −390. The left column uses x = 53 and the right x = −53.
        int curHeight = 0;
        foreach (Transform boardTrans in this.GetHudTransform("LeftMenu"))
        {
            if (boardTrans.gameObject.activeSelf)
            {
                boardTrans.transform.localPosition = new Vector3(53, -150 - 120 * curHeight, 0);
                curHeight++;
            }
        }

        curHeight = 0;
        foreach (Transform boardTrans in this.GetHudTransform("RightMenu"))
        {
            if (boardTrans.gameObject.activeSelf)
            {
                boardTrans.transform.localPosition = new Vector3(-53, -150 - 120 * curHeight, 0);
                curHeight++;
            }
        }
	}

    /// <summary>
    /// For the DessertCrush and FishCrush skins, the gift button shows the remove-ads pack until
    /// the player has made any purchase, and the wall sprite after that. For every skin, the board
    /// is only visible while a limited gift bag is available.
    /// </summary>
    void RefreshGiftBoard()
    {
        if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush || GameEnviroment.Instance.CurSkin == SkinName.FishCrush)
        {
            UIButton giftBtn = UIToolkits.FindComponent<UIButton>(m_giftBoard);
            if (PaymentManager.PurchaseInTotal == 0)
            {
                giftBtn.normalSprite = "RemoveAdsPack";
            }
            else
            {
                giftBtn.normalSprite = "btn-wall";
            }
        }

        m_giftBoard.gameObject.SetActive(UIGift.IsLimitGiftBagAvailable());
    }

    /// <summary>
    /// The board is always hidden, so the side-menu layout never gives it a slot.
    /// </summary>
    void RefreshInviteBtn()
    {
        // 暂时屏蔽掉兑换奖励功能
        m_inviteBoard.gameObject.SetActive(false);
    }

	/// <summary>
	/// Launches num reward sprites from the source object toward the bag, or toward the heart icon
	/// for infinite hearts. The last sprite to arrive schedules the chain that closes the menu and
	/// unlocks the buttons.
	/// </summary>
	public override void FlyItem(PurchasedItem item, Transform from, int num, Action endCb)
	{
		base.FlyItem(item, from, num, endCb);


        Camera currentCamera = UIWindowManager.Singleton.GetUIWindow<UIArchivement>().CurCamera;

        Vector2 fromScreenPos = UIToolkits.GetUIObjectScreenPos(from, currentCamera);
        Vector2 toScreenPos = Vector2.zero;

        UISprite effectTarget = m_flyBag.GetComponent<UISprite>();

        if (item == PurchasedItem.Item_InfiniteHeart)
        {
            toScreenPos = UIToolkits.GetUIObjectScreenPos(Heart.transform, currentCamera);
        }
        else
        {
            toScreenPos = UIToolkits.GetUIObjectScreenPos(m_flyBag.transform, currentCamera);
        }

        // The curve direction depends on which half of the screen the source is in and on whether
        // the target is above it. For example, a source on the right with the target higher uses
        // "ItemRewardFlyRight", and a source on the left with the target higher uses
        // "ItemRewardFlyLeft".
        int halfScreen = BaseApplication.BaseSingleton.Width / 2;

        string flyStyle = string.Empty;
        if (fromScreenPos.x > halfScreen)
        {
            if (toScreenPos.y > fromScreenPos.y)
            {
                flyStyle = "ItemRewardFlyRight";
            }
            else
            {
                flyStyle = "ItemRewardFlyLeft";
            }
        }
        else
        {
            if (toScreenPos.y > fromScreenPos.y)
            {
                flyStyle = "ItemRewardFlyLeft";
            }
            else
            {
                flyStyle = "ItemRewardFlyRight";
            }
        }

        // Sprites are staggered by 0.05 s each, so four items start at 0, 0.05, 0.10 and 0.15 s.
        for (int index = 0; index < num; index++)
        {
            // The loop index is copied into a local, so each arrival callback sees its own value
            // rather than the shared loop variable.
            int cur = index;
            FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI, item.ToString(), flyStyle,
                                                    (Vector3)fromScreenPos, (Vector3)toScreenPos, 0f, 0.05f * index,
                                                    () =>
                                                    {
                                                        Animation ani = effectTarget.GetComponent<Animation>();
                                                        ani.Rewind();
                                                        ani.Play();

                                                        ParticleSystem ps = effectTarget.transform.FindChild<ParticleSystem>("ObtainItem");
                                                        ps.gameObject.SetActive(true);
                                                        ps.Play();

                                                        // Only the last sprite's arrival starts the
                                                        // close-down, so it runs once per call, not once per
                                                        // sprite.
                                                        if (cur == num - 1)
                                                        {
                                                            // First waits m_menuBackDelay (set by PlayFlyItem or
                                                            // PlayFlyItems), then the achievement button's tween
                                                            // delay plus duration.
                                                            Timer.AddDelayFunc(m_menuBackDelay, delegate()
                                                            {
                                                                TweenPosition menuButton = m_achivementBtn.GetComponent<TweenPosition>();
                                                                Timer.AddDelayFunc(menuButton.duration + menuButton.delay, delegate()
                                                                {
                                                                    // A non-null endCb marks the primary call, and only
                                                                    // that call slides the map menu out. Calls from
                                                                    // PlayFlyItems with a null callback still unlock the
                                                                    // buttons below but leave the menu items alone.
                                                                    if (endCb != null)
                                                                    {
                                                                        HideMainMenuInMap();
                                                                    }
                                                                
                                                                    // After 0.4 s the fly bag is hidden, the buttons
                                                                    // that PlayFlyItem or PlayFlyItems disabled are
                                                                    // re-enabled, the main menu is closed, and only then
                                                                    // is endCb invoked.
                                                                    Timer.AddDelayFunc(0.4f, delegate()
                                                                    {
                                                                        m_flyBag.gameObject.SetActive(false);
                                               
                                                                        m_achivementBtn.isEnabled = true;
                                                                        m_bagBtn.isEnabled = true;
                                                                        m_settingBtn.isEnabled = true;
                                                                        m_mainBtn.isEnabled = true;
                                                                        m_outBtn.isEnabled = true;
                                                                        GetChildComponent<UIButton>("BlockerBtn").isEnabled = true;
                                                                        m_mainMenu.gameObject.SetActive(false);
                                                                        m_bShowMainMenu = false;
 
                                                                        if (endCb != null)
                                                                        {
                                                                            endCb();
                                                                        }
                                                                    }); });
                                                                ps.gameObject.SetActive(false);
                                                            });
                                                        }
                                                    });
        }
	}
	
	/// <summary>
	/// For items other than infinite hearts, opens the main menu, locks its buttons and waits for
	/// the menu tween and then the bag button tween before flying, so the bag is in place when the
	/// sprites aim at it. Infinite hearts get nothing beyond the base call.
	/// </summary>
	public override void PlayFlyItem(PurchasedItem item, Transform from, int num, Action endCb)
	{
		base.PlayFlyItem(item, from, num, endCb);
		if (item == PurchasedItem.Item_InfiniteHeart)
		{
		}
		else
		{
			PlayForward(m_mainMenu);
			m_mainMenu.gameObject.SetActive(true);
			m_flyBag.gameObject.SetActive(true);
			
			m_achivementBtn.isEnabled = false;
			m_bagBtn.isEnabled = false;
			m_settingBtn.isEnabled = false;
			m_mainBtn.isEnabled = false;
			m_outBtn.isEnabled = false;
			GetChildComponent<UIButton>("BlockerBtn").isEnabled = false;
			// A single item uses a fixed 1.1 s hold before the menu closes; PlayFlyItems lengthens
			// this hold for larger batches.
			m_menuBackDelay = 1.1f; 
			Timer.AddDelayFunc(m_mainMenu.duration + m_mainMenu.delay, delegate()
			{
				TweenPosition menuButton = m_bagBtn.GetComponent<TweenPosition>(); 
				Timer.AddDelayFunc(menuButton.delay + menuButton.duration,delegate()
				{
					FlyItem(item, from, num, endCb);
				});
				
				this.ShowMainMenuInMap();
			});
		}
		
	}
	
	/// <summary>
	/// Flies several items at once; the lists are parallel by index and are read from index 0, so
	/// they must be non-empty and of equal length.
	/// </summary>
	public override void PlayFlyItems(List<PurchasedItem> items, List<Transform> froms, List<int> nums, Action endCb)
	{
		PlayForward(m_mainMenu);
		m_mainMenu.gameObject.SetActive(true);
		m_flyBag.gameObject.SetActive(true);
		
		m_achivementBtn.isEnabled = false;
		m_bagBtn.isEnabled = false;
		m_settingBtn.isEnabled = false;
		m_mainBtn.isEnabled = false;
		m_outBtn.isEnabled = false;
		GetChildComponent<UIButton>("BlockerBtn").isEnabled = false;
		// Takes the largest single count rather than the sum, because each item's sprites are
		// staggered in parallel.
		int totalnum = 0;
		for (int i = 0; i < nums.Count; i++)
		{
			if (totalnum < nums[i])
			{
				totalnum = nums[i];
			}
		}
		// For example, counts {3, 10} give 1.1 + 10 × 0.08 = 1.9 s before the menu closes.
		m_menuBackDelay = 1.1f + totalnum * 0.08f; 
		Timer.AddDelayFunc(m_mainMenu.duration + m_mainMenu.delay, delegate()
		{
			TweenPosition menuButton = m_bagBtn.GetComponent<TweenPosition>(); 
			Timer.AddDelayFunc(menuButton.delay + menuButton.duration,delegate()
			{
				// Only the first item gets endCb, so the menu slide-out and the callback happen
				// once. Other items pass null and only repeat the button unlock.
				FlyItem(items[0], froms[0], nums[0], endCb);
				for (int i = 1; i < items.Count; i++)
				{
					FlyItem(items[i], froms[i], nums[i], null);
				}
			});
			
			this.ShowMainMenuInMap();
		});
	}

    void OnRiddleBtnClick()
    {
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRiddleRetry>());
    }

    /// <summary>
    /// Loads the timed gift bag id and its expiry, stored in DB as ticks, so OnUpdate can run the
    /// countdown. The label is shown only when an id above -1 is stored.
    /// </summary>
    void RefreshTimeBag()
    {
        if (m_giftBagCountDownText != null)
        {
            m_timeBagId = DB.GetInt("TimeBag", -1);
            m_giftBagCountDownText.gameObject.SetActive(m_timeBagId > -1);
            if (DB.HasKey("TimeBagExpireDate"))
            {
                m_giftCountDownTime = new DateTime(DB.GetLong("TimeBagExpireDate"));
            }
        }
    }

    /// <summary>
    /// Shows the riddle board when riddle stages are enabled, the riddle manager exists and the
    /// player has finished at least the stage that opens riddle 1. The "Aim" marker inside the
    /// button appears only while a box is available.
    /// </summary>
    protected override void RefreshRiddleBtn()
    {
        if (GameEnviroment.Instance.EnableRiddleStage && RiddleManager.Singleton != null 
            && (LocalUser.Current.FinishedStageCount >= RiddleManager.Singleton.GetOpenStage(1) ))
        {
            m_riddleBoard.gameObject.SetActive(true);
            UISprite aim = UIToolkits.FindComponent<UISprite>(m_riddleBtn.transform, "Aim");
            aim.gameObject.SetActive(RiddleManager.Singleton.HasAvailableBox());
        }
        else
        {
            m_riddleBoard.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Decides whether the free-coins video button is hidden, enabled, or disabled with a
    /// countdown, based on ad availability, test and override switches, pay score, pay level and
    /// the time since the last watched video.
    /// </summary>
    protected override void RefreshVideoADBtn()
    {
        if (!GlobalVars.Ads.IsGiftAdAvailable(goldVideoId))
        {
            this.m_videBoard.gameObject.SetActive(false);
            return;
        }

        int rewardCount = GlobalVars.Ads.GetAdData<int>(goldVideoId, 5);
        UILabel btnTxt = m_videoADBtn.transform.Find("ContentLabel").GetComponent<UILabel>();
        if (GameEnviroment.Instance.DisableRewardedVideoIntervalControll || GameEnviroment.Instance.TestAD)
        {
            m_videBoard.gameObject.SetActive(true);
            m_videoADBtn.enabled = true;
            m_videoADBtn.SetState(UIButtonColor.State.Normal, false);
            btnTxt.text = string.Format(Localization.Get("TextFreeCoins"), rewardCount);
            return;
        }

        // Players whose pay score is above the normal-score threshold never see the button.
        if ((!GameEnviroment.Instance.TestAD) && LocalUser.Current.PayScore > CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val)
        {
            this.m_videBoard.gameObject.SetActive(false);
            return;
        }

        // The cooldown is 600 s at pay level 0 and 1800 s at other levels.
        int interval;
        if ((int)LocalUser.Current.GetPayLevel() == 0)
        {
            interval = 10 * 60;
        }
        else if (GameEnviroment.Instance.TestAD)
        {
            interval = 0;
        }
        else
        {
            interval = 30 * 60;
        }

        // DateTime ticks are 100 ns, so dividing by 10,000,000 gives whole seconds since the last
        // watch.
        long deltaOfSecond = (System.DateTime.Now.Ticks - LocalUser.Current.LastWatchFreeCoinsVideoTick) / 10000000;
        if (deltaOfSecond > interval)
        {
            m_videBoard.gameObject.SetActive(true);
            m_videoADBtn.enabled = true;
            m_videoADBtn.SetState(UIButtonColor.State.Normal, false);
            btnTxt.text = string.Format(Localization.Get("TextFreeCoins"), rewardCount);
            return;
        }
        else if ((int)LocalUser.Current.GetPayLevel() == 0)
        {
            m_videBoard.gameObject.SetActive(true);
            m_videoADBtn.SetState(UIButtonColor.State.Disabled, false);
            m_videoADBtn.enabled = false;
            btnTxt.text = string.Format(Localization.Get("TextFreeCoinsIn"),
                                                                    ((interval - deltaOfSecond) / 60) % 100,
                                                                    (interval - deltaOfSecond) % 60);
            return;
        }
        else
        {
            this.m_videBoard.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each frame, ticks the lucky-draw countdown while it is flagged, and the timed gift bag
    /// countdown while a bag id is set.
    /// </summary>
    public override void OnUpdate()
    {
		base.OnUpdate();

        if (m_isShowLuckyDrawWatchVideo)
        {
            this.RefreshLuckyDrawTime();
        }


        if (m_giftBagCountDownText != null && m_timeBagId > -1)
        {
            // DateTime.MinValue marks that no expiry is loaded, so the label is hidden instead of
            // counting toward it.
            if (m_giftCountDownTime != DateTime.MinValue)
            {
                long TotalSecond;
				bool isDesc;
                m_giftBagCountDownText.gameObject.SetActive(true);
                m_giftBagCountDownText.text = StringHelper.GetTimeCountDownString(GlobalVars.TimeNow, m_giftCountDownTime, out TotalSecond, out isDesc);
                // When the countdown reaches zero, the DB key is removed and both fields are
                // reset, so this branch stops running and the bag does not come back on the next
                // refresh.
                if (TotalSecond <= 0)
                {
                    DB.DeleteKey("TimeBag");
                    m_timeBagId = -1;
                    m_giftCountDownTime = DateTime.MinValue;
                    m_giftBagCountDownText.gameObject.SetActive(false);
                }
            }
            else
            {
                m_giftBagCountDownText.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Builds the "stars earned / stars reachable" label. The reachable total covers 3 stars per
    /// stage up to the current blocker, plus 9 per opened riddle.
    /// </summary>
    void RefreshTotalStar()
    {
        int curStar = LocalUser.Current.TotalStar;
        int maxStageFilter = CapsConfig.TotalStageCount;
        // Walks the blockers from the last one backward and keeps the lowest blocker stage not
        // below the finished count. For example, blockers at 40, 80 and 120 with 50 stages
        // finished give a cap of 80, so maxStar is 240.
        for (int i = CapsConfig.Blockers.Count - 1; i >= 0; i-- )
        {
            if (CapsConfig.Blockers[i].Stage < LocalUser.Current.FinishedStageCount)
            {
                break;
            }

            maxStageFilter = CapsConfig.Blockers[i].Stage;
        }

        int maxStar = maxStageFilter * 3;

        //修正总数
        if (RiddleManager.Singleton != null)
        {
            int riddleCount = RiddleManager.Singleton.GetRiddleTotoalCount();
            // Starts from the total riddle count and lowers it until that riddle's opening stage
            // is within the finished count, which leaves the number of opened riddles.
            while (RiddleManager.Singleton.GetOpenStage(riddleCount) > LocalUser.Current.FinishedStageCount)
            {
                riddleCount--;
		        
                if (riddleCount < 0)
                {
                    break;
                }
            }
		        
            // Each opened riddle adds 3 × 3 = 9 stars; for example, 2 opened riddles add 18.
            if (riddleCount > 0)
            {
                maxStar += riddleCount * 3 * 3;
            }
        }
        
        

        m_totalStar.text = string.Format(Localization.Get("HudTotalStar"), curStar, maxStar);
    }

	/// <summary>
	/// The badge only shows on the map or global flow, and only while login has succeeded and at
	/// least one achievement reward is claimable.
	/// </summary>
	void RefreshAchievementCount()
	{
		if (GlobalVars.CurAppFlow == TAppFlow.Map || GlobalVars.CurAppFlow == TAppFlow.Global)
		{
			// add achivement count
			if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess && ArchivementManager.Instance.CanGetRewardAchivementCount > 0)
			{
				m_achivementCount.SetNumberRapid(ArchivementManager.Instance.CanGetRewardAchivementCount);
				m_achivementCount.gameObject.SetActive(true);
			}
			else
			{
				m_achivementCount.gameObject.SetActive(false);
			}
		}
		else
		{
			m_achivementCount.gameObject.SetActive(false);
		}
	}

    void OnLuckyDrawBtnClick()
    {
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIActivityDraw>());
    }

    /// <summary>
    /// The badge count is the number of draw-chance items plus one if a free video spin can be
    /// watched. When no draw is possible, the label switches to a per-frame countdown driven by
    /// OnUpdate.
    /// </summary>
    void RefreshLuckyDrawBtn(bool refreshTime = true)
    {
        if (LocalUser.Current.FinishedStageCount < CustomConfig.OpenLuckyDrawStage)
        {
            m_luckDrawBoard.gameObject.SetActive(false);
            return;
        }

        int count = GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemDrawChance);
        if (UIActivityDraw.CanWatchVideo(UIActivityDraw.freeSpin))
        {
            ++count;
        }

        SetHudButtonState(m_luckDrawBoard, count, false);

        // RefreshLuckyDrawTime calls back with refreshTime false, so stopping here keeps the two
        // methods from calling each other in a loop.
        if (!refreshTime)
        {
            return;
        }

        if (count > 0 && GlobalVars.Ads.CanPlayVideo(UIActivityDraw.freeSpin))
        {
            m_luckyDrawBtnTxt.text = Localization.Get("UIActivityDrawTitle");
        }
        else
        {
            // Setting this flag makes OnUpdate call RefreshLuckyDrawTime every frame until the
            // countdown reports it has finished.
            m_isShowLuckyDrawWatchVideo = true;
            RefreshLuckyDrawTime();
        }
    }

    void RefreshLuckyDrawTime()
    {
        string countDown = string.Empty;
        // A false result means the countdown is still running, so its text is shown. True means
        // the wait is over: the badge is recounted, the per-frame refresh stops and the draw title
        // is restored.
        bool result = UIActivityDraw.GetLuckyDrawWatchVideoCountDown(ref countDown);
        if (!result)
        {
            m_luckyDrawBtnTxt.text = countDown;
        }
        else
        {
            RefreshLuckyDrawBtn(false);
            m_isShowLuckyDrawWatchVideo = false;
            m_luckyDrawBtnTxt.text = Localization.Get("UIActivityDrawTitle");
        }
    }
}
