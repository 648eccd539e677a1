/*
 * Runs the map screen's pop-up checks and the three-phase animation that plays after a blocker is
 * passed. SetBlockerHidePointStart arms the sequence, and UpdateBlocker, polled repeatedly, steps
 * through the hide-point, flash-in and flash-out phases. A non-zero start-time field marks the
 * active phase, and the back button stays locked while a phase runs. CheckPopUpWindow either
 * dequeues one pending window or, at most once per 1.0 of the timer, runs the notification,
 * new-version and daily-reward checks. The bool Check methods hand their window to
 * GlobalVars.SetPopWindowInMap and return true when they queued one.
 */
using System;
using System.Linq;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

public class MapUI
{
    /// <summary>
    /// Assigned by the constructor, so it refers to the most recently constructed instance.
    /// </summary>
    public static MapUI Instance;
    /// <summary>
    /// Phase lengths in Timer.GetSysTimeSinceStartUp units; a phase ends on the first poll whose
    /// elapsed time exceeds its value.
    /// </summary>
    private readonly static float HidePointTime = 1.0f;
    private readonly static float FlashInTime = 0.3f;
    private readonly static float FlashOutTime = 1.2f;

    /// <summary>
    /// Zero means inactive; UpdateBlocker tests these in declaration order, so each call advances
    /// only the first non-zero one.
    /// </summary>
    private float m_passBlocker_HidePointStartTime;
    private float m_passBlocker_FlashInStartTime;
    private float m_passBlocker_FlashOutStartTime;
    /// <summary>
    /// Starts at zero, so the first throttled check runs as soon as the clock passes 1.0.
    /// </summary>
    protected float LastCheckPopTime;
    
    /// <summary>
    /// Latched once CheckDailyRewardPop gets past its gates, so the reward is considered at most
    /// once per instance.
    /// </summary>
    private bool m_isPopedDailyReward = false;
    /// <summary>
    /// Makes PopNotification run only on the first throttled check.
    /// </summary>
    private bool m_hasCheckedPopNotification = false;
    protected MapUI()
    {
        Instance = this;
    }

    /// <summary>
    /// Returns a CookyMapUI; constructing it goes through the protected constructor, which
    /// registers it as Instance.
    /// </summary>
    public static MapUI Create()
    {
        return new CookyMapUI();
    }
    
