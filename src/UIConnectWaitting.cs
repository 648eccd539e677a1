/*
 * Shows a waiting window with a loading indicator until the cloud login reports success, then runs
 * the stored callback once and hides. OnHide clears the callback, so closing early discards it.
 */
using UnityEngine;
using System;

public class UIConnectWaitting : UIWindow {

    System.Action m_callback;

    public UIConnectWaitting()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();

        CloudLoginManager.Instance.OnLoginStateChange += Instance_OnLoginStateChange;
        AddChildComponentMouseClick("CloseBtn", () => { HideWindow(true); });
    }

    void Instance_OnLoginStateChange(KiiLoginState state)
    {
        // Login state events arriving while the window is hidden are ignored.
        if (Visible == false)
            return;
        
        if(state == KiiLoginState.LoginSuccess)
        {
            WindowHelper.LoadingData(this, false);
            if (m_callback != null)
            {
                m_callback();
            }
            m_callback = null;
            HideWindow(true);
        }
    }

    public void ShowConnecting(Action callback)
    {
        m_callback = callback;
        ShowWindow();
        WindowHelper.LoadingData(this, true);
    }

    public override void OnHide()
    {
        base.OnHide();
        m_callback = null;
    }
}
