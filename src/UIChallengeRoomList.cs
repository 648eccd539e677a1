/*
 * Builds a list of challenge rooms the player can switch to, filtered by star tier, with a header
 * row for the player's current room. OnCreate hides the template row and binds the close button
 * and four filter toggles, each of which stores the filter and rebuilds rows through refreshData.
 * OnShow resets to the recommended filter, loads rooms from ChallengeManager, rebuilds the rows
 * and fills the header. A row's join button leads to ChangeRoom, which switches rooms through
 * CloudStore and, on success, clears the rank cache and waits for rank loading before refreshing
 * the challenge list window.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

#endregion

public class UIChallengeRoomList : UIWindow
{
    /// <summary>
    /// Rows cloned by refreshData; they are destroyed and the list cleared at the start of every
    /// rebuild, so rows never accumulate across filter changes.
    /// </summary>
    private readonly List<Transform> m_roomItemList = new List<Transform>();

    /// <summary>
    /// Inactive template row; every clone copies its parent and local scale.
    /// </summary>
    private GameObject m_roomItem;
    private Transform m_myRoomItem;

    /// <summary>
    /// Assigned in OnShow and replaced by a sorted copy on each refreshData call.
    /// </summary>
    private List<CloudRoom> m_roomList;
    private FilterType m_curFilter;
    private UILabel m_noRoomLabel;

    public UIChallengeRoomList()
    {

    }

    public override void OnCreate()
    {
        base.OnCreate();
        this.m_curFilter = FilterType.Recomanded;
        this.m_roomItem = this.GetChildComponent<Transform>("RoomItem1").gameObject;
        this.m_roomItem.SetActive(false);
        float height = BaseApplication.BaseSingleton.Height;
        // Shrinks the window on screens shorter than 1136; a height of 960 gives a scale of about
        // 0.845, while taller screens keep scale 1.
        float num = height / 1136f;
        if (num < 1f)
        {
            this.mUIObject.transform.localScale = new Vector3(num, num, 1f);
        }
        this.m_myRoomItem = UIToolkits.FindChild(this.mUIObject.transform, "RankHead");
        this.m_noRoomLabel = this.GetChildComponent<UILabel>("NoRoomLabel");
        this.AddChildComponentMouseClick("CloseBtn", () => this.HideWindow(true));
        // Each filter toggle stores its filter first, so OnShow and later rebuilds know the active
        // choice.
        this.AddChildComponentMouseClick("TargetMode0", delegate
        {
            this.m_curFilter = FilterType.Recomanded;
            this.refreshData(this.m_curFilter);
        });
        this.AddChildComponentMouseClick("TargetMode1", delegate
        {
            this.m_curFilter = FilterType.Star1;
            this.refreshData(this.m_curFilter);
        });
        this.AddChildComponentMouseClick("TargetMode2", delegate
        {
            this.m_curFilter = FilterType.Star2;
            this.refreshData(this.m_curFilter);
        });
        this.AddChildComponentMouseClick("TargetMode3", delegate
        {
            this.m_curFilter = FilterType.Star3;
            this.refreshData(this.m_curFilter);
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        this.m_curFilter = FilterType.Recomanded;
        // Checks the recommended toggle to match the reset filter; the list is rebuilt by the
        // explicit refreshData call below.
        var uiToggle = this.GetChildComponent<UIToggle>("TargetMode0");
        uiToggle.SetWithoutTrigger(true);
        this.m_noRoomLabel.gameObject.SetActive(false);
        this.m_roomList = ChallengeManager.ChallengeRooms;
        this.refreshData(this.m_curFilter);

        this.RefreshMyItem(this.m_myRoomItem);
    }

    private void RefreshMyItem(Transform roomTran)
    {
        var nameText = UIToolkits.FindComponent<UILabel>(roomTran, "Name");
        var roomId = CloudLoginManager.Instance.CurrentUser.ChallengeRoomId;
        // Ids above 10000 are shown with 10000 removed, so 10023 displays as 23; 10000 itself is
        // shown unchanged.
        if (roomId > 10000)
        {
            roomId -= 10000;
        }
        nameText.text = string.Format(Localization.Get("ChallengeRoomText"), roomId);

        // Fills up to three slots from RankManager's rank list; a slot is hidden when the list is
        // shorter than the slot index or the entry's ChallengeName is empty.
        for (var i = 0; i < 3; ++i)
        {
            var userHead = UIToolkits.FindComponent<SocialHeadTexture>(roomTran, "SocialHead" + (i + 1));
            var nameText2 = UIToolkits.FindComponent<UILabel>(roomTran, "PlayerName" + (i + 1));
            var top3 = RankManager.Singleton.GetRankList();
            if (top3.Count <= i)
            {
                nameText2.gameObject.SetActive(false);
                userHead.gameObject.SetActive(false);
            }
            else if (!top3[i].ChallengeName.Equals(string.Empty))
            {
                nameText2.gameObject.SetActive(true);
                userHead.gameObject.SetActive(true);
                // The head URL is passed as is here, while RefreshItem prefixes "Head".
                userHead.TryDisplayHead(top3[i].HeadUrl);
                nameText2.text = top3[i].ChallengeName;
            }
            else
            {
                nameText2.gameObject.SetActive(false);
                userHead.gameObject.SetActive(false);
            }
        }
    }

    private void ChangeRoom(int roomID)
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        // Loading is shown before the asynchronous switch, and both the success and failure
        // callbacks hide it.
        UILoading.ShowLoading(null, 25f);
        CloudStore.Instance.ChangeChallengeRoom(roomID, delegate
        {
            this.HideWindow(true);
            // Clear cache
            RankManager.Singleton.ClearCache();

            UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().InitCloudData();
            // The condition returns true only for Succeed; Failed and every other state return
            // false alike, so the refresh action is tied to a successful rank load.
            Timer.AddDelayFunc(
                delegate
                {
                    if (RankManager.Singleton.CurLoadingState == RankManager.LoadingState.Succeed)
                    {
                        return true;
                    }
                    if (RankManager.Singleton.CurLoadingState == RankManager.LoadingState.Failed)
                    {
                        return false;
                    }
                    return false;
                },
                delegate
                {
                    UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().ShowWindowRefresh();
                    UILoading.HideLoading(null);
                });
        }, delegate
        {
            // On failure this window stays open and only an error message is shown.
            UILoading.HideLoading(null);
            UIMessageBox.Show(Localization.Get("TxtJoinRoomFailed"));
        });
    }

    private void RefreshItem(Transform roomTran, CloudRoom room)
    {
        var nameText = UIToolkits.FindComponent<UILabel>(roomTran, "Name");
        var roomId = room.RoomId;
        if (roomId > 10000)
        {
            roomId -= 10000;
        }
        nameText.text = string.Format(Localization.Get("ChallengeRoomText"), roomId);

        var curRoom = room;
        // The status sprite, stars and join handler do not depend on i, so they are reapplied with
        // the same values on each of the three passes; only the player slots use i.
        for (var i = 0; i < 3; ++i)
        {
            var userHead = UIToolkits.FindComponent<SocialHeadTexture>(roomTran, "SocialHead" + (i + 1));
            var nameText2 = UIToolkits.FindComponent<UILabel>(roomTran, "PlayerName" + (i + 1));
            var btnJoin = UIToolkits.FindComponent<UIButton>(roomTran, "JoinBtn");
            var roomStatus = UIToolkits.FindComponent<UISprite>(roomTran, "RoomBusyStatus");
            // EmptyPosition above 500 picks the "-g" sprite, 201 to 500 "-y", 200 or less "-r";
            // 350, for example, gives "-y".
            if (room.EmptyPosition > 500)
            {
                roomStatus.spriteName = "WT_Room_color-g";
            }
            else if (room.EmptyPosition > 200)
            {
                roomStatus.spriteName = "WT_Room_color-y";
            }
            else
            {
                roomStatus.spriteName = "WT_Room_color-r";
            }

            var stars = UIToolkits.FindComponent<UISprite>(roomTran, "Stars");
            // Area 0, 1 and 2 map to level sprites 1 to 3; any other value keeps the template's
            // sprite.
            if (room.Area == 0)
            {
                stars.spriteName = "WT_Room_level-1";
            }
            else if (room.Area == 1)
            {
                stars.spriteName = "WT_Room_level-2";
            }
            else if (room.Area == 2)
            {
                stars.spriteName = "WT_Room_level-3";
            }

            UIToolkits.AddChildComponentMouseClick(btnJoin.gameObject, delegate
            {
                // A player who has already challenged today must confirm before switching;
                // cancelling only closes the popup.
                if (ChallengeManager.HasChallengeToday())
                {
                    UIMessageBox.ShowConfirm(Localization.Get("ChangeRoomWarning"), true, delegate
                    {
                        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                    }, delegate
                    {
                        // curRoom is captured so the click handler switches to this row's room.
                        this.ChangeRoom(curRoom.RoomId);
                    }, Localization.Get("Cancel"), Localization.Get("Confirm"), "UIMessageTitle");
                }
                else
                {
                    this.ChangeRoom(curRoom.RoomId);
                }
            });

            // Top3 is indexed directly for slots 0 to 2, so each room needs at least three
            // entries.
            if (!room.Top3[i].ChallengeName.Equals(string.Empty))
            {
                userHead.TryDisplayHead("Head" + room.Top3[i].HeadUrl);
                nameText2.text = room.Top3[i].ChallengeName;
            }
            else
            {
                nameText2.gameObject.SetActive(false);
                userHead.gameObject.SetActive(false);
            }
        }
    }

    private void refreshData(FilterType filter)
    {
        foreach (var transform in this.m_roomItemList)
        {
            UnityEngine.Object.Destroy(transform.gameObject);
        }
        this.m_roomItemList.Clear();
        var num = 0;
        // Emptiest rooms come first; OrderByDescending is a stable sort, so ties keep their
        // incoming order.
        this.m_roomList = System.Linq.Enumerable.ToList(Enumerable.OrderByDescending(this.m_roomList, p => p.EmptyPosition));
        foreach (var t in this.m_roomList)
        {
            // The player's current room is skipped because the header row shows it; rooms with
            // State 0 are skipped too.
            if (t.RoomId == CloudLoginManager.Instance.CurrentUser.ChallengeRoomId)
            {
                continue;
            }
            if (t.State == 0)
            {
                continue;
            }
            // Recommended applies no area filter; Star1 to Star3 keep only Area 0, 1 or 2
            // respectively.
            if (filter != FilterType.Recomanded)
            {
                if (filter == FilterType.Star1 && t.Area != 0)
                {
                    continue;
                }
                if (filter == FilterType.Star2 && t.Area != 1)
                {
                    continue;
                }
                if (filter == FilterType.Star3 && t.Area != 2)
                {
                    continue;
                }
            }
            var gameObject = UnityEngine.Object.Instantiate(this.m_roomItem);
            this.m_roomItemList.Add(gameObject.transform);
            gameObject.transform.parent = this.m_roomItem.transform.parent;
            gameObject.transform.localScale = this.m_roomItem.transform.localScale;
            // Rows stack downward 190 units apart from y = 313, so the third row (num = 2) sits at
            // y = -67.
            gameObject.transform.localPosition = new Vector3(0f, 313 - num * 190, 0f);
            gameObject.SetActive(true);
            this.RefreshItem(gameObject.transform, t);
            ++num;
        }

        // num counts only rows actually created, so the label appears when every room was filtered
        // out.
        if (num == 0)
        {
            this.m_noRoomLabel.gameObject.SetActive(true);
        }
        else
        {
            this.m_noRoomLabel.gameObject.SetActive(false);
        }
    }
}
