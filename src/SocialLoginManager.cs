/*
 * Runs a social-platform login on top of the cloud account login. Login picks a platform number,
 * then ChangeSDKState moves through LoginingToSDK (adapter authorization) and LoginingToKii
 * (binding the platform id to the cloud user through CloudLoginManager), ending in Success or
 * Failed. FillUserData keeps the platform profile in MyInfo and in DB, under keys prefixed with
 * the adapter's type name, and OnCreate reloads it at startup. Update must be polled: it resumes a
 * deferred LoginingToKii once the cloud login succeeds and fails a logining state after 40
 * seconds. OnPause and OnResume shift that clock.
 */
using System;
using System.Collections;
using UnityEngine;


/// <summary>
/// None shares value 0 with UnLogin, so a check against UnLogin also matches None.
/// </summary>
public enum SocialLoginState
{
    UnLogin,
    LoginingToSDK,
    LoginingToKii,
    Success,
    Failed,
    Logouting,
    BadNetwork,
    None = UnLogin,
}

public class SocialLoginManager
{
    /// <summary>
    /// Set by the constructor; constructing a second instance throws, so Init is the way to create
    /// it lazily.
    /// </summary>
    public static SocialLoginManager Instance { get; set; }
    private SocialLoginAdapter    m_curLoginAdapter = null;
    private SocialLoginState      m_state           = SocialLoginState.UnLogin;
    /// <summary>
    /// Set when LoginingToKii is entered before the cloud login is in progress or has succeeded;
    /// Update polls it and re-enters LoginingToKii once the cloud login reports LoginSuccess.
    /// </summary>
    private bool                  m_needWaittingKii = false;
    private bool                  m_needSyncSocialFriends = true;
    public SDKUser MyInfo { get; private set; }

    /// <summary>
    /// Registers itself as Instance, then loads the adapter and the cached profile; a second
    /// construction throws, and Init avoids that by checking Instance first.
    /// </summary>
    public SocialLoginManager()
    {
        if (Instance == null)
        {
            Instance = this;
            OnCreate();
        }
        else
            throw new System.Exception();
    }

    public static void Init()
    {
        if (Instance == null)
            new SocialLoginManager();
    }

    public string GetSocialLoginID()
    {
        return m_curLoginAdapter.GetSocialLoginID();
    }

    public bool HasCreatedSocialLoginAdapter()
    {
        // EmptyAdapter is the placeholder OnCreate starts with, so only a concrete platform
        // adapter counts as created.
        if(m_curLoginAdapter != null && !(m_curLoginAdapter is EmptyAdapter))
            return true;

        return false;
    }

    #region state

    public SocialLoginState CurrentLoginState
    {
        get
        {
            return m_state;
        }

        // Writes m_state directly, bypassing the guards and entry actions in ChangeSDKState.
        set
        {
            m_state = value;
        }
    }

    /// <summary>
    /// Removes the profile keys FillUserData wrote (prefixed with the adapter's type name), then
    /// revokes the adapter; the values already in MyInfo stay in memory.
    /// </summary>
    public void CancelSDKLogin()
    {
        var adapterName = m_curLoginAdapter.GetType().ToString();
        DB.DeleteKey(adapterName + "_Id");
        DB.DeleteKey(adapterName + "_NickName");
        DB.DeleteKey(adapterName + "_HeadUrl");
        m_curLoginAdapter.CancelAuthorize();
    }

    /// <summary>
    /// Platform number passed to the adapter's Authorize; -1 until Login or SetLoginPlatform sets
    /// it.
    /// </summary>
    private int              m_loginPlatform     = -1;
    public int  AdapterLoginType
    {
        get 
        { 
            // Platform number saved on entering LoginingToKii, keyed by SDK name; -1 when nothing
            // is stored.
            return DB.GetInt(GameEnviroment.Instance.GetSDKName() + "LoginType", -1); 
        }
    }

    public int AdapterLoginingType
    {
        get
        {
            return m_loginPlatform;
        }
    }

