using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The game's global state: current stage and flow, settings read at start, cameras, and the moves between map and game.
/// </summary>
public class GlobalVars
{
    #region Cameras
    public static GameObject cameraGame;
    public static GameObject cameraUI;
    public static GameObject cameraMap;
    #endregion

    #region Flow
    public static bool InitFinished;
    public static bool IsLoading;
    public static TAppFlow CurAppFlow = TAppFlow.Global;
    public static int CurStageNum;
    public static StageData CurStageData;
    public static int CurBlockerIndex;
    public static int JumpStageNum;
    public static bool LockBackButton;
    public static bool InMapFTUE;
    public static bool UseFTUE = true;
    public static bool DeveloperMode;
    public static bool EditStageMode;
    public static EditStageLoadMode StageMode = EditStageLoadMode.Normal;
    public static bool VersionUp;
    public static bool HasNewVersion;
    public static bool DownloadConfigFinished;
    public static bool NoMoreHeartState;
    public static bool ShutDownSocialConnecting;
    public static bool LowMemMode;
    /// <summary>Windows waiting to pop on the map, shown one by one when the map is idle.</summary>
    public static Queue<UIWindow> InMapNeedPopWindowQueue = new Queue<UIWindow>();
    #endregion

    #region Items
    public static PurchasedItem UsingItem = PurchasedItem.None;
    public static PurchasedItem FreeStartStageItem = PurchasedItem.None;
    public static PurchasedItem[] StartStageItem = { PurchasedItem.None, PurchasedItem.None, PurchasedItem.None };
    #endregion

    #region Saved settings and counters
    public static bool UseMusic = true;
    public static bool UseSFX = true;
    public static int UsePush = 1;
    public static bool UseLevelCommmet = true;
    public static int ABTest;
    public static int PlayDays;
    public static int HasComment;
    public static int NeedPlayArearTip;
    public static int NeedSaveUserInfo;
    public static int GiveFacebookGold;
    public static int TotalFailedCount;
    public static int JoinChallengeDays;
    public static int JoinChallengeTimes;
    public static int LastClientVersionNumber;
    public static int LocalTotalStageCount;
    public static int LoginTryCount;
    public static float LoginStartTime;
    public static float LoginFlowTime;
    #endregion

    #region Ads and analytics
    public static AdsAdapter Ads;
    /// <summary>Games between two full-screen ads.</summary>
    public static int ShowFullScreenADInterval = 3;
    public static TDGAAccount TDAccount;
    public static MyRandom Seed = new MyRandom(Environment.TickCount);
    #endregion

    #region Time
    public static DateTime TimeNow { get { return DateTime.Now; } }
    public static DateTime TimeUtcNow { get { return DateTime.UtcNow; } }

    /// <summary>The cloud's time once logged in, else the local time.</summary>
    public static DateTime ServerTime
    {
        get
        {
            var login = CloudLoginManager.Instance;
            if (login != null && login.CurrLoginState == KiiLoginState.LoginSuccess && login.CurrentUser != null)
                return login.CurrentUser.ServerTime;
            return TimeNow;
        }
    }

    /// <summary>Whether a festival (Christmas to New Year, or the Spring Festival's first half-month) is on; start is its first day.</summary>
    public static bool IsFestival(out DateTime start)
    {
        DateTime now = TimeNow.Date;
        for (int year = now.Year - 1; year <= now.Year; year++)
        {
            start = new DateTime(year, 12, 24);
            if (now >= start && now < start.AddDays(10))
                return true;
        }
        var lunar = new ChineseLunisolarCalendar();
        start = lunar.ToDateTime(now.Year, 1, 1, 0, 0, 0, 0);
        return now >= start && now < start.AddDays(15);
    }
    #endregion

    public static void RefreshADInterval()
    {
        const string key = "ShowFullScreenADInterval";
        if (ServerFlag.Instance.ContainsKey(key))
            ShowFullScreenADInterval = ServerFlag.Instance.GetIntFlag(key);
    }

    #region Starter steps
    /// <summary>Records a first-run step once and reports it.</summary>
    public static void InvokeStarterStep(StarterStep step)
    {
        string key = "StarterStep_" + step;
        if (DB.GetInt(key, 0) == 1)
            return;
        DB.SetInt(key, 1);
        TDGAMission.OnBegin("StarterStep_" + (int)step + "_" + step);
        TDGAMission.OnCompleted("StarterStep_" + (int)step + "_" + step);
        if (GameEnviroment.Instance.EnableGA)
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("StarterStep:" + (int)step + "_" + step);
    }

    /// <summary>Marks every first-run step done without reporting (a player who has played before).</summary>
    public static void FinishAllStarterStep()
    {
        foreach (StarterStep step in Enum.GetValues(typeof(StarterStep)))
            DB.SetInt("StarterStep_" + step, 1);
    }
    #endregion

    #region Map windows
    /// <summary>Pops the window now when the map is idle, else queues it for when the map is.</summary>
    public static void SetPopWindowInMap(UIWindow window)
    {
        if (CurAppFlow == TAppFlow.Map && !IsLoading && LoginState.Instance != null && LoginState.Instance.GetPopUpWindow() == null
            && (MapController.Instance == null || !MapController.Instance.IsMoving()))
        {
            LoginState.Instance.PopUpWindow(window);
        }
        else if (!InMapNeedPopWindowQueue.Contains(window))
        {
            InMapNeedPopWindowQueue.Enqueue(window);
        }
    }
    #endregion

    #region Map and game
    /// <summary>The game state is about to start: the map stops taking input and hides, the game camera shows.</summary>
    public static void EnterGame()
    {
        Initor.CheckMapInit();
        MapController.Instance.DeActiveMap();
        MapController.Instance.OpenFog(false, false);
        MapController.Instance.HideMapObj();
        cameraMap.GetComponent<Camera>().enabled = false;
        cameraGame.SetActive(true);
    }

    /// <summary>Leaves the game for the map behind the loading screen.</summary>
    public static void GotoMap()
    {
        UILoading.ShowLoading(() =>
        {
            GameState.Instance.BackToMap();
            UILoading.HideLoading(MapUI.Instance.ShowMapStory);
        });
    }

    /// <summary>Back from the game to the map (the login state) at once.</summary>
    public static void BackToMap()
    {
        if (BaseApplication.BaseSingleton.CurStateEnum != StateEnum.Login)
            BaseApplication.BaseSingleton.ChangeState((int)StateEnum.Login);
        CurAppFlow = TAppFlow.Map;
        Initor.CheckMapInit();
        EnterToMapStep1();
        EnterToMapStep2();
        if (UseMusic)
            AudioController.PlayMusic("MapMusic");
    }

    /// <summary>Shows the map: its camera, objects and input, and the map HUD.</summary>
    public static void EnterToMapStep1()
    {
        MapController.Instance.Show();
    }

    /// <summary>Brings the map's stages up to date with the player's progress.</summary>
    public static void EnterToMapStep2()
    {
        MapController.Instance.RefreshMapStages();
    }

    /// <summary>Leaving the map for the login screen: the map stops taking input and hides.</summary>
    public static void BackToLoginUIStep1()
    {
        MapController.Instance.DeActiveMap();
        MapController.Instance.OpenFog(false, false);
        MapController.Instance.HideMapObj();
    }

    /// <summary>Hides the HUD and forgets the windows queued for the map.</summary>
    public static void BackToLoginUIStep2()
    {
        HudManager.Instance.HideAllItem(true);
        InMapNeedPopWindowQueue.Clear();
    }
    #endregion
}
