/*
 * Drives the in-game top bar: moves left, score with its progress bar and three star markers, up
 * to four collect targets, and a swinging collect board. OnCreate finds the child widgets by name
 * and then calls Reset. OnShow lays out the targets for the current skin and publishes their
 * positions to GameLogic. OnShowEffectPlayOver then reveals the target numbers. Game logic pushes
 * changes in through OnChangeProgress, OnChangeStep and PlayCollectAnim. OnUpdate eases the shown
 * score toward the target score, awards stars as thresholds are crossed, offers the ad-backed +1
 * step button, and integrates the board swing.
 */
using System;
using UnityEngine;
using GameAnalyticsSDK.Wrapper;

public class UIGameHead : UIWindow
{
	GameObject m_collectBoard = null;
	/// <summary>
	/// Collected amount per target slot. It is compared against
	/// GlobalVars.CurStageData.CollectCount, and the number drawers show the difference, which is
	/// what is still needed.
	/// </summary>
	public int[] m_collectCountToShow = new int[4];
	public UISprite[] m_collectSprite = new UISprite[4];
	public NumberDrawer[] m_collectNum = new NumberDrawer[4];
	Animation[] m_collectAnim = new Animation[4];
	public Vector3 m_movePos = new Vector3();
	public NumberDrawer m_moveStep;

	System.Random m_seed = null;
	UISprite[] m_starsSprites = new UISprite[3];
	UISprite m_scoreProgress;
	NumberDrawer m_scoreDrawer;

	public UIButton m_addStarStepBtn;
	public ReplayTweener m_hideStep;
	ReplayTweener m_Add1StepClick;
	UIButton m_debugBtn = null;
    UIButton m_targetHelpBtn = null;
	UISprite[] m_collectstateSprite = new UISprite[4];
	/// <summary>
	/// Placement key passed to the gift-ad calls. It stays empty unless the JellyJam skin is
	/// active, in which case OnCreate sets it.
	/// </summary>
	private string videoId = string.Empty;
	public Transform m_TopBoard;
	UISprite[] m_background = new UISprite[3];
	Animation m_stepChangeAnim,m_scoreChangeAnim;

	/// <summary>
	/// World positions of the four collect sprites, captured in OnShowEffectPlayOver once the show
	/// effect has settled.
	/// </summary>
	public Vector3[] collectTargetPosition = new Vector3[4];

	Transform m_progressBar = null;
	/// <summary>
	/// Angle and angular speed of the collect board's damped swing. AddBottleImpact kicks the speed
	/// and OnUpdate integrates both values.
	/// </summary>
	float m_bottleRotZ = 0.0f;
	float m_bottleRotSpeed = 0.0f;

	GameObject m_hurryStepParticle;

	public override WindowCamera GetDefaultCamera()
	{
		return WindowCamera.GameCamera;
	}

	public override UIWindowManager.Anchor GetDefaultAnchor()
	{
		return UIWindowManager.Anchor.Top;
	}

	/// <summary>
	/// Shows the new remaining count for one target. When the shown count reaches the stage
	/// requirement, it hides the number and chains two tweens: the target icon plays a finish
	/// animation, then its completed-state sprite is shown. Otherwise it replays the icon's pulse
	/// animation from the start. Example: requirement 20 with 18 shown displays 2 and pulses.
	/// </summary>
	public void PlayCollectAnim(int collectIndex)
	{
		m_collectNum[collectIndex].SetNumberRapid(GlobalVars.CurStageData.CollectCount[collectIndex] - m_collectCountToShow[collectIndex]);

		if (m_collectCountToShow[collectIndex] >= GlobalVars.CurStageData.CollectCount[collectIndex])
		{
			int tempCollectIndex = collectIndex;
			m_collectNum[tempCollectIndex].SetEnable(false);
			m_collectSprite[tempCollectIndex].transform.localScale = Vector3.one;
			FlyEffectManager.Singleton.AddTweenerAnim("CollectFinishedTarget", m_collectSprite[tempCollectIndex].transform,(System.Action)(()=>{
				m_collectSprite[tempCollectIndex].gameObject.SetActive(true);
				FlyEffectManager.Singleton.AddTweenerAnim("CollectFinished", m_collectstateSprite[tempCollectIndex].transform, (System.Action)(() => {
					m_collectstateSprite[tempCollectIndex].gameObject.SetActive(true);
				}));
			}));
		}
		else
		{
			m_collectAnim[collectIndex].Rewind();
			m_collectAnim[collectIndex].Play();
		}
	}