    /// <summary>
    /// Set true when Success is reached through LoginingToKii; reset to false when Failed is left
    /// for a new LoginingToSDK.
    /// </summary>
    public bool    AdapterLoginResult         { get; set; }

    public bool HasLogined()
    {
        // Requires a real adapter whose authorization is still valid; the cloud login state is not
        // checked here.
        return HasCreatedSocialLoginAdapter() && (m_curLoginAdapter.IsAuthorizedValid());
    }
    #endregion
    #region opinitions

    /// <summary>
    /// Swaps the EmptyAdapter placeholder for the platform adapter. A still-valid authorization
    /// sets Success directly, without ChangeSDKState's entry actions, and MyInfo is then refilled
    /// from the DB keys FillUserData wrote.
    /// </summary>
    private void OnCreate()
    {
        MyInfo       = new SDKUser();
        m_curLoginAdapter = new EmptyAdapter();
        //you can add your own SDK after this-----------------------
        m_curLoginAdapter = new FBLoginAdapter();
        if (m_curLoginAdapter.IsAuthorizedValid())
            CurrentLoginState = SocialLoginState.Success;
        var adapterName = m_curLoginAdapter.GetType().ToString();
        MyInfo.Id = DB.GetString(adapterName + "_Id");
        MyInfo.NickName = DB.GetString(adapterName + "_NickName");
        MyInfo.PlatformHeadUrl = DB.GetString(adapterName + "_HeadUrl");
    }

    /// <summary>
    /// Stores the platform profile in memory and under adapterName_Id, _NickName and _HeadUrl so
    /// OnCreate can restore it on the next launch; Data is kept only in memory.
    /// </summary>
    public void FillUserData(string nickName,string ID,string headUrl,Hashtable data)
    {
        Debug.Log("[Social] id:" + ID + "  nickName:" + nickName + "  headUrl:" + headUrl);
        MyInfo.Id = ID;
        MyInfo.NickName = nickName;
        MyInfo.PlatformHeadUrl = headUrl;
        MyInfo.Data = data;
        LocalUser.Current.DisplayName = nickName;

        var adapterName = m_curLoginAdapter.GetType().ToString();
        DB.SetString(adapterName + "_Id",ID);
        DB.SetString(adapterName + "_NickName", nickName);
        DB.SetString(adapterName + "_HeadUrl", headUrl);
    }

    public void RefreshMyInfo()
    {
        m_curLoginAdapter.RefreshHead();
    }

    /// <summary>
    /// Subscribed to CloudLoginManager.OnLoginStateChange when LoginingToSDK starts. A cloud login
    /// failure fails the social login, logs the cloud user out and revokes the adapter.
    /// </summary>
    public void OnLoginStageChanged(KiiLoginState loginState)
    {
        if (loginState == KiiLoginState.LoginFailed)
        {
            ChangeSDKState(SocialLoginState.Failed);
            CloudLoginManager.Instance.LogOut();
            m_curLoginAdapter.CancelAuthorize();
        }
    }
    #endregion

