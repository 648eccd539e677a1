using UnityEngine;

/// <summary>
/// The map screen's state (StateEnum.Login): the login window and the map (CookyMapController with its CookyMapUI,
/// brought up by Initor.CheckMapInit and GlobalVars.EnterToMapStep1/2), its popups, and the map's per-frame work
/// (MapController, RiddleManager's map timers).
/// </summary>
public class LoginStateDefaultImpl : LoginState
{
    private bool m_loadingPanelRemoved;

    public override void OnCreate()
    {
        base.OnCreate();
        Instance = this;
    }

    public override void DoInitState()
    {
        base.DoInitState();
        Instance = this;
        // the map's first-time guide, as the game state loads the game's (it replaces the guide of the stage left)
        FtueManager.Instance.LoadStageFtue(FtueType.Map);
    }

    public override void Update()
    {
        base.Update();
        if (!m_loadingPanelRemoved && Match3Application.Singleton.LoadingFinished)
            RemoveLoadingPanel();
        if (MapController.Instance == null)
            return;
        MapController.Instance.Update();
        if (RiddleManager.Singleton != null)
            RiddleManager.Singleton.Update();
    }

    public override void DoDeInitState()
    {
        base.DoDeInitState();
        if (!m_loadingPanelRemoved)
            RemoveLoadingPanel();
    }

    /// <summary>The start's loading panel goes once the application has finished loading (or the state is left).</summary>
    protected override void RemoveLoadingPanel()
    {
        m_loadingPanelRemoved = true;
        GameObject loadingPanel = GameObject.Find("LoadingPanel");
        if (loadingPanel != null)
            loadingPanel.SetActive(false);
    }

    public override void PopUpWindow(UIWindow pWindow)
    {
        base.PopUpWindow(pWindow);
        CameraEffectManager.Singleton.BlurGameArea(true, false, true);
    }

    /// <summary>When the last popup on the map closes, the map takes touches again and its HUD comes back.</summary>
    public override bool ClosePopUpWindow(bool bClose = true, bool bCloseAfterHide = true)
    {
        bool closed = base.ClosePopUpWindow(bClose, bCloseAfterHide);
        if (closed && GetPopUpWindow() == null && GlobalVars.CurAppFlow == TAppFlow.Map)
        {
            CameraEffectManager.Singleton.BlurGameArea(false, false, false);
            if (HudManager.Instance != null)
                HudManager.Instance.ShowMapItems();
        }
        return closed;
    }

    public override void PopUpStageInfo()
    {
        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
    }

    public override void PopChallengeListUI()
    {
        ClosePopUpWindow(true, false);
        UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().InitCloudData();
        UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().ShowWindow();
    }

    public override void PopUpStoreUI(UIStore.StoreTab tabIndex = UIStore.StoreTab.COIN)
    {
        if (GameEnviroment.Instance.HideStore == 1)
        {
            UIMessageBox.Show(Localization.Get("StoreHided"), true, null, "UIMessageTitle");
            return;
        }
        UIStore store = UIWindowManager.Singleton.GetUIWindow<UIStore>();
        store.SetTab(tabIndex);
        PopUpSubWindow(store);
    }

    public override void PopUpInviteFriend()
    {
        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UINewInviteFriends>());
    }

    public override void PopNoMoreHeart()
    {
        PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
    }

    /// <summary>Back closes the top popup; with none open it is the HUD's quit button (which ends a guide first).</summary>
    public override void OnBackKey()
    {
        base.OnBackKey();
        if (GlobalVars.IsLoading || GlobalVars.LockBackButton || UIWindowManager.Singleton.IsVisible<UIStory>())
            return;
        if (UIWindowManager.Singleton.IsVisible<UIMessageBox>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIMessageBox>().OnBackKey();
            return;
        }
        if (!ClosePopUpWindow())
            HudManager.Instance.OnQuitClicked();
    }
}
