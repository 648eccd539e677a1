/*
 * Runs the game's on-screen HUD under the "UIHud" object. The first HudManager constructed becomes
 * Instance, finds its child widgets by name, wires their click handlers and starts with every
 * group hidden. Callers say which groups they want through SetShowItem, ShowMapItems,
 * JustShowMainMenu or HideAllItem, which only set "to show" flags. Update, which the owner must
 * call each frame because the class has no Unity base type, lets UpdateItems compare those flags
 * with the "shown" flags and slide each changed group in or out with its position tween. OnMainBtn
 * separately opens and closes the main menu, blurring the scene and pausing or resuming gameplay,
 * and the reward methods fly sprites to the coin, heart or pet-point icons before crediting the
 * amounts.
 */
using System;
using System.Collections.Generic;
using GameAnalyticsSDK.Wrapper;
using System.Linq;
using UnityEngine;

public class HudManager
{
    /// <summary>
    /// Set only by the first constructor call; any later HudManager skips all setup and leaves this
    /// pointing at the first one.
    /// </summary>
    public static HudManager Instance;
    /// <summary>
    /// Root of every name lookup in this class. Hiding the whole HUD deactivates this object, and
    /// SetShowItem turns it back on.
    /// </summary>
    protected GameObject mUIObject;

    /// <summary>
    /// Filled once at the end of construction, so HideCollider and OpenCollider only touch
    /// colliders that existed under the root at that moment.
    /// </summary>
    List<BoxCollider> m_colliderlist = new List<BoxCollider>();

    private NumberDrawer m_coinNumber;
    private NumberDrawer m_campaionPointNumber;
    private NumberDrawer m_challengecount;
    protected Transform m_maxHeart;

    
    protected Transform m_missionBoard;
    protected Transform m_archivementBoard;
    protected Transform m_socialBoard;
    protected Transform m_challengeBoard;
    protected Transform m_vipBoard;

    protected Transform m_dailyRewardBoard;
    protected Transform m_webBoard;
    protected Transform m_giftBoard;
    private Transform m_GoldBoard;

    protected UIButton m_bagBtn;
    protected UIButton m_helpBtn;
    protected UIButton m_musicBtn;
    protected UIButton m_soundBtn;
    protected UIButton m_outBtn;
    protected UIButton m_settingBtn;
    protected UIButton m_mainBtn;
    protected UIButton m_out1Btn;

    protected UIButton m_addCoinBtn;
    protected UIButton m_addHeartBtn;

    /// <summary>
    /// True while the expanded main menu (the blocker mask) is open. OnMainBtn reads it before it
    /// flips it, and UpdateItems clears it when the main menu slides away.
    /// </summary>
    public bool IsMainMuneShowingExtend;
    protected TweenPosition m_tweenHeart;
    protected TweenPosition m_tweenMap;
    protected TweenPosition m_tweenCoins;
    protected TweenPosition m_tweenCompaion;
    protected TweenPosition m_leftMenu;
    protected TweenPosition m_rightMenu;
    protected TweenPosition m_mainMenu;
    protected TweenPosition m_tweenTree;

    private TweenAlpha m_mainMask;

    protected UIButton m_achivementBtn;

    private TweenPosition m_tweenSocial;
    protected UIButton m_socialBtn;
    //flyItem tween 
    protected TweenPosition m_flyBag;
		
    public UISprite Heart;
    public UISprite PetPoint; // 小苹果观赏角落右下角图标
    public UISprite Gold;

    /// <summary>
    /// Zero means no hide is pending; otherwise it holds the start-up time of a HideAllItem call,
    /// and Update deactivates the root one second after it.
    /// </summary>
    float m_hideAllTime = 0;

    /// <summary>
    /// Day-of-year of the last mission button click. RefreshMissionBtn compares it with today to
    /// decide whether the mission board should pulse.
    /// </summary>
    int m_lastClickMissionBtnDay = 0;

    /// <summary>
    /// The "m_bShow" flags record what is on screen now, while the "m_toShow" flags below record
    /// what callers asked for. UpdateItems only plays tweens for groups whose two flags differ, or
    /// for every group when forced.
    /// </summary>
    bool m_bShowHeart = false;
    bool m_bShowCoins = false;
    bool m_bShowButtonMenu = false;
    bool m_bShowCampaionPoint = false;
    bool m_bShowAddBtn = false;
    bool m_bShowMapBtn = false;
    /// <summary>
    /// Set only through ShowFakeHeart; it is protected so subclasses can read it.
    /// </summary>
    protected bool m_bShowFakeHeart = false;//显示假的爱心（用于使reward格子的显示效果变化）
    public bool m_bShowMainMenu = false;

    /// <summary>
    /// Requested visibility, written by SetShowItem and HideAllItem and applied by UpdateItems on
    /// its next call.
    /// </summary>
    bool m_toShowCoins = false;
    bool m_toShowHeart = false;
    bool m_toShowAddBtn = false;
    bool m_toShowCampaionPoint = false;
    bool m_toShowButtonMenu = false;
    bool m_toShowMapBtn = false;
    bool m_toShowMainMenu = false;

    /// <summary>
    /// The setup order matters: InitMenu fills the tween and counter fields that UpdateItems(true)
    /// uses. With all requested flags false, the forced update plays every group backward, so the
    /// HUD starts hidden. Colliders are collected only after all of this.
    /// </summary>
    public HudManager()
    {
        if(Instance == null)
        {
            Instance = this;
            mUIObject = GameObject.Find("UIHud");
            InitMainMenu();
            InitMenu();
            UpdateItems(true);
            UIToolkits.FindComponents<BoxCollider>(mUIObject.transform, m_colliderlist);

            // On the first run no click day exists yet, so today is stored. The mission board
            // pulse therefore waits until two days have passed.
            if (DB.HasKey("MissionBtnLastClickDay"))
            {
                m_lastClickMissionBtnDay = DB.GetInt("MissionBtnLastClickDay");
            }
            else
            {
                m_lastClickMissionBtnDay = DateTime.Now.DayOfYear;
                DB.SetInt("MissionBtnLastClickDay", m_lastClickMissionBtnDay);
            }
        }
    }

    /// <summary>
    /// close the collider of the GUI when showing guide
    /// </summary>
    public void HideCollider()
    {
        // Unity objects that were destroyed compare equal to null, so those entries are skipped
        // instead of throwing.
        foreach (BoxCollider i in m_colliderlist)
        {
            if (i != null)
            {
                i.enabled = false;
            }
        }
    }

    /// <summary>
    /// open the collider of the GUI when showing guide
    /// </summary>
    public void OpenCollider()
    {
        foreach (BoxCollider i in m_colliderlist)
        {
            if (i != null)
            {
                i.enabled = true;
            }
        }
    }

