/*
 * Runs the client's cloud login and holds the signed-in user's state. AutoLogin chooses token
 * login when CloudInitializing holds a token; otherwise it registers an account built from the
 * social ID or the device ID, and falls back to a normal login when that account already exists.
 * Both successful paths end in LoadPublicData, which refreshes public data, syncs it to the client
 * and only then sets LoginSuccess. CurrLoginFlow records which step is running so RetryAutoLogin
 * can restart from that step, and ChangeLoginState reports each transition to listeners and
 * analytics. Other members cache avatar textures by URL, upload a new head image, publish a daily
 * friend nomination record and save user data to the cloud after login.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BestHTTP.Extensions;
using GameAnalyticsSDK.Wrapper;

public class CloudLoginManager
{
    /// <summary>
    /// Static so the static SetupDeviceId can fill it without an instance. GenerateAccount reads it
    /// and may overwrite it with the social login ID.
    /// </summary>
    static string m_account = string.Empty;

    /// <summary>
    /// Raised by UploadUserData after the cloud sync and before CurrentUser.Save starts.
    /// </summary>
    public System.Action OnUploadDataToServer;
    /// <summary>
    /// Raised near the end of a successful login, after SyncDataToClient finishes and the daily
    /// login counters are updated, and before the per-login success callback.
    /// </summary>
    public System.Action OnDownloadDataFromServer;
    public System.Action OnRollbackDataFromServer;

    /// <summary>
    /// Backing field for MyHeadImg. Set only through the property so that OnDownloadHead fires.
    /// </summary>
    Texture2D m_head;

    public static CloudLoginManager Instance { get; set; }
    public event Action<KiiLoginState> OnLoginStateChange;
    public KiiLoginState CurrLoginState { get; private set; }
    /// <summary>
    /// Holds the last login step that was started. RetryAutoLogin reads it to decide which step to
    /// run again, and LogOut resets it to None.
    /// </summary>
    public KiiLoginFlow CurrLoginFlow { get; set; }
    /// <summary>
    /// Avatar cache keyed by URL. An entry with IsDownloading set marks a request in flight.
    /// Entries are removed on failure so that a later call downloads again.
    /// </summary>
    Dictionary<string, WebImg> m_downLoadHeadMap = new Dictionary<string, WebImg>();
    public Texture2D MyHeadImg {
        get { return m_head; }
        // Each assignment raises OnDownloadHead, even when the same texture is assigned again.
        set
        {
            m_head = value;
            if (OnDownloadHead != null)
            {
                OnDownloadHead();
            }
        }
    }

    public CloudGameUser CurrentUser { get; set; }
    public string Account { get; private set; }
    public string TalkingDataId { get { return TalkingDataGA.GetDeviceId(); } }

    /// <summary>
    /// Set by LoadPublicData when the server's stage count is higher than the local count. Cleared
    /// by LogOut.
    /// </summary>
    public bool GetNewProgress { get; set; }
    public bool CheatUser { get; set; }
    public int LocalMapIndex { get; set; }
    public string GetNewProgressMsg { get; private set; }

    /// <summary>
    /// Guard for UploadUserData. It is reset in both the success and the failure callback of
    /// CurrentUser.Save.
    /// </summary>
    public bool IsUploadingUserData;
    /// <summary>
    /// Success callback passed to Login. LoadPublicData runs it once when login completes and then
    /// clears it.
    /// </summary>
    System.Action m_onLoginSuccess;
    /// <summary>
    /// Every account registered or logged in by this class uses this one shared password. Retries
    /// and account switches depend on it.
    /// </summary>
    string m_defaultPwd = "DEFAULT_PASSWORD_PLACEHOLDER";
    /// <summary>
    /// Picks the starting head index for a new registration. Next(1, 7) excludes the upper bound,
    /// so the result is 1 to 6.
    /// </summary>
    System.Random m_seed = new System.Random();

    public event Action OnDownloadHead;
    /// <summary>
    /// Records user IDs whose nomination has already been deleted in this session, so each user
    /// triggers at most one delete query.
    /// </summary>
    Dictionary<string, bool> m_hasRemoverFromFriendsNomination = new Dictionary<string, bool>();
    /// <summary>
    /// Registers the first instance in Instance and builds an empty CloudGameUser. Creating a
    /// second instance throws.
    /// </summary>
    public CloudLoginManager()
    {
        if (Instance == null)
        {
            Instance = this;
            OnCreate();
        }
        else
        {
            throw new System.Exception();
        }
    }

    void OnCreate()
    {
        CurrentUser = new CloudGameUser();
    }

    void ChangeLoginFlow(KiiLoginFlow flow)
    {
        CurrLoginFlow = flow;
    }

    //客户端状态改变观察者
    void ChangeLoginState(KiiLoginState state)
    {
        // Analytics and CurrLoginState change only on a real transition. Listeners are notified on
        // every call, including repeats. Example: two LoginFailed calls in a row log one analytics
        // event but notify listeners twice.
        if (CurrLoginState != state)
        {
            if(state == KiiLoginState.LoginFailed && GameEnviroment.Instance.EnableGA)
            {
                // LoginTryCount is 1 on the first attempt. RetryAutoLogin increments it, so
                // failures after a retry are logged under a separate event name.
                if (GlobalVars.LoginTryCount == 1)
                {
                    GA_Wrapper.AddDesignEvent("LoginTrack:Login Failed");
                }
                else
                {
                    GA_Wrapper.AddDesignEvent("LoginTrack:Re Login Failed");
                }

            }

            if (state == KiiLoginState.LoginSuccess && GameEnviroment.Instance.EnableGA)
            {
                // Total login time is measured from GlobalVars.LoginStartTime. The per-step
                // timings use LoginFlowTime, which each step resets.
                GA_Wrapper.AddDesignEvent("LoginTrack:Login Time", Timer.GetSysTimeSinceStartUp() - GlobalVars.LoginStartTime);
            }
            CurrLoginState = state;
        }

        if (OnLoginStateChange != null)
            OnLoginStateChange(state);
    }

    /// <summary>
    /// 常规登陆
    /// </summary>
    void Login(string useraccount, string pwd, System.Action onSuccess = null)
    {
        ChangeLoginFlow(KiiLoginFlow.TryLoginAccount);
        // When the state is not Logining, this returns silently: onSuccess is not stored and no
        // callback ever runs.
        if (CurrLoginState != KiiLoginState.Logining)
            return;
        if(CurrentUser == null)
            CurrentUser = new CloudGameUser();
        m_onLoginSuccess = onSuccess;
        CurrentUser.Account = useraccount;
        CurrentUser.Passward = pwd;
        Debug.Log("[Cloud] try login with account:" + useraccount);

        // Restarting the step timer here makes the "Login Time Fail" and "Login Time User" events
        // measure only this request.
        GlobalVars.LoginFlowTime = Timer.GetSysTimeSinceStartUp();
        CurrentUser.Login((loginuser, loginState) =>
        {
            // Treats a null request state, an unsuccessful response and a null user all as
            // failure. The flow stays TryLoginAccount so a retry repeats this login.
            if (loginState == null || !loginState.ResponseSuccess || loginuser == null)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("LoginTrack:Login Time Fail", Timer.GetSysTimeSinceStartUp() - GlobalVars.LoginFlowTime);
                }
                ChangeLoginState(KiiLoginState.LoginFailed);
                return;
            }

            Account = loginuser.Account;
            // Stores the token that CloudInitializing currently holds under "kiitoken". LogOut
            // deletes the same key.
            DB.SetString("kiitoken", CloudInitializing.Instance.Token);
            Debug.Log("[Cloud] token:" + CloudInitializing.Instance.Token);
            Debug.Log("[kiicloud] servertime:" + loginuser.ServerTime);
            // Fetches game information with no callback, alongside the public data load that
            // follows.
            CloudStore.Instance.GetGameInformation(null);

            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("LoginTrack:Login Time User", Timer.GetSysTimeSinceStartUp() - GlobalVars.LoginFlowTime);
            }
            Debug.Log("[kiicloud] number id:" + loginuser.NumberId);
            // Hands control to the shared final step. LoadPublicData changes the flow to
            // TryGetShareData.
            LoadPublicData();
        });
    }

    public bool ChangeName(string name)
    {
        // Renaming is allowed after a successful login or in offline mode. In all other states it
        // returns false and changes nothing.
        if (CurrLoginState != KiiLoginState.LoginSuccess && !GameEnviroment.Instance.OffLineMode)
            return false;
        if (string.IsNullOrEmpty(name))
            return false;
        if (!string.IsNullOrEmpty(name))
        {
            // Writes the name to the cloud user object, the local user and the stored DisplayName
            // key, and marks the user type as NameChangedUser.
            CurrentUser.DisplayName = name;
            CurrentUser.UserType = KiiUserType.NameChangedUser;
            LocalUser.Current.DisplayName = name;
            // The local head ID is stored along with the name, so both keys stay in step.
            DB.SetString("LocalHead", LocalUser.Current.LocalHead);
            DB.SetString("DisplayName", name);
            if (GlobalVars.TDAccount != null)
            {
                // Errors from the account analytics object are only logged and do not change the
                // true result.
                try
                {
                    GlobalVars.TDAccount.SetAccountName(name);//更新账户名称
                    GlobalVars.TDAccount.SetAccountType(AccountType.REGISTERED);
                }
                catch (System.Exception ex)
                {
                    Debug.LogError("CloudLoginManager:ChangeName + ex:" + ex);
                }

            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// headStr is not read. The method replaces HeadUrl with the local head ID only when HeadUrl is
    /// a number or empty, meaning it is not a URL, and that number differs from what ToInt gives
    /// for LocalHead. If HeadUrl holds a link, TryParse fails and the method returns false. An
    /// empty HeadUrl leaves id at 0 for the comparison.
    /// </summary>
    public bool ChangeHead(string headStr)
    {
        int id = 0;
        if (int.TryParse(CurrentUser.HeadUrl, out id) || string.IsNullOrEmpty(CurrentUser.HeadUrl))
            if (id != LocalUser.Current.LocalHead.ToInt())
            {
                CurrentUser.HeadUrl = LocalUser.Current.LocalHead;
                return true;
            }
        return false;
    }

    /// <summary>
    /// Does nothing while offline, while a login is running, or after login has ended. In every
    /// other case it counts a new try and restarts from the step recorded in CurrLoginFlow. Each
    /// branch except None sets Logining first, because the login methods require that state.
    /// </summary>
    public void RetryAutoLogin()
    {
        if (CurrLoginState == KiiLoginState.OffLine ||
            CurrLoginState == KiiLoginState.Logining ||
            CurrLoginFlow == KiiLoginFlow.EndLogin)
            return;

        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("LoginTrack:ReTryTo Login");
        }
        GlobalVars.LoginTryCount+=1;
        if (CurrLoginFlow == KiiLoginFlow.None)
        {
            // None means no step has started, or LogOut reset the flow. The whole sequence
            // restarts from AutoLogin.
            ChangeLoginState(KiiLoginState.UnLogin);
            AutoLogin();
        }
        else if (CurrLoginFlow == KiiLoginFlow.TryLoginAccount)
        {
            ChangeLoginState(KiiLoginState.Logining);
            // Reuses the Account from the last attempt with the shared password.
            Login(Account, m_defaultPwd);
        }
        else if (CurrLoginFlow == KiiLoginFlow.TryLoginWithToken)
        {
            ChangeLoginState(KiiLoginState.Logining);
            LoginKiiWithToken();
        }
        else if (CurrLoginFlow == KiiLoginFlow.TryRegisterUser)
        {
            ChangeLoginState(KiiLoginState.Logining);
            RegisterToLogin();
        }
        else if (CurrLoginFlow == KiiLoginFlow.TryGetShareData)
        {
            ChangeLoginState(KiiLoginState.Logining);
            LoadPublicData();
        }
    }

    private void SyncCloudDataToClient()
    {

    }

    /// <summary>
    /// Final login step, reached from both the account login and the token login. RefreshPublicData
    /// takes a success and a failure callback. Only the success path goes on to SyncDataToClient,
    /// whose callback moves the flow to EndLogin and the state to LoginSuccess.
    /// </summary>
    private void LoadPublicData()
    {
        ChangeLoginFlow(KiiLoginFlow.TryGetShareData);
        GlobalVars.LoginFlowTime = Timer.GetSysTimeSinceStartUp();
        CloudStore.Instance.RefreshPublicData(CurrentUser, () =>
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("LoginTrack:Login Time GetData", Timer.GetSysTimeSinceStartUp() - GlobalVars.LoginFlowTime);
            }

            // Sets the progress flags only when the counts differ. Example: server 40 and local 32
            // sets GetNewProgress and formats the message with 40 and 32. Server 30 and local 32
            // clears both. Equal counts leave the earlier values unchanged.
            if (CurrentUser.AvailabeStage != LocalUser.Current.StageAvailableCount)
            {
                if (CurrentUser.AvailabeStage > LocalUser.Current.StageAvailableCount)
                {
                    Debug.Log("Got new progress, stage count = " + CurrentUser.AvailabeStage);
                    if (MapController.Instance != null)
                        LocalMapIndex = MapController.Instance.GetMapAreaIndex(CurrentUser.AvailabeStage);
                    GetNewProgress = true;
                    GetNewProgressMsg = string.Format(Localization.Get("DownloadProgress"), CurrentUser.AvailabeStage, LocalUser.Current.StageAvailableCount);
                }
                else
                {
                    GetNewProgress = false;
                    GetNewProgressMsg = string.Empty;
                }
            }
            GlobalVars.LoginFlowTime = Timer.GetSysTimeSinceStartUp();
            CloudSyncManager.Instance.SyncDataToClient(() =>
            {
                ChangeLoginFlow(KiiLoginFlow.EndLogin);
                // LoginSuccess is set before the counters are updated and the callbacks run, so
                // OnLoginStateChange listeners are notified before m_onLoginSuccess.
                ChangeLoginState(KiiLoginState.LoginSuccess);
                // Compares day-of-year only. On the same day the count is reloaded from DB and
                // increased by one. On a new day it resets to 0 and the day is stored. Example:
                // the first login of a day stores 0 and the second stores 1.
                if (GlobalVars.TimeNow.DayOfYear == LocalUser.Current.LastLoginToServerDay)
                {
                    LocalUser.Current.LoginToServerCountToday = DB.GetInt("LoginToServerCountToday");
                    LocalUser.Current.LoginToServerCountToday++;
                    DB.SetInt("LoginToServerCountToday", LocalUser.Current.LoginToServerCountToday);
                }
                else
                {
                    LocalUser.Current.LastLoginToServerDay = GlobalVars.TimeNow.DayOfYear;
                    LocalUser.Current.LoginToServerCountToday = 0;
                    DB.SetInt("LoginToServerCountToday", LocalUser.Current.LoginToServerCountToday);
                    DB.SetInt("LastLoginToServerDay", LocalUser.Current.LastLoginToServerDay);
                }

                CurrentUser.LoginTime = CurrentUser.ServerTime;
                if (OnDownloadDataFromServer != null)
                    OnDownloadDataFromServer();
                if (m_onLoginSuccess != null)
                    m_onLoginSuccess();
                // Cleared after the call so that a later login without a callback does not run it
                // again.
                m_onLoginSuccess = null;
                CheatUser = CurrentUser.CheatUser > 0;
                Debug.Log("[kiicloud] login account:" + CurrentUser.Account);
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("LoginTrack:Login Time Success", Timer.GetSysTimeSinceStartUp() - GlobalVars.LoginFlowTime);
                }
            });
        },
        () =>
        {
            // Failure to refresh public data leaves the flow at TryGetShareData, so RetryAutoLogin
            // calls LoadPublicData again.
            ChangeLoginState(KiiLoginState.LoginFailed);
        });
    }

    /// <summary>
    /// Replaces ServerConfig with a new CloudConfig and then fills its LocalMap from the
    /// gzip-compressed JSON string stored in DB. Keys already in LocalMap are kept, so the new
    /// config's own entries win over stored ones. Decompression or JSON errors are not caught here.
    /// </summary>
    public void LoadDownloadConfig()
    {
        CloudStore.Instance.ServerConfig = new CloudConfig();
        if (DB.HasKey("DownloadedConfigContent"))
        {
            string content = ZipHelper.GZipDecompressString(DB.GetString("DownloadedConfigContent"));
            Dictionary<string, string> dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
            foreach (string key in dict.Keys)
            {
                if (!CloudStore.Instance.ServerConfig.LocalMap.ContainsKey(key))
                    CloudStore.Instance.ServerConfig.LocalMap.Add(key, dict[key]);
            }
        }
    }

    /// <summary>
    /// Try-get lookup in the config map loaded by LoadDownloadConfig. On a miss it returns false
    /// and sets content to an empty string.
    /// </summary>
    public bool GetConfigString(string fileName, out string content)
    {
        if (CloudStore.Instance.ServerConfig.LocalMap.ContainsKey(fileName))
        {
            content = CloudStore.Instance.ServerConfig.LocalMap[fileName];
            return true;
        }
        content = string.Empty;
        return false;
    }

    public void RefreshMyPublicData()
    {
        // Refreshes only after a successful login, with no callbacks, so a failure is not
        // reported.
        if (CurrLoginState != KiiLoginState.LoginSuccess)
            return;
        if (CurrentUser == null)
            return;
        CloudStore.Instance.RefreshPublicData(CurrentUser, null, null);
    }

    /// <summary>
    /// The session map ensures each userId is processed at most once. The bucket name joins the
    /// server year and day-of-year with no separator or padding, the same way
    /// RefreshFriendsNomination builds it. Only the first object owned by that user is deleted, and
    /// the delete result is ignored.
    /// </summary>
    public void RemoveFriendsNomination(string userId)
    {
        // The lookup must match the Add below: a userId whose entry is true returns at once.
        if (m_hasRemoverFromFriendsNomination.ContainsKey(userId) && m_hasRemoverFromFriendsNomination[userId])
            return;
        m_hasRemoverFromFriendsNomination.Add(userId, true);
        int day = CurrentUser.ServerTime.DayOfYear;
        int year = CurrentUser.ServerTime.Year;
        CloudBucket bucket = new CloudBucket("GameFriendNomination" + year + day, BucketScope.Application);
        CloudQuery query = new CloudQuery(CloudClause.Equals("_owner", userId));
        bucket.Query(query, (List<CloudObject> list, CloudRequestState state) =>
        {
            if (state.ResponseSuccess && list.Count > 0)
            {
                list[0].Delete(null);
            }
        });
    }

    /// <summary>
    /// Publishes the current user's summary to today's nomination bucket. This happens only after
    /// login, with a non-default name, when CheckUserQuality passes and when the daily flag check
    /// returns true. A true result means the save was started, not that it succeeded. Failures are
    /// only not logged.
    /// </summary>
    public bool RefreshFriendsNomination()
    {
        if (CurrLoginState != KiiLoginState.LoginSuccess)
            return false;
        if (LocalUser.Current.IsDefaultName())
            return false;
        if (!CloudStore.Instance.CheckUserQuality())
            return false;
        if (LocalUser.Current.CheckEveryDayFlag("FriendNomination"))
        {
            int day = CurrentUser.ServerTime.DayOfYear;
            int year = CurrentUser.ServerTime.Year;
            CloudBucket bucket = new CloudBucket("GameFriendNomination" + year + day, BucketScope.Application);
            CloudObject nd = bucket.CreateNewObj();
            nd["AvailabeStage"] = CurrentUser.AvailabeStage;
            nd["FriendCount"] = CurrentUser.Friends.Count;
            nd["Reputation"] = CurrentUser.ChallengeReputation;
            nd["UserId"] = CurrentUser.UserId;
            nd["DisplayName"] = CurrentUser.DisplayName;
            nd["HeadUrl"] = CurrentUser.HeadUrl;
            // Stores the total stars as a string, taken as the sum of the per-level Stars
            // collection.
            nd["TotalStar"] = CurrentUser.Stars.Sum().ToString();
            nd.Save((CloudObject obj, CloudRequestState state) =>
            {
                if (state.ResponseSuccess)
                    Debug.Log("[kiicloud]Set user to FriendsNomination!");
            });
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets Logining first because Login returns early in any other state. With a token, game
    /// information is fetched through RunAsync while the token login runs. Without a token,
    /// registration is tried, and it falls back to login when the account already exists.
    /// </summary>
    public void AutoLogin()
    {
        ChangeLoginState(KiiLoginState.Logining);
        if (!string.IsNullOrEmpty(CloudInitializing.Instance.Token))
        {
            Debug.Log("[kiicloud] LoginWithToken token = " + CloudInitializing.Instance.Token);
            BaseApplication.BaseSingleton.RunAsync(() =>
            {
                CloudStore.Instance.GetGameInformation(null);
            },
            () =>
            {

            });
            LoginKiiWithToken();
        }
        else
        {
            Debug.Log("[kiicloud] Register Login");
            RegisterToLogin();
        }
    }

    /// <summary>
    /// Sets the flow and then replaces CurrentUser, so every token attempt starts from an empty
    /// user. On failure, LogOut clears the token and resets the flow to None and the state to
    /// UnLogin. A later RetryAutoLogin then goes through AutoLogin to registration instead of the
    /// token path.
    /// </summary>
    void LoginKiiWithToken()
    {
        ChangeLoginFlow(KiiLoginFlow.TryLoginWithToken);
        CurrentUser = new CloudGameUser();
        if (CloudInitializing.Instance == null)
            return;
        GlobalVars.LoginFlowTime = Timer.GetSysTimeSinceStartUp();
        CurrentUser.LoginWithToken(CloudInitializing.Instance.Token, (loginuser, loginstate) =>
        {
            if (!loginstate.ResponseSuccess)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("LoginTrack:Login Time Fail", Timer.GetSysTimeSinceStartUp() - GlobalVars.LoginFlowTime);
                }
                ChangeLoginState(KiiLoginState.LoginFailed);
                LogOut();
                return;
            }
            // A successful response with no user returns without any state change, so the state
            // stays Logining.
            if (loginuser == null)
                return;
            Account = loginuser.Account;
            Debug.Log("[kiicloud] account: " + Account + "  number id:" + loginuser.NumberId);
            Debug.Log("[kiicloud] servertime:" + loginuser.ServerTime);
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("LoginTrack:Login Time Token", Timer.GetSysTimeSinceStartUp() - GlobalVars.LoginFlowTime);
            }
            LoadPublicData();
        });
    }
    

    /// <summary>
    /// When a social login is active, its ID becomes the account. If that ID is empty, the social
    /// login is cancelled and the device ID is used instead. Without a social login, m_account
    /// keeps whatever it held before, for example from an earlier SetupDeviceId call.
    /// </summary>
    string GenerateAccount()
    {
        if (SocialLoginManager.Instance.HasLogined())
        {
            m_account = SocialLoginManager.Instance.GetSocialLoginID();
            if (string.IsNullOrEmpty(m_account))
            {
                SocialLoginManager.Instance.CancelSDKLogin();
                Debug.Log("Social id is null!");
                SetupDeviceId();
            }
        }
        return m_account;
    }

    public static void SetupDeviceId()
    {
        m_account = TalkingDataGA.GetDeviceId();
    }

    /// <summary>
    /// Builds a new cloud user from local progress and defaults, then registers it. A timeout fails
    /// the login. Code 409 means the account already exists, so it logs in with the shared
    /// password. Success stores EnterGameDay and logs in. Any other error fails. Login succeeds
    /// here only because AutoLogin or RetryAutoLogin has already set the state to Logining.
    /// </summary>
    void RegisterToLogin()
    {
        ChangeLoginFlow(KiiLoginFlow.TryRegisterUser);
        Account = GenerateAccount();
        CurrentUser = new CloudGameUser();
        CurrentUser.Account = Account;
        CurrentUser.Passward = m_defaultPwd;
        CurrentUser.DisplayName = LocalUser.Current.GetDisplayName();
        CurrentUser["LastLoginPlatform"] = JToken.FromObject(0);
        CurrentUser["AvailabeStage"] = LocalUser.Current.StageAvailableCount;
        CurrentUser["TotalStar"] = LocalUser.Current.TotalStar;
        CurrentUser["NeedMoveHeadToNextStage"] = LocalUser.Current.NeedMoveHeadToNextStage;
        CurrentUser["FinishedStageCount"] = LocalUser.Current.FinishedStageCount;
        CurrentUser["ChallengeLevel"] = -1;
        CurrentUser["ChallengeRank"] = 0;
        // Picks a random built-in head index from 1 to 6, stored as a string. ChangeHead and
        // GetUserHeadStr treat this form as a local head.
        CurrentUser["HeadUrl"] = m_seed.Next(1, 7).ToString();
        CurrentUser["JoinVersion"] = GameEnviroment.Instance.clientVersionNumber.ToString();
        CurrentUser["JoinConfigVersion"] = 0;
        CurrentUser["Device"] = Application.platform.ToString();
        CurrentUser["UserType"] = KiiUserType.NewAnonymousUser.ToInt();
        CurrentUser["Scores"] = "0";
        CurrentUser["Stars"] = "0";
        CurrentUser["RiddleStars"] = "0";
        CurrentUser["Items"] = "0";
        CurrentUser["ChannelName"] = GameEnviroment.Instance.ChannelName;
        Debug.Log("[Cloud] try to register with:" + Account);
        CurrentUser.Register((servercode, state) =>
        {
            if (state.State == HTTPRequestStates.TimedOut)
            {
                ChangeLoginState(KiiLoginState.LoginFailed);
            }
            else if (!state.ResponseSuccess)
            {
                if (servercode == 409)
                {
                    Login(Account, m_defaultPwd);
                }
                else
                {
                    ChangeLoginState(KiiLoginState.LoginFailed);
                }
            }
            else if (state.ResponseSuccess)
            {
                DB.SetString("EnterGameDay", GlobalVars.ServerTime.ToString());
                Login(Account, m_defaultPwd);
            }
        });
    }

    /// <summary>
    /// First tries to log in to the platform ID through a separate CloudUser. If that succeeds, the
    /// account exists on the server and OnRegistered switches to it. Otherwise the current user is
    /// bound to the platform ID by updating its account, name and head. onError is not called on
    /// any path shown.
    /// </summary>
    public void RegeisterToLoginWithSocial(string platformid, string nickName, string headUrl = "", System.Action onSuccess = null, System.Action onError = null)
    {
        CloudUser findUser = new CloudUser();
        findUser.Account = platformid;
        findUser.Passward = m_defaultPwd;
        findUser.Login((user, state) =>
        {
            if (state.ResponseSuccess)
            {
                GlobalVars.GiveFacebookGold = 0;
                Debug.Log("[kiicloud] find social account in server!");
                Account = platformid;
                ChangeLoginFlow(KiiLoginFlow.TryRegisterUser);
                CurrentUser["UserType"] = KiiUserType.SocialUser.ToInt();
                OnRegistered(onSuccess, platformid);
            }
            else
            {
                Debug.Log("[kiicloud] regeister social account in server!");
                CurrentUser.Account = platformid;
                CurrentUser.DisplayName = nickName;
                // Replace changes every "https" in the URL to "http", the same conversion used for
                // published head URLs.
                CurrentUser["HeadUrl"] = headUrl.Replace("https", "http");
                CurrentUser["Version"] = GameEnviroment.Instance.clientVersionNumber.ToString();
                CurrentUser["UserType"] = KiiUserType.SocialUser.ToInt();
                CurrentUser["NewSocialUser"] = 1;
                CurrentUser.Update((newuser, state1) =>
                {
                    if (state1.ResponseSuccess)
                    {
                        if (onSuccess != null)
                            onSuccess();
                    }
                    else if (state1.ResponseCode == 409)  // user has exited
                    {
                        GlobalVars.GiveFacebookGold = 0;
                        Debug.Log("[kiicloud] server social account is exist!");
                        Account = platformid;
                        OnRegistered(onSuccess, platformid);
                    }
                    else
                    {
                        Debug.Log("[kiicloud] bind social account failed!");
                        ChangeLoginState(KiiLoginState.LoginFailed);
                    }
                });

            }
        });
    }

    /// <summary>
    /// Resets the user, deletes the cached identity keys and clears the token, so the next
    /// AutoLogin goes to registration. State becomes UnLogin through ChangeLoginState, so listeners
    /// are notified. Account and m_onLoginSuccess are not cleared.
    /// </summary>
    public void LogOut()
    {
        CurrentUser = new CloudGameUser();
        DB.DeleteKey("kiitoken");
        DB.DeleteKey("kiiEmail");
        DB.DeleteKey("HeadUrl");
        DB.DeleteKey("DisplayName");
        DB.DeleteKey("UserShortId");
        DB.DeleteKey("SocialHeadUrl");
        ChangeLoginFlow(KiiLoginFlow.None);
        ChangeLoginState(KiiLoginState.UnLogin);
        CloudInitializing.Instance.Token = string.Empty;
        GetNewProgress = false;
        GetNewProgressMsg = string.Empty;
    }

    /// <summary>
    /// Switches the session to account. When the current user is a different account and not a
    /// social user, Clear runs first, and the switch happens only if Clear succeeds. Logining is
    /// set after LogOut because LogOut leaves the state at UnLogin and Login would otherwise return
    /// at once.
    /// </summary>
    void OnRegistered(System.Action onSuccess, string account)
    {
        if (CurrentUser.Account != account && CurrentUser.UserType != KiiUserType.SocialUser)
        {
            CurrentUser.Clear(() =>
            {
                LogOut();
                ChangeLoginState(KiiLoginState.Logining);
                Login(account, m_defaultPwd, onSuccess);
            },
            () =>
            {
                ChangeLoginState(KiiLoginState.LoginFailed);
            });
            return;
        }

        LogOut();
        ChangeLoginState(KiiLoginState.Logining);
        Login(account, m_defaultPwd, onSuccess);
    }

    /// <summary>
    /// Cache entry: the texture once loaded, and whether a request for it is still pending.
    /// </summary>
    private class WebImg
    {
        public Texture2D Img;
        public bool IsDownloading;
    }

    /// <summary>
    /// Calls that arrive while a URL is still loading return without updating headTexture; only the
    /// first caller receives the result. Once the image is cached, later calls get it from
    /// EndLoadingHead at once. Any failure removes the entry and shows the built-in "Head1" image.
    /// </summary>
    public void DownLoadHead(string headurl, SocialHeadTexture headTexture)
    {
        if (m_downLoadHeadMap.ContainsKey(headurl))
        {
            if (m_downLoadHeadMap[headurl].IsDownloading)
                return;
            headTexture.EndLoadingHead(m_downLoadHeadMap[headurl].Img);
        }
        else
        {
            m_downLoadHeadMap.Add(headurl, new WebImg() { IsDownloading = true });
            headTexture.StartLoadingHead();
            HTTPRequest request = new HTTPRequest(new System.Uri(headurl), HTTPMethods.Get, false, false, (req, resp) =>
            {
                // If the target was destroyed before the response arrived, the entry is removed
                // without storing the image, so the next request downloads again.
                if (headTexture.hasDestroyed)
                {
                    m_downLoadHeadMap.Remove(headurl);
                    return;
                }
                if (resp != null)
                {
                    if (resp.IsSuccess)
                    {
                        if (resp.DataAsTexture2D != null)
                        {
                            // For GIFs, UniGif decodes the data in a coroutine and only the first
                            // frame is kept.
                            if (resp.GetHeaderValues("content-type").Exists(p => p == "image/gif"))
                            {
                                BaseApplication.BaseSingleton.StartCoroutine(UniGif.GetTextureListCoroutine(resp.Data, (list, l, w, h) =>
                                {
                                    m_downLoadHeadMap[headurl].Img = list[0].m_texture2d;
                                    m_downLoadHeadMap[headurl].IsDownloading = false;
                                    headTexture.EndLoadingHead(m_downLoadHeadMap[headurl].Img);
                                    // When the URL is the player's own head, assigning MyHeadImg
                                    // also raises OnDownloadHead.
                                    if (headurl == CurrentUser.HeadUrl)
                                        MyHeadImg = m_downLoadHeadMap[headurl].Img;
                                }, FilterMode.Bilinear, TextureWrapMode.Clamp, false));
                            }
                            else
                            {
                                // Textures larger than 100 pixels in either dimension are
                                // compressed before display and caching. Example: 128×64 is
                                // compressed, 100×100 is not.
                                if (resp.DataAsTexture2D.width > 100 || resp.DataAsTexture2D.height > 100)
                                    resp.DataAsTexture2D.Compress(false);
                                headTexture.EndLoadingHead(resp.DataAsTexture2D);
                                m_downLoadHeadMap[headurl].Img = resp.DataAsTexture2D;
                                m_downLoadHeadMap[headurl].IsDownloading = false;
                                if (headurl == CurrentUser.HeadUrl)
                                    MyHeadImg = m_downLoadHeadMap[headurl].Img;
                            }
                        }
                    }
                    else
                    {
                        m_downLoadHeadMap.Remove(headurl);
                        headTexture.TryDisplayHead("Head1");
                    }
                }
                else
                {
                    m_downLoadHeadMap.Remove(headurl);
                    headTexture.TryDisplayHead("Head1");
                }
            });
            HTTPManager.SendRequest(request);
        }
    }

    /// <summary>
    /// With no user, the current user's HeadUrl is returned only when it contains "http". Otherwise
    /// the local head ID is returned, so a numeric HeadUrl such as "4" falls back to LocalHead. For
    /// a given user, its HeadUrl is returned as stored.
    /// </summary>
    public string GetUserHeadStr(CloudGameUser user = null)
    {
        if (user == null)
        {
            if (CurrentUser != null && !string.IsNullOrEmpty(CurrentUser.HeadUrl) && CurrentUser.HeadUrl.Contains("http"))
                return CurrentUser.HeadUrl;
            return LocalUser.Current.LocalHead;
        }
        return user.HeadUrl;
    }


    /// <summary>
    /// Uses the same cache as the overload above. Calls that arrive while a URL is loading return
    /// without invoking callback. Failures remove the entry and pass null. Unlike the other
    /// overload, large textures are not compressed here.
    /// </summary>
    public void DownLoadHead(string headurl, System.Action<Texture2D> callback)
    {
        if (m_downLoadHeadMap.ContainsKey(headurl))
        {
            if (m_downLoadHeadMap[headurl].IsDownloading)
                return;
            if (callback != null)
                callback(m_downLoadHeadMap[headurl].Img);
        }
        else
        {
            m_downLoadHeadMap.Add(headurl, new WebImg() { IsDownloading = true });
            HTTPRequest request = new HTTPRequest(new System.Uri(headurl), HTTPMethods.Get, false, false, (req, resp) =>
            {
                if (resp != null)
                {
                    if (resp.IsSuccess)
                    {
                        if (resp.GetHeaderValues("content-type").Exists(p => p == "image/gif"))
                        {
                            BaseApplication.BaseSingleton.StartCoroutine(UniGif.GetTextureListCoroutine(resp.Data, (list, l, w, h) =>
                            {
                                m_downLoadHeadMap[headurl].Img = list[0].m_texture2d;
                                m_downLoadHeadMap[headurl].IsDownloading = false;
                                if (callback != null)
                                    callback(m_downLoadHeadMap[headurl].Img);
                            }, FilterMode.Bilinear, TextureWrapMode.Clamp, false));
                        }
                        else
                        {
                            m_downLoadHeadMap[headurl].Img = resp.DataAsTexture2D;
                            m_downLoadHeadMap[headurl].IsDownloading = false;
                            if (callback != null)
                                callback(resp.DataAsTexture2D);
                        }

                    }
                    else
                    {
                        m_downLoadHeadMap.Remove(headurl);
                        if (callback != null)
                            callback(null);
                    }
                }
                else
                {
                    m_downLoadHeadMap.Remove(headurl);
                    if (callback != null)
                        callback(null);
                }
            });
            HTTPManager.SendRequest(request);
        }
    }

    /// <summary>
    /// Coroutine that downloads the head, shows it through MyHeadImg and then uploads it. For a
    /// GIF, the first frame is encoded as JPG before upload, and yield break skips the plain-image
    /// path. A download error is only logged and callback is not invoked.
    /// </summary>
    public IEnumerator SaveHeadImg(string headUrl, System.Action callback = null)
    {
        Debug.Log("[kiicloud]try save head url" + headUrl);
        WWW www = new WWW(headUrl);
        yield return www;
        if (www.error != null)
        {
            Debug.LogError(www.error);
        }
        else
        {
            if (www.responseHeaders["CONTENT-TYPE"] == "image/gif")
            {
                BaseApplication.BaseSingleton.StartCoroutine(UniGif.GetTextureListCoroutine(www.bytes, (list, l, w, h) =>
                {
                    MyHeadImg = list[0].m_texture2d;
                    UploadHeadImage(list[0].m_texture2d.EncodeToJPG(), callback);
                }, FilterMode.Bilinear, TextureWrapMode.Clamp, false));
                yield break;
            }
            MyHeadImg = www.texture;
            UploadHeadImage(www.bytes, callback);
        }
    }

    /// <summary>
    /// Sets the state directly, so OnLoginStateChange listeners and analytics are not notified.
    /// RetryAutoLogin does nothing while in this state.
    /// </summary>
    public void OffLineMode()
    {
        CurrLoginState = KiiLoginState.OffLine;
    }

    /// <summary>
    /// Three asynchronous steps run in order: create an object in the head bucket, upload the image
    /// bytes into its body, then publish it. The published URL, with "https" changed to "http", is
    /// stored in DB and CurrentUser.HeadUrl, and then the user data is saved. callback runs after a
    /// successful publish and also when either earlier step fails.
    /// </summary>
    public void UploadHeadImage(byte[] bytes, System.Action callback)
    {
        CloudFileBucket fileBucket = new CloudFileBucket("HeadBucket", BucketScope.Application);
        CloudObject headObj = fileBucket.CreateNewObj();
        headObj.Save((nd, state) =>
        {
            if (state.ResponseSuccess)
            {
                Debug.Log("save obj success! nd=" + nd);
                nd.Body.UploadImgBody(bytes, (ud, imgstate) =>
                {
                    if (imgstate.ResponseSuccess)
                    {
                        Debug.Log("save img success!");
                        ud.Body.Publish(url =>
                        {
                            Debug.Log("[kiicloud] publish head url success! " + url);
                            url = url.Replace("https", "http");
                            DB.SetString("HeadUrl", url);
                            CurrentUser.HeadUrl = url;
                            DB.DeleteKey("SocialHeadUrl");
                            if (callback != null)
                                callback();
                            UploadUserData();
                        });
                    }
                    else
                    {
                        Debug.Log("[kiicloud] upload head error!");
                        if (callback != null)
                            callback();
                    }
                });
            }
            else
            {
                Debug.Log("[kiicloud] save head obj error!");
                if (callback != null)
                    callback();
            }
        });
    }

    /// <summary>
    /// Works only after a successful login. A call made while another upload is running is dropped,
    /// and its callbacks never run. SyncDataToCloud and OnUploadDataToServer run before Save, so
    /// changes made by listeners are included in the save. Core resource changes are cleared only
    /// after a successful save.
    /// </summary>
    public void UploadUserData(System.Action onSuccess = null, System.Action onError = null)
    {
        if (CurrLoginState != KiiLoginState.LoginSuccess)
            return;
        if (IsUploadingUserData)
            return;
        IsUploadingUserData = true;
        CloudSyncManager.Instance.SyncDataToCloud();
        if (OnUploadDataToServer != null)
            OnUploadDataToServer();

        CurrentUser.Save(() =>
        {
            IsUploadingUserData = false;
            DB.ClearCoreResourceChange();
            if (onSuccess != null)
                onSuccess();
        }, () =>
        {
            IsUploadingUserData = false;
            if (onError != null)
                onError();
        });
    }
}
