/*
 * Base class for a social platform connection. Subclasses supply Login and DoInit, while Update
 * runs a polled state machine. LoginToSocial enters LoginingToSocial, the Login callback sets
 * LoginingToSocialSuc, and Update then calls GetSocialDataFromKii, which binds Me and HeadUrl to
 * the cloud user and imports social data until EndLogin. Logout records a reason and sets LogOut,
 * often from a message box, and the next Update clears the stored token and heads. Head textures
 * are cached per user id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public enum SocialLoginingState
{
    UnLogin,
    LoginingToSocial,
    LoginingToSocialSuc,
    LoginingToSocialFailed,
    GettingSocialData,
    EndLogin,
    LogOut,
    BadNetwork,
}


/// <summary>
/// Manual logins register the social profile with the cloud login; Auto logins reach the data step
/// only after the cloud login succeeded and just import social data.
/// </summary>
public enum LoginType
{
    Manual,
    Auto,
}

/// <summary>
/// Reason given to Logout; it selects the prompt shown and what Update does after LogOut.
/// </summary>
public enum SocialLogOutState
{
    None,
    LogOutWithUpload,
    LogOutForSocialManager,
    LogOutForAccountError,
    LogOutByUserCancel,
    LogOutForTokenTimeOut,
}

public abstract class SocialPlatform
{
    /// <summary>
    /// Reason from the last Logout; Update keeps LogOutWithUpload but resets any other reason to
    /// None once LogOut is handled.
    /// </summary>
    private SocialLogOutState m_logoutState = SocialLogOutState.None;
    /// <summary>
    /// The WWW coroutine error paths null this after calling it, so each assignment fires at most
    /// once; AutoLoginToSocial sets it to fail the login, and a finished import clears it.
    /// </summary>
    public System.Action OnError;
    private bool m_isinit;
    public List<SocialUser> FriendsOutsideGameList;
    /// <summary>
    /// Seconds Update allows in LoginingToSocial before marking the login failed.
    /// </summary>
    public readonly float ConnectTimeOut = 60;
    public float                                           m_curStateStartTime        = 0f;
    private SocialLoginingState                            m_curSocialState           = SocialLoginingState.UnLogin;
    public string                                          HeadUrl;
    public string APIUrl = string.Empty;
    
    /// <summary>
    /// Set when a manual GetSocialDataFromKii finds the cloud login not in progress; Update binds
    /// once the cloud login reports LoginSuccess.
    /// </summary>
    private bool                                           m_isWaittingKiiLogin       = false;

    /// <summary>
    /// Head display objects per user id, notified by GetImageDataFromPlatform and hidden by
    /// HideHead; NeedRequestHead stays true while an id has no entry here.
    /// </summary>
    private Dictionary<string, List<SocialHeadTexture>>    m_headMap                  = new Dictionary<string, List<SocialHeadTexture>>();
    /// <summary>
    /// First downloaded texture per user id; later downloads for the same id don't replace it.
    /// </summary>
    private Dictionary<string, Texture2D>                  m_headTextureMap           = new Dictionary<string, Texture2D>();

    protected SocialPlatform()
    {

    }
    public bool IsLoginSuc()
    {
        return CurLoginState == SocialLoginingState.EndLogin;
    }
    public Texture2D MyHead { get; set; }
    public SocialMe Me { get; set; }
    public SocialLoginingState CurLoginState
    {  get 
        { 
            return m_curSocialState; 
        }
        // On every set to LogOut, the wait window opens only for an upload logout while the cloud
        // login hasn't succeeded and no popup is open.
        set
        {
            m_curSocialState = value;
            if (CurLoginState == SocialLoginingState.LogOut 
                && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess
                && BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() == null
                && m_logoutState == SocialLogOutState.LogOutWithUpload)
            {
                UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWait(30f, Localization.Get("FacebookLogingout"));
                UIWindowManager.Singleton.GetUIWindow<UIWait>().SetCancelDisplayTime(0f);
            }
        }
    }
    public LoginType CurLoginType { get; set; }
    public string Token { get; set; }


    public virtual string GetSocialUserId()
    {
        return string.Empty;
    }
    /// <summary>
    /// Runs once; the saved token is loaded before DoInit, so subclasses can read Token there.
    /// </summary>
    public void Init()
    {
        if(m_isinit == false)
        {


            m_isinit = true;


            Token = DB.GetString("SocialToken");
            DoInit();
        }
    }

    protected virtual void DoInit()
    {

    }

    public bool NeedRequestHead(string userid)
    {
        return !m_headMap.ContainsKey(userid);
    }

    /// <summary>
    /// Null until a texture for this id has been downloaded.
    /// </summary>
    public Texture2D GetHead(string userid)
    {
        if (m_headTextureMap.ContainsKey(userid))
        {
            return m_headTextureMap[userid];
        }
        return null;
    }

    /// <summary>
    /// The base version only installs an OnError that marks the social login failed.
    /// </summary>
    public virtual void AutoLoginToSocial()
    {
        OnError = () =>
            {
                CurLoginState = SocialLoginingState.LoginingToSocialFailed;
            };
    }

    public virtual void GetFriendsOutsideGameData(Action<List<SocialUser>> getFriendsCallback)
    {

    }


    public virtual void LoginToSocial(System.Action callback = null)
    {
        try
        {
            // Starts only from UnLogin or LoginingToSocialFailed, so calls during a login or after
            // EndLogin are ignored.
            if ((CurLoginState != SocialLoginingState.UnLogin && CurLoginState != SocialLoginingState.LoginingToSocialFailed))
            {
                return;
            }

            CurLoginType = LoginType.Manual;
            CurLoginState = SocialLoginingState.LoginingToSocial;
            m_curStateStartTime = Timer.GetSysTimeSinceStartUp();
            Login(() =>
            {
                // If ShutDownSocialConnecting is set, the state stays LoginingToSocial until
                // Update's timeout fails it.
                if (GlobalVars.ShutDownSocialConnecting == true)
                    return;
               
                CurLoginState = SocialLoginingState.LoginingToSocialSuc;
            });
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
    }


    public virtual void GetSocialDataFromKii()
    {
        try
        {


            CurLoginState = SocialLoginingState.GettingSocialData;
            if (CurLoginType == LoginType.Manual)
            {
                // A manual login binds immediately only while the cloud login is in progress;
                // otherwise it waits for Update. The state is already GettingSocialData, so Update
                // won't call this again.
                if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.Logining)
                {
                    m_isWaittingKiiLogin = true;
                    return;
                }

                LoginToKiiWithSocialData();
            }
            else
            {
                // Auto logins only import social data, then finish at EndLogin and refresh the
                // login UI.
                CloudSocialLoginManager.ImportSocialDatas(() =>
                    {
                        CurLoginState = SocialLoginingState.EndLogin;
                        OnError = null;
                        UIWindowManager.Singleton.GetUIWindow<UILogin>().RefreshLoginUI(SocialLoginState.UnLogin);
                    });
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Registers the cloud user with Me's id and name and HeadUrl, then imports social data; the
    /// result is EndLogin only if the cloud login has succeeded by then, otherwise
    /// LoginingToSocialFailed. No failure callback is passed to the registration.
    /// </summary>
    private void LoginToKiiWithSocialData()
    {
        CloudLoginManager.Instance.RegeisterToLoginWithSocial(Me.Id, Me.Name, HeadUrl, () =>
            {
                // ShutDownSocialConnecting aborts at each callback, leaving the state unchanged.
                if (GlobalVars.ShutDownSocialConnecting == true)
                    return;

                CloudSocialLoginManager.ImportSocialDatas(() =>
                    {
                        if (GlobalVars.ShutDownSocialConnecting == true)
                            return;

                        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
                        {
                            // The connect reward is granted once: GiveFacebookGold is zeroed in
                            // memory and DB after adding the coins, and gold keeps the amount for
                            // the analytics events.
                            if(GlobalVars.GiveFacebookGold > 0)
                            {
                                int gold = GlobalVars.GiveFacebookGold;
                                PaymentManager.CoinsEvent = "Facebook";
                                PaymentManager.GetInstance().AddCoins(GlobalVars.GiveFacebookGold, true);
                                GlobalVars.GiveFacebookGold = 0;
                                DB.SetInt("GiveFacebookGold", GlobalVars.GiveFacebookGold);

                                if (GameEnviroment.Instance.EnableGA)
                                {
                                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source,
                                    "Coins", gold, "Func", "BindToFacebook");
                                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GetFreeCoins:Connect To Facebook", gold);
                                }
                                TDGAVirtualCurrency.OnReward(100d, "Connect To Facebook Reward");
                            }

                            CurLoginState = SocialLoginingState.EndLogin;
                            OnError = null;
                        }
                        else
                        {    
                            CurLoginState = SocialLoginingState.LoginingToSocialFailed;
                        }
                        UIWindowManager.Singleton.GetUIWindow<UILogin>().RefreshLoginUI(SocialLoginState.UnLogin);
                    });

            }, null);
    }

    /// <summary>
    /// An expired token starts the timeout logout prompt, but Token is only cleared when Update
    /// later handles LogOut, so this call can still return true.
    /// </summary>
    public bool HasSocialToken()
    {
        if(IsTokenTimeOut())
        {
            Logout(SocialLogOutState.LogOutForTokenTimeOut);
        }
        return string.IsNullOrEmpty(Token) == false;
    }

    /// <summary>
    /// Reads the expiry that SetToken stored as ticks; a missing or empty value counts as not
    /// expired. Less than one whole day left counts as expired: 23 hours gives Days 0 and true, and
    /// a past date gives a negative count and true.
    /// </summary>
    public bool IsTokenTimeOut()
    {
        long ticks = 0L;
        if (DB.HasKey("SocialTokenTimeOutDate"))
        {
            string date = DB.GetString("SocialTokenTimeOutDate");
            if (string.IsNullOrEmpty(date))
                return false;

            ticks = Convert.ToInt64(DB.GetString("SocialTokenTimeOutDate"));
        }
        else
        {
            return false;
        }
        
        DateTime datetime = new DateTime(ticks);

        TimeSpan timeSpan = datetime - DateTime.Now;

        if(timeSpan.Days < 1)
        {
            return true;
        }

        return false;
    }

    public void SetToken(string token)
    {
        DB.SetString("SocialToken", token);
        // Expiry is 45 days from now, stored as a tick string that IsTokenTimeOut parses back.
        DB.SetString("SocialTokenTimeOutDate", DateTime.Now.AddDays(45).Ticks.ToString());
        Token = token;
    }



    public virtual void Login(System.Action callback)
    {

    }

    /// <summary>
    /// Polled each frame; exceptions are logged so one failing step doesn't stop later frames.
    /// </summary>
    public virtual void Update()
    {
        try
        {
            if (CurLoginState == SocialLoginingState.LoginingToSocial && Timer.GetSysTimeSinceStartUp() - m_curStateStartTime > ConnectTimeOut)
            {
                CurLoginState = SocialLoginingState.LoginingToSocialFailed;
                if (GameEnviroment.Instance.EnableGA)
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Social:Login Faceboook TimeOut");
            }

            if(CurLoginState == SocialLoginingState.GettingSocialData)
            {
                if(m_isWaittingKiiLogin && CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
                {
                    m_isWaittingKiiLogin = false;
                    LoginToKiiWithSocialData();
                }
            }

            // Manual logins fetch social data at once; Auto logins stay in LoginingToSocialSuc
            // until the cloud login succeeds.
            if (CurLoginState == SocialLoginingState.LoginingToSocialSuc)
            {
                if (CurLoginType == LoginType.Auto)
                {
                    if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
                        GetSocialDataFromKii();
                }
                else
                {
                    GetSocialDataFromKii();
                }
            }

            // Clears the token, its stored expiry and the heads, and resets to Manual and UnLogin.
            // An upload logout with a successful cloud login also logs out, clears progress and
            // quits; any other reason resets to None and logs out of the cloud.
            if (CurLoginState == SocialLoginingState.LogOut)
            {

                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                Token = string.Empty;
                DB.SetString("SocialToken", string.Empty);
                DB.SetString("SocialTokenTimeOutDate", string.Empty);
                HideHead();
                CurLoginType = LoginType.Manual;
                CurLoginState = SocialLoginingState.UnLogin;
                MyHead = null;

                if (m_logoutState == SocialLogOutState.LogOutWithUpload)
                {
                    if(CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
                    {
                        Debug.Log("[social] logout social success!");

                        CloudLoginManager.Instance.LogOut();
                        CloudStore.Instance.ClearLocalProgress();
                        Application.Quit();
                    }
                }
                else
                {
                     m_logoutState = SocialLogOutState.None;
                    CloudLoginManager.Instance.LogOut();
                    Debug.Log("[social] logout social success!");
                }
            }
        }
        catch(Exception ex)
        {
            Debug.LogError(ex);
        }
       
    }

    /// <summary>
    /// Three reasons show a localized message box and set LogOut in its callback.
    /// LogOutForSocialManager only records the reason. Any other reason needs a successful cloud
    /// login: pending user info is uploaded under a wait window before LogOut, or LogOut is set at
    /// once; otherwise a bad-network message is shown.
    /// </summary>
    public virtual void Logout(SocialLogOutState logoutState)
    {
        m_logoutState = logoutState;
        if(logoutState == SocialLogOutState.LogOutForAccountError)
        {
            UIMessageBox.Show(Localization.Get("ErrorDataRepair"), false, ()=>
                {
                    CurLoginState = SocialLoginingState.LogOut;
                });
        }
        else if(logoutState == SocialLogOutState.LogOutByUserCancel)
        {
            UIMessageBox.Show(Localization.Get("FacebookLoginCancel"), false, () =>
            {
                    CurLoginState = SocialLoginingState.LogOut;
            });
        }
        else if (logoutState == SocialLogOutState.LogOutForTokenTimeOut)
        {
            UIMessageBox.Show(Localization.Get("TokenHasTimeOut"), false, () =>
            {
                CurLoginState = SocialLoginingState.LogOut;
            });
        }
        else if(logoutState != SocialLogOutState.LogOutForSocialManager)
        {
            if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
            {
                if (GlobalVars.NeedSaveUserInfo > 0)
                {
                    UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWait(30f, Localization.Get("WaitUploadProgress"));
                    CloudLoginManager.Instance.UploadUserData(() =>
                        {
                            CurLoginState = SocialLoginingState.LogOut;
                            UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
                        });
                    UIWindowManager.Singleton.GetUIWindow<UIWait>().SetCancelDisplayTime(0f);
                }
                else
                {
                    CurLoginState = SocialLoginingState.LogOut;
                    LoginState.Instance.ClosePopUpWindow();
                }
            }
            else
            {
                UIMessageBox.Show(Localization.Get("FbLogOutBadNetWrok"), false);
            }
        }
    }

    /// <summary>
    /// Text request coroutine: a construction failure, request error or callback exception fires
    /// OnError and clears it; otherwise callback receives the response text.
    /// </summary>
    public System.Collections.IEnumerator GetStringDataFromPlatform(string url, System.Action<string> callback)
    {
        WWW www = null;
        try
        {
            www = new WWW(url);
        }
        catch
        {
            if (OnError != null)
            {
                OnError();
                OnError = null;
            }
        }

        yield return www;
        if (www.error != null)
        {
            Debug.LogError("[social] " + www.error);
            if (OnError != null)
            {
                OnError();
                OnError = null;
            }
            yield break;
        }

        try
        {
            callback(www.text);
        }
        catch
        {
            if (OnError != null)
            {
                OnError();
                OnError = null;
            }
        }
    }

    /// <summary>
    /// Head image coroutine: on success it notifies each registered head object for id and caches
    /// the first texture. callback runs even after an error, and its exceptions are swallowed.
    /// </summary>
    public System.Collections.IEnumerator GetImageDataFromPlatform(string id, string url, System.Action<string, Texture2D> callback)
    {
        WWW www = null;
        try
        {
            www = new WWW(url);
        }
        catch
        {

        }
        yield return www;
        if (www.error != null)
        {
            Debug.LogError("[social] " + www.error);
        }
        else
        {

            if (string.IsNullOrEmpty(id) == false)
            {
                if (m_headMap.ContainsKey(id))
                {
                    foreach (var headtex in m_headMap[id])
                    {
                        headtex.EndLoadingHead(www.texture);
                    }
                }

                if (m_headTextureMap.ContainsKey(id) == false)
                {
                    m_headTextureMap.Add(id, www.texture);
                }
            }
            else
            {
                Debug.LogError("[social] id is null");
            }
        }


        try
        {
            if (callback != null)
            {
                callback(id, www.texture);
            }
        }
        catch
        {

        }
    }

    /// <summary>
    /// Hides every registered head object; the texture cache is left as it is.
    /// </summary>
    public void HideHead()
    {
        foreach (var list in m_headMap.Values)
        {
            foreach (var tex in list)
            {
                tex.HideImg();
            }
        }
    }
}