    /// <summary>
    /// Clears the requested flags of every group except the add buttons, whose request stays as it
    /// was.
    /// </summary>
    public void HideAllItem(bool immediately = false)
    {
        m_toShowCoins = false;
        m_toShowHeart = false;
        m_toShowCampaionPoint = false;
        m_toShowButtonMenu = false;
        m_toShowMapBtn = false;
        m_toShowMainMenu = false;
        // An immediate hide switches the root off now and cancels any pending hide. Otherwise the
        // root stays active so the next UpdateItems can play the reverse tweens, and Update
        // switches it off a second later.
        if (immediately)
        {
            mUIObject.gameObject.SetActive(false);
            m_hideAllTime = 0;
        }
        else
        {
            // Update only treats stamps above 0.1 as pending, so 0 doubles as "nothing pending".
            m_hideAllTime = Timer.GetSysTimeSinceStartUp();
        }
    }

    /// <summary>
    /// Looks up a descendant by name under the HUD root only, not the whole scene.
    /// </summary>
    public Transform GetHudTransform(string componentName)
    {
        return UIToolkits.FindChild(mUIObject.transform, componentName);
    }

    public T GetChildComponent<T>(string componentName) where T : Component
    {
        return UIToolkits.FindComponent<T>(mUIObject.transform, componentName);        
    }

    /// <summary>
    /// Registers a click callback on the named descendant; the bool result comes straight from
    /// UIToolkits.
    /// </summary>
    public bool AddChildComponentMouseClick(string componentName, EventDelegate.Callback callback)
    {
        return UIToolkits.AddChildComponentMouseClick(mUIObject.transform, componentName, callback);
    }

    /// <summary>
    /// Updates a board's badge and marker. The first NumberDrawer under the board shows the count
    /// only when it is positive: 3 shows "3", while 0 or a negative count hides the badge. A child
    /// sprite named "Aim" shows when collectable is true. A null board, or a missing badge or
    /// marker, is skipped without error.
    /// </summary>
    public virtual void SetHudButtonState(Transform transBoard, int noticeCount, bool collectable)
	{
		if(transBoard == null)
			return;
        NumberDrawer num = UIToolkits.FindComponent<NumberDrawer>(transBoard);
        if (num != null)
        {
            if (noticeCount > 0)
            {
                num.gameObject.SetActive(true);
                num.SetNumberRapid(noticeCount);
            }
            else
            {
                num.gameObject.SetActive(false);
            }
        }

        UISprite aimSprite = UIToolkits.FindComponent<UISprite>(transBoard, "Aim");

        if (aimSprite != null)
        {
            if (collectable)
            {
                aimSprite.gameObject.SetActive(true);
            }
            else
            {
                aimSprite.gameObject.SetActive(false);
            }
        }                
    }

    /// <summary>
    /// Requests every group except campaign points. The map button still depends on useMiniMap
    /// inside SetShowItem.
    /// </summary>
    public void ShowMapItems()
    {
        SetShowItem(true, true, true, false, true, true, true);
        m_hideAllTime = 0f;
    }

    /// <summary>
    /// Requests only the main menu, so the next UpdateItems slides every other group out.
    /// </summary>
    public void JustShowMainMenu()
    {
        SetShowItem(false, false, false, false, false, false, true);
        m_hideAllTime = 0f;
    }

    /// <summary>
    /// Switches the root on and clears any pending deferred hide, so a hide that is still fading is
    /// cancelled. The tweens only start on the next UpdateItems.
    /// </summary>
    public void SetShowItem(bool bShowCoins, bool bShowHeart, bool bShowAddBtn, bool bShowCampaionPoint, bool bShowButtonMenu, bool bShowMapBtn, bool bShowMainMenu)
    {
        mUIObject.gameObject.SetActive(true);
        m_toShowCoins = bShowCoins;
        m_toShowHeart = bShowHeart;
        m_toShowAddBtn = bShowAddBtn;
        m_toShowCampaionPoint = bShowCampaionPoint;
        m_toShowButtonMenu = bShowButtonMenu;
        // When the mini map is off, the map button request is left at its previous value rather
        // than set.
        if(GameEnviroment.Instance.useMiniMap)
            m_toShowMapBtn = bShowMapBtn;
        m_toShowMainMenu = bShowMainMenu;
        m_hideAllTime = 0f;

        // Offline mode always overrides the campaign point request to hidden.
        if (GameEnviroment.Instance.OffLineMode)
        {
            m_toShowCampaionPoint = false;
        }
    }

    /// <summary>
    /// Replaces every finish callback on the tween with one that deactivates its object.
    /// </summary>
    void HideItemAfterEffect(TweenPosition pos)
    {
        pos.onFinished.Clear();
        EventDelegate.Set(pos.onFinished, () => { pos.gameObject.SetActive(false); });
    }

    /// <summary>
    /// The object is activated first because Unity does not update inactive objects. The tween is
    /// rewound so each show plays from its start, and leftover finish callbacks are cleared so a
    /// deactivation queued by PlayReverse cannot hide the group when the forward play ends.
    /// </summary>
    protected void PlayForward(TweenPosition tweenpos)
    {			
		if(tweenpos == null)
			return;
        tweenpos.gameObject.SetActive(true);
        tweenpos.direction = AnimationOrTween.Direction.Forward;
        tweenpos.ResetToBeginning();
        tweenpos.onFinished.Clear();
        tweenpos.PlayForward();
    }

    /// <summary>
    /// Plays back from wherever the tween is now, with no rewind, so a show that is cut short
    /// reverses smoothly. EventDelegate.Set replaces earlier finish callbacks with the one that
    /// deactivates the object at the end.
    /// </summary>
    void PlayReverse(TweenPosition tweenpos)
    {			
		if(tweenpos == null)
			return;
        tweenpos.PlayReverse();  
        EventDelegate.Set(tweenpos.onFinished, () =>
        {
            tweenpos.gameObject.SetActive(false);            
        }
        );
    }

    /// <summary>
    /// Hook that subclasses override; called just before the main menu slides in.
    /// </summary>
    protected virtual void OnShowMainView() { }

