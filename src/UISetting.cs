/*
 * A settings popup whose controls all live under the "Android" child. OnCreate looks up the
 * widgets and wires their handlers. Each switch (push, shader effects, music, sound) flips a
 * global flag, swaps its button sprite between "switch-on" and "switch-off", and writes 0 or 1 to
 * DB. OnShow re-reads those flags to set the sprites and shows the user id and reward-code
 * controls as login state and configuration allow. The reward-code button sends the uppercased
 * code to CloudStore behind a wait window and applies the returned reward: coins, pet points,
 * hearts, a stage skip or dev mode.
 */
using System;
using UnityEngine;

public class UISetting : UIWindow
{
	UILabel m_useridTxt;
	UILabel m_userId;

	UILabel m_openeffectTxt;

	UIInput m_rewordCodeTxt;
	/// <summary>
	/// Separate from m_userId; this label shows the numeric cloud id in OnShow.
	/// </summary>
	UILabel m_userID;

	UIButton m_openPush;
	UIButton m_rewordCodeBtn;

    UIButton m_openEffect;
	UIButton m_music;
    UIButton m_sound;
	UIButton m_devButton;

	UIButton m_socialLoginBtn;

	Transform m_mobileTrans;

	public override void OnCreate ()
	{
		base.OnCreate ();

		// The panel is force-activated, and every widget below is looked up under it.
		m_mobileTrans = GetChildComponent<Transform>("Android");
		m_mobileTrans.gameObject.SetActive(true);

		m_userId = m_mobileTrans.FindComponent<UILabel>("UserId");
		m_useridTxt = m_mobileTrans.FindComponent<UILabel>("UserIdLabel");
		m_openPush = m_mobileTrans.FindComponent<UIButton>("OpenPushBtn");

		m_openEffect = m_mobileTrans.FindComponent<UIButton>("OpenEffectBtn");
        m_rewordCodeTxt = m_mobileTrans.FindComponent<UIInput>("RewordCodeTxt");
        m_rewordCodeBtn = m_mobileTrans.FindComponent<UIButton>("RewordCodeBtn");
        m_music = m_mobileTrans.FindComponent<UIButton>("MusicBtn");
        m_sound = m_mobileTrans.FindComponent<UIButton>("SoundBtn");
		m_socialLoginBtn = m_mobileTrans.FindComponent<UIButton> ("SocialLoginBtn");
		UIButton versionLabel = m_mobileTrans.FindComponent<UIButton> ("Version");
		// The version label doubles as the entry point to the developer window; see OpenDev.
		versionLabel.gameObject.AddChildComponentMouseClick(OpenDev);

		m_socialLoginBtn.gameObject.AddChildComponentMouseClick (() => {
			// Acts only when already logged in, opening the logout window.
			if(SocialLoginManager.Instance.HasLogined())
			{
				BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UISocialLogout>());
			}
		});

		m_openeffectTxt = m_mobileTrans.FindComponent<UILabel>("OpenEffectTxt");

        m_userID = m_mobileTrans.FindComponent<UILabel>("UserID");

		m_mobileTrans.FindComponent<UILabel>("Version").text = string.Format(Localization.Get("VersionInfo"), GameEnviroment.Instance.VersionString);
		
		AddChildComponentMouseClick("VideoADBtn", () => {
			// The readiness check only writes a log line; ShowVideo is called whether it passes or
			// not, and the same pattern holds for the two ad buttons below.
			if(!GlobalVars.Ads.CanPlayVideo())
			{
				Debug.Log("VideoAD Not Ready");
			}
			Debug.Log("Show Video AD");
			GlobalVars.Ads.ShowVideo(()=>{
				Debug.Log("VideoAD reward");
			});
		});
		
		AddChildComponentMouseClick("InsAdBtn", () => {
			if(!GlobalVars.Ads.IsInsertADReady())
			{
				Debug.Log("InsertAD Not Ready");
			}
			Debug.Log("Show InsertAD");
			GlobalVars.Ads.ShowInsertAD();
		});
		
