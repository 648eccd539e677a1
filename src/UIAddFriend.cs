/*
 * Searches for another player by the typed text through CloudStore.FindUser and offers a friend
 * request to the first match that is not the current user. ShowAddFriendUI clears the input, the
 * found player and the result panel before opening the window above the current popup. Search
 * fills m_found and the result panel, and SendRequest acts only on that m_found, so it does
 * nothing until a search has found someone. A loading indicator covers the window from the query
 * until either callback runs.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Finds a player by name or number (CloudStore.FindUser) and sends the player a friend request; tells when no one
/// is found.
/// </summary>
public class UIAddFriend : UIWindow
{
    UIInput m_input;
    Transform m_result;
    CloudGameUser m_found;

    public override void OnCreate()
    {
        base.OnCreate();
        m_input = GetChildComponent<UIInput>("IdTxt");
        m_result = GetChildComponent<Transform>("Result");
        EventDelegate.Set(m_input.onSubmit, Search);
        AddChildComponentMouseClick("SearchBtn", Search);
        AddChildComponentMouseClick("AddBtn", SendRequest);
        AddChildComponentMouseClick("CloseBtn", () => mCurGameState.ClosePopUpWindow());
    }

    public void ShowAddFriendUI()
    {
        m_input.value = string.Empty;
        m_found = null;
        m_result.gameObject.SetActive(false);
        mCurGameState.PopUpSubWindow(this);
    }

    void Search()
    {
        string text = m_input.value.Trim();
        // Blank or whitespace-only input starts no query.
        if (text == string.Empty)
            return;
        WindowHelper.LoadingData(this, true);
        CloudStore.Instance.FindUser(text, (users) =>
        {
            WindowHelper.LoadingData(this, false);
            // The player's own account is skipped, so a search that matches only them reports that
            // no one was found.
            m_found = users.FirstOrDefault(p => p.UserId != CloudLoginManager.Instance.CurrentUser.UserId);
            m_result.gameObject.SetActive(m_found != null);
            if (m_found == null)
            {
                UIMessageBox.Show(Localization.Get("FriendNotFound"));
                return;
            }
            m_result.FindComponent<UILabel>("Name").text = m_found.DisplayName;
            m_result.FindComponent<UILabel>("Stage").text = m_found.AvailabeStage.ToString();
            m_result.FindComponent<SocialHeadTexture>("Head").TryDisplayHead(m_found.HeadUrl);
        }, () =>
        {
            WindowHelper.LoadingData(this, false);
            UIMessageBox.Show(Localization.Get("ServerTimeOut"));
        });
    }

    void SendRequest()
    {
        if (m_found == null)
            return;
        // An existing friend gets a message instead of a second request.
        if (CloudStore.Instance.GetFriend(m_found.UserId) != null)
        {
            UIMessageBox.Show(Localization.Get("AlreadyFriend"));
            return;
        }
        CloudStore.Instance.UploadGameMessage(m_found.UserId, KiiMsgType.SendFriendRequest,
            () => UIMessageBox.Show(Localization.Get("FriendRequestSent")),
            () => UIMessageBox.Show(Localization.Get("ServerTimeOut")));
    }
}
