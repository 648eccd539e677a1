/*
 * Shows a popup where the player picks friends from a grid of twenty head slots and sends each
 * picked friend a request: a heart (type 0), unlock help (type 1) or riddle time reduction (type
 * 2). OnCreate builds the grid and wires the buttons. ShowFriendRequestUI sets the type and opens
 * the window. OnShow selects every slot, and RefreshFriends filters the current user's friends for
 * that type and fills the slots. Slot i, m_select[i] and m_listFriendData[i] always refer to the
 * same friend.
 */
#pragma warning disable 0067

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

public class UIFriendsRequest : UIWindow
{
    private Transform m_empty;
    private Transform m_friend;

    private UILabel m_infoTxt;

    private UILabel m_emptyTipTxt;

    /// <summary>
    /// Persists between openings; OnShow overrides it only in the riddle flow.
    /// </summary>
    private int m_type = 0;

    /// <summary>
    /// Sized to match the twenty slots; RefreshFriends clears entries that have no friend behind
    /// them.
    /// </summary>
    private bool[] m_select = new bool[20];

    private List<Transform> m_listTrans = new List<Transform>();

    /// <summary>
    /// Stays null until the first RefreshFriends that passes the login check, which is why SendBtn
    /// tests for null.
    /// </summary>
    private List<CloudFriendData> m_listFriendData;