    /// <summary>
    /// Each group is handled only when its requested flag differs from its shown flag, or when
    /// bForce is set, so calling this every frame only plays a tween on an actual change. Each
    /// block copies the requested flag into the shown flag, so the same change is not played again.
    /// </summary>
    public void UpdateItems(bool bForce = false)
    {
        if (m_bShowHeart != m_toShowHeart || bForce)
        {
            if (m_toShowHeart)
            {
                // Showing the heart group also pushes the current coin total into the coin
                // counter.
                m_coinNumber.SetNumber(LocalUser.Current.Coins, 0.1f);
                PlayForward(m_tweenHeart);
            }
            else
            {
                PlayReverse(m_tweenHeart);
            }
            m_bShowHeart = m_toShowHeart;
        }

        if (m_bShowCoins != m_toShowCoins || bForce)
        {
            if (m_toShowCoins)
            {
                PlayForward(m_tweenCoins);
            }
            else
            {
                PlayReverse(m_tweenCoins);
            }
            m_bShowCoins = m_toShowCoins;
        }

        if (m_bShowCampaionPoint != m_toShowCampaionPoint || bForce)
        {
            if (m_toShowCampaionPoint)
            {
                PlayForward(m_tweenCompaion);
            }
            else
            {
                PlayReverse(m_tweenCompaion);
            }
            m_bShowCampaionPoint = m_toShowCampaionPoint;
        }

        if (m_bShowButtonMenu != m_toShowButtonMenu || bForce)
        {
            if (m_toShowButtonMenu)
            {
                // Both side menus are switched on and their boards refreshed before the tweens
                // start, so boards slide in already showing their current visibility and badges.
                this.m_leftMenu.gameObject.SetActive(true);
                this.m_rightMenu.gameObject.SetActive(true);
                RefreshLeftOrRightMenu();
                PlayForward(m_leftMenu);
                PlayForward(m_rightMenu);
				
            }
            else
            {
                PlayReverse(m_leftMenu);
                PlayReverse(m_rightMenu);
            }
            m_bShowButtonMenu = m_toShowButtonMenu;
        }

        if (m_bShowMapBtn != m_toShowMapBtn || bForce)
        {
            if (m_toShowMapBtn)
            {
                PlayForward(m_tweenMap);
                // The social board only slides in when logged in, but it slides out in every case.
                if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
                    PlayForward(m_tweenSocial);
				PlayForward(m_tweenTree);

            }
            else
            {
                PlayReverse(m_tweenMap);
                PlayReverse(m_tweenSocial);
				PlayReverse(m_tweenTree);
            }
            m_bShowMapBtn = m_toShowMapBtn;
        }

        if (m_bShowMainMenu != m_toShowMainMenu || bForce)
        {
            if (m_toShowMainMenu)
            {
                this.OnShowMainView();
                RefreshIcons();
                HideAllExtendBtn();
                // The main menu is moved to the origin and the tween's end point is set to that
                // origin, so a forward play always ends at (0,0,0) however the menu was moved
                // before.
                m_mainMenu.transform.localPosition = new Vector3(0, 0, 0);
                m_mainMenu.to = m_mainMenu.transform.localPosition;
                PlayForward(m_mainMenu);
            }
            else
            {
                // If the expanded menu is open, its mask is collapsed as well. The flag is then
                // cleared so the next OnMainBtn expands the menu again.
                if (IsMainMuneShowingExtend)
                {
                    HideMainMenu();
                    PlayReverse(m_mainMenu);
                }
                else
                {
                    PlayReverse(m_mainMenu);
                }
                IsMainMuneShowingExtend = false;
            }
            

            m_bShowMainMenu = m_toShowMainMenu;
        }
        
        // The add buttons are looked up by name on each change instead of through m_addCoinBtn and
        // m_addHeartBtn.
        if (m_bShowAddBtn != m_toShowAddBtn || bForce)
        {
            if (m_toShowAddBtn)
            {
                this.GetChildComponent<UIButton>("AddHeartBtn").gameObject.SetActive(true);
                this.GetChildComponent<UIButton>("AddCoinBtn").gameObject.SetActive(true);
            }
            else
            {
                this.GetChildComponent<UIButton>("AddHeartBtn").gameObject.SetActive(false);
                this.GetChildComponent<UIButton>("AddCoinBtn").gameObject.SetActive(false);
            }
            m_bShowAddBtn = m_toShowAddBtn;
        }

    }

	//---Update some btn logic----
	
