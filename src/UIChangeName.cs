/*
 * Lets the player pick a display name and one of six head icons, then sends both to the cloud
 * login service and saves the head locally. OnCreate wires the name field, the OK, cancel and
 * social login buttons, and builds the head grid. OnShow resets the selection from the stored head
 * number and refills the name. ShowChangeNameUI stores a callback and message before popping the
 * window up, and the OK handler runs that callback once after a save. The chosen head is held in
 * m_headNum as a 1-based number shared by the head click handler, OnShow and the OK handler.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class UIChangeName : UIWindow
{
    UIInput m_nameTxt;
    /// <summary>
    /// Selected head as a 1-based position in m_heads, so 1 to 6 once a head is clicked; it is
    /// stored as LocalHead when OK succeeds.
    /// </summary>
    int m_headNum;
    /// <summary>
    /// Six buttons laid out by OnCreate as two rows of three; slot k shows sprite "Head" + (k+1).
    /// </summary>
    UIButton[] m_heads = new UIButton[6];
    UIButton m_okBt;
    UIButton m_socialLoginBtn;
    UILabel m_messageLabel;

    /// <summary>
    /// Set by ShowChangeNameUI, run once after a successful OK and then cleared; the cancel button
    /// leaves it untouched.
    /// </summary>
    System.Action m_callback;

    public UIChangeName()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_nameTxt = GetChildComponent<UIInput>("NameTxt");
        m_okBt = GetChildComponent<UIButton>("OKBtn");
        m_socialLoginBtn = GetChildComponent<UIButton>("SocialLoginBtn");
        m_socialLoginBtn.gameObject.SetActive(true);
        SocialLoginManager.Instance.RefreshLoginBtn(m_socialLoginBtn.gameObject);
        // After a social login completes, the popup closes and any visible challenge list or user
        // info window is refreshed, the user info window with empty ids.
        UIToolkits.AddChildComponentMouseClick(m_socialLoginBtn.gameObject, () =>
        {
            SocialLoginManager.Instance.Login(() => {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                if (UIWindowManager.Singleton.GetUIWindow<UIChallengeList>() != null && UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().Visible)
                {
                    UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshList();
                }
                if (UIWindowManager.Singleton.GetUIWindow<UIUserInfo>() != null && UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().Visible)
                {
                    UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(string.Empty, string.Empty, string.Empty);
                }
            });
        });
        // Keeps the OK button and hint label in step with every edit of the name field.
        EventDelegate.Set(m_nameTxt.onChange, RefreshOKBtnState);

        m_messageLabel = GetChildComponent<UILabel>("MessageLabel");

        AddChildComponentMouseClick("OKBtn", () =>
            {
                string nameStr = m_nameTxt.value;
                // Names under 3 characters are rejected here, while RefreshOKBtnState enables OK
                // only from 4 characters up.
                if (nameStr.Length < 3)
                {
                    GetChildComponent<UILabel>("EnterNameLabel").text = Localization.Get("UINameInvalid");
                    return;
                }
                else if(nameStr.ToLower() == "anonymous user" 
                    || nameStr.ToLower() == "admin" 
                    || nameStr.ToLower() == "administrator"
                    || nameStr.ToLower().Contains("fuck")
                    || nameStr == Localization.Get("UINameLimit"))
                {
                    // Reached for reserved names compared in lower case, names containing a
                    // blocked word, or input equal to the name-limit hint text.
                    GetChildComponent<UILabel>("EnterNameLabel").text = Localization.Get("UINameInvalid");
                    return;
                }
                else if(nameStr == Localization.Get("UINameInvalid"))
                {
                    // Input equal to the invalid-name hint text is dropped without a message, as
                    // is blank input below.
                    return;
                }
                else if (nameStr.IsNullOrWhiteSpace() == true)
                {
                    return;
                }
                
                

                // Name and head go to the cloud, the head is also saved locally under LocalHead,
                // then user data is uploaded; only after that are dependent views refreshed and
                // the popup closed.
                CloudLoginManager.Instance.ChangeName(nameStr);
                LocalUser.Current.LocalHead = m_headNum.ToString();
                DB.SetString("LocalHead", LocalUser.Current.LocalHead);
                CloudLoginManager.Instance.ChangeHead(LocalUser.Current.LocalHead.ToString());
                CloudLoginManager.Instance.UploadUserData(null,null);
                if (MapController.Instance != null)
                {
                    MapController.Instance.RefreshMySocialHead();
                }
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                if (UIWindowManager.Singleton.GetUIWindow<UIChallengeList>() != null && UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().Visible)
                {
                    UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshList();
                }

                if(UIWindowManager.Singleton.GetUIWindow<UIUserInfo>() != null && UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().Visible)
                {
                   UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowMyDetials();
                }

                // The callback runs after the popup has closed, and clearing it stops a later OK
                // from running it again.
                if (m_callback != null)
                {
                    m_callback();
                }
                m_callback = null;
            });
        AddChildComponentMouseClick("CancelBtn", () =>
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                if (GameEnviroment.Instance.EnableGA)
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:CancelChangeName");
            });

        // Head1 is reused as the first cell and cloned for the other five, each clone offset 100
        // units right per column and 70 down per row. Example: index 4 is i=1, j=1, so it sits 100
        // right and 70 below Head1 and shows "Head5".
        Transform headTrans = GetChildComponent<Transform>("Head1");
        int index = 0;
        for (int i = 0; i < 2; ++i)
        {
            for (int j = 0; j < 3; ++j)
            {
                GameObject newGo = null;
                if (i == 0 && j == 0)
                {
                    newGo = headTrans.gameObject;
                }
                else
                {
                    newGo = (GameObject)Object.Instantiate(headTrans.gameObject);
                    newGo.transform.parent = headTrans.parent;
                    newGo.transform.localScale = headTrans.localScale;
                    newGo.transform.localPosition = headTrans.localPosition;
                    newGo.transform.LocalPositionX(headTrans.localPosition.x + 100 * j);
                    newGo.transform.LocalPositionY(headTrans.localPosition.y - 70 * i);
                }

                m_heads[index] = newGo.GetComponent<UIButton>();
                m_heads[index].normalSprite = "Head" + (index + 1);
                UIToolkits.AddChildComponentMouseClick(m_heads[index].gameObject, () =>
                    {
                        // One handler body serves all six heads, so UIButton.current tells which
                        // fired; every head is re-enabled and unmarked, then the chosen one is
                        // disabled, marked and its position stored.
                        UIButton headBtn = UIButton.current;
                        if (headBtn != null)
                        {
                            foreach (UIButton item in m_heads)
                            {
                                item.isEnabled = true;
                                item.transform.FindComponent<UISprite>("selected").gameObject.SetActive(false);
                            }
                            headBtn.isEnabled = false;
                            // IndexOf gives 0 to 5 here, so m_headNum becomes 1 to 6.
                            m_headNum = System.Array.IndexOf(m_heads, headBtn) + 1;
                            headBtn.transform.FindComponent<UISprite>("selected").gameObject.SetActive(true);
                        }
                    });
                index++;
            }
        }
    }

    private void RefreshOKBtnState()
    {
        // OK is enabled only for names longer than 3 characters; the label switches between the
        // enter-name and name-limit hints.
        if (m_nameTxt.value.Length > 3)
        {
            m_okBt.isEnabled = true;
            this.GetChildComponent<UILabel>("EnterNameLabel").text = Localization.Get("UIEnterName");
        }
        else
        {
            m_okBt.isEnabled = false;
            this.GetChildComponent<UILabel>("EnterNameLabel").text = Localization.Get("UINameLimit");
        }
    }

    public void OnBack()
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
    }

    public override void OnHide()
    {

        base.OnHide();
    }

    public override void OnShow()
    {
        base.OnShow();
        int index = 0;
        // An empty stored head falls back to "1" so the ToInt calls below yield a valid head
        // number.
        if (LocalUser.Current.LocalHead == string.Empty)
        {
            LocalUser.Current.LocalHead = "1";
        }
        foreach (UIButton btn in m_heads)
        {
            btn.isEnabled = true;
            
            // Marks only the button whose 1-based position matches the stored head, e.g. LocalHead
            // "3" marks m_heads[2]; all buttons stay enabled, unlike after a click.
            if (index+1 ==  LocalUser.Current.LocalHead.ToInt())
                btn.transform.FindComponent<UISprite>("selected").gameObject.SetActive(true);
            else
                btn.transform.FindComponent<UISprite>("selected").gameObject.SetActive(false);

            index = index + 1;
        }
        
        m_headNum = LocalUser.Current.LocalHead.ToInt();
        //updata ok button state
        RefreshOKBtnState();
        m_nameTxt.value = LocalUser.Current.GetDisplayName();
        m_nameTxt.isSelected = true;
        // The social login button is shown only when a social login adapter has been created.
        m_socialLoginBtn.gameObject.SetActive(SocialLoginManager.Instance.HasCreatedSocialLoginAdapter());
    }

    public void ShowChangeNameUI(string str, System.Action callback)
    {
        // The message text and callback are set before the popup is shown, so the OK handler finds
        // the callback.
        m_callback = callback;
        m_messageLabel.text = str;
        BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(this);
    }
}
