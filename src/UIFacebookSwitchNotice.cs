/*
 * A confirmation pop-up whose OK and Cancel callbacks are kept in static fields. ShowNotice stores
 * both callbacks and pops up the instance that the latest OnCreate recorded, so a window must be
 * created before ShowNotice is used. Each button closes the current pop-up first and then runs its
 * own callback.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;

public class UIFacebookSwitchNotice : UIWindow
{
    private static Action m_finishedFunc;
    private static Action m_cancelback;
    private static UIFacebookSwitchNotice m_this;

    public override void OnCreate()
    {
        base.OnCreate();
 
        m_this = this;
        AddChildComponentMouseClick("OKBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            if(m_finishedFunc != null)
            {
                m_finishedFunc();
                // Because the callback is cleared after it runs, later clicks do nothing until
                // ShowNotice stores a new one.
                m_finishedFunc = null;
            }
        });

        AddChildComponentMouseClick("CancelBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            if (m_cancelback != null)
            {
                m_cancelback();
                m_cancelback = null;
            }
        });
    }

    public static void ShowNotice(Action okcallback,Action cancelcallback)
    {
        m_finishedFunc = okcallback;
        m_cancelback = cancelcallback;
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(m_this);
    }

    public override void OnShow()
    {
        base.OnShow();
    }

    public override void OnHide()
    {
        base.OnHide();
    }
}