    void RefreshSocialBtn()
    {

		// Shown in every login state except OffLine, including states where login is still in
		// progress.
		if(CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {
            m_socialBoard.gameObject.SetActive(true);
        }
        else
        {
            m_socialBoard.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Runs each time the side menus slide in. The VIP board always gets no badge and no marker.
    /// </summary>
    protected virtual void RefreshLeftOrRightMenu()
    {
        RefreshSocialBtn();
		RefreshChallengeBtn();
        RefreshMissionBtn();
        RefreshDailyRewardBtn();
        RefreshRiddleBtn();
        RefreshVideoADBtn();
        SetHudButtonState(m_vipBoard, 0, false);
    }

    public void ShowFakeHeart(bool val)
    {
        m_bShowFakeHeart = val;
    }
	
    /// <summary>
    /// Gated by stage progress. With a threshold of 5, a StageAvailableCount of 4 hides the board,
    /// while 5 shows it and sets the marker from CanGetDailyReward. The out day value is discarded.
    /// </summary>
    protected virtual void RefreshDailyRewardBtn()
    {
        bool collectable = false;
		
        if (LocalUser.Current.StageAvailableCount < CapsConfig.Instance.OpenDailyRewardsStageNum)
        {
			m_dailyRewardBoard.gameObject.SetActive(false);
            collectable = false;
        }
        else
        {
            m_dailyRewardBoard.gameObject.SetActive(true);
            int day = 0;
            collectable = LocalUser.Current.CanGetDailyReward(out day);
        }

        // Also runs on a hidden board, where it clears the marker.
        SetHudButtonState(m_dailyRewardBoard, 0, collectable);
    }


    /// <summary>
    /// Only active once StageAvailableCount reaches OpenMissionStageNum. The marker shows when the
    /// player is logged in or in offline mode, a mission is available and its progress has reached
    /// its target.
    /// </summary>
    private void RefreshMissionBtn()
    {
        bool collect = false;
        if (LocalUser.Current.StageAvailableCount < CapsConfig.Instance.OpenMissionStageNum)
        {
            m_missionBoard.gameObject.SetActive(false);
        }
        else
        {
            m_missionBoard.gameObject.SetActive(true);

            if ((CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess || GameEnviroment.Instance.OffLineMode) && MissionManager.Instance.MissionAvailable() && MissionManager.Instance.GetCurMissionProgress() >= MissionManager.Instance.GetCurMissionTargetProgress())
            {
                collect = true;
            }
            else
            {
                // The pulse can only start when logged in with an available mission that is not
                // yet complete. It is turned on here and turned off only by OnMissionBtnClick.
                if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess && MissionManager.Instance.MissionAvailable())
                {
                    // Uses day-of-year. A last click on day 100 checked on day 102 gives |100-102|
                    // = 2, which starts the pulse. Across a year end, day 365 against day 1 gives
                    // 364, which also starts it.
                    if (Mathf.Abs((m_lastClickMissionBtnDay) - System.DateTime.Now.DayOfYear) >= 2)
                    {
                        m_missionBoard.GetComponent<TweenScale>().enabled = true;
                    }
                }

                collect = false;
            }
            
            SetHudButtonState(m_missionBoard, 0, collect);
        }
    }

    private void RefreshChallengeBtn()
    {
		// The first else belongs to the HasOpenChallenge test and the second to the login test.
		// Outside OffLine the board shows only while challenges are open, and its badge counts the
		// player's Item_Challenge items.
		if(CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
            if(ChallengeManager.HasOpenChallenge == 0)
            {
	            m_challengeBoard.gameObject.SetActive(false);
            }
            else
            {
	            m_challengeBoard.gameObject.SetActive(true);
                int chalCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge);
                SetHudButtonState(m_challengeBoard, chalCount, false);
            }
        else
        {
            m_challengeBoard.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hook that subclasses override; runs at the start of every Update.
    /// </summary>
    public virtual void OnUpdate() { }

    /// <summary>
    /// HudManager is a plain class, so this runs only when its owner calls it. Visibility changes
    /// are applied first, and then the counters of groups that are visible are refreshed.
    /// </summary>
    public void Update()
    {


        OnUpdate();
        UpdateItems();
        if (m_bShowHeart)
        {
            RefreshHeart();
        }
        if (m_bShowCoins)
        {
            m_coinNumber.SetNumber(LocalUser.Current.Coins, 0.2f);
        }
        if (m_bShowCampaionPoint)
        {
            m_campaionPointNumber.SetNumber(LocalUser.Current.PetPoint, 0.1f);
        }
        // Carries out the deferred hide from HideAllItem once more than one second has passed
        // since the stamp.
        if (m_hideAllTime > 0.1f && Timer.GetSysTimeSinceStartUp() > m_hideAllTime + 1f)
        {
            mUIObject.gameObject.SetActive(false);
            m_hideAllTime = 0f;
        }

        // The social badge is refreshed at most once every three seconds while logged in on the
        // map. With a last refresh at 10.0, a call at 12.5 is skipped and one at 13.1 refreshes.
        // The count leaves out AgreeUnLockHelp and SendReduceRiddleTime messages.
        if (CloudLoginManager.Instance != null && CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess && GlobalVars.CurAppFlow == TAppFlow.Map && Timer.GetSysTimeSinceStartUp() - m_lastRefreshTime > 3f)
        {
            m_lastRefreshTime = Timer.GetSysTimeSinceStartUp();
            int cnt = CloudLoginManager.Instance.CurrentUser.Messages.Where(p => p.MsgType != KiiMsgType.AgreeUnLockHelp&&p.MsgType!=KiiMsgType.SendReduceRiddleTime).Count();
            SetHudButtonState(m_socialBoard, cnt, false);
        }
    }

    /// <summary>
    /// Hook that subclasses override; ShowMainMenu calls it with true and HideMainMenu with false.
    /// </summary>
    protected virtual void OnShowMenu(bool forward) { }

    /// <summary>
    /// Fills the widget fields by child name, hooks up the remaining buttons and switches the
    /// sliding groups off so the forced UpdateItems in the constructor starts from hidden.
    /// "CoinsBoard" and "SocialBoard" are each fetched twice, once as a tween and once as a
    /// Transform.
    /// </summary>
    protected virtual void InitMenu()
    {
        m_bagBtn = this.GetChildComponent<UIButton>("BagBtn");
        m_mainMenu = this.GetChildComponent<TweenPosition>("MainMenu");
        m_soundBtn = this.GetChildComponent<UIButton>("SoundBtn");
        m_musicBtn = this.GetChildComponent<UIButton>("MusicBtn");
        m_outBtn = this.GetChildComponent<UIButton>("OutBtn");
        m_settingBtn = this.GetChildComponent<UIButton>("SettingBtn");
        m_helpBtn = this.GetChildComponent<UIButton>("HelpBtn");
        m_mainMask = this.GetChildComponent<TweenAlpha>("BlockerBtn");
        m_out1Btn = this.GetChildComponent<UIButton>("OutBtn1");
        
        m_leftMenu = this.GetChildComponent<TweenPosition>("LeftMenu");
        m_rightMenu = this.GetChildComponent<TweenPosition>("RightMenu");
        m_tweenHeart = this.GetChildComponent<TweenPosition>("HeartBoard");
        m_tweenCoins = this.GetChildComponent<TweenPosition>("CoinsBoard");
        m_tweenCompaion = this.GetChildComponent<TweenPosition>("CompaionBoard");
        // Same object as m_tweenCoins; it serves as the search root for the coin icon that fly
        // effects aim at.
        m_GoldBoard = this.GetChildComponent<Transform>("CoinsBoard");

        m_achivementBtn = this.GetChildComponent<UIButton>("ArchivementBtn");
        m_webBoard = this.GetChildComponent<Transform>("WebBoard");
        m_missionBoard = this.GetChildComponent<Transform>("MissionBoard");
        m_socialBoard = this.GetChildComponent<Transform>("SocialBoard");
        m_challengeBoard = this.GetChildComponent<Transform>("ChallengeBoard");
        m_archivementBoard = this.GetChildComponent<Transform>("ArchivementBoard");
        m_vipBoard = this.GetChildComponent<Transform>("VIPBoard");
        m_dailyRewardBoard = this.GetChildComponent<Transform>("DailyRewardBoard");
        m_giftBoard = this.GetChildComponent<Transform>("GiftBagBoard");
        m_maxHeart = this.GetChildComponent<Transform>("HeartMax");

        this.AddChildComponentMouseClick("ChallengeBtn", OnChallengeBtnClick);
        
                
        m_campaionPointNumber = this.GetChildComponent<NumberDrawer>("CampaionPointCount");
        Heart = this.GetChildComponent<UISprite>("HeartBtn");
        // The pet-point and coin icons are looked up inside their boards; PlayFlyEffect uses them,
        // along with Heart, as the targets.
        PetPoint = UIToolkits.FindComponent<UISprite>(m_tweenCompaion.transform, "PetPointIcon");
        Gold = UIToolkits.FindComponent<UISprite>(m_GoldBoard, "StoreBtn");
        m_tweenMap = this.GetChildComponent<TweenPosition>("MapBtn");
        m_tweenSocial = this.GetChildComponent<TweenPosition>("SocialBoard");
        m_tweenTree = this.GetChildComponent<TweenPosition>("TreeBoard");

        m_tweenHeart.gameObject.SetActive(false);
        m_tweenMap.gameObject.SetActive(false);
        m_tweenCoins.gameObject.SetActive(false);
        m_tweenCompaion.gameObject.SetActive(false);
        m_leftMenu.gameObject.SetActive(false);
        m_rightMenu.gameObject.SetActive(false);
        m_mainMenu.gameObject.SetActive(false);
		// The tree board is the one sliding group checked for null here.
		if(m_tweenTree!=null)
			m_tweenTree.gameObject.SetActive(false);

        this.GetChildComponent<Transform>("MyInfoBtn").gameObject.SetActive(true);
        AddChildComponentMouseClick("MyInfoBtn", OnClickMyInfo);
        AddChildComponentMouseClick("MissionBtn", OnMissionBtnClick);        
        AddChildComponentMouseClick("DailyRewardBtn", OnDailyRewardBtnClick);
        this.AddChildComponentMouseClick("OutBtn", () => OnQuitClicked());
        this.AddChildComponentMouseClick("OutBtn1", () => OnQuitClicked());
        this.AddChildComponentMouseClick("HelpBtn", () => BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIHowToPlay>()));
        m_mainBtn = this.GetChildComponent<UIButton>("MainBtn");
        this.AddChildComponentMouseClick("MainBtn", OnMainBtn);        
        this.AddChildComponentMouseClick("BlockerBtn", OnMainBtn);//全屏按钮，点击隐藏当前菜单
        this.AddChildComponentMouseClick("SettingBtn", () =>
        {
            // Opening settings is ignored while the map head is in its FlyBird move flow.
            if (MapController.Instance!=null&&MapController.Instance.HeadMoveFlow == MapController.MoveFlow.FlyBird)
                return;
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.CreateWindow<UISetting>());
        } );
        m_flyBag = this.GetChildComponent<TweenPosition>("FlyBag");
        if (!GameEnviroment.Instance.UseChallenge)
        {
            // UserBoard is optional; its existence is tested before it is hidden when challenges
            // are disabled.
            if (this.GetChildComponent<Transform>("UserBoard"))
            {
                this.GetChildComponent<Transform>("UserBoard").gameObject.SetActive(false);
            }   
        }
        this.AddChildComponentMouseClick("ArchivementBtn", OnAchievementBtnClick);
        this.AddChildComponentMouseClick("AddHeartBtn", OnAddHeart);

        this.AddChildComponentMouseClick("MapBtn", OnMapBtnClick);//go to mini map
        m_coinNumber = GetChildComponent<NumberDrawer>("MoneyNumber");
        m_addCoinBtn = GetChildComponent<UIButton>("AddCoinBtn");
        m_addHeartBtn = GetChildComponent<UIButton>("AddHeartBtn");
        // The coin button stops with a message when HideStore is 1, and does nothing while any
        // popup is open. Otherwise it marks the cart as "UIStore", opens the store on the coin
        // tab, records the OpenMall pay score and logs a GameAnalytics design event when analytics
        // is enabled.
        EventDelegate.Set(m_addCoinBtn.onClick, () =>
        {
            if (GameEnviroment.Instance.HideStore == 1)
            {
                UIMessageBox.Show(Localization.Get("StoreHided"), true);
                return;
            }

            //--- if window(UIMessageBox) is poping up,the UIStore can't pop.
            if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() != null) return;

            PaymentManager.GetInstance().CartType = "UIStore";
            LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            LocalUser.Current.ChangePayScore(PayScores.OpenMall, 0);

            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("OpenShop:CoinBtn");
            }
        });

        this.AddChildComponentMouseClick("SocialBtn", OnSocialBtnClick);
        m_socialBtn = this.GetChildComponent<UIButton>("SocialBtn");

        // The counters start at their current values without animation, so they do not count up
        // from zero when first shown.
        m_campaionPointNumber.SetNumberRapid(LocalUser.Current.PetPoint);
        this.AddChildComponentMouseClick("BagBtn", () => BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBaggage>()));

