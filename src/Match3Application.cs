/*
 * Drives the game's start-up and its application-level lifecycle on top of BaseApplication. Init
 * finds the scene roots and starts the LoadingRes coroutine, which moves the loading bar forward
 * step by step, builds the managers, restores saved progress through LoadLocalData and finally
 * switches to the login state or straight into the game. The m_bLoadingFinished flag, set only at
 * the very end of that coroutine, gates the per-tick manager updates in DoFixedUpdate.
 * GlobalVars.InitFinished gates the pause and quit handlers, which save statistics and pause audio
 * and ads. Subclasses hook in through virtual methods such as OnLoadingSteps, CheckLoadingFinished
 * and InitAdsAdapter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using GameAnalyticsSDK.Wrapper;
using Newtonsoft.Json;
using UnityEngine;
using static UnityEngine.Object;

// ReSharper disable once CheckNamespace
public class Match3Application : BaseApplication
{
    /// <summary>
    /// Set once by the constructor. A second instance makes the constructor throw, so only one
    /// application object can exist.
    /// </summary>
    public static Match3Application Singleton { get; private set; }

    /// <summary>
    /// Mirrors the last value passed to SetLoadingProgress, on a 0 to 100 scale, so other code can
    /// read the loading state without a reference to this object.
    /// </summary>
    public static float LoadingProgress { get; set; }
    /// <summary>
    /// Reads the flag that LoadingRes sets as its last step. The setter stores nothing, so the
    /// value can only change through m_bLoadingFinished.
    /// </summary>
    public bool LoadingFinished
    {
        get { return m_bLoadingFinished; }
        private set { }
    }

    /// <summary>
    /// Cache for the game area built by LoadGameArea. It stays null until the first call.
    /// </summary>
    GameObject m_gameArea;
    /// <summary>
    /// Both loading widgets are looked up by name in Init. They must be assigned before LoadingRes
    /// starts, because the coroutine's first SetLoadingProgress call uses the bar.
    /// </summary>
    public GameObject m_loadingHead;
    public UISprite m_loadingBar;
    public GameObject m_firstTimeLabel;

    public GameObject ClipRoot;

    /// <summary>
    /// Stays false until the end of LoadingRes. While it is false, DoFixedUpdate returns before it
    /// touches any manager that may not exist yet.
    /// </summary>
    protected bool m_bLoadingFinished;
    /// <summary>
    /// Advanced through LoadLocalData as a breadcrumb. If that method throws, LoadingRes reports
    /// this number in its analytics event, which shows which block of loading failed.
    /// </summary>
    private int loadLocalDataStep = 0;
    protected static int loadingTick;

    /// <summary>
    /// Enforces a single instance: the first object becomes Singleton and any later construction
    /// throws a plain Exception before CalcWH runs.
    /// </summary>
    public Match3Application()
    {
        if (Singleton == null)
        {
            Singleton = this;
        }
        else
        {
            throw new Exception();
        }
        CalcWH();
    }

    /// <summary>
    /// Maps the integer state id to a state object. Only Login and Game are handled; any other
    /// value returns null, so callers that pass other ids get no state.
    /// </summary>
    protected override State DoCreateState(int statEnum)
    {
        switch ((StateEnum)statEnum)
        {
            case StateEnum.Login:
                return new LoginStateDefaultImpl();
            case StateEnum.Game:
                return new GameStateDefaultImpl();
        }
        return null;
    }

    /// <summary>
    /// Logs the message and stack trace as an error. It is virtual, so subclasses can handle update
    /// exceptions another way.
    /// </summary>
    protected virtual void ExceptionProcessor(Exception e)
    {
        Debug.LogError("[Application Update] " + e.Message + " " + e.StackTrace);
    }

    /// <summary>
    /// base.Init runs first, and then the cameras, loading UI and core singletons are set up. The
    /// coroutine is started only after m_loadingBar is assigned, because Unity runs a coroutine up
    /// to its first yield inside StartCoroutine, and that first step already calls
    /// SetLoadingProgress.
    /// </summary>
    public override void Init()
    {
        base.Init();
        GlobalVars.cameraGame = GameObject.Find("NGUIRootGameArea/Camera");
        GlobalVars.cameraUI = GameObject.Find("NGUIRootUI/CameraUI");

        GameObject loadingRoot = GameObject.Find("LoadingPanel");
        // Scales the loading panel uniformly against a 1136-unit reference height. For example, a
        // Height of 1920 gives s = 1920 / 1136 ≈ 1.69.
        float s = Height / 1136f;
        loadingRoot.transform.localScale = new Vector3(s, s, 1f);

        Application.runInBackground = true;
        // These constructors are called only for their side effects. Their instances are reached
        // later through static accessors such as UIWindowManager.Singleton.
        new UIWindowManager();
        new TextTable();
        new UIDrawer();

        m_loadingHead = GameObject.Find("LoadingHead");
        m_loadingBar = GameObject.Find("LoadingBar").GetComponent<UISprite>();

        GameEnviroment.Instance.ChannelName = GameEnviroment.Instance.GetChannelName();
        Debug.Log("ChannelName = " + GameEnviroment.Instance.ChannelName);

        Debug.Log("Sys Mem = " + SystemInfo.systemMemorySize);
        m_startAppTime = Time.realtimeSinceStartup;
        // The listed keys are registered with DB before LoadingRes reads or writes them, including
        // Coins and PetPoint, which LoadLocalData loads later.
        DB.InitEncryptionField("Coins", "StageAvailableCount", "FinishedStageCount", "PetPoint", "CurMission",
                                "CurMissionProgress");
        StartCoroutine(LoadingRes("a", "b"));

        // A second UI root for clipping is spawned, and its three height settings are copied from
        // the game-area root so both roots scale content the same way.
        ClipRoot = Instantiate(Resources.Load("StartObjects/NGUIClip")) as GameObject;
        GameObject originRoot = GameObject.Find("NGUIRootGameArea");
        UIRoot originRootInfo = originRoot.GetComponent<UIRoot>();
        UIRoot ClipRootInfo = ClipRoot.GetComponent<UIRoot>();
        ClipRootInfo.manualHeight = originRootInfo.manualHeight;
        ClipRootInfo.maximumHeight = originRootInfo.maximumHeight;
        ClipRootInfo.minimumHeight = originRootInfo.minimumHeight;

        // The audio controller is instantiated here because CheckFirstRun later reaches it through
        // SingletonMonoBehaviour<AudioController>.Instance.
        Instantiate(Resources.Load("StartObjects/AudioController"));
    }

    public virtual void OnInit()
    {
    }

    /// <summary>
    /// Creates the full-screen color mask and the HUD under the UI center anchor, at local origin
    /// and unit scale. The mask's sprite is handed to CameraEffectManager.Singleton, which
    /// LoadingRes creates, so this must run after that point.
    /// </summary>
    public virtual void EnterLoading()
    {
        GameObject centerAnchor = GameObject.Find("NGUIRootUI/CenterAnchor");

        GameObject temp = Resources.Load("StartObjects/ColorMaskSprite") as GameObject;
        GameObject maskObj = (GameObject)GameObject.Instantiate(temp);
        maskObj.transform.parent = centerAnchor.transform;
        maskObj.transform.localPosition = new Vector3(0, 0, 0);
        maskObj.transform.localScale = new Vector3(1, 1, 1);
        maskObj.name = "ColorMaskSprite";
        CameraEffectManager.Singleton.SetColorMask(maskObj.GetComponent<UISprite>());

        temp = Resources.Load("UIPerfab/UIHud") as GameObject;
        GameObject hudObj = GameObject.Instantiate(temp) as GameObject;
        hudObj.transform.parent = centerAnchor.transform;
        hudObj.transform.localPosition = new Vector3(0, 0, 0);
        hudObj.transform.localScale = new Vector3(1, 1, 1);
        hudObj.name = "UIHud";
        new CookyHudManager();
    }

    /// <summary>
    /// Updates the managers once per fixed tick, but only after loading has finished. Managers
    /// created only when FastEnter is off (CloudStore, ArchivementManager, RankManager, the social
    /// login) are null-checked. GameUserItemManager and InGameNoticeManager are created on every
    /// loading path and are called directly.
    /// </summary>
    protected override void DoFixedUpdate()
    {
        base.DoFixedUpdate();

        if (!m_bLoadingFinished)
            return;

        GameUserItemManager.Instance.Update();
        if (CloudStore.Instance != null)
            CloudStore.Instance.Update();
        if (ArchivementManager.Instance != null)
            ArchivementManager.Instance.Update();

        InGameNoticeManager.Instance.Update();

        if (RankManager.Singleton != null)
            RankManager.Singleton.Update();

        WindowHelper.Update();

        if (SocialLoginManager.Instance != null)
            SocialLoginManager.Instance.Update();

        if (HudManager.Instance != null)
            HudManager.Instance.Update();
    }

    /// <summary>
    /// Does nothing unless start-up reached GlobalVars.InitFinished. Otherwise it records how the
    /// player left with no hearts, schedules push notifications and saves the statistics, so the
    /// counters changed here are persisted by the Save call below.
    /// </summary>
    public override void OnApplicationQuit()
    {
        base.OnApplicationQuit();

        if (!GlobalVars.InitFinished)
            return;

        // Counts which resource the player left unused when quitting with zero hearts. Owning any
        // heart item counts as an unused item. Otherwise, having more coins than the price of one
        // heart counts as unused gold. For example, with 0 heart items, 120 coins and a price of
        // 100, DontUseGoldWhenNoHeart increases by 1.
        if (HeartManager.HeartCount == 0)
        {
            LocalUser.Current.ChangePayScore(PayScores.NoHeartQuit);
            if (GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart) > 0 ||
                GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) > 0)
            {
                LocalUser.Current.GameStatistics.DontUseHeartItemWhenNoHeart++;
            }
            else if (LocalUser.Current.Coins > GameUserItemManager.Instance.GetItem(PurchasedItem.Item_AddOneHeart).ItemData.Price)
            {
                LocalUser.Current.GameStatistics.DontUseGoldWhenNoHeart++;
            }
        }

        if (GlobalVars.UsePush == 1 && NotificationManager.Singleton != null)
            NotificationManager.Singleton.PushNotification();

        if (LocalUser.Current != null && LocalUser.Current.GameStatistics != null)
            LocalUser.Current.GameStatistics.Save();

        if (GlobalVars.Ads is LandeTroAdapter)
            MBSingleton<TelviDor>.Instance.onDestory();
    }

    /// <summary>
    /// Ignored until InitFinished. On pause, the ad SDK is paused, statistics are saved, and then
    /// audio and social login are paused. On resume, the same subsystems restart in reverse order,
    /// with the social login first and the ads last.
    /// </summary>
    public override void OnApplicationPause(bool bPause)
    {
        base.OnApplicationPause(bPause);

        if (!GlobalVars.InitFinished)
            return;

        Debug.Log("App Paused = " + bPause);

        if (bPause)
        {
            if (GlobalVars.Ads is LandeTroAdapter)
                MBSingleton<TelviDor>.Instance.onPause();

            LocalUser.Current.GameStatistics.Save();

            AudioController.PauseAll(1f);
            if (SocialLoginManager.Instance != null)
                SocialLoginManager.Instance.OnPause();
        }
        else
        {
            if (SocialLoginManager.Instance != null)
                SocialLoginManager.Instance.OnResume();
            AudioController.UnpauseAll(1f);

            if (GlobalVars.Ads is LandeTroAdapter)
                MBSingleton<TelviDor>.Instance.onResume();
        }
    }

    /// <summary>
    /// Reports one use of an item to analytics. The name is prefixed by game mode; for example,
    /// "Bomb" in Challenge mode is sent as "Challenge_Bomb". The literal "None" is rejected with an
    /// error log.
    /// </summary>
    public void SubmitUseItemData(string itemName)
    {
        if(itemName == "None")
        {
            Debug.LogError("Item None");
            return;
        }

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            TDGAItem.OnUse("Challenge_" + itemName, 1);
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            TDGAItem.OnUse("Riddle_" + itemName, 1);
        }
        else
        {
            TDGAItem.OnUse(itemName, 1);
        }

        if (GameEnviroment.Instance.EnableGA)
        {
            // A first-use event is sent only while the stored counter is still 0, tagged with the
            // current stage. For example, stage 12 gives "FirstUseItem:12Stage". The counter is
            // increased after that check, so later uses never send the event again.
            string eventId = string.Format("{0}Stage", GlobalVars.CurStageNum);
            int usedItemCountBefore = DB.GetInt("UsedItemCount", 0);
            if (usedItemCountBefore == 0)
            {
                GA_Wrapper.AddDesignEvent("FirstUseItem:"+eventId, GetPlayTime());
            }
            DB.SetInt("UsedItemCount", usedItemCountBefore + 1);
        }
    }

    /// <summary>
    /// Restores the saved player state into LocalUser.Current and GlobalVars. Defaults are written
    /// first for keys that are absent, so existing values are kept. It needs CapsConfig and
    /// LocalUser.Current to exist, and LoadingRes creates CapsConfig before calling it. Any
    /// exception escapes to LoadingRes, which logs loadLocalDataStep.
    /// </summary>
    public virtual void LoadLocalData()
    {
        // A failure to build ServerFlag is only logged, so loading continues without it.
        try
        {
            new ServerFlag();
        }
        catch(Exception ex)
        {
            Debug.LogError("1:" + ex.ToString());
        }
        if(LocalUser.Current == null)
        {
            Debug.LogError("2:LocalUser.Current is null");
        }
        
        // Moves a stored token shorter than 60 characters out of "kiitoken" into "savedtoken" and
        // clears the live token. This happens only for the LandeTro server type, so the next login
        // starts without that token.
        if (DB.HasKey("kiitoken") && CloudInitializing.Instance != null && DB.GetString("kiitoken").Length < 60 && CloudInitializing.Instance.ServerType == CloudServerType.LandeTro)
        {
            DB.SetString("savedtoken", DB.GetString("kiitoken"));
            DB.DeleteKey("kiitoken");
            CloudInitializing.Instance.Token = null;
        }
        
        loadLocalDataStep = 1;
        if (!DB.HasKey("HasBuyStartPack"))
        {
            DB.SetInt("HasBuyStartPack", 0);
        }

        if (!DB.HasKey("HasBuySalePackage"))
        {
            DB.SetInt("HasBuySalePackage", 0);
        }

        if (!DB.HasKey("LastShowSalePackageDay"))
        {
            DB.SetInt("LastShowSalePackageDay", 0);
        }

        if (!DB.HasKey("LastConfigDownloadDay"))
        {
            DB.SetInt("LastConfigDownloadDay", 0);
        }

        if (!DB.HasKey("UsePush"))
        {
            DB.SetInt("UsePush", 1);
        }

        if (!DB.HasKey("HasGiveFacebookGold"))
        {
            DB.SetInt("HasGiveFacebookGold", 0);
        }

        if (!DB.HasKey("StageAvailableCount"))
        {
            // On a fresh install, the default is taken from the in-memory user, and it is read
            // back from DB a few lines below.
            DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
        }

        if (!DB.HasKey("HasPay5MoreStepWithMoney"))
        {
            DB.SetInt("HasPay5MoreStepWithMoney", 0);
        }

        if (!DB.HasKey("ChallengeDay"))
        {
            DB.SetInt("ChallengeDay", 0);
        }

        if (!DB.HasKey("Reputation"))
        {
            DB.SetInt("Reputation", 0);
        }
        if (!DB.HasKey("PetPoint"))
        {
            DB.SetInt("PetPoint", 0);
        }
        if (!DB.HasKey("Sentiment"))
        {
            DB.SetInt("Sentiment", 0);
        }
        if (!DB.HasKey("DisplayName"))
        {
            DB.SetString("DisplayName", "User");
        }
        if(!DB.HasKey("LocalHead"))
        {
            DB.SetInt("LocalHead", 1);
        }
        if(!DB.HasKey("ChallengeTakePetCount"))
        {
            DB.SetInt("ChallengeTakePetCount", 1);
        }
        if (!DB.HasKey("NeedSaveUserInfo"))
        {
            DB.SetInt("NeedSaveUserInfo", 0);
        }
        if(!DB.HasKey("GameStatistics"))
        {
            DB.SetString("GameStatistics", "");
        }
        if(!DB.HasKey("SentimentChance"))
        {
            DB.SetInt("SentimentChance", 3);
        }
        if(!DB.HasKey("RollbackVersion"))
        {
            // Defaults the rollback marker to the current client version; LoadingRes overwrites it
            // when the version changes.
            DB.SetInt("RollbackVersion", GameEnviroment.Instance.clientVersionNumber);
        }
        if(!DB.HasKey("GuideRewardLevel"))
        {
            DB.SetInt("GuideRewardLevel", 0);
        }
        
        //Local Id Record
        int localTotalStageCount = DB.GetInt("LocalTotalStageCount", 160);

        loadLocalDataStep = 2;

        LocalUser.Current.StageAvailableCount = DB.GetInt("StageAvailableCount");
        LocalUser.Current.FinishedStageCount = DB.GetInt("FinishedStageCount");
        GlobalVars.TotalFailedCount = DB.GetInt("TotalFailedCount");

        loadLocalDataStep = 3;
        // Clamps the unlocked stage into the range 1 to TotalStageCount. For example, a stored 0
        // becomes 1, and 200 with 160 total stages becomes 160.
        if (LocalUser.Current.StageAvailableCount == 0)
            LocalUser.Current.StageAvailableCount = 1;
        if (LocalUser.Current.StageAvailableCount > CapsConfig.TotalStageCount)
            LocalUser.Current.StageAvailableCount = CapsConfig.TotalStageCount;

        loadLocalDataStep = 4;
        GlobalVars.LocalTotalStageCount = localTotalStageCount;
        // Flags a content update when the player had finished every stage that existed last run
        // and the current config has more. For example, 160 finished, a stored total of 160 and a
        // config total of 200 set VersionUp.
        if (LocalUser.Current.FinishedStageCount == localTotalStageCount &&
            CapsConfig.TotalStageCount > localTotalStageCount)
            GlobalVars.VersionUp = true;
        // The player starts on their highest unlocked stage.
        LocalUser.Current.CurStageNum = LocalUser.Current.StageAvailableCount;

        PaymentManager.PurchaseInTotal = DB.GetFloat("PurchaseInTotal");
        LocalUser.Current.StageStars = DB.GetIntArray("StageStars", 0, CapsConfig.TotalStageCount);
        LocalUser.Current.RiddleStars = DB.GetIntArray("RiddleStars", 0, RiddleManager.MAX_LEVEL * 3);
        LocalUser.Current.RiddleScores = DB.GetIntArray("RiddleScores", 0, RiddleManager.MAX_LEVEL * 3);

        loadLocalDataStep = 5;
        LocalUser.Current.SumStars();
        LocalUser.Current.StageScores = DB.GetIntArray("StageScores", 0, CapsConfig.TotalStageCount);
        LocalUser.Current.HasBuyGiftBags = DB.GetIntArray("HasBuyGiftBags", 0, 100);

        loadLocalDataStep = 6;
        LocalUser.Current.NeedMoveHeadToNextStage = DB.GetInt("NeedMoveHeadToNextStage");
        LocalUser.Current.CurMissionProgress = DB.GetInt("CurMissionProgress");
        LocalUser.Current.StageFTUEFinished = DB.GetInt("StageFTUEFinished");
        LocalUser.Current.Reputation = DB.GetInt("Reputation");
        LocalUser.Current.Sentiment = DB.GetInt("Sentiment");
        LocalUser.Current.PetPoint = DB.GetInt("PetPoint");
        LocalUser.Current.DisplayName = DB.GetString("DisplayName");
        LocalUser.Current.LocalHead = DB.GetString("LocalHead", "1");
        LocalUser.Current.LastWatchChallengeVideoTick = DB.GetLong("LastWatchChallengeVideoTickL", 0);
        LocalUser.Current.LastWatchGiftTick = DB.GetLong("LastWatchGiftTickL", 0);
        LocalUser.Current.LastWatchFreeCoinsVideoTick = DB.GetLong("LastWatchFreeCoinsVideoTickL", 0);
        LocalUser.Current.LastWatchHeartVideoTick = DB.GetLong("LastWatchHeartVideoTickL", 0);
        
        //Handle exception
        try
        {
            // A head value containing "http" is kept as it is. Any other value is treated as a
            // number and capped at 6; for example, "9" becomes "6". A value that fails conversion
            // is only logged and stays as it was.
            if (!LocalUser.Current.LocalHead.Contains("http"))
            {
                LocalUser.Current.LocalHead = Math.Min(6, TypeExtend.ToInt(LocalUser.Current.LocalHead)).ToString();
            }
        }
        catch(Exception ex)
        {
            Debug.LogError("3:" + ex.ToString());
        }
        
        loadLocalDataStep = 7;

        LocalUser.Current.ChallengeTakePetCount = DB.GetInt("ChallengeTakePetCount");
        LocalUser.Current.SentimentChance = DB.GetInt("SentimentChance");

        LocalUser.Current.Coins = DB.GetInt("Coins");
        LocalUser.Current.FreeItems = DB.GetString("FreeItems");
        LocalUser.Current.VipStartDay = DB.GetInt("VipStartDay");
        LocalUser.Current.VipRewardedDay = DB.GetInt("VipRewardedDay");
        LocalUser.Current.VipGetRewardDay = DB.GetInt("VipGetRewardDay");
        LocalUser.Current.DailyGetRewardDay = DB.GetInt("DailyGetRewardDay");
        LocalUser.Current.DailyRewardedDay = DB.GetInt("DailyRewardedDay");

        loadLocalDataStep = 8;

        // HardScore and PayScore both default to 15 when no value is stored.
        LocalUser.Current.HardScore = DB.GetFloat("HardScore", 15);
        // The IAP test counters are loaded only while that A/B test is enabled; otherwise the user
        // object keeps its own values.
        if (GameEnviroment.Instance.ABTestIncreaseIAP)
        {
            LocalUser.Current.IAPTest_UseCoinsIn1_15 = DB.GetInt("IAPTest_UseCoinsIn1_15", 0);
            LocalUser.Current.IAPTest_UseCoinsIn16_30 = DB.GetInt("IAPTest_UseCoinsIn16_30", 0);
            LocalUser.Current.IAPTest_UseCoinsIn31_40 = DB.GetInt("IAPTest_UseCoinsIn31_40", 0);
            LocalUser.Current.IAPTest_FailedCount1_15 = DB.GetInt("IAPTest_FailedCount1_15", 0);
            LocalUser.Current.IAPTest_FailedCount16_30 = DB.GetInt("IAPTest_FailedCount16_30", 0);
            LocalUser.Current.IAPTest_StepChange = DB.GetInt("IAPTest_StepChange", 0);
            LocalUser.Current.IAPTest_HideAd = DB.GetInt("IAPTest_HideAd", 0) == 1 ? true : false;
        }
        LocalUser.Current.TotalStep = DB.GetInt("TotalStep", 0);
        LocalUser.Current.HardScoresCountArray = DB.GetIntArray("HardScoresCountArray", 0, 25);
        LocalUser.Current.PayScore = DB.GetFloat("PayScore", 15);
        LocalUser.Current.PayScoresCountArray = DB.GetIntArray("PayScoresCountArray", 0, 25);
        LocalUser.Current.HasPassedChallenge = DB.GetIntArray("HasPassedChallenge", 0, 5);

        loadLocalDataStep = 9;
        // Challenge mode stays closed if the build disables it. Otherwise it opens once the
        // unlocked stage reaches the configured threshold, and the flag is saved so it stays open.
        // For example, a threshold of 30 and stage 30 open it.
        if (!GameEnviroment.Instance.UseChallenge)
        {
            ChallengeManager.HasOpenChallenge = 0;
        }
        else
        {
            ChallengeManager.HasOpenChallenge = DB.GetInt("HasOpenChallenge");
            if (ChallengeManager.HasOpenChallenge == 0 && LocalUser.Current.StageAvailableCount >= CapsConfig.Instance.OpenChallengeStageNum)
            {
                ChallengeManager.HasOpenChallenge = 1;
                DB.SetInt("HasOpenChallenge", 1);
            }
        }

        loadLocalDataStep = 10;
        GameEnviroment.Instance.UseShaderEffects = DB.GetInt("MoreEffect") > 0 ? true : false;

        ChallengeManager.CanGetChallengeRewardLevelToday = DB.GetIntArray("CanGetChallengeRewardLevelToday", 0, 5);

        GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;

        loadLocalDataStep = 11;
        // If no finished count was ever saved, it is rebuilt as the index of the last stage with a
        // positive score plus one. For example, scores [300, 0, 250, 0, ...] give index 2 and so
        // 3, and all zeros give 0. A user-info save is also queued.
        if (!DB.HasKey("FinishedStageCount"))
        {
            LocalUser.Current.FinishedStageCount = Array.FindLastIndex(LocalUser.Current.StageScores, score => { return score > 0; }) + 1;
            DB.SetInt("FinishedStageCount", LocalUser.Current.FinishedStageCount);
            GlobalVars.NeedSaveUserInfo++;
            DB.SetInt("NeedSaveUserInfo", GlobalVars.NeedSaveUserInfo);
        }

        loadLocalDataStep = 12;
        GlobalVars.NeedPlayArearTip = DB.GetInt("NeedPlayArearTip");
        GlobalVars.UsePush = DB.GetInt("UsePush");
        
        // This re-reads the value written just above, so the queued save survives the reload.
        GlobalVars.NeedSaveUserInfo = DB.GetInt("NeedSaveUserInfo");
        GlobalVars.HasComment = DB.GetInt("HasComment");
        GlobalVars.ABTest = DB.GetInt("ABTest");
        LocalUser.Current.LastLoginDay = DB.GetInt("LastLoginDay", 0);
        LocalUser.Current.LastLoginToServerDay = DB.GetInt("LastLoginToServerDay", 0);
        LocalUser.Current.LastOpenChallengeUIDay = DB.GetInt("LastOpenChallengeUIDay", -1);
        LocalUser.Current.LastClickChallengeStartDay = DB.GetInt("LastClickChallengeStartDay", -1);
        GlobalVars.JoinChallengeDays = DB.GetInt("JoinChallengeDays");
        GlobalVars.JoinChallengeTimes = DB.GetInt("JoinChallengeTimes");

        DB.SetInt("LocalTotalStageCount", CapsConfig.TotalStageCount);

        GlobalVars.RefreshADInterval();
        // The heart cap defaults to 5 and is saved on first run. ReadHeart runs only after the cap
        // is known.
        if (DB.HasKey("MaxHeartCount"))
        {
            HeartManager.MaxHeartCount = DB.GetInt("MaxHeartCount");
        }
        else
        {
            HeartManager.MaxHeartCount = 5;
            DB.SetInt("MaxHeartCount", 5);
        }
        HeartManager.ReadHeart();
    }

    /// <summary>
    /// Hook for subclasses, called by LoadingRes with step ids in the order 1, 2, 4, 3, 5, 6.
    /// </summary>
    public virtual void OnLoadingSteps(int step)
    {
    }

    /// <summary>
    /// Start-up coroutine. It moves the bar from 0 to 100 and yields one frame after most steps so
    /// the bar can redraw. When FastEnter is on, it skips payment, cloud, login, social and several
    /// feature managers. Both parameters go unused.
    /// </summary>
    IEnumerator LoadingRes(string id, string url)
    {
        SetLoadingProgress(0);
        yield return 0;

        // The saved statistics string is read on this thread and handed to RunAsync for parsing.
        // The wait loop near the end holds loading until GameStatistics becomes non-null.
        var statistics = DB.GetString("GameStatistics");

        RunAsync(() =>
        {
             LocalUser.Current.InitStatisticsData(statistics);
        }, ()=>{});
        

        HTTPUpdateDelegator.CheckInstance();

        HTTPManager.KeepAliveDefaultValue = true;

        SetLoadingProgress(1);
        yield return 0;

        InitAnalytics();
        SetLoadingProgress(5);
        yield return 0;
        
        // Unity reports systemMemorySize in megabytes. Below 600 the device is marked low-memory,
        // the event is reported, and the effect level below is set to 0, which later disables
        // shader effects on first run.
        if(SystemInfo.systemMemorySize < 600)
        {
            GlobalVars.LowMemMode = true;
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Mem Not Enough");
            }
            TDGAMission.OnBegin("内存不足");
            TDGAMission.OnCompleted("内存不足");
        }

        Debug.Log("SystemInfo.systemMemorySize = " + SystemInfo.systemMemorySize);
        if(SystemInfo.systemMemorySize < 600)
        {
            GameEnviroment.Instance.EffectLevel = 0;
            Debug.Log("GameEnviroment.Instance.EffectLevel = 0");
        }
        else
        {
            GameEnviroment.Instance.EffectLevel = 1;
            Debug.Log("GameEnviroment.Instance.EffectLevel = 1");
        }

        if (!GameEnviroment.Instance.FastEnter)
        {
            Initor.InitPayment();
            PaymentManager.GetInstance().Init();
        }
        SetLoadingProgress(7);
        yield return 0;

        TDGAMission.OnBegin("Init_1");
        TDGAMission.OnCompleted("Init_1");
        
        // load user info
        SetLoadingProgress(15);
        yield return 0;

        if (!GameEnviroment.Instance.FastEnter)
        {
            new CloudStore();
            new CloudLoginManager();
            new CloudSyncManager();
            SetLoadingProgress(20);
            yield return 0;
        }

        TDGAMission.OnBegin("Init_2");
        TDGAMission.OnCompleted("Init_2");
        
        Debug.Log("Cur client version = " + GameEnviroment.Instance.clientVersionNumber + " Last client version = " + DB.GetInt("LastClientVersion"));
        // Runs when the client version changed since the last launch. The previous version becomes
        // LastClientVersion and RollbackVersion, and downloaded config and resources are
        // discarded. For example, stored 105 and current 106 give Last 105 and Rollback 105. On a
        // fresh install, stored 0 gives Last 106 and Rollback 0.
        if(GameEnviroment.Instance.clientVersionNumber != DB.GetInt("ClientVersion"))
        {
            GlobalVars.LastClientVersionNumber = DB.GetInt("ClientVersion");
            if(GlobalVars.LastClientVersionNumber == 0)
            {
                GlobalVars.LastClientVersionNumber = GameEnviroment.Instance.clientVersionNumber;
            }
            DB.SetInt("LastClientVersion", GlobalVars.LastClientVersionNumber);
            DB.SetInt("RollbackVersion", DB.GetInt("ClientVersion"));
            DB.SetInt("ClientVersion", GameEnviroment.Instance.clientVersionNumber);
            DB.DeleteKey("DownloadedConfigVersion");
            DB.DeleteKey("DownloadedConfigContent");
            DB.DeleteKey("DownloadedNetResource");
        }
        else
        {
            GlobalVars.LastClientVersionNumber = DB.GetInt("LastClientVersion");
        }
        
        if (!GameEnviroment.Instance.FastEnter)
        {
            CloudLoginManager.Instance.LoadDownloadConfig();
        }
        // CapsConfig must exist before LoadLocalData, which reads
        // CapsConfig.Instance.OpenChallengeStageNum.
        new CapsConfig();
        CapsConfig.Instance.LoadGiftBag();
        
        CapsConfig.Instance.LoadItems();
        
        SetLoadingProgress(26);
        yield return 0;

        // A crash in LoadLocalData does not stop start-up. The analytics event carries
        // loadLocalDataStep, so "Init crash at LoadLocalData 5" means the failure happened after
        // step 5 was set.
        try
        {
            LoadLocalData();
        }
        catch (Exception e)
        {
            GA_Wrapper.AddDesignEvent("Init crash at LoadLocalData "+loadLocalDataStep);
            Debug.LogError(e.ToString());
        }

        {
            OnLoadingSteps(1);
        }

        // Handles a launch from a push notification. The day gap uses the last login day before
        // RefreshLoginCount updates it below, and it wraps across year end. For example, today's
        // day 5 and last day 360 give (5 - 360 + 365) % 365 = 10, which formats as "Day010".
        NotificationManager.NotificationType pushType = NotificationManager.Singleton.GetPushType();
        if (pushType != NotificationManager.NotificationType.None)
        {
            Debug.Log("notice success!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            if (GameEnviroment.Instance.EnableGA)
            {
                // The push type is concatenated into the format string before formatting, so type
                // 2 yields "PushBackClick:Day010_2".
                string pushId = string.Format("PushBackClick:Day{0:D3}_" + (int)pushType, (GlobalVars.ServerTime.DayOfYear - LocalUser.Current.LastLoginDay + 365) % 365);
                GA_Wrapper.AddDesignEvent(pushId);
                pushId = string.Format("PushBackClick:Day{0:D3}", (GlobalVars.ServerTime.DayOfYear - LocalUser.Current.LastLoginDay + 365) % 365);
                GA_Wrapper.AddDesignEvent(pushId);
            }
            NotificationManager.Singleton.RemovePushBackFlag();
        }

        // Must run after the effect level is chosen above, because the first-run shader decision
        // depends on EffectLevel being 1.
        CheckFirstRun();
        m_playTime = DB.GetFloat("PlayTime");

        if (!GameEnviroment.Instance.FastEnter)
        {
            RefreshLoginCount();
            SocialLoginManager.Init();
            CloudSyncManager.Instance.InitCustomerSyncMethod();
        }

        SetLoadingProgress(30);
        yield return 0;

        // Login is attempted only when FastEnter is off, after the cloud managers and the device
        // id setup are available.
        if (!GameEnviroment.Instance.FastEnter)
        {
            TryToLogin();

            SetLoadingProgress(40);
            yield return 0;
        }

        {
            OnLoadingSteps(2);
        }

        TDGAMission.OnBegin("Init_4");
        TDGAMission.OnCompleted("Init_4");

        GlobalVars.InvokeStarterStep(StarterStep.GameInited);
        
        // The adapter must be non-null after this call, because the next lines set HasBuyRemoveAds
        // on it.
        InitAdsAdapter();
        
        Debug.Log("------------------" + GlobalVars.Ads + "-------------------");

        // Ads are removed if the purchase flag is stored, or if total purchases exceed the build's
        // threshold. For example, a threshold of 10 and 12 spent remove them.
        if(DB.GetInt("AdsRemoved") == 1 || PaymentManager.PurchaseInTotal > GameEnviroment.Instance.PurchaseRemoveAds)
        {
            GlobalVars.Ads.HasBuyRemoveAds = true;
        }
        else
        {
            GlobalVars.Ads.HasBuyRemoveAds = false;
        }

        SetLoadingProgress(48);
        yield return 0;

        {
            OnLoadingSteps(4);
        }

        TDGAMission.OnBegin("Init_5");
        TDGAMission.OnCompleted("Init_5");
        
        if (!GameEnviroment.Instance.FastEnter)
        {
            new RiddleManager();

            new ActivityManager();

            new LevelCommentManager();
            
            new ArchivementManager();

            new TreeManager();

            new TimeStageManager();

            SetLoadingProgress(60);
            yield return 0;
        }

        new InGameNoticeManager();

        new CameraEffectManager();

        new FilterWord();
        
        TDGAMission.OnBegin("Init_6");
        TDGAMission.OnCompleted("Init_6");
        
        new GameUserItemManager();

        SetLoadingProgress(64);
        yield return 0;

        TDGAMission.OnBegin("Init_7");
        TDGAMission.OnCompleted("Init_7");
        
        if (!GameEnviroment.Instance.FastEnter)
        {
            new PetManager();
            Initor.InitPetScoreColor();

            new RankManager();
            SetLoadingProgress(72);
            yield return 0;
        }

        new MissionManager();

        {
            OnLoadingSteps(3);
        }

        SetLoadingProgress(80);
        yield return 0;

        TDGAMission.OnBegin("Init_8");
        TDGAMission.OnCompleted("Init_8");
        
        NotificationManager.Singleton.RemoveAllLocalNotifications();

        SetLoadingProgress(82);
        yield return 0;

        // Creates each shader effect once at an off-screen position of 10000, 10000, which only
        // happens when shader effects are on.
        if (GameEnviroment.Instance.UseShaderEffects)
        {
            Debug.Log("Cache shader effects...");
            CameraEffectManager.Singleton.AddShpereEffect(10000, 10000);
            CameraEffectManager.Singleton.AddShockWavesEffect(10000, 10000);
        }

        {
            OnLoadingSteps(5);
        }

        TDGAMission.OnBegin("Init_9");
        TDGAMission.OnCompleted("Init_9");

        SetLoadingProgress(84);
        yield return 0;

        CapsConfig.Instance.LoadBlockerTips();
        //Load Blocker DB!
        CapsConfig.Instance.LoadBlockerDatas();

        SetLoadingProgress(90);
        yield return 0;

        int progress = 90;
        float lastCheckProgressTime = Time.realtimeSinceStartup;
        // Waits, one frame at a time, until the subclass reports ready, the statistics have been
        // parsed, and, when FastEnter is off, CloudStore, ArchivementManager and FilterWord have
        // finished initializing. An FTUE reload is handled while waiting.
        while (!CheckLoadingFinished() || LocalUser.Current.GameStatistics == null || (!GameEnviroment.Instance.FastEnter && (!CloudStore.isInitFinished || !ArchivementManager.isInitFinished || !FilterWord.isInitFinished)))
        {
            if (FtueManager.Instance != null && FtueManager.IsNeedReload())
            {
                FtueManager.Instance.InitFtue();
            }
            if (LocalUser.Current.GameStatistics == null)
            {
                Debug.Log("LocalUser.Current.GameStatistics == null");
            }
            Debug.Log("************** wait async loading ServerManager.isInitFinished = " + CloudStore.isInitFinished.ToString() + " ArchivementManager.isInitFinished = " + ArchivementManager.isInitFinished.ToString() + " FilterWord.isInitFinished = " + FilterWord.isInitFinished.ToString());

            if (Time.realtimeSinceStartup - lastCheckProgressTime > 0.05f)
            {
                if (progress < 96)
                {
                    progress += 2;
                }
                lastCheckProgressTime = Time.realtimeSinceStartup;
            }

            yield return new WaitForEndOfFrame();
        }

        {
            OnLoadingSteps(6);
        }

        TDGAMission.OnBegin("Init_10");
        TDGAMission.OnCompleted("Init_10");
        // These calls need the managers created only when FastEnter is off, and the statistics
        // that the wait loop guaranteed.
        if (!GameEnviroment.Instance.FastEnter)
        {
            LocalUser.Current.GameStatistics.Init();
            ArchivementManager.Instance.RefreshArchivement();
        }
        SubmitUserDescribe();
        
        SetLoadingProgress(98);

        yield return 0;

        // Switches to the login state before progress reaches 100.
        ChangeState((int)StateEnum.Login);

        SetLoadingProgress(100);
        yield return 0;

        GlobalVars.CurAppFlow = TAppFlow.LoginScreen;
		// Skips the login window and enters the game directly for a player still on stage 1, for
		// the low effect level, or when the login UI is disabled. InitFinished is set only on this
		// direct path, before EnterGame.
		if (LocalUser.Current.StageAvailableCount == 1 || GameEnviroment.Instance.EffectLevel == 0 || !GameEnviroment.Instance.useLoginUI)
        {
            GlobalVars.InitFinished = true;
            UILogin.EnterGame();
        }
        else
        {
            UILogin uiLogin = UIWindowManager.Singleton.GetUIWindow<UILogin>();
            uiLogin.ShowWindow();
            if (GlobalVars.UseMusic)
            {
                AudioController.PlayMusic("MapMusic");
            }
        }

        if (PetManager.Singleton != null)
            PetManager.Singleton.InitStage2();

        LoadServerLocalization();
        // Set last, so DoFixedUpdate starts updating managers only after every step above has run.
        m_bLoadingFinished = true;
    }

    /// <summary>
    /// Default has no extra condition. Subclasses can return false to keep LoadingRes in its wait
    /// loop.
    /// </summary>
    public virtual bool CheckLoadingFinished()
    {
        return true;
    }

    public void LoadLevel(string levelName)
    {
        StartCoroutine(LoadLevelEnumerator(levelName));
    }

    /// <summary>
    /// Waits for the asynchronous scene load to complete and then notifies the current state.
    /// mCurGameState must already be set, for example by ChangeState.
    /// </summary>
    public IEnumerator LoadLevelEnumerator(string levelName)
    {
        AsyncOperation async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(levelName);
        yield return async;
        Debug.Log("Loading complete");

        mCurGameState.OnLoadLevel();
    }

    /// <summary>
    /// Offline builds use the offline login. Otherwise a login is tried only when the network is
    /// reachable, after counting the attempt, showing the connection state and setting the device
    /// id. A social login follows only if one was made before. Exceptions are logged as warnings
    /// and do not stop loading.
    /// </summary>
    protected void TryToLogin()
    {
        try
        {
            if (GameEnviroment.Instance.OffLineMode)
            {
                CloudLoginManager.Instance.OffLineMode();
            }
            else
            {
                if (Application.internetReachability != NetworkReachability.NotReachable)
                {
                    GlobalVars.LoginTryCount += 1;
                    GlobalVars.LoginStartTime = Timer.GetSysTimeSinceStartUp();
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddDesignEvent("LoginTrack:TryTo Login");
                    }

                    if (UIWindowManager.Singleton != null)
                    {
                        UIWindowManager.Singleton.GetUIWindow<UICloudConnect>().ShowWifiState();
                    }

                    CloudLoginManager.SetupDeviceId();
                    CloudLoginManager.Instance.AutoLogin();

                    if (SocialLoginManager.Instance.HasLogined())
                    {
                        SocialLoginManager.Instance.Login();
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Can't connect to Kii Cloud" + e.Message + "  " + e.StackTrace);
        }
    }

    /// <summary>
    /// A missing "PlayTime" key marks the first run. On the first run, the start date is stored,
    /// shader effects are chosen from the shader level and EffectLevel, and the choice is saved. On
    /// later runs, PlayDays is derived from the start date. Audio and comment settings are then
    /// loaded on every run.
    /// </summary>
    protected void CheckFirstRun()
    {
        try
        {
            if (!DB.HasKey("PlayTime"))
            {
                DB.SetString("StartDate", Convert.ToString(DateTime.Now));

                Debug.Log("Shader Level = " + SystemInfo.graphicsShaderLevel);
                int level = SystemInfo.graphicsShaderLevel;
                // Effects are enabled only with shader level 30 or higher and EffectLevel 1. For
                // example, level 35 on a device with under 600 MB gets EffectLevel 0, so effects
                // stay off. This overrides the "MoreEffect" value that LoadLocalData read earlier.
                if (level >= 30 && GameEnviroment.Instance.EffectLevel == 1)
                {
                    Debug.Log("Open Shader Effects");

                    GameEnviroment.Instance.UseShaderEffects = true;
                    DB.SetInt("MoreEffect", 1);
                }
                else
                {
                    Debug.Log("Close Shader Effects");

                    GameEnviroment.Instance.UseShaderEffects = false;
                    DB.SetInt("MoreEffect", 0);
                }

                DB.SetFloat("PlayTime", 0);
            }
            else if (DB.HasKey("StartDate"))
            {
                string strTemp = DB.GetString("StartDate");
                DateTime dtStart = Convert.ToDateTime(strTemp);
                // Duration makes the difference positive, and the cast truncates it. For example,
                // 2.9 days since the start date gives PlayDays 2.
                TimeSpan tsCha = DateTime.Now.Subtract(dtStart).Duration();
                GlobalVars.PlayDays = (int)tsCha.TotalDays;
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }

        // On first run, music and sound effects default to on and both keys are written. Later
        // runs treat any stored value other than 1 as off.
        if (!DB.HasKey("Music"))
        {
            DB.SetInt("Music", 1);
            DB.SetInt("SFX", 1);
            GlobalVars.UseMusic = true;
            GlobalVars.UseSFX = true;
        }
        else
        {
            GlobalVars.UseMusic = DB.GetInt("Music") == 1;
            GlobalVars.UseSFX = DB.GetInt("SFX") == 1;
        }

        SingletonMonoBehaviour<AudioController>.Instance.DisableAudio = !GlobalVars.UseSFX;
        SingletonMonoBehaviour<AudioController>.Instance.musicEnabled = GlobalVars.UseMusic;

        // Level comments default to on when the key is absent. Afterwards only a stored 0 turns
        // them off.
        if (!DB.HasKey("UseLevelCommmet"))
        {
            GlobalVars.UseLevelCommmet = true;
        }
        else
        {
            GlobalVars.UseLevelCommmet = !(DB.GetInt("UseLevelCommmet") == 0);
        }
    }

    /// <summary>
    /// Builds the game area once and caches it, so later calls return the same object. It is
    /// parented under anchor 1 of the window manager. A background dust object is also attached to
    /// the game camera, inactive.
    /// </summary>
    public GameObject LoadGameArea()
    {
        Debug.Log("Load game area");
        if (m_gameArea != null)
        {
            return m_gameArea;
        }

        GameObject gameArea = Instantiate(Resources.Load("StartObjects/GameArea")) as GameObject;
        gameArea.transform.parent = UIWindowManager.Singleton.GameAnchorObject[1].transform;
        gameArea.name = "GameArea";
        gameArea.SetActive(true);
        // for avoid bomb bug
        gameArea.transform.localPosition = Vector3.zero;
        gameArea.transform.localScale = Vector3.one;
        m_gameArea = gameArea;

        var dust = Instantiate(Resources.Load("StartObjects/BgDust")) as GameObject;
        if(dust != null)
        {
            dust.transform.parent = GlobalVars.cameraGame.transform;
            dust.name = "BgDust";
            dust.SetActive(false);
            // for avoid bomb bug
            dust.transform.localPosition = Vector3.zero;
            dust.transform.localScale = Vector3.one;
        }
        Debug.Log("Load game area finished");
        return gameArea;
    }

    /// <summary>
    /// Updates the static progress, the bar fill and the head marker. The head's x is the bar's x
    /// plus its scaled width times the fraction. For example, x -200, scale 1, width 400 and
    /// progress 30 give -200 + 120 = -80.
    /// </summary>
    protected void SetLoadingProgress(float progress)
    {
        LoadingProgress = progress;

        m_loadingBar.fillAmount = progress / 100;
        if (m_loadingHead != null){
            float pos = m_loadingBar.transform.localPosition.x;
            pos += m_loadingBar.transform.localScale.x * m_loadingBar.width * progress/100;
            m_loadingHead.LocalPositionX(pos);
        }

        OnProgressed(progress);
    }

    protected virtual void OnProgressed(float progress)
    {
    }

    /// <summary>
    /// Counts launches and same-day logins by day of year. lastLoginDay keeps the previous value,
    /// so the day-change and streak checks below can compare against it after the update.
    /// </summary>
    protected void RefreshLoginCount()
    {
        //Local
        DB.SetInt("OpenGameCount", DB.GetInt("OpenGameCount", 0) + 1);
        int lastLoginDay = LocalUser.Current.LastLoginDay;
        // On the same day, the count increases by one. On a new day, it restarts at 0 and the new
        // day is saved, so the first launch of a day counts as 0.
        if (GlobalVars.TimeNow.DayOfYear == LocalUser.Current.LastLoginDay)
        {
            LocalUser.Current.LoginCountToday = DB.GetInt("LoginCountToday");
            LocalUser.Current.LoginCountToday++;
            DB.SetInt("LoginCountToday", LocalUser.Current.LoginCountToday);
        }
        else
        {
            LocalUser.Current.LastLoginDay = GlobalVars.TimeNow.DayOfYear;
            LocalUser.Current.LoginCountToday = 0;
            DB.SetInt("LoginCountToday", LocalUser.Current.LoginCountToday);
            DB.SetInt("LastLoginDay", LocalUser.Current.LastLoginDay);
        }

        if (lastLoginDay != LocalUser.Current.LastLoginDay)
        {
            DB.DeleteKey("EveryDayFlag");
        }

        // The streak grows only when the previous login day is exactly one before today; for
        // example, 41 then 42 adds one, while 40 then 42 resets it to 0.
        if (LocalUser.Current.CheckEveryDayFlag("ContinuousLogin"))
        {
            if (lastLoginDay + 1 == LocalUser.Current.LastLoginDay)
            {
                LocalUser.Current.ContinuousLoginCount++;
                DB.SetInt("ContinuousLoginCount", LocalUser.Current.ContinuousLoginCount);
            }
            else
            {
                LocalUser.Current.ContinuousLoginCount = 0;
                DB.SetInt("ContinuousLoginCount", LocalUser.Current.ContinuousLoginCount);
            }
        }
    }

    /// <summary>
    /// Sends player-profile analytics once loading is done. It runs only for players with at least
    /// one play day and more than 20 unlocked stages, and PlayDays &gt; 0 also keeps the divisions
    /// below from dividing by zero. A hard-score change for heavy players is applied even when
    /// analytics are off.
    /// </summary>
    public void SubmitUserDescribe()
    {
        if(GlobalVars.PlayDays > 0 && LocalUser.Current.StageAvailableCount > 20)
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                // Reports the share of no-heart moments where coins were used, once there are more
                // than 10 samples. For example, 4 unused out of 12 gives 1 - 0.333 = 0.667, which
                // is formatted as "0.7".
                if (LocalUser.Current.GameStatistics.NoHeartWithCoinsCount >= LocalUser.Current.GameStatistics.DontUseGoldWhenNoHeart && LocalUser.Current.GameStatistics.NoHeartWithCoinsCount > 10 )
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:UseCoinsRateWhenNoHeart:{0:N1}", 1f
                                                           - (float)LocalUser.Current.GameStatistics.DontUseGoldWhenNoHeart /
                                                           (float) LocalUser.Current.GameStatistics.NoHeartWithCoinsCount));
                }
                if (LocalUser.Current.GameStatistics.NoHeartWithItemCount >= LocalUser.Current.GameStatistics.DontUseHeartItemWhenNoHeart && LocalUser.Current.GameStatistics.NoHeartWithItemCount > 10)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:UseItemRateWhenNoHeart:{0:N1}", 1f
                                                           - (float)LocalUser.Current.GameStatistics.DontUseHeartItemWhenNoHeart /
                                                           (float)LocalUser.Current.GameStatistics.NoHeartWithItemCount));
                }

                if (LocalUser.Current.GameStatistics.Failed3TimesWithItemCount >= LocalUser.Current.GameStatistics.UseAddStepItemAfterFail3Times && LocalUser.Current.GameStatistics.Failed3TimesWithItemCount > 10)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:UseItemWhenFailed3:{0:N1}",
                                                           (float)LocalUser.Current.GameStatistics.UseAddStepItemAfterFail3Times /
                                                           (float)LocalUser.Current.GameStatistics.Failed3TimesWithItemCount));
                }

                if (LocalUser.Current.GameStatistics.Failed3TimesWithGoldCount >= LocalUser.Current.GameStatistics.UseGoldAfterFail3Times && LocalUser.Current.GameStatistics.Failed3TimesWithGoldCount > 10)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:UseGoldWhenFailed3:{0:N1}",
                                                           (float)LocalUser.Current.GameStatistics.UseGoldAfterFail3Times /
                                                           (float)LocalUser.Current.GameStatistics.Failed3TimesWithGoldCount));
                }

                // Reports a player who has never used any item, when the usage array exists and
                // sums to 0.
                if (LocalUser.Current.GameStatistics.UsedItems != null && LocalUser.Current.GameStatistics.UsedItems.Sum() == 0)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:NeverUseItem:0");
                }
            }
            // Buckets average play time per day. Each threshold divided by 60 equals the minutes
            // in its label, for example 6000 for 100Mins, and the first threshold exceeded wins.
            // For example, 30000 over 5 days gives exactly 6000, which is not above 6000, so it
            // falls into the 80Mins bucket. Each bucket also flags a challenge player who did not
            // start a challenge yesterday.
            if (GetPlayTime() / GlobalVars.PlayDays > 6000)
            {
                LocalUser.Current.ChangeHardScore(HardScores.HaveyUser);
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:100Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:100Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 4800)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:80Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:80Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 3600)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:60Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:60Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 2400)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:40Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:40Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 1800)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:30Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:30Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 1200)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:20Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:20Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 600)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:10Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:10Mins User");
                        }
                    }
                }
            }
            else
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:Short User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:Short User");
                        }
                    }
                }
            }
        }
    }

    public static string GetStreamingAssetsPath()
    {
        string path = "file://" + Application.streamingAssetsPath;
        path = "jar:file://" + Application.dataPath + "!/assets";
        Debug.Log("**************base_path=" + path);
        return path;
    }

    /// <summary>
    /// Starts the analytics session with the channel name joined to the A/B group number, for
    /// example channel "X" and group 2 give "X2". The anonymous account is keyed by the device id
    /// and placed in the "Group" + A/B game server. Failures are logged and loading continues.
    /// </summary>
    protected void InitAnalytics()
    {
        Debug.Log("Init TD...");
        try
        {
            TalkingDataGA.OnStart(GameEnviroment.Instance.TA_AppId, GameEnviroment.Instance.ChannelName + GlobalVars.ABTest);
            GlobalVars.TDAccount = TDGAAccount.SetAccount(TalkingDataGA.GetDeviceId());
            GlobalVars.TDAccount.SetAccountType(AccountType.ANONYMOUS);
            GlobalVars.TDAccount.SetGameServer("Group" + GlobalVars.ABTest);
        }
        catch (Exception e)
        {
            Debug.LogError("InitAnalytics Ex:" + e.ToString());
        }
    }

    /// <summary>
    /// If the downloaded config holds a string for the current language, it is encoded as UTF-8 and
    /// passed to Localization.Set for that language. Otherwise the current localization stays in
    /// place.
    /// </summary>
    protected void LoadServerLocalization()
    {
        string lanJson;
        if (CloudLoginManager.Instance.GetConfigString(Localization.language, out lanJson))
        {
            var utf8 = new System.Text.UTF8Encoding();

            byte[] bytes = utf8.GetBytes(lanJson);
            Localization.Set(Localization.language, bytes);
        }
    }

    /// <summary>
    /// Default ad adapter. Subclasses may override it, but they must still assign GlobalVars.Ads,
    /// because LoadingRes sets HasBuyRemoveAds on it right after this call.
    /// </summary>
    protected virtual void InitAdsAdapter()
    {
        GlobalVars.Ads = new LandeTroAdapter();
    }
}