		AddChildComponentMouseClick("GiftAdBtn", () => {
			if(!GlobalVars.Ads.IsGiftAdAvailable())
			{
				Debug.Log("GiftAD Not Ready");
			}
			Debug.Log("Show Gift AD");
			GlobalVars.Ads.ShowGiftAd(()=>{
				Debug.Log("GiftAD reward");
			});
		});
		
		m_mobileTrans.AddChildComponentMouseClick("CloseBtn", () => {
			LoginState.Instance.ClosePopUpWindow();
			// With TestAD set, closing the window also plays a video.
			if(GameEnviroment.Instance.TestAD)
			{
				if(!GlobalVars.Ads.CanPlayVideo())
				{
					Debug.Log("Video Not Ready");
				}
				
				GlobalVars.Ads.ShowVideo(()=>{});
			}
		});

		m_mobileTrans.AddChildComponentMouseClick("OpenPushBtn", () => {
			// UsePush is an int flag where 1 means on; any other stored value counts as off and is
			// switched to 1.
			if(GlobalVars.UsePush == 1)
			{
				m_openPush.normalSprite = "switch-off";
				GlobalVars.UsePush = 0;
			}
			else
			{
				m_openPush.normalSprite = "switch-on";
				GlobalVars.UsePush = 1;
			}

			DB.SetInt("UsePush",GlobalVars.UsePush);
		});
		
		m_mobileTrans.AddChildComponentMouseClick("OpenEffectBtn", () => {
			if(GameEnviroment.Instance.UseShaderEffects)
			{
				m_openEffect.normalSprite = "switch-off";
				GameEnviroment.Instance.UseShaderEffects = false;
				DB.SetInt("MoreEffect", 0);
			}
			else
			{
				m_openEffect.normalSprite = "switch-on";
				GameEnviroment.Instance.UseShaderEffects = true;
				DB.SetInt("MoreEffect", 1);
			}

		});

		m_mobileTrans.AddChildComponentMouseClick("MusicBtn", () => {
			if(GlobalVars.UseMusic)
			{
				m_music.normalSprite = "switch-off";
				GlobalVars.UseMusic = false;
				DB.SetInt("Music", 0);//0 disable, 1 enable
			}
			else
			{
				m_music.normalSprite = "switch-on";
				GlobalVars.UseMusic = true;
				DB.SetInt("Music", 1);
			}

			// Applied after the flag flip; "MapMusic" is restarted only when music is turned on.
			AudioController.EnableMusic(GlobalVars.UseMusic);

			if(GlobalVars.UseMusic)
			{
				AudioController.PlayMusic("MapMusic");
			}
			
		});

		m_mobileTrans.AddChildComponentMouseClick("SoundBtn", () => {
			if(GlobalVars.UseSFX)
			{
				m_sound.normalSprite = "switch-off";
				GlobalVars.UseSFX = false;
				DB.SetInt("SFX", 0);
			}
			else
			{
				m_sound.normalSprite = "switch-on";
				GlobalVars.UseSFX = true;
				DB.SetInt("SFX", 1);
			}

			// The SFX flag is applied inverted, as DisableAudio.
			SingletonMonoBehaviour<AudioController>.Instance.DisableAudio = !GlobalVars.UseSFX;
			
		});

