/*
 * Shows a popup that tracks the progress of a social login. OnCreate stores the window in a static
 * field, so the static RefreshLoginingState can reach it from anywhere: a hidden window is popped
 * up through the current game state, and a visible one is redrawn in place. RefreshState reads
 * SocialLoginManager's current login state and switches the status sprite, spinner, buttons,
 * avatar and message text to match it. OnShow also calls RefreshState. While the login stays
 * successful, OnUpdate asks for the user's avatar again at most every half second.
 */
using UnityEngine;

#pragma warning disable 0649
public class UISocialLoginConnect: UIWindow
{
	/// <summary>
	/// Set in OnCreate. Until the window has been created it stays null, and RefreshLoginingState
	/// ignores any calls.
	/// </summary>
	static UISocialLoginConnect m_this;
	TweenRotation m_loadingAmi;
	UISprite m_loadingImg;
	UISprite m_Fbstate;
	UIButton m_okbtn;
	UIButton m_cancelBtn;
	UILabel m_loadingTxt;
	SocialHeadTexture m_socialHead;
	UITweener m_tweenLoadingIcon;

	/// <summary>
	/// Time of the last avatar request made in OnUpdate. It starts at 0, so the first successful
	/// frame after startup passes the 0.5 second check.
	/// </summary>
	float m_updatetime;
	

	public override void OnCreate()
	{
		m_this = this;

		base.OnCreate();
		m_loadingImg = GetChildComponent<UISprite>("Loading");
		// The spinner sprite and its rotation tween sit on the same "Loading" child. RefreshState
		// enables the tween whenever it shows the spinner.
		m_loadingAmi = GetChildComponent<TweenRotation>("Loading");
		m_okbtn = GetChildComponent<UIButton>("OKBtn");
		m_loadingTxt = GetChildComponent<UILabel>("IntroduceLabel");
		m_cancelBtn = GetChildComponent<UIButton>("CancelBtn");
		m_socialHead = this.GetChildComponent<SocialHeadTexture>("SocialHead");
		// The avatar stays hidden until RefreshState or OnUpdate sees a successful login.
		m_socialHead.gameObject.SetActive(false);
		m_tweenLoadingIcon = GetChildComponent<UITweener>("SocialLoadingFB");
		m_tweenLoadingIcon.gameObject.SetActive(true);
		if(m_tweenLoadingIcon != null)
		{
			// RefreshState switches this sprite's name between the success image and the failure
			// image.
			m_Fbstate = UIToolkits.FindComponent<UISprite>(m_tweenLoadingIcon.transform, "FBState");
		}

		AddChildComponentMouseClick("OKBtn", delegate ()
		                            {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
		});
	}

	/// <summary>
	/// Returns without doing anything if no login adapter exists or the window was never created.
	/// </summary>
	public static void RefreshLoginingState()
	{
		if (!SocialLoginManager.Instance.HasCreatedSocialLoginAdapter())
		{
			return;
		}
		
		if (m_this == null)
		{
			return ;
		}
		
		if (!m_this.Visible )
		{
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow (m_this);
		}
		else
		{
			m_this.RefreshState();
		}
	}



	void RefreshState()
	{
		// 根据此时站台登陆状态和服务器登陆状态
		if (!SocialLoginManager.Instance.HasCreatedSocialLoginAdapter())
		{
			return ;
		}
        
		// On success the message text depends on GetNewProgress. When it is set, the text gives
		// the number of available stages. Otherwise it greets the user by display name.
		if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.Success)
		{
				m_Fbstate.gameObject.SetActive(true);
				m_Fbstate.spriteName = "connectFBState1";
				m_loadingImg.gameObject.SetActive(false);
				m_cancelBtn.gameObject.SetActive(false);
				m_okbtn.gameObject.SetActive(true);
				m_socialHead.gameObject.SetActive(true);
				m_socialHead.TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr());
				Debug.Log("url = " + CloudLoginManager.Instance.GetUserHeadStr());
				m_tweenLoadingIcon.PlayForward();

				if( CloudLoginManager.Instance.GetNewProgress )
				{
					m_loadingTxt.text = string.Format( Localization.Get("LoginSuccessProgressDownloaded"), LocalUser.Current.StageAvailableCount);
				}
				else
				{
					m_loadingTxt.text = string.Format( Localization.Get("LoginSuccess") , LocalUser.Current.GetDisplayName() );
				}

		}
		else
		{
			// Rewinding here means a later Success plays the icon tween forward from its start
			// again.
			m_tweenLoadingIcon.ResetToBeginning();
			m_socialHead.gameObject.SetActive(false);
		}

		// This chain runs on its own, separate from the one above. Success matches none of its
		// branches, so the layout set above is kept.
		if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.Failed)
		{
			m_Fbstate.gameObject.SetActive(true);
			m_loadingImg.gameObject.SetActive(false);
			m_okbtn.gameObject.SetActive(true);
			m_cancelBtn.gameObject.SetActive(false);
			m_Fbstate.spriteName = "connectFBState2";
			m_loadingTxt.text = Localization.Get("WaitConnectSocialFaile");
		}
		else if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.LoginingToKii)
		{
			// Unlike the SDK branch below, this branch leaves the cancel button as it already was.
			m_okbtn.gameObject.SetActive(false);
			m_Fbstate.gameObject.SetActive(false);
			m_loadingImg.gameObject.SetActive(true);
			m_loadingAmi.enabled = true;
			m_loadingTxt.text = Localization.Get("WaitDownloadSocialData");
		}
		else if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.LoginingToSDK)
		{
			m_okbtn.gameObject.SetActive(false);
			m_Fbstate.gameObject.SetActive(false);
			m_cancelBtn.gameObject.SetActive(false);
			m_loadingImg.gameObject.SetActive(true);
			m_loadingAmi.enabled = true;
			m_loadingTxt.text = Localization.Get("WaitConnectSocial");
		}  
	}

	public override void OnShow()
	{
		base.OnShow();
		m_cancelBtn.gameObject.SetActive(false);
		// The flag is cleared before the state is drawn.
		GlobalVars.ShutDownSocialConnecting = false;
		RefreshState();
	}

	public override void OnUpdate ()
	{
		base.OnUpdate ();
		// Example: if the last request was at 10.0 s, the next one comes on the first frame after
		// 10.5 s.
		if(SocialLoginManager.Instance.HasCreatedSocialLoginAdapter () &&
		   SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.Success &&
		   Timer.GetSysTimeSinceStartUp() - m_updatetime > 0.5f)
		{
			m_socialHead.gameObject.SetActive(true);
			m_socialHead.TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr());
			m_updatetime = Timer.GetSysTimeSinceStartUp();
		}

	}
}
