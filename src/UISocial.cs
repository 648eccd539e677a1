/*
 * Drives a two-tab social popup: a friend leaderboard with heart requests and multi-select
 * deletion, and an inbox of cloud messages that can be accepted or deleted one at a time or
 * accepted all at once. OnCreate builds fixed pools of 50 row objects per tab from a template and
 * wires each row's buttons once. RefreshFriends and RefreshMessage then fill the first N rows from
 * m_listFriend and m_listMsg and hide the rest, so a row's index in m_list1 or m_list2 is also its
 * index in the data list. Click handlers find their data by that index, change the current user's
 * cloud data and call the refresh methods again. SelectTab switches tabs and animates the slider,
 * and OnUpdate ticks heart-request countdowns while the friend tab is shown.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class UISocial : UIWindow
{
    UIScrollView m_friendList;
    BoxCollider m_userCollider;
    UIPanel m_userPanel;
    UIButton m_tab1;
    UIButton m_tab2;
    UIButton m_cancleBtn;
    UIButton m_onekeyBtn;
    /// <summary>
    /// Checkbox state for delete mode, one slot per pooled friend row; slot i belongs to
    /// m_listFriend[i] while the rows stay in RefreshFriends order. Cleared on show, on cancel and
    /// after deleting.
    /// </summary>
    bool[] m_friendSelects = new bool[50];

    TweenPosition m_slidePos;
    Transform m_friend;
    Transform m_message;
    Transform m_btnGroup1;
    Transform m_btnGroup2;
    Transform m_btnGroup3;
    UILabel m_emptyTxt;
    UISprite m_emptyImg;
    Transform m_myinfo;

    /// <summary>
    /// Pooled row transforms in creation order: m_list1 holds the 50 friend rows and m_list2 the 50
    /// message rows. Handlers map a clicked row back to its data with IndexOf on these lists.
    /// </summary>
    List<Transform> m_list1 = new List<Transform>();
    List<Transform> m_list2 = new List<Transform>();
    /// <summary>
    /// Data shown in the rows. RefreshMessage reloads m_listMsg only when it is empty, so the list
    /// stays cached across tab switches until closing, cancelling or deleting every entry empties
    /// it.
    /// </summary>
    List<CloudMessageData> m_listMsg = new List<CloudMessageData>();
    List<CloudFriendData> m_listFriend = new List<CloudFriendData>();
    /// <summary>
    /// Parallel lists filled by RefreshFriends for friends still waiting on a heart request: entry
    /// i of m_sendLifeTime is the expiry shown by label i, and OnUpdate relies on both lists having
    /// the same count.
    /// </summary>
    List<UILabel> m_updateLbls = new List<UILabel>();
    List<DateTime> m_sendLifeTime = new List<DateTime>();
    /// <summary>
    /// -1 means no tab chosen yet, 0 the friend tab and 1 the message tab; OnShow and OnUpdate read
    /// it.
    /// </summary>
    int m_selectTabIndex = -1;

    public override void OnCreate()
    {
        base.OnCreate();
        m_userCollider = GetChildComponent<BoxCollider>("FriendList");
        m_userPanel = GetChildComponent<UIPanel>("FriendList");
        m_friendList = GetChildComponent<UIScrollView>("FriendList");

        m_friend = GetChildComponent<Transform>("Friend");
        m_message = GetChildComponent<Transform>("Message");

        Transform objFriend = GetChildComponent<Transform>("FriendItem");
        Transform objMessage = GetChildComponent<Transform>("MessageItem");
        m_tab1 = GetChildComponent<UIButton>("TabBtn1");
        m_tab2 = GetChildComponent<UIButton>("TabBtn2");
        m_btnGroup1 = GetChildComponent<Transform>("BtnGroup1");
        m_btnGroup2 = GetChildComponent<Transform>("BtnGroup2");
        m_btnGroup3 = GetChildComponent<Transform>("BtnGroup3");
        m_emptyImg = GetChildComponent<UISprite>("EmptyImg");
        m_emptyTxt = GetChildComponent<UILabel>("EmptyMsg");
        m_myinfo = GetChildComponent<Transform>("MyInfoItem");
        m_cancleBtn = GetChildComponent<UIButton>("CancelBtn");
        m_onekeyBtn = GetChildComponent<UIButton>("OneKeyBtn");
        // Clicking the user's own head opens the user-info window without a user id.
        m_myinfo.FindComponent<Transform>("SocialHead").gameObject.AddChildComponentMouseClick(() =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId();
        });

        // Builds the friend row pool: row 0 reuses the scene template and rows 1 to 49 are copies,
        // all hidden until RefreshFriends fills them. The closures capture per-row objects so each
        // handler can find its own row.
        for (int i = 0; i < 50; i++)
        {

            GameObject go = null;
            if (i == 0)
            {
                go = objFriend.gameObject;
            }
            else
            {
                go = UIToolkits.Instantiate(objFriend.gameObject);
            }
            go.gameObject.SetActive(false);
            UIButton heartBtn = go.transform.FindComponent<UIButton>("HeartBtn");

            GameObject btncheck = heartBtn.gameObject;
            // Requesting a heart sets the friend's next allowed request to one day (86400 s) after
            // server time, so the refresh below shows a countdown instead of the button. The
            // AskHeart message is sent only once the save succeeds and the friend logged in within
            // the last 4 days.
            btncheck.AddChildComponentMouseClick(() =>
            {
                heartBtn.gameObject.SetActive(false);
                // The friend is found by the clicked row's index in m_list1, which matches
                // m_listFriend as filled by the last RefreshFriends.
                CloudFriendData fd = m_listFriend[m_list1.IndexOf(UIButton.current.transform.parent)];
                fd.RequestHeartTime = GlobalVars.ServerTime.AddSeconds(86400);

                fd.Save((d, state) =>
                {
                    if ((GlobalVars.ServerTime - fd.LastLoginTime).TotalDays <= 4 && state.ResponseSuccess)
                    {
                        CloudStore.Instance.UploadGameMessage(fd.FriendUserId, KiiMsgType.AskHeart, null, null, string.Empty);
                    }
                });
                RefreshFriends();
            });

            GameObject btncheck1 = go.transform.FindComponent<UIButton>("State").gameObject;
            // In delete mode this row's State button toggles its checkbox sprite and the matching
            // m_friendSelects slot.
            btncheck1.AddChildComponentMouseClick(() =>
            {
                var ix = m_list1.IndexOf(btncheck1.transform.parent);
                if (!m_friendSelects[ix])
                {
                    UIButton.current.pixelSnap = false;
                    UIButton.current.normalSprite = "CheckBox-on";
                    m_friendSelects[ix] = true;
                }
                else
                {
                    UIButton.current.pixelSnap = false;
                    UIButton.current.normalSprite = "CheckBox-off";
                    m_friendSelects[ix] = false;
                }
            });

            GameObject headbtn = go.transform.FindComponent<UIButton>("SocialHead").gameObject;
            headbtn.AddChildComponentMouseClick(() =>
            {
                var ix = m_list1.IndexOf(headbtn.transform.parent);
                UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(m_listFriend[ix].FriendUserId);
            });
            m_list1.Add(go.transform);
        }

        // Builds the message row pool the same way; Btn1 accepts a message through OnReadMessage
        // and Btn2 deletes it through OnReadMessage1.
        for (int i = 0; i < 50; i++)
        {
            GameObject go;
            if (i == 0)
            {
                go = objMessage.gameObject;
            }
            else
            {
                go = UIToolkits.Instantiate(objMessage.gameObject);
            }
            go.gameObject.SetActive(false);

            GameObject btn1 = go.transform.FindComponent<UIButton>("Btn1").gameObject;
            btn1.AddChildComponentMouseClick(OnReadMessage);

            GameObject btn2 = go.transform.FindComponent<UIButton>("Btn2").gameObject;
            btn2.AddChildComponentMouseClick(OnReadMessage1);

            m_list2.Add(go.transform);

            GameObject headbtn = go.transform.FindComponent<UIButton>("SocialHead").gameObject;
            headbtn.AddChildComponentMouseClick(() =>
            {
                var ix = m_list2.IndexOf(headbtn.transform.parent);
                UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(m_listMsg[ix].FromUserId);
            });
        }


        // Clearing m_listMsg here makes the next RefreshMessage reload messages from the current
        // user.
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            for (int i = 0; i < m_friendSelects.Length; i++)
            {
                m_friendSelects[i] = false;
            }
            m_listMsg.Clear();
            m_listFriend.Clear();
            LoginState.Instance.ClosePopUpWindow();
        });

        // Users who still need a name change get the rename dialog instead of the add-friend
        // dialog; AddFriendBtn1 below does the same.
        AddChildComponentMouseClick("AddFriendBtn", () =>
        {
            if (LocalUser.Current.NeedChangeName())
            {
                UIWindowManager.Singleton.GetUIWindow<UIChangeName>().ShowChangeNameUI(Localization.Get("UIAddFriendChangeName"),
                    () => { });
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UIAddFriend>().ShowAddFriendUI();
            }
        });

        AddChildComponentMouseClick("AddFriendBtn1", () =>
        {
            if (LocalUser.Current.NeedChangeName())
            {
                UIWindowManager.Singleton.GetUIWindow<UIChangeName>().ShowChangeNameUI(Localization.Get("UIAddFriendChangeName"),
                    () => { });
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UIAddFriend>().ShowAddFriendUI();
            }
        });

        // Enters delete mode: RefreshFriends checks whether BtnGroup2 is active and, if so, shows
        // checkboxes and last-login text instead of heart buttons.
        AddChildComponentMouseClick("DelFriendBtn", () =>
        {
            m_btnGroup2.gameObject.SetActive(true);
            m_btnGroup1.gameObject.SetActive(false);
            RefreshFriends();
        });

        // Deletes the checked friends after confirmation; nothing happens when no box is checked.
        // The first callback only closes the popup, the second does the deletion.
        AddChildComponentMouseClick("DelBtn1", () =>
        {
            int delcount = m_friendSelects.Count(p => p);
            if (delcount == 0)
                return;

            UIMessageBox.ShowConfirm(Localization.Get("DeleteFriendAlert"), true, () =>
              {
                  LoginState.Instance.ClosePopUpWindow(true,false);
              }, () =>
              {
                  LocalUser.Current.GameStatistics.DeleteFriendCount += delcount;
                  // m_listFriend is not changed inside this loop, so index i still matches its
                  // checkbox slot after the friend leaves the user's Friends list; the map refresh
                  // runs when each cloud delete calls back.
                  for (int i = 0; i < m_listFriend.Count; i++)
                  {
                      if (m_friendSelects[i])
                      {
                          CloudLoginManager.Instance.CurrentUser.Friends.Remove(m_listFriend[i]);
                          CloudStore.Instance.DeleteFriend(m_listFriend[i].FriendUserId, () =>
                          {
                              MapController.Instance.RefreshMapStages();
                          });
                          m_friendList.ResetPosition();
                      }
                  }
                  for (int i = 0; i < m_friendSelects.Length; i++)
                  {
                      m_friendSelects[i] = false;
                  }
                  m_btnGroup2.gameObject.SetActive(false);
                  m_btnGroup1.gameObject.SetActive(true);
                  LoginState.Instance.ClosePopUpWindow();
                  RefreshFriends();
              }, Localization.Get("Cancel"), Localization.Get("Confirm"));
        });

        // Leaves delete mode without deleting: clears every checkbox and restores BtnGroup1.
        AddChildComponentMouseClick("DelBtn2", () =>
        {
            for (int i = 0; i < m_friendSelects.Length; i++)
            {
                m_friendSelects[i] = false;
            }
            m_btnGroup2.gameObject.SetActive(false);
            m_btnGroup1.gameObject.SetActive(true);
            RefreshFriends();
        });

        // Accepts every unread message in order, under the same limits as OnReadMessage: at most
        // 20 friends without a social platform id, 5 received hearts (FriendHeart) and 10 sent
        // hearts (SendFriendHeart). A message over a limit is skipped, and only the last limit
        // text is shown. Example: with 19 such friends and two unread friend requests, the first
        // is read and the second skipped.
        AddChildComponentMouseClick("OneKeyBtn", () =>
        {
            bool bExist = false;
            string failStr = string.Empty;
            if (m_listMsg != null && m_listMsg.Count > 0)
            {
                // friendCount is counted once and raised locally as requests are accepted, so one
                // pass cannot go past 20.
                int friendCount = CloudLoginManager.Instance.CurrentUser.Friends.Count(p => string.IsNullOrEmpty(p.SocialPlateformId));
                foreach (CloudMessageData m in m_listMsg)
                {
                    if (m.IsRead) continue;
                    if (m.MsgType == KiiMsgType.SendFriendRequest)
                    {
                        if (friendCount >= 20)
                        {
                            failStr = Localization.Get("MessageFriendsCountLimit");
                            continue;
                        }
                        friendCount++;
                    }
                    if (m.MsgType == KiiMsgType.SendGiftHeart || m.MsgType == KiiMsgType.SendAskHeart)
                    {
                        if (CloudLoginManager.Instance.CurrentUser.FriendHeart >= 5)
                        {
                            failStr = Localization.Get("MessageGetHeartLimit");
                            continue;
                        }
                        CloudLoginManager.Instance.CurrentUser.FriendHeart++;
                    }
                    if(m.MsgType==KiiMsgType.AskHeart)
                    {
                        if(CloudLoginManager.Instance.CurrentUser.SendFriendHeart >= 10)
                        {
                            failStr = Localization.Get("MessageHeartLimit");
                            continue;
                        }
                        CloudLoginManager.Instance.CurrentUser.SendFriendHeart++;
                    }
                    // Friend requests refresh the map and the friend list only after Read calls
                    // back.
                    if (m.MsgType == KiiMsgType.SendFriendRequest)
                    {
                        m.Read(() =>
                        {
                            MapController.Instance.RefreshMapStages();
                            RefreshFriends();
                        });
                    }
                    else
                        m.Read();
                    bExist = true;
                }
                // Server data is uploaded only when at least one message was read, since the heart
                // counters may have changed.
                if(bExist)
                {
                    RefreshMessage();
                    CloudLoginManager.Instance.UploadUserData();
                    CloudLoginManager.Instance.RefreshMyPublicData();
                }
                if(!string.IsNullOrEmpty(failStr))
                {
                    UIMessageBox.Show(failStr);
                }
            }
        });


        AddChildComponentMouseClick("TabBtn1", () =>
        {
            SelectTab(0);
        });
        AddChildComponentMouseClick("TabBtn2", () =>
        {
            SelectTab(1);
        });

        m_slidePos = GetChildComponent<TweenPosition>("SlideBtn");
    }

    UIButton m_currentTap ;
    int m_myrank;
    /// <summary>
    /// Index -1 is ignored, which keeps OnShow from picking a tab before ShowSocialUI has chosen
    /// one.
    /// </summary>
    public void SelectTab(int tabindex = 0)
    {
        if (tabindex == -1) return;
        UIButton selectedBtn = null;
        if (tabindex == 0)
        {
            selectedBtn = m_tab1;
            RefreshFriends();
        }
        else if (tabindex == 1)
        {
            selectedBtn = m_tab2;
            RefreshMessage();
        }

        // The previous tab shrinks back and is re-enabled only when its scale tween finishes;
        // EventDelegate.Set replaces any earlier onFinished handler, so handlers do not pile up
        // over repeated switches.
        if (m_currentTap != null && m_currentTap != selectedBtn)
        {
            UIButton currentBt = m_currentTap;
            TweenScale currentTween = m_currentTap.GetComponent<TweenScale>();
            currentTween.PlayReverse();
            EventDelegate.Set(currentTween.onFinished, () =>
            {
                currentBt.enabled = true;
            });

        }
        m_currentTap = selectedBtn;

        m_selectTabIndex = tabindex;
        TweenScale tabScale = selectedBtn.GetComponent<TweenScale>();
        // The selected tab is disabled so it cannot be clicked again while shown.
        selectedBtn.enabled = false;
        // The slider moves from its last target to the selected tab's x at y 65, and the selected
        // tab scales up only after the slide ends.
        m_slidePos.ResetToBeginning();
        m_slidePos.from = m_slidePos.to;
        m_slidePos.to = new Vector3(selectedBtn.transform.localPosition.x, 65, selectedBtn.transform.localPosition.z);
        m_slidePos.PlayForward();
        EventDelegate.Set(m_slidePos.onFinished, () =>
        {
            tabScale.PlayForward();
        });
    }

    /// <summary>
    /// Fills the user's own row and sets m_myrank, which RefreshFriends uses to leave a gap in the
    /// friend ranks; it must run after m_listFriend is loaded.
    /// </summary>
    void RefreshMyInfo()
    {
        // The user's stars are summed from local stage stars, while friends are compared by
        // TotalStars.
        int myStar = LocalUser.Current.StageStars.Sum();
        m_myinfo.gameObject.SetActive(true);
        SocialHeadTexture socialHeadTexture = m_myinfo.FindComponent<SocialHeadTexture>("SocialHead");
        m_myinfo.FindComponent<UILabel>("StageNum").text = LocalUser.Current.StageAvailableCount.ToString();
        m_myinfo.FindComponent<UILabel>("StarNum").text = myStar.ToString();
        m_myinfo.FindComponent<UILabel>("UserName").text = LocalUser.Current.GetDisplayName();
        m_myinfo.FindComponent<UILabel>("FriendCount").text =
            string.Format(Localization.Get("TxtFriendLimit"), m_listFriend.Count + "/20");
        socialHeadTexture.TryDisplayHead(CloudLoginManager.Instance.CurrentUser.HeadUrl);
        // m_myrank counts the friends with at least as many stars, plus one. Example: 5 friends, 2
        // of them with fewer stars than the user, gives 5 - 2 + 1 = 4; with none fewer the user is
        // last at Count + 1.
        int rankCount = 0;
        foreach (var fd in m_listFriend)
        {
            if (fd.TotalStars < myStar)
                rankCount++;
        }
        if (rankCount > 0)
        {
            m_myrank = m_listFriend.Count - rankCount + 1;
        }
        else
            m_myrank = m_listFriend.Count + 1;
        m_myinfo.FindComponent<UILabel>("Rank").text = m_myrank.ToString();
    }

    /// <summary>
    /// Rebuilds the friend tab from the current user's friends, top 50 by TotalStars descending.
    /// The button groups and each row's controls depend on whether delete mode (BtnGroup2) is
    /// active, and the countdown lists are rebuilt from scratch.
    /// </summary>
    void RefreshFriends()
    {
        WindowHelper.LoadingData(this);
        m_listFriend.Clear();

        m_listFriend = CloudLoginManager.Instance.CurrentUser.Friends.OrderByDescending(p => p.TotalStars).Take(50).ToList();

        RefreshMyInfo();

        m_sendLifeTime.Clear();
        m_updateLbls.Clear();
        m_friend.gameObject.SetActive(true);
        m_friendList.gameObject.SetActive(true);
        m_message.gameObject.SetActive(false);
        m_btnGroup3.gameObject.SetActive(false);
        // BtnGroup1 and BtnGroup2 are kept mutually exclusive, so delete mode survives a refresh.
        m_btnGroup1.gameObject.SetActive(!m_btnGroup2.gameObject.activeSelf);
        m_emptyImg.transform.parent.gameObject.SetActive(false);

        for (int i = 0; i < 50; i++)
        {
            Transform ts = m_list1[i];
            if (i < m_listFriend.Count)
            {
                CloudFriendData m = m_listFriend[i];
                ts.gameObject.SetActive(true);
                // Rows are placed 110 units apart, downward from the template row's y.
                ts.LocalPositionY(m_list1[0].transform.localPosition.y - (i * 110));
                SocialHeadTexture head = ts.FindComponent<SocialHeadTexture>("SocialHead");
                ts.FindComponent<UILabel>("StageNum").text = m.AvailabeStage.ToString();
                ts.FindComponent<UILabel>("StarNum").text = m.Stars.Sum().ToString();
                ts.FindComponent<UILabel>("UserName").text = m.DisplayName;
                // Ranks skip the user's own place. Example: m_myrank 4 gives rows 0 to 2 ranks 1
                // to 3 and row 3 rank 5.
                if (i >= m_myrank - 1)
                {
                    ts.FindComponent<UILabel>("Rank").text = (i + 2).ToString();

                }
                else
                    ts.FindComponent<UILabel>("Rank").text = (i + 1).ToString();
                UIButton btnHeart = ts.FindComponent<UIButton>("HeartBtn");
                UIButton state = ts.FindComponent<UIButton>("State");
                UILabel lblTime = ts.FindComponent<UILabel>("TimeCount");
                UILabel lblLastLogin = ts.FindComponent<UILabel>("LastLoginTime");
                head.TryDisplayHead(m.HeadUrl);

                if (m_btnGroup2.gameObject.activeSelf)
                {
                    lblTime.gameObject.SetActive(false);
                    btnHeart.gameObject.SetActive(false);
                    state.gameObject.SetActive(true);
                    lblLastLogin.gameObject.SetActive(true);
                    // Whole days since the friend's last login, truncated; more than 365 days is
                    // shown as 1, and 0 uses the separate same-day text.
                    int days = (int)(GlobalVars.ServerTime - m.LastLoginTime).TotalDays;
                    if(days>365)
                    {
                        days = 1;
                    }
                    if (days == 0)
                    {
                        lblLastLogin.text = Localization.Get("FriendLastLogin1");
                    }
                    else
                        lblLastLogin.text = string.Format(Localization.Get("FriendLastLogin"), days);
                }
                else
                {
                    lblLastLogin.gameObject.SetActive(false);
                    btnHeart.gameObject.SetActive(true);
                    state.gameObject.SetActive(false);
                    state.normalSprite = "CheckBox-off";
                    // A friend whose RequestHeartTime is still in the future gets a countdown
                    // label instead of the heart button, and that label is registered for
                    // OnUpdate.
                    if ((m.RequestHeartTime - GlobalVars.ServerTime).TotalSeconds > 0)
                    {
                        m_sendLifeTime.Add(m.RequestHeartTime);
                        m_updateLbls.Add(lblTime);
                        btnHeart.gameObject.SetActive(false);
                        lblTime.gameObject.SetActive(true);
                    }
                    else
                    {
                        btnHeart.gameObject.SetActive(true);
                        lblTime.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                ts.gameObject.SetActive(false);
            }
        }
        // With no friends the list and both action groups are hidden and the empty picture with
        // BtnGroup3 is shown; hiding BtnGroup2 also leaves delete mode.
        if (m_listFriend.Count == 0)
        {
            m_myinfo.gameObject.SetActive(false);
            m_friendList.gameObject.SetActive(false);
            m_btnGroup1.gameObject.SetActive(false);
            m_btnGroup2.gameObject.SetActive(false);
            m_btnGroup3.gameObject.SetActive(true);
            m_emptyImg.transform.parent.gameObject.SetActive(true);
            m_emptyImg.spriteName = "Pic-charactor-gameover";
            m_emptyTxt.text = Localization.Get("FriendEmpty");
        }
    }

    /// <summary>
    /// Fills the message tab from m_listMsg, loading it only when empty (skipping AgreeUnLockHelp
    /// and SendReduceRiddleTime, at most 50). Unread messages show Btn1, labelled by type, and Btn2
    /// for delete; read ones hide both and show the check mark.
    /// </summary>
    public void RefreshMessage()
    {
        WindowHelper.LoadingData(this);
        m_friend.gameObject.SetActive(false);
        m_message.gameObject.SetActive(true);
        if (m_listMsg.Count == 0)
            m_listMsg = CloudLoginManager.Instance.CurrentUser.Messages.Where(p => p.MsgType != KiiMsgType.AgreeUnLockHelp
            && p.MsgType != KiiMsgType.SendReduceRiddleTime).Take(50).ToList();
        m_emptyImg.transform.parent.gameObject.SetActive(false);
        m_onekeyBtn.gameObject.SetActive(true);
        for (int i = 0; i < m_list2.Count; i++)
        {
            if (i < m_listMsg.Count)
            {
                CloudMessageData m = m_listMsg[i];
                UIButton btn1 = null;
                UIButton btn2 = null;
                UILabel desc = null;
                SocialHeadTexture head = null;
                m_list2[i].gameObject.SetActive(true);
                m_list2[i].LocalPositionY(m_list2[0].localPosition.y - 110 * i);
                btn1 = m_list2[i].FindComponent<UIButton>("Btn1");
                btn1.gameObject.SetActive(true);
                btn2 = m_list2[i].FindComponent<UIButton>("Btn2");
                btn2.gameObject.SetActive(false);
                desc = m_list2[i].FindComponent<UILabel>("Content");
                head = m_list2[i].FindComponent<SocialHeadTexture>("SocialHead");
                m_list2[i].FindComponent<UILabel>("UserName").text = m.DisplayName;

                UISprite sprHeart = btn1.transform.FindComponent<UISprite>("Sprite");
                UILabel lblContent = btn1.transform.FindComponent<UILabel>("Label");

                var sprCheck = m_list2[i].FindComponent<UISprite>("State");
                sprCheck.gameObject.SetActive(false);

                var lblBottom = btn2.transform.FindComponent<UILabel>("Label");
                lblBottom.text = Localization.Get("UIMessageFriendRequest2");
                btn2.gameObject.SetActive(true);

                // Heart gifts shift the label left to make room for the heart sprite; the other
                // listed types center the label and hide the sprite.
                if (m.MsgType == KiiMsgType.SendGiftHeart || m.MsgType == KiiMsgType.SendAskHeart)
                {
                    lblContent.transform.LocalPositionX(-13);
                    lblContent.text = Localization.Get("UIMessageGetHeart");
                    sprHeart.gameObject.SetActive(true);
                }
                else if(m.MsgType== KiiMsgType.AskUnLockHelp ||m.MsgType == KiiMsgType.AskHeart)
                {
                    lblContent.transform.LocalPositionX(0);
                    lblContent.text = Localization.Get("UIMessageSendHeart");
                    sprHeart.gameObject.SetActive(false);
                }
                else if (m.MsgType == KiiMsgType.AskReduceRiddleTime)
                {
                    lblContent.transform.LocalPositionX(0);
                    lblContent.text = Localization.Get("UIMessageReduceRiddle");
                    sprHeart.gameObject.SetActive(false);
                }
                else if (m.MsgType == KiiMsgType.SendFriendRequest)
                {
                    lblContent.transform.LocalPositionX(0);
                    sprHeart.gameObject.SetActive(false);
                    lblContent.text = Localization.Get("UIMessageFriendRequest1");
                }

                if (m.IsRead)
                {
                    btn1.gameObject.SetActive(false);
                    btn2.gameObject.SetActive(false);
                    sprCheck.gameObject.SetActive(true);
                }

                // For riddle-time requests MsgData holds two comma-separated integers, a token
                // value and a zero-based stage index. Example: "3,0" formats the template with 3
                // and the text of UIRiddleName1.
                if(m.MsgType == KiiMsgType.AskReduceRiddleTime)
                {
                    string fmtStr= Localization.Get("MessageType" + ((int) m.MsgType));
                    string[] d = m.MsgData.Split(',');
                    if(d.Length==2)
                    {
                        int token = d[0].ToInt();
                        int stage = d[1].ToInt();
                        string stageName = Localization.Get("UIRiddleName" + (stage + 1));
                        desc.text = string.Format(fmtStr, token, stageName);
                    }
                    
                }
                else
                    desc.text = Localization.Get("MessageType" + (int)m.MsgType);
                // The head image prefers the saved friend record's HeadUrl, then the message's
                // own, and falls back to "1" when the chosen one is empty.
                string headUrl = "1";
                CloudFriendData fd = CloudStore.Instance.GetFriend(m.FromUserId);
                if(fd!=null)
                {
                    headUrl = fd.HeadUrl;
                }
                else
                    headUrl = m.HeadUrl;
                if (string.IsNullOrEmpty(headUrl))
                    headUrl = "1";
                head.TryDisplayHead(headUrl);
            }
            else
            {
                m_list2[i].gameObject.SetActive(false);
            }
        }

        if (m_listMsg.Count == 0)
        {
            m_message.gameObject.SetActive(false);
            m_emptyImg.transform.parent.gameObject.SetActive(true);
            m_emptyImg.spriteName = "Pic-charactor-gameover";
            m_emptyTxt.text = Localization.Get("MsgEmpty");
            m_onekeyBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Btn2 handler: deletes the clicked message from the user's messages, the cloud and m_listMsg,
    /// then redraws, so later rows move up one slot.
    /// </summary>
    void OnReadMessage1()
    {
        UIButton current = UIButton.current;

        CloudMessageData m = m_listMsg[m_list2.IndexOf(current.transform.parent)];
        CloudLoginManager.Instance.CurrentUser.Messages.Remove(m);
        m.Delete();
        m_listMsg.Remove(m);

        RefreshMessage();
    }

    /// <summary>
    /// Btn1 handler: accepts the clicked message after checking the same limits as OneKeyBtn,
    /// counting friends afresh each time. Returning on a limit leaves the message untouched.
    /// </summary>
    void OnReadMessage()
    {
        UIButton current = UIButton.current;

        CloudMessageData removeMsgdata = m_listMsg[m_list2.IndexOf(current.transform.parent)];
       
        if (removeMsgdata.MsgType == KiiMsgType.SendFriendRequest)
        {
            bool bExist = CloudLoginManager.Instance.CurrentUser.Friends.Count(p => string.IsNullOrEmpty(p.SocialPlateformId)) >= 20;
            if(bExist)
            {
                UIMessageBox.Show(Localization.Get("MessageFriendsCountLimit"));
                return;
            }
        }
        bool bHeart = false;
        if(removeMsgdata.MsgType==KiiMsgType.SendGiftHeart || removeMsgdata.MsgType == KiiMsgType.SendAskHeart)
        {
            if (CloudLoginManager.Instance.CurrentUser.FriendHeart >= 5)
            {
                UIMessageBox.Show(Localization.Get("MessageGetHeartLimit"));
                return;
            }
            bHeart = true;
            CloudLoginManager.Instance.CurrentUser.FriendHeart++;
            // OneKey and Cancel stay disabled while the heart fly animation plays and are
            // re-enabled from its completion callback.
            m_onekeyBtn.isEnabled = false;
            m_cancleBtn.isEnabled = false;
            HudManager.Instance.PlayFlyItem(PurchasedItem.Item_AddOneHeart, current.transform.parent.parent, 1, () =>
            {
                m_onekeyBtn.isEnabled = true;
                m_cancleBtn.isEnabled = true;
            });
        }
        if (removeMsgdata.MsgType == KiiMsgType.AskHeart)
        {
            if (CloudLoginManager.Instance.CurrentUser.SendFriendHeart >= 10)
            {
                UIMessageBox.Show(Localization.Get("MessageHeartLimit"));
                return;
            }
            bHeart = true;
            CloudLoginManager.Instance.CurrentUser.SendFriendHeart++;
        }
        // The message leaves the user's list but stays in m_listMsg, so RefreshMessage keeps
        // drawing its row.
        removeMsgdata.Read(() =>
        {
            if (removeMsgdata.MsgType == KiiMsgType.SendFriendRequest)
            {
                MapController.Instance.RefreshMapStages();
                RefreshFriends();
            }
        });
        CloudLoginManager.Instance.CurrentUser.Messages.Remove(removeMsgdata);
        RefreshMessage();

        if (GameEnviroment.Instance.EnableGA)
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Social:Fill A Heart From Inbox");

        // User data is uploaded only when a heart counter was raised.
        if(bHeart)
        {
            CloudLoginManager.Instance.UploadUserData();
        }
    }



    /// <summary>
    /// Opens the popup on the message tab when the user has any message other than AgreeUnLockHelp,
    /// otherwise on the friend tab. The list loaded here is what RefreshMessage shows, since it
    /// reloads only an empty list.
    /// </summary>
    public void ShowSocialUI()
    {
        m_selectTabIndex = -1;
        LoginState.Instance.PopUpWindow(this);
        m_friend.gameObject.SetActive(false);
        m_message.gameObject.SetActive(false);
        m_emptyImg.transform.parent.gameObject.SetActive(false);
        m_listMsg = CloudLoginManager.Instance.CurrentUser.Messages.Where(p => p.MsgType != KiiMsgType.AgreeUnLockHelp).Take(50).ToList();
        if (m_listMsg.Count > 0)
            SelectTab(1);
        else SelectTab(0);

    }

    public override void OnHide()
    {
        base.OnHide();
    }

    /// <summary>
    /// After the hide effect the window is reset to normal mode for the next opening.
    /// </summary>
    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
        m_btnGroup2.gameObject.SetActive(false);
        m_btnGroup1.gameObject.SetActive(true);
    }

    /// <summary>
    /// Emptying both lists makes the next RefreshMessage reload messages.
    /// </summary>
    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        m_listFriend.Clear();
        m_listMsg.Clear();
    }

    /// <summary>
    /// Checkboxes are cleared and the last chosen tab is redrawn; with index -1 SelectTab returns
    /// at once.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        for (int i = 0; i < m_friendSelects.Length; i++)
        {
            m_friendSelects[i] = false;
        }

        SelectTab(m_selectTabIndex);
    }

    /// <summary>
    /// While the friend tab is shown, each countdown label is updated from its expiry; the first 8
    /// characters of a TimeSpan under one day are hh:mm:ss, for example 05:30:12.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_selectTabIndex == 0)
        {
            for (int i = 0; i < m_updateLbls.Count; i++)
            {
                var time = (m_sendLifeTime[i] - GlobalVars.ServerTime);
                if (time.TotalSeconds > 0)
                {
                    m_updateLbls[i].text = string.Format(Localization.Get("FriendHeartCountDown"), time.ToString().Substring(0, 8));

                }
                else
                {
                    // An expired countdown rebuilds the friend lists without it; stepping i back
                    // makes the loop look again at the same index, which now holds the next entry.
                    RefreshFriends();
                    i--;
                }

            }
            // The list's collider center follows the panel's clip offset, so the drag area stays
            // over the scrolled content.
            m_userCollider.center = new Vector3(0, m_userPanel.clipOffset.y);
        }
    }
}