    /// <summary>
    /// Lookups must all succeed before Reset runs, because Reset touches the score progress, the
    /// star sprites and the three +1-step widgets. Child names are indexed: Collect0 to Collect3
    /// (with Num and State suffixes), Star1 to Star3 and Background1 to Background3.
    /// </summary>
    public override void OnCreate()
    {
        base.OnCreate();
        m_seed = new System.Random();
		m_TopBoard = GetChildComponent<Transform>("Top");
		m_progressBar = GetChildComponent<Transform>("ProgressBar");
		AddChildComponentMouseClick("EditorBtn", OnEditStageClicked);
		AddChildComponentMouseClick("Bottle", ()=>{AddBottleImpact(10.0f);});

		m_targetHelpBtn = GetChildComponent<UIButton>("TargetHelpBtn");
		AddChildComponentMouseClick("TargetHelpBtn", () =>
		{
			if (GameEnviroment.Instance.EnableGA)
			{
				GA_Wrapper.AddDesignEvent("UI:TargetHelpBtn Clicked");
			}
			GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UITargetHelp>());
		});
		m_hurryStepParticle = UIToolkits.FindChild(mUIObject.transform,"Effect_HurryStep").gameObject;
		m_hurryStepParticle.SetActive(false);
		m_collectBoard = UIToolkits.FindChild(mUIObject.transform, "CollectBoard").gameObject;
		m_scoreDrawer = GetChildComponent<NumberDrawer>("ScoreNumber");
		m_scoreProgress = GetChildComponent<UISprite>("ScoreProgress");
		m_moveStep = GetChildComponent<NumberDrawer>("MoveStep");
		m_stepChangeAnim = m_moveStep.GetComponent<Animation>();
		m_scoreChangeAnim = m_scoreDrawer.GetComponent<Animation>();
		for (int i = 0; i < 4; ++i)
		{
			m_collectSprite[i] = GetChildComponent<UISprite>("Collect" + i);
			m_collectNum[i] = GetChildComponent<NumberDrawer>("Collect" + i + "Num");
			m_collectstateSprite[i] = GetChildComponent<UISprite>("Collect" + i + "State");
			m_collectAnim[i] = m_collectSprite[i].GetComponent<Animation>();
			// There are four collect slots but only three stars and backgrounds, so only the first
			// three iterations fill those arrays.
			if (i < 3)
			{
				m_starsSprites[i] = GetChildComponent<UISprite>("Star" + (i + 1));
				m_background[i] = GetChildComponent<UISprite>("Background" + (i+1).ToString());
			}
		}
		m_addStarStepBtn = GetChildComponent<UIButton>("+1StepBtn");
		m_Add1StepClick = GetChildComponent<ReplayTweener>("+1StepBtnClick");
		m_hideStep = GetChildComponent<ReplayTweener>("+1StepBtnOut");
		AddChildComponentMouseClick("+1StepBtn", OnAddStepByStar);
		m_debugBtn = GetChildComponent<UIButton>("EditorBtn");

        Reset();