    #region
    /// <summary>
    /// Real time when the current state was entered, compared against 40 seconds in Update; 0 turns
    /// that timeout off.
    /// </summary>
    private float               m_curLoginStateStartTime = 0f;
    /// <summary>
    /// Central transition: applies the guards, records the state and its start time, runs the entry
    /// action (which may recurse into Success or Failed), then refreshes the connect and login
    /// windows with the state this call was asked for.
    /// </summary>
    public void ChangeSDKState(SocialLoginState state)
    {
        Debug.Log("Change to " + state + " " + DateTime.Now);

        // Once Success is reached, a LoginingToKii request is dropped, so the cloud binding is not
        // redone.
        if(m_state == SocialLoginState.Success && state == SocialLoginState.LoginingToKii)
        {
            return;
        }

        // Failed can only be left for a new authorization (LoginingToSDK), which also clears
        // AdapterLoginResult; a Failed-to-Failed call returns here, so the Failed entry action
        // does not repeat.
        if (m_state == SocialLoginState.Failed)
        {
            if (state != SocialLoginState.LoginingToSDK)
            {
                Debug.Log("[socialLogin]Can only change to LoginingToSDK from failed state" + state);
                return;
            }

            AdapterLoginResult = false;
        }

        m_state = state;
        m_curLoginStateStartTime = Time.realtimeSinceStartup;

        if (state == SocialLoginState.LoginingToSDK)
        {
            Debug.Log("[socialLogin]Request Authroize");
            if (GameEnviroment.Instance.EnableGA)
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("SocialLogin:Request Login");

            // Removing before adding keeps a single subscription of this handler, even when
            // LoginingToSDK is entered repeatedly.
            CloudLoginManager.Instance.OnLoginStateChange -= OnLoginStageChanged;
            CloudLoginManager.Instance.OnLoginStateChange += OnLoginStageChanged;
            m_curLoginAdapter.Authorize(m_loginPlatform);
        }
        else if (state == SocialLoginState.LoginingToKii)
        {
            // Persists the platform number and a logged-in flag; AdapterLoginType reads the number
            // back on the next Login.
            DB.SetInt(GameEnviroment.Instance.GetSDKName() + "LoginType", m_loginPlatform);
            DB.SetInt(GameEnviroment.Instance.GetSDKName() + "LoginState", 1);
            Debug.Log("[socialLogin]Logining to kii");
            // If the cloud login is neither succeeded nor in progress, wait: the state stays
            // LoginingToKii, so the 40-second timeout still applies while Update waits for
            // LoginSuccess.
            if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.Logining)
            {
                Debug.Log("[social] CloudLoginState:" + CloudLoginManager.Instance.CurrLoginState +" CloudLoginFlow:" + CloudLoginManager.Instance.CurrLoginFlow);
                m_needWaittingKii = true;
            }
            else if (string.IsNullOrEmpty(MyInfo.Id))
            {
                // Without a platform id from FillUserData there is nothing to bind, so the login
                // fails.
                ChangeSDKState(SocialLoginState.Failed);
            }
            else if (CloudLoginManager.Instance.CurrentUser.Account != MyInfo.Id)
            {
                // Zeroing the start time suspends the Update timeout while the registration
                // callback is pending.
                m_curLoginStateStartTime = 0f;
                // The cloud account differs from the platform id, so register or log in with the
                // social profile. On success the nickname and head are copied and Success is
                // entered; on failure the state moves to Failed.
                CloudLoginManager.Instance.RegeisterToLoginWithSocial(MyInfo.Id, MyInfo.NickName, MyInfo.PlatformHeadUrl,
                    () =>
                    {
                        if (GameEnviroment.Instance.EnableGA)
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("SocialLogin:Logined");
                        UpdateHeadFromPlatform();
                        CloudLoginManager.Instance.CurrentUser.DisplayName = MyInfo.NickName;
                        LocalUser.Current.DisplayName = MyInfo.NickName;
                        // Success's entry action, including m_loginSucFunc, runs before
                        // AdapterLoginResult is set on the next line.
                        ChangeSDKState(SocialLoginState.Success);
                        AdapterLoginResult = true;
                        if (GlobalVars.TDAccount != null)
                        {
                            // Any exception from the account tracker is only logged, so the
                            // completed login stands.
                            try
                            {
                                GlobalVars.TDAccount.SetAccountName(MyInfo.NickName);
                                GlobalVars.TDAccount.SetAccountType(AccountType.REGISTERED);
                            }
                            catch (Exception e)
                            {
                                Debug.LogError("Login Suc Ex:" + e.ToString());
                            }
                        }
                    },
                    () =>
                    {
                        if (GameEnviroment.Instance.EnableGA)
                            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("SocialLogin:RegisterToKiiFailed");
                        ChangeSDKState(SocialLoginState.Failed);
                    });
            }
            else
            {
                // The cloud account already matches the platform id, so no registration is needed;
                // the profile is applied and Success is entered synchronously.
                LocalUser.Current.DisplayName = MyInfo.NickName;
                CloudLoginManager.Instance.CurrentUser.DisplayName = MyInfo.NickName;
                UpdateHeadFromPlatform();
                ChangeSDKState(SocialLoginState.Success);
                AdapterLoginResult = true;
            }
        }
        else if (state == SocialLoginState.Failed)
        {
            Debug.Log("[socialLogin]failed!");
            // Revokes the adapter so the next Login starts from authorization, then calls the
            // failure callback stored by the last Login that began an authorization.
            m_curLoginAdapter.CancelAuthorize();
            if (m_loginFailedFunc != null)
                m_loginFailedFunc();
        }
        else if (state == SocialLoginState.Success)
        {
            Debug.Log("[socialLogin]Login Suc");
            // Asks the adapter to save its authorization, refreshes map stages and head if a map
            // exists, and clears the rank cache before the success callback.
            m_curLoginAdapter.SaveAuthorizeState();
            if (MapController.Instance != null)
            {
                MapController.Instance.RefreshMapStages();
                MapController.Instance.RefreshMyHead();
            }
            RankManager.Singleton.ClearCache();
            if (m_loginSucFunc != null)
                m_loginSucFunc();
        }

