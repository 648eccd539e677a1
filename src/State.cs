using System.Collections.Generic;

/// <summary>
/// An application state (the map's LoginState, the match-3 GameState), created once by BaseApplication.CreateState.
/// It keeps the stack of popped-up windows: PopUpWindow opens a window in place of the open ones, PopUpSubWindow
/// opens one above the current window, ClosePopUpWindow closes the top one and goes back to the one below.
/// </summary>
public abstract class State
{
    protected UIWindow m_popUpWindow;
    private readonly List<UIWindow> m_subWindowStack = new List<UIWindow>();

    /// <summary>The windows lying under the top popup (opened by PopUpSubWindow over them).</summary>
    public int SubWindowCount
    {
        get { return m_subWindowStack.Count; }
    }

    public virtual void OnCreate()
    {
    }

    public void InitState()
    {
        DoInitState();
    }

    public void DeInitState()
    {
        DoDeInitState();
    }

    public virtual void DoInitState()
    {
    }

    /// <summary>Leaving the state hides the windows it popped up.</summary>
    public virtual void DoDeInitState()
    {
        while (m_popUpWindow != null)
        {
            m_popUpWindow.HideWindow(false);
            m_popUpWindow = PopSubWindowStack();
        }
    }

    public virtual void Update()
    {
    }

    public virtual void FixedUpdate()
    {
    }

    public virtual void OnGUI()
    {
    }

    public virtual void OnBackKey()
    {
    }

    public virtual void OnLoadLevel()
    {
    }

    public abstract void PopUpStageInfo();

    /// <summary>The color mask darkens the screen while a window is popped up.</summary>
    public virtual void RefreshColorMask()
    {
        bool popped = GetPopUpWindow() != null;
        CameraEffectManager.Singleton.BlurGameArea(popped, true, popped);
    }

    /// <summary>The popup on top, or null.</summary>
    public UIWindow GetPopUpWindow()
    {
        return m_popUpWindow;
    }

    /// <summary>Opens the window as the only popup: the open popups are hidden first.</summary>
    public virtual void PopUpWindow(UIWindow pWindow)
    {
        while (m_popUpWindow != null)
        {
            if (m_popUpWindow != pWindow)
                m_popUpWindow.HideWindow(true);
            m_popUpWindow = PopSubWindowStack();
        }
        m_popUpWindow = pWindow;
        pWindow.ShowWindow();
    }

    /// <summary>Opens the window above the current popup, which stays open under it.</summary>
    public virtual void PopUpSubWindow(UIWindow pWindow)
    {
        if (m_popUpWindow == null)
        {
            PopUpWindow(pWindow);
            return;
        }
        if (m_popUpWindow == pWindow)
            return;
        m_subWindowStack.Add(m_popUpWindow);
        m_popUpWindow = pWindow;
        pWindow.ShowWindow();
    }

    /// <summary>
    /// Hides the top popup; the one under it (if any) becomes the top. bClose: the window is closed (its
    /// OnCloseWindow runs), not just put away; bCloseAfterHide: OnCloseWindow runs once the hide effect is over.
    /// Returns whether there was a popup.
    /// </summary>
    public virtual bool ClosePopUpWindow(bool bClose = true, bool bCloseAfterHide = true)
    {
        UIWindow window = m_popUpWindow;
        if (window == null)
            return false;
        m_popUpWindow = PopSubWindowStack();
        if (bClose && bCloseAfterHide)
        {
            window.HideWindow(window.OnCloseWindow);
            return true;
        }
        if (bClose)
            window.OnCloseWindow();
        window.HideWindow(true);
        return true;
    }

    private UIWindow PopSubWindowStack()
    {
        if (m_subWindowStack.Count == 0)
            return null;
        UIWindow window = m_subWindowStack[m_subWindowStack.Count - 1];
        m_subWindowStack.RemoveAt(m_subWindowStack.Count - 1);
        return window;
    }
}