        ImmediateUpdateCoinPetPoint();
    }

    /// <summary>
    /// Records today as the click day and stops the pulse even when login is not ready. If the
    /// login state is neither LoginSuccess nor OffLine, a connecting window is shown with this same
    /// method as its retry callback and auto-login is retried. When that callback runs, the whole
    /// check repeats.
    /// </summary>
    void OnMissionBtnClick()
    {
        m_lastClickMissionBtnDay = DateTime.Now.DayOfYear;
        DB.SetInt("MissionBtnLastClickDay", m_lastClickMissionBtnDay);
        m_missionBoard.GetComponent<TweenScale>().enabled = false;
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {
            UIWindowManager.Singleton.GetUIWindow<UIConnectWaitting>().ShowConnecting(() => OnMissionBtnClick());
            CloudLoginManager.Instance.RetryAutoLogin();
        }
        else
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIMission>());
        }            
    }

    /// <summary>
    /// Uses the same login gate and retry-through-itself pattern as the mission button before it
    /// opens the daily rewards window.
    /// </summary>
    protected void OnDailyRewardBtnClick()
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {
            UIWindowManager.Singleton.GetUIWindow<UIConnectWaitting>().ShowConnecting(() => OnDailyRewardBtnClick());
            CloudLoginManager.Instance.RetryAutoLogin();
        }
        else
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIDailyRewards>());
        } 
    }

    //去地图
    public virtual void OnMapBtnClick()
    {
        // Plays the board sound only when sound effects are on, then pops the blocker selector
        // window.
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("BoardIn");
        }
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBlockerSelector>());
    }

    /// <summary>
    /// Same login gate and retry pattern as the mission button, ending in the social UI.
    /// </summary>
    public virtual void OnSocialBtnClick()
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {
            UIWindowManager.Singleton.GetUIWindow<UIConnectWaitting>().ShowConnecting(() => OnSocialBtnClick());
            CloudLoginManager.Instance.RetryAutoLogin();
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UISocial>().ShowSocialUI();
        }
    }


    /// <summary>
    /// Unlike the other boards, opens the challenge list with no login check.
    /// </summary>
    public virtual void OnChallengeBtnClick()
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:ChallengeBtnClick");
        }
        LoginState.Instance.PopChallengeListUI();
    }

    /// <summary>
    /// 查看 成就
    /// </summary>
    void OnAchievementBtnClick()
    {
		// Same login gate and retry pattern as the mission button, ending in the achievement
		// window.
		if(CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {            
            UIWindowManager.Singleton.GetUIWindow<UIConnectWaitting>().ShowConnecting(() => OnAchievementBtnClick());
            CloudLoginManager.Instance.RetryAutoLogin();
        }
        else
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIArchivement>());
        }
    }

    //查看个人信息
    public virtual void OnClickMyInfo()
    {
        UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(string.Empty, string.Empty, string.Empty);
    }

    /// <summary>
    /// Called every frame while the heart group is shown; subclasses can replace it.
    /// </summary>
    protected virtual void RefreshHeart()
    {
        HeartManager.RefreshHeart();
    }

    /// <summary>
    /// Wires the map, music and sound buttons. The music and sound toggles flip the global flag,
    /// store it as 1 or 0 under "Music" or "SFX" through DB.SetInt, apply it and refresh the icons.
    /// </summary>
    void InitMainMenu()
    {
        AddChildComponentMouseClick("MapBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBlockerSelector>());
            CameraEffectManager.Singleton.BlurGameArea(false, false, false);
        });
        AddChildComponentMouseClick("MusicBtn", () =>
        {
            GlobalVars.UseMusic = !GlobalVars.UseMusic;
            DB.SetInt("Music", GlobalVars.UseMusic ? 1 : 0);
            AudioController.EnableMusic(GlobalVars.UseMusic);
            if (GlobalVars.UseMusic)
            {
                // When music is switched back on, the map track plays outside the normal,
                // challenge and riddle flows, and inside them GameLogic restarts its own music.
                if ((GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal) && (GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge) && (GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle))
                {
                    AudioController.PlayMusic("MapMusic");
                }else
                {
                    GameLogic.Singleton.PlayMusic();
                }
            }
            this.RefreshIcons();
        });
        AddChildComponentMouseClick("SoundBtn", () =>
        {
            GlobalVars.UseSFX = !GlobalVars.UseSFX;
            DB.SetInt("SFX", GlobalVars.UseSFX ? 1 : 0);
            AudioController.Instance.DisableAudio = !GlobalVars.UseSFX;
            this.RefreshIcons();
        });
    }
    /// <summary>
    /// Hides every button of the expanded menu and its blocker mask. The sound, music, help and
    /// OutBtn1 buttons are optional, while the others are expected to exist.
    /// </summary>
    public void HideAllExtendBtn()
    {
        if(m_soundBtn != null)
            m_soundBtn.gameObject.SetActive(false);
        if(m_musicBtn != null)
            m_musicBtn.gameObject.SetActive(false);
        m_outBtn.gameObject.SetActive(false);
        m_settingBtn.gameObject.SetActive(false);
        if(m_helpBtn != null)
            m_helpBtn.gameObject.SetActive(false);
        m_mainMask.gameObject.SetActive(false);
        if (m_out1Btn != null)
            m_out1Btn.gameObject.SetActive(false);
        m_achivementBtn.gameObject.SetActive(false);
        m_bagBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// Toggles the expanded main menu. The gates below can refuse the click. After them, the sound,
    /// the blur and the pause or resume all follow the state before the click, and the flag is
    /// flipped last.
    /// </summary>
    public void OnMainBtn()
    {
        //quick play 不隐藏设置界面
        if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge)
        if (FtueManager.Instance != null && FtueManager.Instance.HasFtue() && LocalUser.Current.StageFTUEFinished < GlobalVars.CurStageNum)
        {
            // Applies only outside challenge mode, while an FTUE exists and StageFTUEFinished is
            // below the current stage. For example, with 3 finished and stage 4, normal mode
            // blocks only Common-type FTUEs, and every other flow blocks the click outright.
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                if (FtueManager.Instance.CurrentFtue.ftueType == FtueType.Common)
                {
                    return;//禁止点击
                }
            }
            else
            {
                return;
            }
        }
        // Clicks are also refused while the new FTUE window is visible or the map is moving.
        if (UIWindowManager.Singleton.IsVisible<UIFTUENew>())
            return;//禁止点击
        if (MapController.Instance != null && MapController.Instance.IsMoving())
            return;//禁止点击
        if (GlobalVars.UseSFX)
        {
            if (!IsMainMuneShowingExtend)
                AudioController.Play("BoardIn");
            else
                AudioController.Play("BoardOut");
        }
        if (!IsMainMuneShowingExtend)
        {
            ShowMainMenu();
            CameraEffectManager.Singleton.BlurGameArea(true, false, true);
        }
        else
        {
            HideMainMenu();
            CameraEffectManager.Singleton.BlurGameArea(false, false, false);
        }
        // Only the three gameplay flows pause when the menu opens and resume when it closes, and
        // only when GameLogic exists.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            if (GameLogic.Singleton != null)
            {
                if (!IsMainMuneShowingExtend)
                {
                    GameLogic.Singleton.PauseGame();
                }
                else
                {
                    GameLogic.Singleton.ResumeGame(true);
                }
            }
        }
        IsMainMuneShowingExtend = !IsMainMuneShowingExtend;
    }

    /// <summary>
    /// Opening the menu plays the blocker mask in from its start and refreshes the music and sound
    /// icons.
    /// </summary>
    protected void ShowMainMenu()
    {
        OnShowMenu(true);
        ShowMainMenuItem(m_mainMask);
        RefreshIcons();
    }

    protected void HideMainMenu()
    {
        OnShowMenu(false);
        HideMainMenuItem(m_mainMask);
    }

    protected virtual void RefreshIcons()
    {
    }

    /// <summary>
    /// Does the same as PlayForward for any UITweener: activate, rewind, clear finish callbacks,
    /// play forward.
    /// </summary>
    protected void ShowMainMenuItem(UITweener tweener)
    {
        tweener.gameObject.SetActive(true);
        tweener.direction = AnimationOrTween.Direction.Forward;
        tweener.ResetToBeginning();
        tweener.onFinished.Clear();
        tweener.PlayForward();
    }

    /// <summary>
    /// The direction is set to Reverse before the rewind so the reset lands on the tween's end and
    /// the reverse play runs its full length. The callback runs before the object is deactivated.
    /// </summary>
    protected void HideMainMenuItem(UITweener tweener, System.Action callback = null)
    {
        tweener.direction = AnimationOrTween.Direction.Reverse;
        tweener.ResetToBeginning();
        tweener.PlayReverse();
        EventDelegate.Set(tweener.onFinished, () =>
        {
            if (callback != null)
                callback.Invoke();
            tweener.gameObject.SetActive(false);
        });
    }


    /// <summary>
    /// Handles the quit and back buttons. It closes the stage editor, collapses the expanded menu
    /// through OnMainBtn, whose gates may refuse, and ends any FTUE. Then, in gameplay flows, it
    /// opens the quit-game popup unless loading, a locked back button, a pending play-area tip or a
    /// visible stage target window stops it. Elsewhere it shows the quit confirmation.
    /// </summary>
    public void OnQuitClicked()
    {
        //--- close guide and stop ftue when back button clicked

        if (UIWindowManager.Singleton.IsVisible<UIStageEditor>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().HideWindow(true);
        }

        if (IsMainMuneShowingExtend)
        {
            OnMainBtn();
        }

        if (UIWindowManager.Singleton.IsVisible<UIFTUENew>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIFTUENew>().EndFTUE();
        }
        
        if (UIWindowManager.Singleton.IsVisible<UIFTUE>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIFTUE>().EndFTUEStep();
        }
        
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            if (GlobalVars.IsLoading)
                return;
            if (GlobalVars.LockBackButton)
                return;
            if (GlobalVars.NeedPlayArearTip == 1)
                return;
            if (UIWindowManager.Singleton.IsVisible<UIStageTarget>())
                return;
            if (UIWindowManager.Singleton.IsVisible<UIStageEditor>())
            {
                UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().HideWindow(true);
            }
            GameState.Instance.PopUpQuitGameUI(true);
        }
        else
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.CreateWindow<UIQuitConfirm>());
        }
    }

    /// <summary>
    /// The design event is logged right away. After 0.4 s one sprite flies from the button to the
    /// pet-point icon, shifted 15 px right, over 1 s. A second later 2 pet points are added, the
    /// resource event is logged and the callback runs, about 1.4 s after the call.
    /// </summary>
    public void PraiseUser(string userAccount, UIButton bt,Action callback=null)
    {
        Camera cam = GlobalVars.cameraUI.GetComponent<Camera>();

        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("Pet:GetPetPointBySentiment",2);
        }

        Timer.AddDelayFunc(0.4f, () =>
        {
            Vector3 fromPos = UIToolkits.GetUIObjectScreenPos(bt.transform,cam);
            Vector3 toPos = UIToolkits.GetUIObjectScreenPos(Instance.PetPoint.transform,cam);
            toPos.x += 15;

            FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI, "AddPetPoint2", fromPos, toPos, 1.0f, 0f);

            Timer.AddDelayFunc(1f, () =>
            {
                PetManager.Singleton.AddPetPoint(2);
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", 2, "Pet", "Like");
                }
                if (callback!=null)
                    callback();
            });
        });
    }

    /// <summary>
    /// Labels for the GameAnalytics resource events raised by PlayFlyRewards; SubmitRewards sets
    /// them together with the flag.
    /// </summary>
    public string m_rewardItemType;
    public string m_rewardItemName;
    /// <summary>
    /// PlayFlyRewards clears this flag when it returns.
    /// </summary>
    public bool m_submitReward = false;
    public void SubmitRewards(string type,string name)
    {
        m_rewardItemType = type;
        m_rewardItemName = name;
        m_submitReward = true;
    }

    /// <summary>
    /// Sends every reward item from the same transform by filling one array slot per item.
    /// </summary>
    public void PlayFlyRewards(GameRewards rewards, Transform trans, System.Action endCb = null,float goldDelayTime=0.6f)
    {
        Transform[] transforms = new Transform[rewards.Items.Count];
        for (int i = 0; i < transforms.Length; ++i)
        {
            transforms[i] = trans;
        }
        PlayFlyRewards(rewards, transforms, endCb, goldDelayTime);        
    }

    /// <summary>
    /// trans needs at least as many entries as rewards.Items. Coins and pet points fly at once and
    /// are credited after goldDelayTime, 0.6 s by default. Items are added to the inventory
    /// immediately and flown together at the end, and reward types not listed are ignored.
    /// </summary>
    public void PlayFlyRewards(GameRewards rewards, Transform[] trans, System.Action endCb = null,float goldDelayTime=0.6f)
    {
        List<PurchasedItem> items = new List<PurchasedItem>();
        List<Transform> transforms = new List<Transform>();
        List<int> nums = new List<int>();
        for (int i = 0; i < rewards.Items.Count; ++i)
        {
            // The loop variable is shared by every iteration of a C# for loop, so each delayed
            // closure needs its own copy of the index to credit the right item.
            int index = i;
            switch (rewards.Items[i].Type)
            {
                case GameRewardType.Gold:
                    Instance.PlayFlyEffect(HudFlyEffect.Gold, trans[i], rewards.Items[i].Value);
                    Timer.AddDelayFunc(goldDelayTime, () => 
                        {
                            PaymentManager.GetInstance().AddCoins(rewards.Items[index].Value, true);
                            if (m_submitReward)
                            {
                                if (GameEnviroment.Instance.EnableGA)
                                {
                                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", rewards.Items[index].Value, m_rewardItemType, m_rewardItemName);
                            }
                            }
                        });
                    
                    
                    break;
                case GameRewardType.PetPoint:
                    Instance.PlayFlyEffect(HudFlyEffect.PetPoint, trans[i], rewards.Items[i].Value);
                    Timer.AddDelayFunc(goldDelayTime, () =>
                    {
                        PetManager.Singleton.AddPetPoint(rewards.Items[index].Value);
                        if (m_submitReward)
                        {
                            if (GameEnviroment.Instance.EnableGA)
                            {
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", rewards.Items[index].Value, m_rewardItemType, m_rewardItemName);
                        }
                    }
                    });
                    break;
                case GameRewardType.Item:
                    items.Add(rewards.Items[i].ItemId);
                    transforms.Add(trans[i]);
                    nums.Add(rewards.Items[i].Value);
                    GameUserItemManager.Instance.AddItem(rewards.Items[i].ItemId, rewards.Items[i].Value, rewards.Items[i].TimeLimit);
                    break;
            }
        }

        // With items present, endCb is handed to PlayFlyItems; otherwise it is scheduled one
        // second later.
        if (items.Count > 0)
        {
            PlayFlyItems(items, transforms, nums, endCb);
        }
        else
        {
            Timer.AddDelayFunc(1, endCb);
        }
        m_submitReward = false;
        
    }
    /// <summary>
    /// The base version only switches the HUD root on; subclasses supply the flight itself and the
    /// call to endCb.
    /// </summary>
    public virtual void PlayFlyItem(PurchasedItem item, Transform from, int num, System.Action endCb)
    {
        this.mUIObject.gameObject.SetActive(true);
    }

    //多种物体飞向Bag的效果
    public virtual void PlayFlyItems(List<PurchasedItem> items, List<Transform> froms, List<int> nums, System.Action endCb)
    {
    }

    /// <summary>
    /// Flies the item with no audio play.
    /// </summary>
    /// <param name="item">Item.</param>
    /// <param name="from">From.</param>
    /// <param name="num">Number.</param>
    /// <param name="endCb">End cb.</param>
    public virtual void FlyItem(PurchasedItem item, Transform from, int num, System.Action endCb)
    {

    }

    /// <summary>
    /// Convenience overload that flies from the sprite's transform and discards the returned time.
    /// </summary>
    public void PlayFlyEffect(HudFlyEffect effect, UISprite from, int addnum)
    {
        PlayFlyEffect(effect, from.transform, addnum);
    }

    /// <summary>
    /// Converts a reward amount into a sprite count aimed at the matching HUD icon.
    /// </summary>
    public float PlayFlyEffect(HudFlyEffect effect, Transform from, int addnum)
    {
        Camera cam = GlobalVars.cameraUI.GetComponent<Camera>();
        Vector2 fromPos = UIToolkits.GetUIObjectScreenPos(from,cam);

        int flyCount = 0;

        UISprite target = null;
        Vector2 targetPos = Vector2.zero;
        switch (effect)
        {
            case HudFlyEffect.Gold:
                targetPos = UIToolkits.GetUIObjectScreenPos(Gold.transform, cam);
                target = Gold;
                // Coins above 100 send one sprite per ten, capped at 20: 150 sends 15, 500 sends
                // 20. Amounts up to 100 send half: 100 sends 50, 1 sends none.
                if (addnum > 100)
                {
                    flyCount = Math.Min(addnum / 10, 20);
                }
                else
                {
                    flyCount = addnum / 2;
                }
                break;
            case HudFlyEffect.Heart:
                targetPos = UIToolkits.GetUIObjectScreenPos(Heart.transform, cam);
                target = Heart;
                // One sprite per heart.
                flyCount = addnum;
                break;
            case HudFlyEffect.PetPoint:
                targetPos = UIToolkits.GetUIObjectScreenPos(PetPoint.transform, cam);
                target = PetPoint;
                // Pet points above 100 always give 20, because half of any amount above 100
                // already exceeds the cap. Amounts up to 100 send half, so 7 sends 3.
                if (addnum > 100)
                {
                    flyCount = Math.Min(addnum / 2, 20);
                }
                else
                {
                    flyCount = addnum / 2;
                }
                break;
        }

        // The flying sprite reuses the target icon's current sprite name.
        string spriteName = target.spriteName;

        return PlayFlyEffect(spriteName, EffectSprite.UIBoardSpriteOnUI, target, fromPos, targetPos, flyCount);
    }
    /// <summary>
    /// Chooses a flight track, starts flyCount sprites staggered by 0.05 s and returns the time
    /// given for the last one, or 0 when flyCount is 0.
    /// </summary>
    public float PlayFlyEffect(string spriteName, EffectSprite flyEffectCase, UISprite effectTarget, Vector2 frompos, Vector2 topos, int flyCount)
    {
        float time = 0f;
        int midHScreenPos = BaseApplication.BaseSingleton.Width / 2;
        string flyTrackName = string.Empty;
        // The track depends on which half of the screen the source is in and whether the target's
        // y is higher. With a width of 720 the midpoint is 360, so a source at (500,200) aiming at
        // (100,600) gets "ItemRewardFlyRight", and the same case from the left half gets
        // "ItemRewardFlyLeft".
        if (frompos.x > midHScreenPos)
        {
            if (topos.y > frompos.y)
            {
                flyTrackName = "ItemRewardFlyRight";
            }
            else
            {
                flyTrackName = "ItemRewardFlyLeft";
            }
        }
        else
        {
            if (topos.y > frompos.y)
            {
                flyTrackName = "ItemRewardFlyLeft";
            }
            else
            {
                flyTrackName = "ItemRewardFlyRight";
            }
        }

        for (int i = 0; i < flyCount; ++i)
        {
            // The i-th sprite starts after 0.05·i s, so 10 sprites finish launching after 0.45 s.
            // Each arrival rewinds and replays the target's Animation, making the icon pulse once
            // per sprite, and the replay is skipped if the target has been destroyed.
            time = FlyEffectManager.Singleton.AddFlyEffect(flyEffectCase, spriteName, flyTrackName, frompos, topos, 0f, 0.05f * (float)i, () =>
            {
                if (effectTarget == null)
                    return;
                Animation goldAnim = effectTarget.GetComponent<Animation>();

                if (goldAnim != null)
                {
                    goldAnim.Rewind();
                    goldAnim.Play();
                }
            }
            );
        }
        return time;
    }

    /// <summary>
    /// Sets both counters at once without the animated count used in Update.
    /// </summary>
    public void ImmediateUpdateCoinPetPoint()
    {
        m_coinNumber.SetNumberRapid(LocalUser.Current.Coins);
        m_campaionPointNumber.SetNumberRapid(LocalUser.Current.PetPoint);
    }

    /// <summary>
    /// Applies the same factor to all three axes of the main menu.
    /// </summary>
    public void SetScale(float scale)
    {
        m_mainMenu.transform.localScale = new Vector3(scale,scale,scale);
    }

    /// <summary>
    /// Hook that subclasses override; RefreshLeftOrRightMenu calls it.
    /// </summary>
    protected virtual void RefreshRiddleBtn()
    {

    }

    protected virtual void RefreshVideoADBtn()
    {

    }

    /// <summary>
    /// Start-up time of the last social badge refresh; starting at 0 lets the first refresh happen
    /// once three seconds have passed since start-up.
    /// </summary>
    float m_lastRefreshTime = 0;

    /// <summary>
    /// Does nothing while a popup is open. At full hearts the HeartMax label flashes through its
    /// TweenColor, reached as TopLeft/HeartBoard/HeartMax. Otherwise ClickedStageNumber is reset
    /// before the no-more-hearts window opens.
    /// </summary>
    protected virtual void OnAddHeart()
    {
        if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() != null)
        {
            return;
        }

        if (HeartManager.HeartCount == HeartManager.MaxHeartCount)
        {
            // 播放flash toast的效果
            Transform top_left_root = mUIObject.transform.Find("TopLeft");
            Transform heart_board_trans = top_left_root.Find("HeartBoard");
            Transform heart_max_trans = UIToolkits.FindChild(heart_board_trans, "HeartMax");
            TweenColor tween_color = heart_max_trans.GetComponent<TweenColor>();
            tween_color.enabled = true;
            tween_color.ResetToBeginning();
            tween_color.PlayForward();
        }
        else
        {
            UINoMoreHearts.ClickedStageNumber = -1;

            LoginState.Instance.PopNoMoreHeart();
        }
    }
}