        // For these two skins, the side and bottom anchors are rebound to the game camera so they
        // line up with this window.
        if(GameEnviroment.Instance.CurSkin == SkinName.JewelMania
        || GameEnviroment.Instance.CurSkin == SkinName.FarmCrush)
        {
            GetChildComponent<UIAnchor>("Left").uiCamera = GlobalVars.cameraGame.GetComponent<Camera>();
            GetChildComponent<UIAnchor>("Right").uiCamera = GlobalVars.cameraGame.GetComponent<Camera>();
            GetChildComponent<UIAnchor>("Bottom").uiCamera = GlobalVars.cameraGame.GetComponent<Camera>();
        }
		if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
		{
			videoId = "oneMove";
		}
    }

	/// <summary>
	/// Handler for the +1 step button. It does nothing once the stage is finished. The step is
	/// granted first; then the button is hidden and disabled while the click tweener plays, and
	/// after one second the move display is refreshed. The gift ad is shown afterward, and its
	/// callback only logs an analytics event.
	/// </summary>
	void OnAddStepByStar()
	{
		if (GameLogic.Singleton.IsStageFinish())
		{
			return;
		}
		GameLogic.Singleton.AddStep(1);
		if (GameEnviroment.Instance.EnableGA)
		{
			GA_Wrapper.AddDesignEvent("GameLogic:AddOneStep" + m_getStarCount);
		}

		m_addStarStepBtn.gameObject.SetActive(false);
		m_Add1StepClick.gameObject.SetActive(true);
		m_Add1StepClick.enabled = true;
		m_addStarStepBtn.isEnabled = false;
		Timer.AddDelayFunc(1.0f, () => {
			OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
		});
		GlobalVars.Ads.ShowGiftAd(() => {

			if (GameEnviroment.Instance.EnableGA)
			{
				GA_Wrapper.AddDesignEvent("Ads:AddOneStep");
			}
		},videoId);
	}

	/// <summary>
	/// Calls the base implementation directly, so the position capture and target reveal in this
	/// class's OnShowEffectPlayOver override do not run from here.
	/// </summary>
	public void ShowEffectPlayOver()
	{
		base.OnShowEffectPlayOver();
	}

	public override void OnHide ()
	{
		base.OnHide ();
		Debug.Log ("Hide Head!");
	}

    public override void OnShow()
    {
        base.OnShow();

		// The move counter is refreshed here only when no extra steps are pending. When
		// m_extraStepAdded is 3, OnShowEffectPlayOver plays the add-step animation instead.
		if (GameLogic.Singleton.m_extraStepAdded == 0)
		{
			OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
		}
		m_scoreDrawer.SetNumberRapid(GameLogic.Singleton.GetProgress());
		UILabel stageLabel = GetChildComponent<UILabel>("StageLabel");
		if (stageLabel != null)
		{
			if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
			{
				stageLabel.text = Localization.Get("RiddleLevel"+RiddleManager.Singleton.CurSubLevel);
			}
			else
			{
				if (GameEnviroment.Instance.CurLanguage == 0)
				{
					stageLabel.text = string.Format(Localization.Get("UILevel"), StringHelper.GetChineseNumber(GlobalVars.CurStageNum));
				}
				else
				{
					stageLabel.text = string.Format(Localization.Get("UILevel"), GlobalVars.CurStageNum);
				}
			}
		}
		m_collectBoard.SetActive(true);

		// Counts targets with a nonzero requirement. A target's number starts hidden while
		// m_playTargetAnim is set (the first show after Reset), so OnShowEffectPlayOver can reveal
		// it with an animation.
		int activeCollect = 0;
		for (int i = 0; i < 4; ++i)
		{
			if (GlobalVars.CurStageData.CollectCount[i] > 0)
			{
				++activeCollect;
				m_collectSprite[i].spriteName = GameUitil.CollectColorToIcon(GlobalVars.CurStageData.CollectColors[i],false);
				if (m_playTargetAnim)
				{
					m_collectNum[i].gameObject.SetActive(false);
				}
				else
				{
					m_collectNum[i].gameObject.SetActive(true);
				}
			}
			else
			{
				m_collectNum[i].gameObject.SetActive(false);
			}
		}

		// Skin-specific layouts place number slots 0 through activeCollect-1 by index, whichever
		// targets are actually active. The 4 test is separate from the 3/2/1 chain, but the cases
		// are exclusive. FarmCrush shifts the whole board instead of the numbers, and its numbers
		// are not set here; RefreshTarget sets them below.
		if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush
			|| GameEnviroment.Instance.CurSkin == SkinName.CandyMania
			|| GameEnviroment.Instance.CurSkin == SkinName.JellyCrush
			|| GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
		{
			if (activeCollect == 4)
			{
				m_collectNum[0].transform.localPosition = new Vector3(-50, -130, 0);
				m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
				m_collectNum[1].transform.localPosition = new Vector3(30, -130, 0);
				m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);
				m_collectNum[2].transform.localPosition = new Vector3(-50, -185, 0);
				m_collectNum[2].SetNumberRapid(GlobalVars.CurStageData.CollectCount[2]);
				m_collectNum[3].transform.localPosition = new Vector3(30, -185, 0);
				m_collectNum[3].SetNumberRapid(GlobalVars.CurStageData.CollectCount[3]);
			}
			if (activeCollect == 3)
			{
				m_collectNum[0].transform.localPosition = new Vector3(-50, -130, 0);
				m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
				m_collectNum[1].transform.localPosition = new Vector3(30, -130, 0);
				m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);
				m_collectNum[2].transform.localPosition = new Vector3(-10, -185, 0);
				m_collectNum[2].SetNumberRapid(GlobalVars.CurStageData.CollectCount[2]);
			}
			else if (activeCollect == 2)
			{
				m_collectNum[0].transform.localPosition = new Vector3(-50, -155, 0);
				m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
				m_collectNum[1].transform.localPosition = new Vector3(30, -155, 0);
				m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);
			}
			else if (activeCollect == 1)
			{
				m_collectNum[0].transform.localPosition = new Vector3(-10, -155, 0);
				m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
			}
		}
		else if (GameEnviroment.Instance.CurSkin == SkinName.FishCrush)
		{
			GetChildComponent<Transform>("StageBg").gameObject.SetActive(true);
			if (activeCollect == 4)
			{
				m_collectNum[0].transform.localPosition = new Vector3(-90, -150, 0);
				m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);

				m_collectNum[1].transform.localPosition = new Vector3(-30, -150, 0);
				m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);

				m_collectNum[2].transform.localPosition = new Vector3(30, -150, 0);
				m_collectNum[2].SetNumberRapid(GlobalVars.CurStageData.CollectCount[2]);

				m_collectNum[3].transform.localPosition = new Vector3(90, -150, 0);
				m_collectNum[3].SetNumberRapid(GlobalVars.CurStageData.CollectCount[3]);
			}

			if (activeCollect == 3)
			{
				m_collectNum[0].transform.localPosition = new Vector3(-60, -150, 0);
				m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
				m_collectNum[1].transform.localPosition = new Vector3(0, -150, 0);
				m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);
				m_collectNum[2].transform.localPosition = new Vector3(60, -150, 0);
				m_collectNum[2].SetNumberRapid(GlobalVars.CurStageData.CollectCount[2]);
			}
			else if (activeCollect == 2)
			{
				m_collectNum[0].transform.localPosition = new Vector3(-30, -150, 0);
				m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
				m_collectNum[1].transform.localPosition = new Vector3(30, -150, 0);
				m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);
			}
			else if (activeCollect == 1)
			{
				m_collectNum[0].transform.localPosition = new Vector3(0, -150, 0);
				m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
			}
		}
		else if (GameEnviroment.Instance.CurSkin == SkinName.JewelMania)
		{
			if (activeCollect == 4)
			{
				m_collectNum[0].transform.localPosition = new Vector3(50, -110, 0);
				m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
				m_collectNum[1].transform.localPosition = new Vector3(100, -110, 0);
				m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);
				m_collectNum[2].transform.localPosition = new Vector3(50, -155, 0);
				m_collectNum[2].SetNumberRapid(GlobalVars.CurStageData.CollectCount[2]);
				m_collectNum[3].transform.localPosition = new Vector3(100, -155, 0);
				m_collectNum[3].SetNumberRapid(GlobalVars.CurStageData.CollectCount[3]);
			}
			if (activeCollect == 3)
			{
				m_collectNum[0].transform.localPosition = new Vector3(50, -110, 0);
				m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
				m_collectNum[1].transform.localPosition = new Vector3(100, -110, 0);
				m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);
				m_collectNum[2].transform.localPosition = new Vector3(73, -155, 0);
				m_collectNum[2].SetNumberRapid(GlobalVars.CurStageData.CollectCount[2]);
			}
			else if (activeCollect == 2)
			{
				m_collectNum[0].transform.localPosition = new Vector3(50, -135, 0);
				m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
				m_collectNum[1].transform.localPosition = new Vector3(100, -135, 0);
				m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);
			}
			else if (activeCollect == 1)
			{
				m_collectNum[0].transform.localPosition = new Vector3(73, -135, 0);
				m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
			}
		}
        else if(GameEnviroment.Instance.CurSkin == SkinName.FarmCrush)
        {
			if (activeCollect == 4)
			{
				UI_Extensions.LocalPositionX(m_collectBoard, -45);
			}
			if (activeCollect == 3)
			{
                UI_Extensions.LocalPositionX(m_collectBoard, 0);
			}
			else if (activeCollect == 2)
			{
                UI_Extensions.LocalPositionX(m_collectBoard, 45);
			}
			else if (activeCollect == 1)
			{
                UI_Extensions.LocalPositionX(m_collectBoard, 90);
			}
        }
		else
		{
			if (activeCollect == 4)
			{
				m_collectNum[0].transform.localPosition = new Vector3(45, -122, 0);
				m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
				m_collectNum[1].transform.localPosition = new Vector3(113, -126, 0);
				m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);
				m_collectNum[2].transform.localPosition = new Vector3(41, -190, 0);
				m_collectNum[2].SetNumberRapid(GlobalVars.CurStageData.CollectCount[2]);
				m_collectNum[3].transform.localPosition = new Vector3(107, -195, 0);
				m_collectNum[3].SetNumberRapid(GlobalVars.CurStageData.CollectCount[3]);
			}

			if (activeCollect == 3)
			{
				m_collectNum[0].transform.localPosition = new Vector3(40, -180, 0);
				m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
				m_collectNum[1].transform.localPosition = new Vector3(113, -180, 0);
				m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);
				m_collectNum[2].transform.localPosition = new Vector3(74, -120, 0);
				m_collectNum[2].SetNumberRapid(GlobalVars.CurStageData.CollectCount[2]);
			}
			else if (activeCollect == 2)
			{
				m_collectNum[0].transform.localPosition = new Vector3(40, -175, 0);
				m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
				m_collectNum[1].transform.localPosition = new Vector3(118, -175, 0);
				m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);
			}
			else if (activeCollect == 1)
			{
				m_collectNum[0].transform.localPosition = new Vector3(75, -170, 0);
				m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
			}
		}

		// Target positions in UI space: a fixed offset plus half the application width plus the
		// number's local x, with a fixed y. Example: width 720 and local x 30 give x = -59.63453 +
		// 360 + 30 = 330.36547.
		GameLogic.Singleton.CollectTargetUIPos[0] = new Vector3(-59.63453F + BaseApplication.BaseSingleton.Width / 2 + m_collectNum[0].transform.localPosition.x, -37.005817F, 0);
		GameLogic.Singleton.CollectTargetUIPos[1] = new Vector3(-59.63453F + BaseApplication.BaseSingleton.Width / 2 + m_collectNum[1].transform.localPosition.x, -37.005917F, 0);
		GameLogic.Singleton.CollectTargetUIPos[2] = new Vector3(-59.63453F + BaseApplication.BaseSingleton.Width / 2 + m_collectNum[2].transform.localPosition.x, -37.005917F, 0);
		GameLogic.Singleton.CollectTargetUIPos[3] = new Vector3(-59.63453F + BaseApplication.BaseSingleton.Width / 2 + m_collectNum[3].transform.localPosition.x, -37.005917F, 0);

		// Runs after layout so remaining counts and completed-state sprites match the current
		// collection progress.
		RefreshTarget();

		if (GlobalVars.DeveloperMode)
		{
			m_debugBtn.gameObject.SetActive(true);
		}
		else
		{
			m_debugBtn.gameObject.SetActive(false);
		}

        // The target help button is shown only on normal-mode stage 102.
        if(m_targetHelpBtn != null)
        {
			if (GlobalVars.CurStageNum == 102 && GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
			{
                m_targetHelpBtn.gameObject.SetActive(true);
			}
			else
			{
                m_targetHelpBtn.gameObject.SetActive(false);
			}
        }
    }

    /// <summary>
    /// Only highlight id 3 is handled. Highlighting raises the bottle and all collect widgets to
    /// depths 122 to 131 so they draw above an overlay; clearing restores the base depths 2 to 4
    /// and 101.
    /// </summary>
    public void SetHighLight( int highLightUI, bool bHighLight )
    {
        if (highLightUI == 3)
        {
            UISprite bottle = GetChildComponent<UISprite>("Bottle");
            if (bHighLight)
            {
                bottle.depth = 122;
                for (int i = 0; i < 4; ++i)
				{
                    m_collectNum[i].AttachLabel.depth = 131;
                    m_collectstateSprite[i].depth = 124;
                    m_collectSprite[i].depth = 123;
                }
            }
            else
            {
                bottle.depth = 2;
                for (int i = 0; i < 4; ++i)
				{
                    m_collectNum[i].AttachLabel.depth = 101;
                    m_collectstateSprite[i].depth = 4;
                    m_collectSprite[i].depth = 3;
                }
            }
        }
    }

	public void SetIcePingPong(float alpha)
	{
	}

	/// <summary>
	/// Impacts only apply for the Default and CookieBlast skins. A speed above 0.1 is pushed
	/// further positive; anything else, including zero, is pushed negative. The result is clamped
	/// to ±40. Example: speed 35 plus impact 10 gives 45, clamped to 40; speed 0 becomes -10.
	/// </summary>
	public void AddBottleImpact(float impact)
	{
		if (GameEnviroment.Instance.CurSkin != SkinName.Default && GameEnviroment.Instance.CurSkin != SkinName.CookieBlast )
		{
			return;
		}
		if (m_bottleRotSpeed > 0.1f)
		{
			m_bottleRotSpeed += impact;
		}
		else
		{
			m_bottleRotSpeed -= impact;
		}

		if (Mathf.Abs(m_bottleRotSpeed) > 40.0f)
		{
			m_bottleRotSpeed = Mathf.Sign(m_bottleRotSpeed) * 40.0f;
		}
	}

	/// <summary>
	/// For each active target, shows the remaining count and hides the completed-state sprite until
	/// the requirement is met. After that, the number is disabled and the state sprite is left as
	/// it is. Inactive targets get their state sprite hidden.
	/// </summary>
	public void RefreshTarget()
	{
		for (int i = 0; i < 4; ++i)
		{
			if (GlobalVars.CurStageData.CollectCount[i] > 0)
			{
				if (m_collectCountToShow[i] < GlobalVars.CurStageData.CollectCount[i])
				{
					m_collectNum[i].SetNumberRapid(GlobalVars.CurStageData.CollectCount[i] - m_collectCountToShow[i]);
					m_collectstateSprite[i].gameObject.SetActive(false);
				}
				else
				{
					m_collectNum[i].SetEnable(false);
				}
			}
			else
			{
				m_collectstateSprite[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Opens the stage editor and switches the global edit flag on. The button is visible only in
	/// developer mode.
	/// </summary>
	void OnEditStageClicked()
	{
		UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().ShowWindow();
		GlobalVars.EditStageMode = true;
	}

	/// <summary>
	/// Score shown on screen, which eases toward m_targetScore every frame.
	/// </summary>
	int m_currentScore = 0;
	int m_targetScore = 0;
	/// <summary>
	/// Stars earned so far, from 0 to 3. It also indexes the next threshold in StarScore.
	/// </summary>
	int m_getStarCount = 0;

	/// <summary>
	/// Previous move count, used to detect the drop from 6 to 5.
	/// </summary>
	int m_lastStep = 0;
	bool m_playTargetAnim = true;
	/// <summary>
	/// Score at the last drawer update, used to throttle redraws to 50-point jumps.
	/// </summary>
	int m_lastChangeScore = 0;

	/// <summary>
	/// The argument is a delta added to the target score. OnUpdate then animates the visible score
	/// toward it.
	/// </summary>
	public void OnChangeProgress(int progress)
	{
		m_targetScore = progress + m_targetScore;
		m_scoreChangeAnim.Play();
	}

	/// <summary>
	/// Counts below 5 play the "StepChange" animation and all others play "StepChangeBig". The
	/// hurry particle is on only for 1 to 5 moves while the game is in the playing state. The
	/// bottom tip appears once, when the count goes from exactly 6 to 5 before the sugar-crush
	/// animation. m_lastStep is stored last so the next call compares against this one.
	/// </summary>
	public void OnChangeStep(int curStep)
	{
		m_moveStep.SetNumberRapid(curStep);
		if (curStep < 5)
		{
			m_stepChangeAnim.Play("StepChange");
		}
		else
		{
			m_stepChangeAnim.Play("StepChangeBig");
		}

		if (curStep <= 5 && curStep > 0 && GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_Playing)
		{
			if (!m_hurryStepParticle.activeSelf)
			{
				m_hurryStepParticle.SetActive(true);
			}
		}
		else
		{
			if (m_hurryStepParticle.activeSelf)
			{
				m_hurryStepParticle.SetActive(false);
			}
		}

		if (curStep <= 5 && GameLogic.Singleton.GetGameFlow().ToInt() < TGameFlow.EGameState_SugarCrushAnim.ToInt() && m_lastStep == 6 && curStep == 5)
		{
			UIGameBottom gameButtom = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
			gameButtom.ShowTip();
		}

		m_lastStep = curStep;
	}
	
	public override void OnUpdate ()
	{
		base.OnUpdate();
		var tempScore = m_currentScore;
		// The lerp result is truncated to int, so small gaps can stall. The next line snaps
		// straight to the target when nothing moved. Example: current 100, target 103, dt 0.016
		// gives 100.24, which truncates to 100, so the value snaps to 103.
		m_currentScore = (int)Mathf.Lerp(m_currentScore, m_targetScore, Time.deltaTime * 5.0f);
		if (m_currentScore == tempScore) m_currentScore = m_targetScore;
		if (tempScore != m_currentScore)
		{
			if (m_currentScore - m_lastChangeScore >= 50 || m_currentScore == m_targetScore)
			{
				m_scoreDrawer.SetNumberRapid(m_currentScore);
				m_lastChangeScore = m_currentScore;
			}

            float baseValue = 0.0f;
            if (GameEnviroment.Instance.CurSkin == SkinName.JewelMania)
            {
                baseValue = 0.3f;
            }else if (GameEnviroment.Instance.CurSkin == SkinName.FarmCrush)
            {
                baseValue = 0.35f;
            }
			float endvalue = 1.0f;
			if (GameEnviroment.Instance.CurSkin == SkinName.JewelMania)
			{
				endvalue = 0.7F;
			}else if (GameEnviroment.Instance.CurSkin == SkinName.FarmCrush)
			{
				endvalue = 0.95f;
			}
			// Fill runs from a skin-specific start to end value as the score goes from 0 to the
			// three-star score; Mathf.Lerp clamps the ratio. Example (JewelMania, three-star score
			// 3000, score 1500): 0.3 + 0.4 × 0.5 = 0.5.
			m_scoreProgress.fillAmount = Mathf.Lerp(baseValue, endvalue, (float)m_currentScore / GlobalVars.CurStageData.StarScore[2]);
			if (m_getStarCount < 3)
			{
				// A star is awarded when this frame's step moves the score from below the next
				// threshold to at or above it. This check runs at most once per frame.
				if (tempScore < GlobalVars.CurStageData.StarScore[m_getStarCount] && 
					m_currentScore >= GlobalVars.CurStageData.StarScore[m_getStarCount] )
				{
					bool addOneStep = false;
					// The +1 step offer after a star is only made beyond stage 20.
					addOneStep = GlobalVars.CurStageNum > 20;
					Vector2 endPos = UIToolkits.GetUIObjectScreenPos(m_starsSprites[m_getStarCount].transform, CurCamera);
					Vector2 startPos = new Vector3(GameLogic.GetXPos(GameLogic.Singleton.LastGetProgressPos), -GameLogic.GetYPos(GameLogic.Singleton.LastGetProgressPos), -1);

					int tempStarIndex = m_getStarCount;

					// An unused +1 button from the previous star is withdrawn with its hide
					// tweener when the next star arrives, and logged as not used.
					if(GameEnviroment.Instance.OpenAddOneStep)
					{
						if (m_addStarStepBtn.gameObject.activeSelf && !GameLogic.Singleton.IsStageFinish())
						{
							m_addStarStepBtn.gameObject.SetActive(false);
							m_hideStep.gameObject.SetActive(true);
							m_hideStep.enabled = true;
							if (GameEnviroment.Instance.EnableGA)
							{
								GA_Wrapper.AddDesignEvent("GameLogic:NotUseOneStep" + m_getStarCount);
							}
						}
					}
					
					// The index is captured before this increment so the callback updates the
					// right star. The effect name and the later analytics event use the
					// incremented, one-based count.
					m_getStarCount++;
					
					// When the flying star lands, the marker switches to the big sprite and the
					// hit effects play. If adding a step is allowed and a gift ad is available, a
					// bubble then flies from the star to the +1 button, which becomes enabled and
					// visible on arrival.
					FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISIngleSprite, "slot-star-star-big", "InGameGetStar", "ScoreGetStar" + m_getStarCount.ToString(), startPos, endPos, 0, 0,(Action)(()=>{
						m_starsSprites[tempStarIndex].spriteName = "slot-star-star-big";
						Transform hitEffect = FlyEffectManager.Singleton.AddTweenerAnim("InGameGetStarHit", m_progressBar, null);
						UISprite star = UIToolkits.FindComponent<UISprite>(hitEffect, "Star" + (tempStarIndex + 1));
						FlyEffectManager.Singleton.AddTweenerAnim("InGameGetStarHitScale", star.transform, null);
						if(GameEnviroment.Instance.OpenAddOneStep && !GameLogic.Singleton.IsStageFinish() && addOneStep && GlobalVars.Ads.IsGiftAdAvailable(videoId))
						{
							if (GameEnviroment.Instance.EnableGA)
							{
								GA_Wrapper.AddDesignEvent("GameLogic:ShowOneStep" + m_getStarCount);
							}

							startPos = endPos;
							endPos = UIToolkits.GetUIObjectScreenPos(m_addStarStepBtn.transform, CurCamera);
							FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISIngleSprite,"StarBubble", "+1StepBubble_In",startPos,endPos , 0, 0, (Action)(()=>{
								m_addStarStepBtn.isEnabled = true;
								m_addStarStepBtn.gameObject.SetActive(true);
							}));
						}
					}));
				}
			}
		}
		// The rotation uses the angle from the previous frame before integrating. The swing runs
		// for every skin, while only AddBottleImpact filters impacts by skin.
		m_collectBoard.transform.rotation = Quaternion.Euler(0, 0, m_bottleRotZ);
		m_bottleRotZ += m_bottleRotSpeed * Time.deltaTime;
		
		float returnSpeed = 20.0f;
		// Spring pull toward zero angle (gain 20), then damping that scales speed by 1 - 1.5·dt
		// each frame. Example: at dt 0.02 the speed keeps 97%.
		m_bottleRotSpeed -= returnSpeed * m_bottleRotZ * Time.deltaTime;
		m_bottleRotSpeed = m_bottleRotSpeed * (1.0f - Time.deltaTime * 1.5f);
		
		// Zeroes the speed when it is a small positive value and the angle is near rest.
		if (m_bottleRotSpeed > 0.01f && Mathf.Abs(m_bottleRotSpeed) < 0.1 && Mathf.Abs(m_bottleRotZ) < 0.2f)
		{
			m_bottleRotSpeed = 0.0f;
		}
	}

	/// <summary>
	/// Clears score, star, step and target-animation state and hides the three +1 step widgets.
	/// Star markers are placed only when the three-star score is positive, which keeps the ratio
	/// division defined.
	/// </summary>
	public void Reset()
	{
		m_getStarCount = 0;
		m_lastStep = 0;
		m_lastChangeScore = 0;
		m_currentScore = 0;
		m_targetScore = 0;
		m_scoreProgress.fillAmount = 0;
		m_playTargetAnim = true;
		m_addStarStepBtn.gameObject.SetActive(false);
		m_hideStep.gameObject.SetActive(false);
		m_Add1StepClick.gameObject.SetActive(false);
		if (GlobalVars.CurStageData.StarScore[2] > 0)
		{
			for (int i = 0; i < 3; ++i)
			{
				m_starsSprites[i].spriteName = "slot-star-star-small";
                if(GameEnviroment.Instance.CurSkin == SkinName.JewelMania
                || GameEnviroment.Instance.CurSkin == SkinName.FarmCrush)
                {
                    float _width = 0.0f;
                    float _x = 0.0f;
                    float _z = 0.0f;
                    // Rotation-based skins put each star on an arc: the pivot rotates by start
                    // plus span times the threshold ratio, and the star counter-rotates to stay
                    // upright. Example (JewelMania, ratio 0.5): -40 + 80 × 0.5 = 0 degrees, and
                    // the three-star marker sits at 40.
                    if(GameEnviroment.Instance.CurSkin == SkinName.JewelMania)
                    {
                        _width = 80;
                        _x = -40;
                        _z = _x + _width * ((float)GlobalVars.CurStageData.StarScore[i] / (float)GlobalVars.CurStageData.StarScore[2]);
                    }else if(GameEnviroment.Instance.CurSkin == SkinName.FarmCrush)
                    {
                        _width = 100.0f;
                        _x = -5.0f;
                        _z = _x + _width * ((float)GlobalVars.CurStageData.StarScore[i] / (float)GlobalVars.CurStageData.StarScore[2]);
                    }
                    
                    m_starsSprites[i].transform.parent.localEulerAngles = new Vector3(0, 0, _z);
                    m_starsSprites[i].transform.localEulerAngles = new Vector3(0,0,-m_starsSprites[i].transform.parent.localEulerAngles.z);
                }else
                {
                    // Linear layout: x = -(width/2 + 16) + width × ratio. Example: width 200 and
                    // ratio 0.5 give -116 + 100 = -16.
                    m_starsSprites[i].transform.localPosition = new Vector3(-(m_scoreProgress.width / 2 + 16) + m_scoreProgress.width * ((float)GlobalVars.CurStageData.StarScore[i] / (float)GlobalVars.CurStageData.StarScore[2])
					, m_starsSprites[i].transform.localPosition.y, 0);
                }
                
            }
		}

	}

    /// <summary>
    /// Runs after the show effect, so the world positions captured here reflect the final layout.
    /// Pending extra steps (m_extraStepAdded of 3) trigger the add-step animation and are then
    /// cleared. On the first run after Reset, target numbers appear through a tween; clearing
    /// m_playTargetAnim makes later shows reveal them at once.
    /// </summary>
    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();

		m_movePos = m_moveStep.transform.position;
		if (GameLogic.Singleton.m_extraStepAdded == 3)
		{
			GameLogic.Singleton.PlayAddStepAnim();
			GameLogic.Singleton.m_extraStepAdded = 0;
		}

		for (int i = 0; i < 4; ++i )
		{
			collectTargetPosition[i] = m_collectSprite[i].transform.position;
		}

        for (int i = 0; i < 4; ++i)
        {
			if (GlobalVars.CurStageData.CollectCount[i] > 0)
			{
				if (m_playTargetAnim)
				{
					int tempIndex = i;
					FlyEffectManager.Singleton.AddTweenerAnim("ShowCollectTarget", m_collectNum[i].transform, () => { 
						m_collectNum[tempIndex].gameObject.SetActive(true);
					});
				}else
				{
					m_collectNum[i].gameObject.SetActive(true);
				}
			}
        }
        m_playTargetAnim = false;
    }
}