    /// <summary>
    /// Returns true on every call made while a phase is active, including the call that ends it.
    /// Example: armed at 10, hide-point ends after 11, flash-in lasts 0.3 more, then flash-out
    /// lasts 1.2.
    /// </summary>
    public bool UpdateBlocker()
    {
        if (m_passBlocker_HidePointStartTime > 0)
        {
            float lTime = Timer.GetSysTimeSinceStartUp() - m_passBlocker_HidePointStartTime;
            GlobalVars.LockBackButton = true;
            if (lTime > HidePointTime)
            {
                // Cleared first, so later polls skip this phase even while the story window below
                // is still open.
                m_passBlocker_HidePointStartTime = 0;
                StoryData sd = CapsConfig.GetAfterBlockData(CapsConfig.Blockers[GlobalVars.CurBlockerIndex].Stage);
                if (sd != null)
                {
                    UIStory ui = UIWindowManager.Singleton.CreateWindow<UIStory>();
                    BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(ui);
                    // Flash-in starts only from this callback, so polls in between return false
                    // while the back button stays locked from the hide-point phase.
                    ui.ShowBlockText(sd, () =>
                    {
                        m_passBlocker_FlashInStartTime = Timer.GetSysTimeSinceStartUp();
                        MapController.Instance.OpenBlock();
                        GlobalVars.LockBackButton = false;
                    });
                }
                else
                {
                    // Without story data, flash-in starts immediately and the flash window is
                    // shown here instead of calling OpenBlock.
                    m_passBlocker_FlashInStartTime = Timer.GetSysTimeSinceStartUp();
                    UIWindow mFlashWindow = UIWindowManager.Singleton.CreateWindow<UIWindow>("UIFlash",
                        UIWindowManager.Anchor.Center, false, true);
                    mFlashWindow.ShowWindow();
                    GlobalVars.LockBackButton = false;
                }
            }

            return true;
        }
        else if (m_passBlocker_FlashInStartTime > 0)
        {
            float lTime = Timer.GetSysTimeSinceStartUp() - m_passBlocker_FlashInStartTime;
            GlobalVars.LockBackButton = true;
            if (lTime > FlashInTime)
            {
                // The blocker is refreshed while the flash covers the map, then the flash window
                // is hidden as flash-out begins.
                MapController.Instance.RefreshBlocker();
                m_passBlocker_FlashInStartTime = 0;
                m_passBlocker_FlashOutStartTime = Timer.GetSysTimeSinceStartUp();
                UIWindow mFlashWindow = UIWindowManager.Singleton.CreateWindow("UIFlash",
                    UIWindowManager.Anchor.Center, false, true);
                mFlashWindow.HideWindow(true);
                GlobalVars.LockBackButton = false;
            }

            return true;
        }
        else if (m_passBlocker_FlashOutStartTime > 0)
        {
            float lTime = Timer.GetSysTimeSinceStartUp() - m_passBlocker_FlashOutStartTime;
            GlobalVars.LockBackButton = true;
            if (lTime > FlashOutTime)
            {
                m_passBlocker_FlashOutStartTime = 0;
                // The final phase hands over to the map's move to the new stage.
                MapController.Instance.SetNewStageMoveStart();
                GlobalVars.LockBackButton = false;
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Dequeues at most one window per call, and only when no FTUE is running, the move ended on a
    /// stage and LoginState has no current pop-up; a null FtueManager falls through to the
    /// throttled checks.
    /// </summary>
    public virtual void CheckPopUpWindow(MapController.MoveFlow moveToType)
    {
        if (FtueManager.Instance != null && !FtueManager.Instance.HasFtue() && GlobalVars.InMapNeedPopWindowQueue.Count > 0 && moveToType == MapController.MoveFlow.Stage && LoginState.Instance.GetPopUpWindow() == null)
            LoginState.Instance.PopUpWindow(GlobalVars.InMapNeedPopWindowQueue.Dequeue());
        else
            CheckPopUpWindow();
    }

    protected virtual void CheckPopUpWindow()
    {
        // Example: with LastCheckPopTime 5.0, a call at 5.8 does nothing, and a call at 6.1 runs
        // the checks and stores 6.1.
        if (Timer.GetSysTimeSinceStartUp() - LastCheckPopTime > 1.0f)
        {
            if (!m_hasCheckedPopNotification)
            {
                NotificationManager.Singleton.PopNotification();
                m_hasCheckedPopNotification = true;
            }
     
            CheckNewVersionPopUp();
            CheckDailyRewardPop();

            LastCheckPopTime = Timer.GetSysTimeSinceStartUp();
        }
    }

    public virtual void CheckNewVersionPopUp()
    {
        // While a message box is visible, even the server-notice check below is skipped.
        if (UIWindowManager.Singleton.IsVisible<UIMessageBox>())
            return;
        try{
            int serverVersion = 0;
            int clientVersion = 0;
            bool isForceUpdateVersion = DB.GetInt("ForceUpdate") > 0;
            if (DB.HasKey("NewVersion"))
            {
                clientVersion = GameEnviroment.Instance.clientVersionNumber;
                
                // A non-numeric stored value throws here; the catch logs it and falls through to
                // the server-notice check.
                serverVersion = Convert.ToInt32(DB.GetString("NewVersion"));

                int lastDate = -1;
                if (DB.HasKey("LastShowNewVersionDay"))
                {
                    lastDate = DB.GetInt("LastShowNewVersionDay");
                }
                // Shows only when the client number is below the server's. A forced update always
                // shows; otherwise a network connection and a day-of-year other than the stored
                // one are needed. Example: client 12, server 13, online, stored day 40, today 41
                // gives true.
                bool isOk = true;
                if (clientVersion >= serverVersion)
                {
                    isOk = false;
                }
                else
                {
                    GlobalVars.HasNewVersion = true;
                    if (isForceUpdateVersion)
                    {
                        isOk = true;
                    }
                    else if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        isOk = false;
                    }
                    else if (lastDate == DateTime.Today.DayOfYear)
                    {
                        isOk = false;
                    }
                    else
                    {
                        isOk = true;
                    }
                }
                if (isOk)
                {
                    UINewVersion ui = UIWindowManager.Singleton.GetUIWindow<UINewVersion>();
                    ui.SetNewVersion(serverVersion, clientVersion);
                    GlobalVars.SetPopWindowInMap(ui);
                    // Returning here skips the notice check, so one call raises at most one of the
                    // two.
                    return;
                }
            }
        }
        catch(Exception e)
        {
            Debug.LogError(e.ToString());
        }
        if (CloudStore.Instance != null)
        {
            // Any unread notice opens the notice window directly, bypassing the map queue.
            int count = CloudStore.Instance.LocalNotice.Count(p => !p.IsRead);
            if (count > 0)
            {
                UIServerNotice uiNotice = UIWindowManager.Singleton.CreateWindow<UIServerNotice>();
                uiNotice.ShowNotice();
            }
        }
    }

    public void ShowMapStory()
    {
        if (UIWindowManager.Singleton.IsVisible<UIFTUENew>())
            return;
        // The SawMap step fires only when exactly two stages are available.
        if (LocalUser.Current.StageAvailableCount == 2)
            GlobalVars.InvokeStarterStep(StarterStep.SawMap);
        // The flag is cleared and stored before the area story is shown, so it is not shown again
        // while the stored value stays zero.
        if (GlobalVars.NeedPlayArearTip == 1)
        {
            GlobalVars.NeedPlayArearTip = 0;
            DB.SetInt("NeedPlayArearTip",GlobalVars.NeedPlayArearTip);
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStory>());
            UIWindowManager.Singleton.GetUIWindow<UIStory>().ShowAreaText(MapController.Instance.BirdFly);
        }
    }
    
    /// <summary>
    /// Returns whether the prompt was shown; it needs NeedPopRate equal to 1 and no recorded
    /// comment.
    /// </summary>
    public bool PopRate()
    {
        if (DB.GetInt("NeedPopRate") != 1)
            return false;
        if (GlobalVars.HasComment == 1)
            return false;
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("Social:Rate Start");
        }
        string rate = Localization.Get("MsgRateUs1");

        rate = Localization.Get("MsgRateUs");
        // Both callbacks set HasComment and delete NeedPopRate, so the prompt does not reappear
        // once answered; the second callback also opens RateUrl.
        UIMessageBox.ShowConfirm(rate, false, ()=>
        {
            GlobalVars.HasComment = 1;
            DB.SetInt("HasComment", GlobalVars.HasComment);
            DB.DeleteKey("NeedPopRate");
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        },() =>
        {
            GlobalVars.Ads.SetResumeAdOff(false);

            Application.OpenURL(GameEnviroment.Instance.RateUrl);
            GlobalVars.HasComment = 1;
            DB.SetInt("HasComment", GlobalVars.HasComment);
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            DB.DeleteKey("NeedPopRate");
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("Social:RateUS");
            }
        }, Localization.Get("RateUSNo"),Localization.Get("RateUSOK"), "UIMessageTitle");
        return true;
    }
    
    /// <summary>
    /// Only these four stage numbers trigger the comment window, and only while HasComment is 0;
    /// nothing is stored here.
    /// </summary>
    public bool CheckRatePop(int newStageNumber)
    {
        if (GlobalVars.HasComment == 0)
        {
            if (newStageNumber == 23 ||
                newStageNumber == 42 ||
                newStageNumber == 82 ||
                newStageNumber == 122)
            {
                GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIComment>());
                return true;
            }
        }
        return false;
    }

    public virtual bool CheckMapRewardPop(LevelRewards rewardData)
    {
        // Any non-null reward list, even an empty one, queues the unlock window.
        if (rewardData != null && rewardData.rewards != null)
        {
            UIUnlockItem uiWindow = UIWindowManager.Singleton.CreateWindow<UIUnlockItem>();
            uiWindow.SetRewards(rewardData.rewards);
            GlobalVars.SetPopWindowInMap(uiWindow);
            return true;
        }
        return false;
    }

    public virtual bool CheckChallengeNoticePop()
    {
        // Requires the available stage count to equal OpenChallengeStageNum exactly, online mode
        // and challenges enabled. The open flag is set and stored as the notice is queued, with
        // stage info as its back window.
        if (LocalUser.Current.StageAvailableCount == CapsConfig.Instance.OpenChallengeStageNum &&
            !GameEnviroment.Instance.OffLineMode && GameEnviroment.Instance.UseChallenge)
        {
            UIChallengeNotice ui = UIWindowManager.Singleton.GetUIWindow<UIChallengeNotice>();
            ui.BackWindow = UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
            GlobalVars.SetPopWindowInMap(ui);
            ChallengeManager.HasOpenChallenge = 1;
            DB.SetInt("HasOpenChallenge", 1);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Only the hide-point start is set; because UpdateBlocker tests that field first, it takes
    /// priority over the other phases.
    /// </summary>
    public void SetBlockerHidePointStart()
    {
        m_passBlocker_HidePointStartTime = Timer.GetSysTimeSinceStartUp();
    }
    
    /// <summary>
    /// Failing the login or stage gate leaves the latch open for a later retry. Past the gates, the
    /// latch is set whether or not a reward was claimable, so later calls return false.
    /// </summary>
    public virtual bool CheckDailyRewardPop()
    {
        if (m_isPopedDailyReward)
            return false;
        if (!GameEnviroment.Instance.OffLineMode && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
            return false;
        if (LocalUser.Current.StageAvailableCount < CapsConfig.Instance.OpenDailyRewardsStageNum)
            return false;
        int missCount;
        
        bool canGetDailyReward = LocalUser.Current.CanGetDailyReward(out missCount);
        if (canGetDailyReward)
        {
            GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIDailyRewards>());
            m_isPopedDailyReward = true;
        }

        m_isPopedDailyReward = true;
        return canGetDailyReward;
    }
}
