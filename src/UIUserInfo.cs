/*
 * Profile popup that shows either the local player's stats or another user's stats fetched from
 * the cloud store. OnCreate builds the UI once: one pet card per PetManager.PetsList entry, cloned
 * from the "PetCard1" template, and six head-picture buttons in a 3-row by 2-column grid, cloned
 * from "Head1". ShowDetailsByUserId is the entry point. An empty id, or the player's own id, leads
 * to ShowMyDetials; any other id loads data asynchronously and passes it to ShowOtherUserDetials.
 * m_currendUserId separates the two modes and gates liking, pet card clicks and the one-time stat
 * refresh in OnUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIUserInfo : UIWindow
{
    private UILabel m_nameLabel;

    /// <summary>
    /// Card transforms created in OnCreate, one per PetManager.PetsList entry; RefreshPetList shows
    /// the first N for the current pets and hides the rest.
    /// </summary>
    private List<Transform> m_petBtns = new List<Transform>();
    private SocialHeadTexture m_myhead;
    /// <summary>
    /// Head buttons ordered row by row; index i uses sprite "Head"+(i+1) and stores LocalHead value
    /// i+1 when picked.
    /// </summary>
    private UIButton[] m_heads = new UIButton[6];
    private TweenScale m_headScale;
    /// <summary>
    /// When this is non-empty at close, it is sent to CloudLoginManager.ChangeName and then
    /// cleared.
    /// </summary>
    private string m_name;
    /// <summary>
    /// Id of the user being viewed; an empty string means the local player, which allows pet card
    /// clicks and hides the like button.
    /// </summary>
    private string m_currendUserId;

    private TweenScale m_tipScale;

    private Transform m_petcard;
    private UIButton m_sentimentBtn;
    private UIButton m_changeNameBtn;

    private TweenPosition m_sentimentScale;

    private TweenScale m_copyTip;


    /// <summary>
    /// While true, OnBack ignores close requests.
    /// </summary>
    private bool m_waitingFlyEffect = false;


    private UIScrollView m_scrollview;

    /// <summary>
    /// Makes OnUpdate refresh the stat labels only once per window instance after cloud login
    /// succeeds.
    /// </summary>
    private bool m_hasSyncPetPoint = false;


    public UIUserInfo()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();

        m_nameLabel = GetChildComponent<UILabel>("NameText");
        m_myhead = GetChildComponent<SocialHeadTexture>("MapHead");
        m_changeNameBtn = GetChildComponent<UIButton>("EditNameBtn");
        m_headScale = GetChildComponent<TweenScale>("HeadBoard");
        m_tipScale = GetChildComponent<TweenScale>("UITip");
        m_sentimentBtn = GetChildComponent<UIButton>("SentimentBtn");
        m_sentimentScale = GetChildComponent<TweenPosition>("SentimentBtn");
        m_copyTip = GetChildComponent<TweenScale>("UICopyTip");
        m_scrollview = GetChildComponent<UIScrollView>("ListPet");

        AddChildComponentMouseClick("Main", () =>
        {
            HideTip();
        });

        AddChildComponentMouseClick("UITip", () =>
        {
            HideTip();
        });

        // Shows the shared tip bubble beside the first help button. The tween is reset so it
        // replays from the start, and onFinished is cleared so a pending deactivate callback from
        // HideTip cannot hide the bubble again.
        AddChildComponentMouseClick("WhatBtn1", () =>
        {
            m_tipScale.gameObject.SetActive(true);
            m_tipScale.transform.localPosition = new Vector3(200f, -75f, 0f);
            m_tipScale.direction = AnimationOrTween.Direction.Forward;
            m_tipScale.ResetToBeginning();
            m_tipScale.onFinished.Clear();
            m_tipScale.PlayForward();
            GetChildComponent<UILabel>("TipContent").text = Localization.Get("UserInfoTip1");
        });

        // Same as WhatBtn1, but the bubble sits 51 units lower for the second help text.
        AddChildComponentMouseClick("WhatBtn2", () =>
        {
            m_tipScale.gameObject.SetActive(true);
            m_tipScale.transform.localPosition = new Vector3(200f, -126f, 0f);
            m_tipScale.direction = AnimationOrTween.Direction.Forward;
            m_tipScale.ResetToBeginning();
            m_tipScale.onFinished.Clear();
            m_tipScale.PlayForward();
            GetChildComponent<UILabel>("TipContent").text = Localization.Get("UserInfoTip2");
        });

        AddChildComponentMouseClick("CancelBtn", () =>
        {
            GetChildComponent<UISprite>("PopDark").gameObject.SetActive(false);
            HideTip();
            OnBack();
        });

        // Liking another user: fetch their data, add one to their Sentiment and save it, and
        // record locally that they were liked. The button is disabled first so a second tap cannot
        // send another like while the fetch is pending.
        AddChildComponentMouseClick("SentimentBtn", () =>
        {
            if (string.IsNullOrEmpty(m_currendUserId))
            {
                return;
            }
            m_sentimentBtn.isEnabled = false;
            CloudStore.Instance.GetOtherUserInfo(m_currendUserId, true, (userdata) =>
            {
                HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, m_sentimentBtn.transform, 2);
                userdata.PublicData.Sentiment++;
                userdata.PublicData.Save((obj, state) =>
                {
                    // The player's own total rises only once the save callback runs.
                    LocalUser.Current.GameStatistics.TotalSentiment++;
                });
                LocalUser.Current.SaveSentimentRecord(m_currendUserId);
                    // Closing stays blocked until the praise effect completes plus a 2-second
                    // delay; then the HUD items are hidden and the close button works again.
                    GetChildComponent<UIButton>("CancelBtn").isEnabled = false;
                    m_sentimentScale.ResetToBeginning();
                    HudManager.Instance.SetShowItem(false,false,false,true,false,false,false);
                    HudManager.Instance.PraiseUser(m_currendUserId,m_sentimentBtn,()=>
                    {
                        Timer.AddDelayFunc(2, () =>
                        {
                            HudManager.Instance.HideAllItem();
                            GetChildComponent<UIButton>("CancelBtn").isEnabled = true;
                        });
                    });
                    // Shows the locally incremented count rather than a value re-read from the
                    // server.
                    GetChildComponent<UILabel>("SentimentTxt").text = string.Format(Localization.Get("Text_Likes"), userdata.PublicData.Sentiment);
            });
        });

        AddChildComponentMouseClick("EditNameBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIChangeName>());
        });

        // The first card reuses the template itself; later ones are clones under the same parent
        // with the same scale and position, and RefreshPetList places them.
        int i = 0;
        m_petcard = GetChildComponent<Transform>("PetCard1");
        for (int j = 0; j < PetManager.Singleton.PetsList.Count; j++)
        {
            GameObject btn = null;
            if (i == 0)
            {
                btn = m_petcard.gameObject;
            }
            else
            {
                btn = GameObject.Instantiate(m_petcard.gameObject);
                btn.transform.parent = m_petcard.transform.parent;
                btn.transform.localScale = m_petcard.transform.localScale;
                btn.transform.localPosition = m_petcard.transform.localPosition;
            }
            btn.GetComponent<UIButton>().normalSprite = "BlockNone";
            m_petBtns.Add(btn.transform);
            i++;
        }
        RefreshPetList(PetManager.Singleton.MyPets);

        i = 0;
        // h is the row and j the column, 85 units apart. For example, h=2 and j=1 gives the sixth
        // head at (x+85, y-170) with sprite "Head6".
        Transform firsthead = GetChildComponent<Transform>("Head1");
        for (int h = 0; h < 3; h++)
        {
            for (int j = 0; j < 2; j++)
            {
                GameObject head = null;
                if (h == 0 && j == 0)
                {
                    head = firsthead.gameObject;
                }
                else
                {
                    head = GameObject.Instantiate(firsthead.gameObject);
                    head.transform.parent = firsthead.parent;
                    head.transform.localPosition = firsthead.localPosition;
                    head.transform.localScale = firsthead.localScale;
                    head.LocalPositionX(firsthead.localPosition.x + j * 85);
                    head.LocalPositionY(firsthead.localPosition.y - h * 85);
					
                }
                m_heads[i] = head.GetComponent<UIButton>();
                m_heads[i].normalSprite = "Head" + (i + 1);
                i++;
                // All six heads share SelectHead, which finds the clicked head through
                // UIButton.current.
                head.AddChildComponentMouseClick(SelectHead);
            }
        }
    }

    /// <summary>
    /// Plays the tip tween backwards and deactivates the tip when it finishes. EventDelegate.Set
    /// replaces the onFinished list rather than adding to it, which is why the help-button handlers
    /// clear it before showing. The copy tip is hidden at once.
    /// </summary>
    private void HideTip()
    {
        m_tipScale.PlayReverse();
        EventDelegate.Set(m_tipScale.onFinished, () =>
        {
            m_tipScale.gameObject.SetActive(false);
        });
        m_copyTip.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows or hides this window's loading indicator through WindowHelper.LoadingData.
    /// </summary>
    public void SetLoading(bool val, bool showAnim = false)
    {
        if (val)
        {
            WindowHelper.LoadingData(this, true);
        }
        else
        {
            WindowHelper.LoadingData(this, false);
        }
    }

    public void OnBack()
    {
        if (m_waitingFlyEffect)
        {
            return;
        }
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
    }

    /// <summary>
    /// Fills cards in the dictionary's enumeration order, so petsMap must not hold more entries
    /// than m_petBtns. With more than 8 pets, cards go into two rows filled column by column: index
    /// 5 lands in row 1, column 2, at (x+216, y-124). Otherwise they go four per row: index 5 lands
    /// at (x+108, y-124).
    /// </summary>
    public void RefreshPetList(Dictionary<PetEnum, PetObj> petsMap)
    {
        m_scrollview.ResetPosition();
        int index = 0;

        foreach (var petValue in petsMap)
        {
            GameObject btn = m_petBtns[index].gameObject;
            btn.SetActive(true);
            UILabel levelText = btn.transform.FindComponent<UILabel>("LevelTxt");
            if (petsMap.Count > 8)
            {
                btn.transform.LocalPositionY(m_petcard.transform.localPosition.y - index % 2 * 124f);
                btn.transform.LocalPositionX(m_petcard.transform.localPosition.x + index / 2 * 108);
            }
            else
            {
                btn.transform.LocalPositionY(m_petcard.transform.localPosition.y - (int) (index / 4) * 124f);
                btn.transform.LocalPositionX(m_petcard.transform.localPosition.x + index % 4 * 108f);
            }
            PetData pet = petValue.Value.petData;
            btn.GetComponent<UIButton>().normalSprite = "Block" + (int) petValue.Key;
            levelText.text = "Lv" + petValue.Value.level;
            // The captured pet is per iteration. A click opens that pet in UIPetList only when
            // viewing the player's own profile and the challenge list is not visible.
            btn.gameObject.AddChildComponentMouseClick(() =>
            {
                if (string.IsNullOrEmpty(m_currendUserId) && !UIWindowManager.Singleton.IsVisible<UIChallengeList>())
                {
                    GetChildComponent<UISprite>("PopDark").gameObject.SetActive(false);
                    UIPetList win = UIWindowManager.Singleton.GetUIWindow<UIPetList>();
                    win.SetShowPet(pet.id);
                    BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(win);
                }
            });
            index++;
        }
        // Cards beyond the shown pets are hidden so leftovers from a larger map do not remain.
        for (int i = index; i < m_petBtns.Count; i++)
        {
            m_petBtns[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Re-enables every head, then stores the clicked index plus one as LocalHead, both in memory
    /// and in DB. User data is uploaded only when ChangeHead returns true. The head board then
    /// shrinks away, and the player's own details are redrawn.
    /// </summary>
    private void SelectHead()
    {
        foreach (var button in m_heads)
        {
            button.isEnabled = true;
        }
        int index = Array.IndexOf(m_heads, UIButton.current);
        LocalUser.Current.LocalHead = (index + 1).ToString();
        DB.SetString("LocalHead", LocalUser.Current.LocalHead);
        if (CloudLoginManager.Instance.ChangeHead(LocalUser.Current.LocalHead.ToString()))
        {
            CloudLoginManager.Instance.UploadUserData();
        }
        m_headScale.gameObject.SetActive(true);
        m_headScale.PlayReverse();
        EventDelegate.Set(m_headScale.onFinished, () =>
        {
            m_headScale.gameObject.SetActive(false);
        });

        ShowMyDetials();
    }


    public void ShowDetailsByUserId(string userid = "", string userName = "", string headUrl = "")
    {
        // Nothing is shown unless challenges are enabled and the app is on the map or challenge
        // screen.
        if (!GameEnviroment.Instance.UseChallenge)
        {
            return;
        }
        if (GlobalVars.CurAppFlow != TAppFlow.Map && GlobalVars.CurAppFlow != TAppFlow.ChallengeScreen)
        {
            return;
        }
        LoginState.Instance.PopUpSubWindow(this);

        m_currendUserId = userid;
        m_sentimentBtn.isEnabled = false;
        // Viewing one's own id is treated the same as passing an empty id.
        if (userid == CloudLoginManager.Instance.CurrentUser.UserId)
        {
            m_currendUserId = string.Empty;
            userid = string.Empty;
        }
        if (string.IsNullOrEmpty(userid))
        {
            m_currendUserId = string.Empty;
            SetLoading(false);
            ShowMyDetials();

            m_nameLabel.text = LocalUser.Current.GetDisplayName();
            if (SocialLoginManager.Instance.HasLogined())
            {
                m_changeNameBtn.gameObject.SetActive(false);
            }
            else
            {
                // Without a social login, renaming is offered only while LocalHead is one
                // character, as the values "1" to "6" written by SelectHead are.
                m_changeNameBtn.gameObject.SetActive(LocalUser.Current.LocalHead.Length == 1 ? true : false);
            }
        }
        else
        {
            m_changeNameBtn.gameObject.SetActive(false);
            // A match on the account name is also treated as the player's own profile.
            if (userid == CloudLoginManager.Instance.Account)
            {
                m_currendUserId = string.Empty;
                SetLoading(false);
                ShowMyDetials();
            }
            else
            {
                // While the other user's data loads, the like tween is off, the like label reads
                // "0" and the loading indicator is shown.
                m_sentimentScale.enabled = false;
                SetLoading(true);
                GetChildComponent<UILabel>("SentimentTxt").text = "0";
                CloudStore.Instance.GetOtherUserInfo(userid, false, (userdata) =>
                {
                    SetLoading(false, true);
                    m_myhead.TryDisplayHead(userdata.HeadUrl);
                    ShowOtherUserDetials(userdata);
                });
            }
        }
    }

    /// <summary>
    /// Sends any pending name change, clears it and hides the tips.
    /// </summary>
    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        if (!string.IsNullOrEmpty(m_name))
        {
            CloudLoginManager.Instance.ChangeName(m_name);
        }
        m_name = null;
        HideTip();
    }

    public override void OnShow()
    {
        base.OnShow();
    }


    /// <summary>
    /// Fills every stat label from LocalUser and shows the local pets; the like button is hidden
    /// because players cannot like themselves.
    /// </summary>
    public void ShowMyDetials()
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:DetailMeEnter");
        }
        m_sentimentBtn.gameObject.SetActive(false);
        m_nameLabel.text = LocalUser.Current.GetDisplayName();
        RefreshPetList(PetManager.Singleton.MyPets);
        if (GlobalVars.DeveloperMode)
        {
            GetChildComponent<UILabel>("UserId").text = "ID:" + DB.GetString("UserShortId");
        }
        else
        {
            GetChildComponent<UILabel>("UserId").text = string.Empty;
        }
        var tempLabel1 = GetChildComponent<UILabel>("LevelTxt");
        // Zero finished stages shows "1"; otherwise the count is shown as is, e.g. 12 shows "12".
        tempLabel1.text = LocalUser.Current.FinishedStageCount == 0 ? "1" : LocalUser.Current.FinishedStageCount.ToString();
        var tempLabel2 = GetChildComponent<UILabel>("StarTxt");
        tempLabel2.text = LocalUser.Current.TotalStar.ToString();

        var tempLabel3 = GetChildComponent<UILabel>("ReputationTxt");
        tempLabel3.text = LocalUser.Current.Reputation.ToString();
        var tempLabel4 = GetChildComponent<UILabel>("FriendPointTxt");
		
		
        tempLabel4.text = LocalUser.Current.PetPoint.ToString();
        var tempLabel5 = GetChildComponent<UILabel>("SentimentTxt");

        tempLabel5.text = string.Format(Localization.Get("Text_Likes"), LocalUser.Current.Sentiment);
        m_myhead.TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr());
        foreach (var tform in m_petBtns)
        {
            if (tform.gameObject.activeSelf)
            {
                tform.GetComponent<UIButton>().isEnabled = true;
            }
        }
    }

    /// <summary>
    /// The like button is made visible when CanSentiment passes for the user's id. It is enabled,
    /// along with its tween, when CanSentiment passes for the account name. The pet cards are built
    /// from the other user's pet list.
    /// </summary>
    private void ShowOtherUserDetials(CloudGameUser data)
    {
        m_sentimentBtn.gameObject.SetActive(LocalUser.Current.CanSentiment(data.UserId));
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:DetailOtherEnter");
        }
        if (LocalUser.Current.CanSentiment(data.Account))
        {
            m_sentimentBtn.isEnabled = true;
            m_sentimentScale.enabled = true;
        }
        if (GlobalVars.DeveloperMode)
        {
            GetChildComponent<UILabel>("UserId").text = "ID:" + data.NumberId;
        }
        else
        {
            GetChildComponent<UILabel>("UserId").text = string.Empty;
        }
        m_nameLabel.text = data.DisplayName;
        var tempLabel1 = GetChildComponent<UILabel>("LevelTxt");
        tempLabel1.text = data.AvailabeStage.ToString();
        var tempLabel2 = GetChildComponent<UILabel>("StarTxt");
        // The star total is the sum of that user's per-entry Stars values.
        tempLabel2.text = data.Stars.Sum().ToString();

        var tempLabel3 = GetChildComponent<UILabel>("ReputationTxt");
        tempLabel3.text = data.ChallengeReputation.ToString();
        var tempLabel4 = GetChildComponent<UILabel>("FriendPointTxt");
        tempLabel4.text = data.ChallengeFriendPoint.ToString();
        var tempLabel5 = GetChildComponent<UILabel>("SentimentTxt");
        tempLabel5.text = string.Format(Localization.Get("Text_Likes"), data.Sentiment);
        RefreshPetList(PetManager.Singleton.GetPetsMap(data.Pets));
    }

    /// <summary>
    /// Runs every frame, but the refresh inside fires at most once: after cloud login succeeds,
    /// with no social login, while the player's own profile is shown.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();
        bool bLogined = false;
        bLogined = SocialLoginManager.Instance.HasLogined();
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
        {
            if (!bLogined && string.IsNullOrEmpty(m_currendUserId) && !m_hasSyncPetPoint)
            {
                m_hasSyncPetPoint = true;
                GetChildComponent<UILabel>("ReputationTxt").text = LocalUser.Current.Reputation.ToString();
                GetChildComponent<UILabel>("FriendPointTxt").text = LocalUser.Current.PetPoint.ToString();
                GetChildComponent<UILabel>("SentimentTxt").text = string.Format(Localization.Get("Text_Likes"), LocalUser.Current.Sentiment);
            }
        }
    }
}