        // The connect window is refreshed for every state except UnLogin (and None, which has the
        // same value); the login window is refreshed only while visible.
        if(m_state != SocialLoginState.UnLogin)
            UISocialLoginConnect.RefreshLoginingState();
        if (UIWindowManager.Singleton.GetUIWindow<UILogin>().Visible)
            UIWindowManager.Singleton.GetUIWindow <UILogin>().RefreshLoginUI(state);
    }

    /// <summary>
    /// Does nothing without a platform head url. If the cloud user's head url lacks the substring
    /// "kii", the platform url is stored and SaveHeadImg runs on the base application's coroutine
    /// runner; otherwise the image is only downloaded into MyHeadImg.
    /// </summary>
    private void UpdateHeadFromPlatform()
    {
        if (string.IsNullOrEmpty(MyInfo.PlatformHeadUrl))
            return;

        if (!CloudLoginManager.Instance.CurrentUser.HeadUrl.Contains("kii"))
        {
            DB.SetString("SocialHeadUrl", MyInfo.PlatformHeadUrl);
            BaseApplication.BaseSingleton.StartCoroutine(CloudLoginManager.Instance.SaveHeadImg(MyInfo.PlatformHeadUrl, null));
        }
        else
        {
            CloudLoginManager.Instance.DownLoadHead(MyInfo.PlatformHeadUrl, (img) =>
            {
                CloudLoginManager.Instance.MyHeadImg = img;
            });
        }
    }

    #endregion

    #region pause and resume
    private float m_pauseTime = 0f;
    public void OnPause()
    {
        Debug.Log("Social Login Pause");
        m_pauseTime = Time.realtimeSinceStartup;

    }
    public void OnResume()
    {
        Debug.Log("[socialLogin]resume time delay " + (Time.realtimeSinceStartup - m_pauseTime));
        // Adds the time spent paused to the state start time so it doesn't count toward the
        // timeout: started 10, paused 20, resumed 50 gives start 40, so only 10 seconds count as
        // elapsed. A zeroed start time becomes positive here, which turns the timeout back on.
        m_curLoginStateStartTime += Time.realtimeSinceStartup - m_pauseTime;
    }
    #endregion

    #region login


    /// <summary>
    /// Callbacks from the most recent Login that began an authorization; they are not cleared after
    /// use, and a Login that finds an existing authorization leaves them unchanged.
    /// </summary>
    private System.Action m_loginSucFunc;
    private System.Action m_loginFailedFunc;

    public void SetLoginPlatform(int platform)
    {
        m_loginPlatform = platform;
    }

    /// <summary>
    /// Does nothing without a real adapter. Restarts the cloud auto-login if it had failed and
    /// proceeds only from UnLogin or Failed. With a valid authorization it goes straight to the
    /// cloud binding, or sets Success directly if the cloud login already succeeded; otherwise it
    /// opens the connect window, stores the callbacks and starts authorization.
    /// </summary>
    public void Login(System.Action sucFunc = null, System.Action failedFunc = null,int loginPlatform = -1)
    {
        if (!HasCreatedSocialLoginAdapter())
            return;

        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginFailed)
            CloudLoginManager.Instance.AutoLogin();

        // The platform is set before the state check, so it changes even when the call is then
        // ignored because a login is under way.
        if (loginPlatform > -1)
            m_loginPlatform = loginPlatform;
        else
            m_loginPlatform = AdapterLoginType;
        if (CurrentLoginState != SocialLoginState.UnLogin && CurrentLoginState != SocialLoginState.Failed)
        {
            return;
        }

        if (HasLogined())
        {
            if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
                ChangeSDKState(SocialLoginState.LoginingToKii);
            else
            {
                // Sets m_state directly, skipping Success's entry actions and callbacks.
                m_state = SocialLoginState.Success;
                Debug.Log("[socialLogin] login success!");
            }
        }
        else
        {
            Debug.Log("[socialLogin] login state = " + CurrentLoginState);
            UIWindowManager.Singleton.CreateWindow<UISocialLoginConnect>();
            m_loginSucFunc = sucFunc;
            m_loginFailedFunc = failedFunc;
            ChangeSDKState(SocialLoginState.LoginingToSDK);
        }
    }

    /// <summary>
    /// Shows loading and wipes every DB key when CheckIsSDK matches. If the login window is already
    /// visible, only callback runs. Otherwise it closes popups and the HUD, waits for FtueManager
    /// to finish loading, then runs the back-to-login steps in order, shows the login window, hides
    /// loading and calls callback.
    /// </summary>
    public void LogOutToLoginUI(System.Action callback = null)
    {

        UILoading.ShowLoading(null, 0f);
        if (GameEnviroment.Instance.CheckIsSDK("wechat"))
            DB.DeleteAll();

        if(UIWindowManager.Singleton.IsVisible<UILogin>())
        {
            if (callback != null)
                callback();
            return;
        }

        LoginState.Instance.ClosePopUpWindow(true, false);
        HudManager.Instance.HideAllItem();
        Timer.AddDelayFunc(()=>FtueManager.IsLoadingFinished(),
            () =>
            {
                if(FtueManager.Instance != null)
                    FtueManager.Instance.LoadStageFtue(FtueType.Map);
                GlobalVars.CurAppFlow = TAppFlow.LoginScreen;
                GlobalVars.BackToLoginUIStep1();
                GlobalVars.BackToLoginUIStep2();
                UIWindowManager.Singleton.GetUIWindow<UILogin>().ShowWindow();
                if (GlobalVars.UseMusic)
                    AudioController.PlayMusic("MapMusic");
                UILoading.HideLoading(null);
                if (callback != null)
                    callback();
            }
        );
    }

    /// <summary>
    /// Turns the device into a fresh user without quitting: clears the stored login type and state,
    /// revokes the adapter, logs out of the cloud, clears progress, resets to one available stage,
    /// reloads data, statistics and managers, moves the map to area 0 and starts a cloud
    /// auto-login; m_state is set to UnLogin last.
    /// </summary>
    public void ResetAccountToNewUser()
    {
        DB.DeleteKey(GameEnviroment.Instance.GetSDKName() + "LoginType");
        DB.DeleteKey(GameEnviroment.Instance.GetSDKName() + "LoginState");
        m_curLoginAdapter.CancelAuthorize();
        CloudLoginManager.Instance.LogOut();

        CloudStore.Instance.ClearLocalProgress();
        LocalUser.Current.StageAvailableCount = 1;
        Match3Application.Singleton.LoadLocalData();

        var strGameData = DB.GetString("GameStatistics");
        LocalUser.Current.InitStatisticsData(strGameData);
        LocalUser.Current.GameStatistics.Init();

        BaseManager.ReloadAll();
        if(MapController.Instance != null)
            MapController.Instance.ChangeMapArea(0);
        CloudLoginManager.Instance.AutoLogin();
        m_state = SocialLoginState.UnLogin;
    }

    /// <summary>
    /// Same credential and progress clearing as ResetAccountToNewUser, but it drops the statistics,
    /// saves DB and quits the application instead of rebuilding state.
    /// </summary>
    public void LogOut()
    {
        DB.DeleteKey(GameEnviroment.Instance.GetSDKName() + "LoginType");
        DB.DeleteKey(GameEnviroment.Instance.GetSDKName() + "LoginState");
        m_curLoginAdapter.CancelAuthorize();
        CloudLoginManager.Instance.LogOut();

        CloudStore.Instance.ClearLocalProgress();
        LocalUser.Current.GameStatistics = null;
        DB.Save();
        Application.Quit();
    }

    #endregion

    #region update
    public void Update()
    {
        if (m_needWaittingKii)
        {
            if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess &&
                m_state == SocialLoginState.LoginingToKii)
            {
                m_needWaittingKii = false;
                ChangeSDKState(SocialLoginState.LoginingToKii);
            }
        }

        if (m_state == SocialLoginState.LoginingToSDK || m_state == SocialLoginState.LoginingToKii)
        {
            // A zero start time means the timeout is suspended; otherwise 40 seconds of real time
            // in either logining state fails the login, and Failed then accepts only a new
            // authorization.
            if (m_curLoginStateStartTime > 0
                && Time.realtimeSinceStartup - m_curLoginStateStartTime > 40f)
            {
                if (GameEnviroment.Instance.EnableGA)
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("SocialLogin:Time out");
                Debug.Log("[socialLogin]time out!");
                ChangeSDKState(SocialLoginState.Failed);
            }
        }
    }
    #endregion

    /// <summary>
    /// After a one-second delay under the loading screen, uploads user data and leaves the login
    /// window. With StageAvailableCount 1 it pops up the comic window and stops music; otherwise it
    /// enters loading if no map exists, runs the map entry steps in order and calls StartMapFtue.
    /// </summary>
    public void OnLoginSuccess()
    {
        UILoading.ShowLoading(null, 0f);
        Timer.AddDelayFunc(1f, () =>
            {
                GlobalVars.InvokeStarterStep(StarterStep.ClickPlayBtn);
                CloudLoginManager.Instance.UploadUserData();
                UILogin ui = UIWindowManager.Singleton.GetUIWindow<UILogin>();

                if (LocalUser.Current.StageAvailableCount == 1)
                {
                    UIWindowManager.Singleton.DestroyWindow(ui);
                    LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIComic>());
                    AudioController.StopMusic(1f);
                    ui.HideWindow(true);
                }
                else
                {
                    if (MapController.Instance == null)
                    {
                        Match3Application.Singleton.EnterLoading();
                    }
                    
                    GlobalVars.CurAppFlow = TAppFlow.Map;
                    Initor.CheckMapInit();
                    GlobalVars.EnterToMapStep1();
                    GlobalVars.EnterToMapStep2();
                    ui.HideWindow(true);
                    UIWindowManager.Singleton.DestroyWindow(ui);
                    MapController.Instance.StartMapFtue();
                }

                UILoading.HideLoading(null);
            }
        );
    }

    /// <summary>
    /// Expects children named Background, SocialText and Icon; the icon is always hidden, and the
    /// label reads Logout while the adapter's authorization is valid, otherwise Login.
    /// </summary>
    public void RefreshLoginBtn(GameObject obj)
    {
        UISprite backgroud = UIToolkits.FindComponent<UISprite>(obj.transform, "Background");
        UILabel socialText = UIToolkits.FindComponent<UILabel>(obj.transform, "SocialText");
        UISprite icon3 = UIToolkits.FindComponent<UISprite>(obj.transform, "Icon");
        backgroud.spriteName = "BtnFacebook";
        if (m_curLoginAdapter.IsAuthorizedValid())
            socialText.text = "Logout";
        else
            socialText.text = "Login";
        icon3.gameObject.SetActive(false);
    }

    /// <summary>
    /// 数据结构
    /// </summary>
    public class SDKUser
    {
        public string NickName { get; set; }
        public string Id { get; set; }
        public string PlatformHeadUrl { get; set; }
        /// <summary>
        /// Extra data from FillUserData; unlike the other fields, it is not written to DB.
        /// </summary>
        public Hashtable Data { get; set; }
    }
}
