/*
 * Abstract base state for the login flow: it holds a static Instance, an update counter and a
 * focus flag, and declares popup and loading-panel hooks for subclasses.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;


public abstract class LoginState : State {

    protected int m_updateCount = 0;

    protected bool m_bFocus;
    public static LoginState Instance;

    public abstract void PopChallengeListUI();

    public abstract void PopUpStoreUI(UIStore.StoreTab tabIndex = UIStore.StoreTab.COIN);

    public abstract void PopUpInviteFriend();

    protected abstract void RemoveLoadingPanel();

    public abstract void PopNoMoreHeart();
}