    public override void OnCreate()
    {
        base.OnCreate();
        var head1 = GetChildComponent<Transform>("Head1");

        m_empty = GetChildComponent<Transform>("Empty");

        m_friend = GetChildComponent<Transform>("Friend");

        m_empty.gameObject.SetActive(false);

        m_infoTxt = GetChildComponent<UILabel>("IntroText0");

        m_emptyTipTxt = GetChildComponent<UILabel>("EmptyTipTxt");

        // Slot 0 is the template head itself, and slots 1 to 19 are clones of it.
        for (int i = 0; i < 20; i++)
        {
            Transform friendTrans = null;
            if (i > 0)
            {
                friendTrans = UIToolkits.Instantiate(head1.gameObject).transform;
            }
            else
            {
                friendTrans = head1;
            }

            // Lays the slots out in three columns, 150 apart, with rows 160 apart. For example, i
            // = 7 gives column 1 and row 2, so the slot sits at x + 150, y - 320.
            friendTrans.localPosition = new Vector3(head1.transform.localPosition.x + (i % 3) * 150, head1.transform.localPosition.y - (i / 3) * 160, 0);
            friendTrans.gameObject.SetActive(false);

            // Every slot shares one handler, which works out which slot was clicked from
            // UIButton.current.
            UIToolkits.AddChildComponentMouseClick(friendTrans.GetComponent<UIButton>().gameObject, OnHeadClick);

            m_listTrans.Add(friendTrans);
        }

        this.AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();

        });

        this.AddChildComponentMouseClick("AddFriendBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            UIWindowManager.Singleton.GetUIWindow<UIAddFriend>().ShowAddFriendUI();

        });

        this.AddChildComponentMouseClick("SendBtn", () =>
        {
            bool isSuccess = false;

            for (int i = 0; i < m_select.Length; i++)
            {
                // The count check skips selected flags that have no friend loaded at that index.
                if (m_select[i] && m_listFriendData != null && i < m_listFriendData.Count)
                {
                    var fd = m_listFriendData[i];
                    if (m_type == 0)
                    {
                        // Stamps a one-day cooldown; the type 0 filter in RefreshFriends hides
                        // this friend until ServerTime passes it. Any type other than 0 stamps
                        // SendHelpTime instead.
                        fd.RequestHeartTime = GlobalVars.ServerTime.AddDays(1);
                    }
                    else
                    {
                        fd.SendHelpTime = GlobalVars.ServerTime.AddDays(1);
                    }

                    // The message is uploaded only from the save callback and only when the save
                    // reports success; m_type is read when the callback runs.
                    fd.Save((d, state) =>
                    {
                        if (state.ResponseSuccess)
                        {
                            if (m_type == 0)
                            {
                                CloudStore.Instance.UploadGameMessage(fd.FriendUserId, KiiMsgType.AskHeart);
                            }
                            else if (m_type == 1)
                            {
                                CloudStore.Instance.UploadGameMessage(fd.FriendUserId, KiiMsgType.AskUnLockHelp, null, null, GlobalVars.CurStageNum.ToString());
                            }
                            if (m_type == 2)
                            {
                                RiddleManager.Singleton.AddAskedHelpFriends(fd.FriendUserId);
                                RiddleManager.Singleton.SaveAskedHelpFriendsData();
                                string riddleInfo = string.Format("{0},{1}", RiddleManager.Singleton.CurStageNum, RiddleManager.Singleton.GetCurrentRewardProgress());
                                CloudStore.Instance.UploadGameMessage(fd.FriendUserId, KiiMsgType.AskReduceRiddleTime, null, null, riddleInfo);
                            }
                        }
                    });

                    // Set as soon as a save is issued, whatever its outcome, so the success box
                    // shows whenever at least one friend was selected.
                    isSuccess = true;
                }
            }

            if (isSuccess)
            {
                UIMessageBox.Show(Localization.Get("UIAskFriendHeartSuccess"));
            }
        });
    }

    private void OnHeadClick()
    {
        // Maps the clicked button back to its slot index, which is also the index into m_select
        // and m_listFriendData.
        var index = m_listTrans.IndexOf(UIButton.current.transform);
        m_select[index] = !m_select[index];

        RefreshFriends();
    }

    public override void OnShow()
    {
        base.OnShow();
        // In the riddle flow this forces type 2, whatever type ShowFriendRequestUI was given.
        if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
        {
            m_type = 2;
        }
        // Preselects all slots; RefreshFriends then clears the flags of slots with no friend.
        for (int i = 0; i < m_select.Length; i++)
        {
            m_select[i] = true;
        }
        RefreshFriends();
    }

    public override void OnHide()
    {
        base.OnHide();
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        // Closing in the riddle flow returns the player to the riddle time reduction window.
        if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRiddleReduceTime>());
        }
    }

    public void RefreshFriends()
    {
        // Without a successful login it leaves the loading state and slots untouched.
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
        {
            return;
        }


        // Clears the loading indicator that ShowFriendRequestUI turned on.
        WindowHelper.LoadingData(this, false);
        if (m_type == 0)
        {
            // A friend is eligible once its cooldown time is at or before the server time.
            m_listFriendData = CloudLoginManager.Instance.CurrentUser.Friends.Where((p) =>
            {
                return ((p.RequestHeartTime - GlobalVars.ServerTime).TotalSeconds <= 0);
            }).ToList();
        }
        else if (m_type == 1)
        {
            m_listFriendData = CloudLoginManager.Instance.CurrentUser.Friends.Where((p) =>
            {
                return ((p.RequestHelpTime - GlobalVars.ServerTime).TotalSeconds <= 0);
            }).ToList();
        }
        else
        {
            m_listFriendData = RiddleManager.Singleton.GetCanHelpFriends();
        }

        // Only the first twenty friends get slots; any further ones are neither shown nor sent to.
        for (int i = 0; i < 20; i++)
        {
            if (i < m_listFriendData.Count)
            {
                m_listTrans[i].gameObject.SetActive(true);
                var head = UIToolkits.FindComponent<SocialHeadTexture>(m_listTrans[i], "SocialHead");
                head.TryDisplayHead(m_listFriendData[i].HeadUrl);
                var selected = UIToolkits.FindComponent<UISprite>(m_listTrans[i], "Selected");
                var nameLabel = UIToolkits.FindComponent<UILabel>(m_listTrans[i], "NameLabel");

                nameLabel.text = m_listFriendData[i].DisplayName;

                if (m_select[i])
                {
                    selected.gameObject.SetActive(true);
                }
                else
                {
                    selected.gameObject.SetActive(false);
                }
            }
            else
            {
                m_listTrans[i].gameObject.SetActive(false);
                // Clearing this keeps SendBtn from acting on a hidden slot if the list later
                // grows.
                m_select[i] = false;
            }
        }

        // An empty list swaps the grid for the empty panel, with a tip that depends on the flow.
        if (m_listFriendData.Count == 0)
        {
            m_friend.gameObject.SetActive(false);
            m_empty.gameObject.SetActive(true);
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
            {
                m_emptyTipTxt.text = Localization.Get("FriendUnlockRiddle");
            }
            else
            {
                m_emptyTipTxt.text = Localization.Get("FriendGetHeart");
            }
        }
        else
        {
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
            {
                m_infoTxt.text = Localization.Get("FriendUnlockRiddle");
            }
            else
            {
                m_infoTxt.text = Localization.Get("MessageTip");
            }
            m_empty.gameObject.SetActive(false);
            m_friend.gameObject.SetActive(true);
        }
    }

    public void ShowFriendRequestUI(int type = 0)
    {
        m_type = type;
        BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(this);
        // Shows the loading indicator until RefreshFriends clears it after the login check.
        WindowHelper.LoadingData(this, true);
        // This intro text is provisional; RefreshFriends overwrites it whenever the list is not
        // empty.
        if (type == 0)
        {
            m_infoTxt.text = Localization.Get("MessageTip");
        }
        else
        {
            m_infoTxt.text = Localization.Get("MessageTip1");
        }
    }
}
