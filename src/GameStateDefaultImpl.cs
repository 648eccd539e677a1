/*
 * Runs the in-game screen state. It opens and closes modal windows over the board, pausing and
 * blurring the play area and choosing which HUD items stay visible for each window type. It also
 * routes quit, back-key and challenge-exit requests according to the current app flow. OnCreate
 * builds the play area, the windows and a new GameLogic, and DoInitState resets the per-stage
 * flags. Update then waits a few frames before starting game logic and drives it each frame, while
 * FixedUpdate does nothing until that start. PopUpWindow and ClosePopUpWindow attach show and hide
 * callbacks that launch tutorial steps keyed by the window's prefab name.
 */
using System;
using UnityEngine;

public class GameStateDefaultImpl : GameState
{
	private UINoMoreHearts m_noMoreHearts;

	/// <summary>
	/// Cached store window, fetched from UIWindowManager on the first PopUpStoreUI call and reused
	/// afterwards.
	/// </summary>
	private UIStore m_storeUI;

	/// <summary>
	/// Handles the challenge, riddle and normal app flows; any other flow makes this call do
	/// nothing.
	/// </summary>
	public override void PopUpQuitGameUI(bool confirm = true)
	{
		// With the JellyJam skin, a quit request after the stage has finished is ignored.
		if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam && GameLogic.Singleton.IsStageFinish())
		{
			return;
		}
		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
		{
			if (confirm)
			{
				UIMessageBox.MessageMode = UIMessageBox.ButtonMode.LeftOk_RightCancle;
				// The first callback only closes the popup, and the second closes it and quits
				// with data submission; they are given in the same order as the Back and Quit
				// labels.
				UIMessageBox.ShowConfirm(Localization.Get("UIChallengeQuitAlert"), true, delegate
				{
					ClosePopUpWindow(true);
				}, delegate
				{
					ClosePopUpWindow(true);
					QuitChallenge();
				}, Localization.Get("BackBtn"), Localization.Get("QuitBtn"), "UIMessageTitle");
			}
			else
			{
				// Without confirmation the challenge is left at once and no data is submitted.
				QuitChallenge(false);
			}
		}
		else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
		{
			PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIQuitGame>());
		}
		else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
		{
			// When the playing stage's step limit differs from the stored stage data, the quit
			// window is shown instead of leaving directly.
			if (GlobalVars.CurStageData.StepLimit != GameLogic.Singleton.PlayingStageData.StepLimit)
			{
				PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIQuitGame>());
				return;
			}
			string tag = string.Empty;
			if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
			{
				tag = "backToMap";
			}
			// Short-circuit order means ShowInsertAD runs only for users without remove-ads and
			// with analytics enabled, and the event is logged only when it returns true.
			if (!GlobalVars.Ads.HasBuyRemoveAds && GameEnviroment.Instance.EnableGA && GlobalVars.Ads.ShowInsertAD(false, tag))
			{
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:Refresh");
			}
			HeartManager.ExitStageRecoverHeart();
			GlobalVars.GotoMap();
		}
	}

	/// <summary>
	/// Notifies the rank manager and clears the board and temporary pet items first, then does the
	/// map return under the loading screen. CurStageNum is reset to the user's StageAvailableCount
	/// there.
	/// </summary>
	protected override void QuitChallenge(bool submitData = true)
	{
		RankManager.Singleton.QuitChallenge(submitData);
		GameLogic.Singleton.ClearGame();
		GameUserItemManager.Instance.ClearTemporaryPetItem();
		UILoading.ShowLoading(delegate
		{
			BackToMap();
			GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;
			UILoading.HideLoading();
		});
	}

	/// <summary>
	/// Treats a self-quit as a failure: saves activity progress, closes the popup, records
	/// QuitBySelf and plays the end animation. It then shows the stage target window in GameFailed
	/// mode, which hides itself 0.3 s after it appears.
	/// </summary>
	public override void QuitGame()
	{
		ActivityManager.Singleton.SaveDailyActivityProgress();
		Instance.ClosePopUpWindow(true, false);
		GameLogic.Singleton.SetGameFailReason(TGameFailReason.QuitBySelf);
		GameLogic.Singleton.PlayEndGameAnim(false);
		GameLogic.Singleton.HideUI();
		if (GameEnviroment.Instance.EnableGA)
		{
			// Stage numbers are zero-padded to three digits, e.g. stage 7 gives
			// "QuitBySelf:CookyLevel007".
			GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent(string.Format("QuitBySelf:CookyLevel{0:D3}", GlobalVars.CurStageNum));
		}
		UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().Mode = UIStageTarget.TargetMode.GameFailed;
		UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().ShowWindow(delegate
		{
			Timer.AddDelayFunc(0.3f, delegate
			{
				UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().HideWindow(true);
			});
		});
		if (GlobalVars.UseSFX)
		{
			// Music fades out over 1 s while the failure sound plays and is resumed 2 s later.
			AudioController.PauseMusic(1f);
			AudioController.Play("GameFailed");
			Timer.AddDelayFunc(2f, delegate
			{
				AudioController.UnpauseMusic(2f);
			});
		}
	}

	public override void PopUpGameEndUI()
	{
		UIWindowManager.Singleton.GetUIWindow<UIGameEnd>().RefreshBoard();
		PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGameEnd>());
	}

	public override void PopUpGameEndSpecialUI()
	{
		PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGameEndSpecial>());
	}

	public override void PopUpRetryUI(bool bShowReduceHeart)
	{
		HardStage hardStage = CapsConfig.GetHardStage(GlobalVars.CurStageNum);
		// Devil rewards replace the retry window only for the user's frontier stage when all of
		// these hold: it is unfinished, it has a hard-stage config, and it ended by running out of
		// steps. E.g. available 40, finished 39, current 40 with NoStep.
		if (LocalUser.Current.StageAvailableCount == GlobalVars.CurStageNum && LocalUser.Current.FinishedStageCount < GlobalVars.CurStageNum && hardStage != null && GameLogic.Singleton.IsStageFinish() && GameLogic.Singleton.GetFailReason() == TGameFailReason.NoStep)
		{
			PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIDevilRewards>());
			return;
		}
		if (bShowReduceHeart)
		{
			UIWindowManager.Singleton.GetUIWindow<UIRetry>().SetShowReduceHeart();
		}
		PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRetry>());
	}

	public override void PopUpChallengeStageUI(bool refresh = true)
	{
		if (refresh)
		{
			UIWindowManager.Singleton.GetUIWindow<UIChallengeStage>().Refresh();
		}
		PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChallengeStage>());
	}

	public override void PopUpGetItemUI()
	{
		PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
	}

	public override void PopUpStoreUI(UIStore.StoreTab tabindex = UIStore.StoreTab.COIN, bool popsub = true)
	{
		// A HideStore value of 1 shows a message instead of the store.
		if (GameEnviroment.Instance.HideStore == 1)
		{
			UIMessageBox.Show(Localization.Get("StoreHided"), true, null, "UIMessageTitle");
			return;
		}
		if (m_storeUI == null)
		{
			m_storeUI = UIWindowManager.Singleton.GetUIWindow<UIStore>();
		}
		m_storeUI.SetTab(tabindex);
		// By default the store opens as a sub-window; popsub false makes it the main popup.
		if (!popsub)
		{
			PopUpWindow(m_storeUI);
		}
		else
		{
			PopUpSubWindow(m_storeUI);
		}
	}

	public override void PopUpStageInfo()
	{
		PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
	}

	public override void PopNoMoreHeart()
	{
		PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
	}

	public override void PopUpWindow(UIWindow pWindow)
	{
		UIWindow ftuemask = null;
		// A tutorial mask is created only when the current tutorial has a pop-window step for this
		// prefab; the show callback below hides it.
		if (FtueManager.Instance != null && FtueManager.Instance.CurrentFtue != null && FtueManager.Instance.CurrentFtue.HasPopWindowFtue(pWindow.prefabName))
		{
			ftuemask = UIWindowManager.Singleton.CreateWindow<UIWindow>("UIFTUEMask", UIWindowManager.Anchor.Center, false, true);
			ftuemask.ShowWindow();
		}
		// Once the window is shown, tutorial items of kind 0 for its prefab are loaded into
		// UIFTUENew and displayed.
		pWindow.SetShowWindowCallback(delegate
		{
			if (FtueManager.Instance != null && FtueManager.Instance.HasFtue())
			{
				global::System.Collections.Generic.List<FtueItem> windowFtue = FtueManager.Instance.CurrentFtue.GetWindowFtue(pWindow.prefabName, 0);
				if (windowFtue.Count > 0)
				{
					FtueManager.Instance.ChangeUIParent(true);
					UIFTUENew uIWindow = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
					uIWindow.LoadFtueData(windowFtue);
					uIWindow.SetShowWindowCallback(delegate
					{
						ftuemask.HideWindow(true);
					});
					uIWindow.ShowFTUE();
				}
			}
		});
		base.PopUpWindow(pWindow);
		// Every popup opened through here pauses the game.
		GameLogic.Singleton.PauseGame();
		Type type = pWindow.GetType();
		// UIGameEnd gets a different first blur argument from all other windows.
		if (type != typeof(UIGameEnd))
		{
			CameraEffectManager.Singleton.BlurGameArea(true, false, true);
		}
		else
		{
			CameraEffectManager.Singleton.BlurGameArea(false, false, true);
		}
		// Picks the HUD item set by exact window type; any type not listed hides all HUD items.
		if (type == typeof(UIGetItem) || type == typeof(UIGameEnd) || type == typeof(UIStore))
		{
			HudManager.Instance.SetShowItem(true, false, false, false, false, false, false);
		}
		else if (type == typeof(UINoMoreHearts) || type == typeof(UIRetry))
		{
			HudManager.Instance.SetShowItem(false, true, false, false, false, false, false);
		}
		else if (type == typeof(UIDevilRewards))
		{
			HudManager.Instance.SetShowItem(true, false, false, true, false, false, false);
		}
		else if (type == typeof(UINewItem))
		{
			HudManager.Instance.SetShowItem(true, false, false, true, false, false, false);
		}
		else
		{
			HudManager.Instance.HideAllItem();
		}
	}

	public override bool ClosePopUpWindow(bool bClose = true, bool bCloseAfterHide = true)
	{
		if (m_popUpWindow != null)
		{
			Type type = m_popUpWindow.GetType();
			// Retry, stage info and the "UIGameEndConfirm" prefab leave the game paused and the
			// HUD unchanged; other windows restore the main menu and resume play.
			if (type != typeof(UIRetry) && type != typeof(UIStageInfo) && m_popUpWindow.prefabName != "UIGameEndConfirm")
			{
				HudManager.Instance.JustShowMainMenu();
				GameLogic.Singleton.ResumeGame();
			}
			CameraEffectManager.Singleton.BlurGameArea(false, false, false);
			// The callback captures this local, so it keeps referring to this window whatever the
			// field holds later.
			UIWindow tmpwindow = m_popUpWindow;
			m_popUpWindow.SetHideWindowCallback(delegate
			{
				if (FtueManager.Instance != null && FtueManager.Instance.HasFtue())
				{
					// Tutorial items of kind 1 for the closed window's prefab are shown after it
					// hides.
					global::System.Collections.Generic.List<FtueItem> windowFtue = FtueManager.Instance.CurrentFtue.GetWindowFtue(tmpwindow.prefabName, 1);
					if (windowFtue.Count > 0)
					{
						FtueManager.Instance.ChangeUIParent(false);
						UIFTUENew uIWindow = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
						uIWindow.LoadFtueData(windowFtue);
						uIWindow.ShowFTUE();
					}
				}
			});
		}
		// The base is always called with bCloseAfterHide false, whatever the caller passed; with
		// no popup open, only this call runs.
		return base.ClosePopUpWindow(bClose, false);
	}

	public override void OnCreate()
	{
		base.OnCreate();
		UnityEngine.Debug.Log("OnCreate Game State");
		// Instance is set before the windows are created, and GameLogic is constructed last, after
		// everything it may use exists.
		Instance = this;
		GameArea = Match3Application.Singleton.LoadGameArea();
		GameArea.SetActive(true);
		UIWindowManager.Singleton.CreateWindow<UIGameHead>();
		UIWindowManager.Singleton.CreateWindow<UIWindow>("UIBloomingTime", UIWindowManager.Anchor.Center, true, true);
		UIWindowManager.Singleton.CreateWindow<UIWindow>("UIShowTime", UIWindowManager.Anchor.Center, true, true);
		UIWindowManager.Singleton.CreateWindow<UIGameBottom>();
		UIWindowManager.Singleton.CreateWindow<UIRetry>();
		UIWindowManager.Singleton.CreateWindow<UIQuitGame>();
		UnityEngine.Debug.Log("OnCreate Game State Finished");
		new GameLogic();
	}

	public override void DoInitState()
	{
		base.DoInitState();
		UnityEngine.Debug.Log("DoInitGameState");
		if (FtueManager.Instance != null)
		{
			// Stage tutorials are loaded before GameLogic.Init.
			FtueManager.Instance.InitFtue();
			FtueManager.Instance.LoadStageFtue(FtueType.Game);
		}
		GameLogic.Singleton.Init();
		// Clearing the started flag and zeroing the counter arm the delayed start in Update.
		m_bGameLogicStarted = false;
		UIWindowManager.Singleton.GetUIWindow<UIGameBackground>().ShowGameBackground();
		if (BaseApplication.BaseSingleton.IsWideMode)
		{
			// In wide mode the background is enlarged by 1.13 in x and y.
			UIWindowManager.Singleton.GetUIWindow<UIGameBackground>().mUIObject.transform.localScale = new Vector3(1.13f, 1.13f, 1f);
		}
		m_waitLoadingCount = 0;
		CameraEffectManager.Singleton.EndBlurRapid();
		CapsConfig.Instance.GameSpeed = 1f;
		UIWindowManager.Singleton.GetUIWindow<UICloudConnect>().HideWindow(true);
	}

	public override void DoDeInitState()
	{
		base.DoDeInitState();
		// The head windows are hidden only when visible; the bottom and background windows are
		// hidden unconditionally.
		if (UIWindowManager.Singleton.IsVisible<UIGameHead>())
		{
			UIWindowManager.Singleton.GetUIWindow<UIGameHead>().HideWindow(false);
		}
		if (UIWindowManager.Singleton.IsVisible<UIGameChallengeHead>())
		{
			UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().HideWindow(false);
		}
		UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().HideWindow(false);
		UIWindowManager.Singleton.GetUIWindow<UIGameBackground>().HideWindow(false);
		GameLogic.Singleton.ClearGame();
		GlobalVars.JumpStageNum = 0;
	}

	public override void Update()
	{
		base.Update();
		try
		{
			// The counter rises by one per frame from 0. On the third Update it reaches 3, logic
			// starts, and -1 stops further counting.
			if (m_waitLoadingCount > -1)
			{
				m_waitLoadingCount++;
			}
			if (!m_bGameLogicStarted && m_waitLoadingCount > 2)
			{
				m_waitLoadingCount = -1;
				HudManager.Instance.HideAllItem();
				GameLogic.Singleton.PlayStartEffect();
				m_bGameLogicStarted = true;
				UILoading.HideLoading();
			}
			if (m_bGameLogicStarted)
			{
				GameLogic.Singleton.Update();
			}
		}
		catch (Exception ex)
		{
			// Exceptions are logged rather than rethrown; in edit-stage mode the last move is also
			// undone with CtrlZ.
			UnityEngine.Debug.LogError(ex);
			if (GlobalVars.EditStageMode)
			{
				UnityEngine.Debug.LogError("报错自动 Ctrl Z");
				GameLogic.Singleton.CtrlZ();
			}
		}
	}

	public override void FixedUpdate()
	{
		base.FixedUpdate();
		// Physics-step logic is skipped until Update has started the game.
		if (!m_bGameLogicStarted)
		{
			return;
		}
		try
		{
			GameLogic.Singleton.FixedUpdate();
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogError(ex);
			if (GlobalVars.EditStageMode)
			{
				UnityEngine.Debug.LogError("报错自动 Ctrl Z");
				GameLogic.Singleton.CtrlZ();
			}
		}
	}

	public override void OnBackKey()
	{
		base.OnBackKey();
		// The back key is ignored while loading, while it is locked, or while NeedPlayArearTip is
		// 1.
		if (GlobalVars.IsLoading || GlobalVars.LockBackButton || GlobalVars.NeedPlayArearTip == 1)
		{
			return;
		}
		// The checks run in priority order, and the first matching window consumes the key.
		if (UIWindowManager.Singleton.IsVisible<UIMessageBox>())
		{
			UIWindowManager.Singleton.GetUIWindow<UIMessageBox>().OnBackKey();
			return;
		}
		if (UIWindowManager.Singleton.IsVisible<UIGift>())
		{
			UIWindowManager.Singleton.GetUIWindow<UIGift>().OnBack();
			return;
		}
		if (UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().IsItemShown)
		{
			UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().HideUseItemState();
			return;
		}
		// The end, tutorial and stage target windows swallow the key without any action.
		if (UIWindowManager.Singleton.IsVisible<UIGameEnd>())
		{
			return;
		}
		if (UIWindowManager.Singleton.IsVisible<UIFTUE>() || UIWindowManager.Singleton.IsVisible<UIFTUENew>())
		{
			return;
		}
		if (UIWindowManager.Singleton.IsVisible<UIStageTarget>())
		{
			return;
		}
		if (HudManager.Instance.m_bShowMainMenu)
		{
			HudManager.Instance.OnQuitClicked();
			return;
		}
		// A UIGetItem window that is not the current popup is hidden, and handling continues
		// below.
		if (UIWindowManager.Singleton.IsVisible<UIGetItem>() && !(GetPopUpWindow() is UIGetItem))
		{
			UIWindowManager.Singleton.GetUIWindow<UIGetItem>().HideWindow(true);
		}
		if (UIWindowManager.Singleton.IsVisible<UIChallengeStage>())
		{
			UIWindowManager.Singleton.GetUIWindow<UIChallengeStage>().OnBack();
			return;
		}
		else
		{
			if (UIWindowManager.Singleton.IsVisible<UIDevilRewards>())
			{
				return;
			}
			// With the extended main menu showing, the quit UI opens, and execution still falls
			// through to close the current popup.
			if (HudManager.Instance.IsMainMuneShowingExtend)
			{
				PopUpQuitGameUI();
			}
		}
		ClosePopUpWindow();
	}

	public override void BackToMap()
	{
		GlobalVars.BackToMap();
		// Area stages are hidden only when a map controller exists and reports the area's first
		// stage.
		if (MapController.Instance != null && MapController.Instance.IsAreaFirstStage())
		{
			MapController.Instance.HideAreaStages();
		}
	}
}