		m_mobileTrans.AddChildComponentMouseClick ("HelpBtn", () => {
			BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIHowToPlay>());
		});

		m_rewordCodeBtn.gameObject.AddChildComponentMouseClick(() => {
			// Settings are closed before waiting on the server, so the wait window and any message
			// box appear alone.
			BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
			// The wait window gets a 30f limit, a result callback and a final callback that hides
			// it; the request below is sent afterwards, with EndWait handed to it as its
			// completion.
			UIWindowManager.Singleton.GetUIWindow<UIWait>()
				.StartWaitRewardCode(30f, Localization.Get("WaitForRewardCode"), (state,reward)=>{
					
					// UnLogin and SeverError both report the same connection message and stop.
					if(state == RewardState.UnLogin)
					{
						UIMessageBox.Show(Localization.Get("Can't connect server!"), true, null, "UIMessageTitle");
						return;
					}
					else if(state == RewardState.SeverError)
					{
						UIMessageBox.Show(Localization.Get("Can't connect server!"), true, null, "UIMessageTitle");
						return;
					}

					if(reward == null)
					{
						UIMessageBox.Show(Localization.Get("RewardCodeNotExist"), true, null, "UIMessageTitle");
					}
					else 
					{
						// A non-null reward whose state is CodeNotExist also reaches this message.
						if((DateTime.Now < reward.StartTime && DateTime.Now > reward.EndTime) || state == RewardState.CodeNotExist)
						{
							UIMessageBox.Show(Localization.Get("RewardCodeNotExist"), true, null, "UIMessageTitle");
							return;
						}
						
						if(state == RewardState.CodeHasBeenUsed)
						{
							UIMessageBox.Show(Localization.Get("RewardHasBeenUsed"), true, null, "UIMessageTitle");
							return;
						}
						else if(state == RewardState.GetRewardSuccess)
						{
							// Value1 holds the amount for gold, CP and heart rewards and is
							// converted with Convert.ToInt32.
							if(reward.RewardType == RewardCodeGives.Gold)
							{
								Int32 amount = Convert.ToInt32(reward.Value1);
								PaymentManager.GetInstance().AddCoins(amount, true);
								if(GameEnviroment.Instance.EnableGA) GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GetFreeCoins:CloudRewardCode", amount);
								TDGAVirtualCurrency.OnReward(amount, "Cloud Reward Code");
								UIMessageBox.Show(string.Format(Localization.Get("RewardCodeGold"), reward.Value1), false, null, "UIMessageTitle");
							}
							else if(reward.RewardType == RewardCodeGives.CP)
							{
								Int32 amount = Convert.ToInt32(reward.Value1);
								PetManager.Singleton.AddPetPoint(amount);
								UIMessageBox.Show(string.Format(Localization.Get("RewardCodeCP"), reward.Value1), false, null, "UIMessageTitle");
							}
							else if(reward.RewardType == RewardCodeGives.Heart)
							{
								HeartManager.AddHeart(Convert.ToInt32(reward.Value1));
								UIMessageBox.Show(string.Format(Localization.Get("RewardCodeHeart"), reward.Value1, HeartManager.HeartCount), false, null, "UIMessageTitle");
							}
							else if(reward.RewardType == RewardCodeGives.JumpStage)
							{
								// Clamped to the stage total. E.g. with 100 stages, Value1 "30"
								// gives 30 finished and 31 available. "150" gives 100 finished and
								// 100 available, since there is no stage past the last.
								LocalUser.Current.FinishedStageCount = Math.Min(CapsConfig.TotalStageCount, (reward.Value1).ToInt());
								if(LocalUser.Current.FinishedStageCount == CapsConfig.TotalStageCount)
								{
									LocalUser.Current.StageAvailableCount = LocalUser.Current.FinishedStageCount;
								}
								else
								{
									LocalUser.Current.StageAvailableCount = LocalUser.Current.FinishedStageCount+1;
								}
								
								// Every stage below the finished count gets score 99999 and 3
								// stars, and every other stage is reset to 0, so a smaller jump
								// also clears later progress.
								for(int i = 0; i < CapsConfig.TotalStageCount; i++)
								{
									if(i < LocalUser.Current.FinishedStageCount)
									{
										LocalUser.Current.StageScores[i] = 99999;
										LocalUser.Current.StageStars[i] = 3;
									}
									else
									{
										LocalUser.Current.StageScores[i] = 0;
										LocalUser.Current.StageStars[i] = 0;
									}
								}
								
								DB.SetIntArray("StageStars", LocalUser.Current.StageStars);
								DB.SetIntArray("StageStars", LocalUser.Current.StageStars);
								DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
								DB.SetInt("FinishedStageCount", LocalUser.Current.FinishedStageCount);
								
								// Local DB writes come first. The upload, achievement refresh and
								// move to map area 0 follow.
								CloudLoginManager.Instance.UploadUserData();
								
								ArchivementManager.Instance.RefreshArchivement();
								MapController.Instance.ChangeMapArea(0, true);
								UIMessageBox.Show(string.Format(Localization.Get("JumpStageSuccess"), LocalUser.Current.StageAvailableCount), false, null, "UIMessageTitle");
							}
							else if(reward.RewardType == RewardCodeGives.OpenDev)
							{
								// Once set, clicking the version label in OpenDev opens the
								// developer window.
								GameEnviroment.Instance.OpenDevModeOnMobile = true;
							}
						}
					}
				}, () => {
					UIWindowManager.Singleton.GetUIWindow<UIWait>().HideWindow(true);
				});
			CloudStore.Instance.OpenRewardCode(m_rewordCodeTxt.value.ToUpper(),UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait);
		});
    }

	static void OpenDev()
	{
		if(GameEnviroment.Instance.OpenDevModeOnMobile)
		{
			LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIDevelopControl>());
		}
	}

    public override void OnShow()
    {
        base.OnShow();

		// The effect button and text are hidden here and shown again further down, so they end up
		// visible.
		m_openEffect.gameObject.SetActive(false);
		m_openeffectTxt.gameObject.SetActive (false);

		if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess) {
			m_userID.text = "UserID = "+CloudLoginManager.Instance.CurrentUser.NumberId;
		} else {
			m_userID.text = string.Empty;
		}

		if (GlobalVars.UsePush == 1) {
			m_openPush.normalSprite = "switch-on";
		} else {
			m_openPush.normalSprite = "switch-off";
		}

		if (GameEnviroment.Instance.UseRewardCode)
        {
            m_rewordCodeTxt.gameObject.SetActive(true);
            m_rewordCodeBtn.gameObject.SetActive(true);
            m_rewordCodeTxt.value = string.Empty;
        }
        else
        {
            m_rewordCodeTxt.gameObject.SetActive(false);
            m_rewordCodeBtn.gameObject.SetActive(false);
        }

		// Both branches hide the id widgets; only the logged-in branch also changes the text.
		if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess) {
			m_userId.gameObject.SetActive (false);
			m_useridTxt.gameObject.SetActive (false);
			m_userId.text = "login success";
		}else{
			m_userId.gameObject.SetActive (false);
			m_useridTxt.gameObject.SetActive (false);
		}
		
		m_openEffect.gameObject.SetActive(true);
		m_openeffectTxt.gameObject.SetActive (true);
		
		// Reloaded from DB on each show, so the switch matches the stored "MoreEffect" value that
		// the effect handler writes.
		GameEnviroment.Instance.UseShaderEffects = (DB.GetInt("MoreEffect") > 0) ? true : false;

		if (GameEnviroment.Instance.UseShaderEffects)
		{
			m_openEffect.normalSprite = "switch-on";
		}
		else
		{
			m_openEffect.normalSprite = "switch-off";
		}



		if (GlobalVars.UseMusic)
		{
			m_music.normalSprite = "switch-on";
		}
		else
		{
			m_music.normalSprite = "switch-off";
		}

		if (GlobalVars.UseSFX)
		{
			m_sound.normalSprite = "switch-on";
		}
		else
		{
			m_sound.normalSprite = "switch-off";
		}

		// The social button is shown only when logged in, and RefreshLoginBtn then updates it.
		if(SocialLoginManager.Instance.HasLogined())
		{
			m_socialLoginBtn.gameObject.SetActive(true);
			SocialLoginManager.Instance.RefreshLoginBtn(m_socialLoginBtn.gameObject);
		}
		else
		{
			m_socialLoginBtn.gameObject.SetActive(false);
		}
    }

	/// <summary>
	/// Repurposes the social button as a "More Games" button: it swaps the sprite, centres the
	/// label at x 0 and hides the icon. A later OnShow hides the button again unless logged in.
	/// </summary>
	public void RefreshMGLoginState()
	{
		m_socialLoginBtn.gameObject.SetActive(true);
		m_socialLoginBtn.normalSprite = "BtnFacebook";
		UILabel socialText = m_socialLoginBtn.transform.FindComponent<UILabel>("SocialText");
		socialText.transform.LocalPositionX(0);
		socialText.text = "More Games";
		m_socialLoginBtn.transform.FindComponent<UISprite>("Icon").gameObject.SetActive(false);
	}
}
