/*
 * Shows and hides a loading overlay window and watches it each frame for a result or a timeout.
 * ShowLoading and ShowLoadingWaitServer set the global loading flag, open the window instance held
 * by UIWindowManager, and store a deadline, a timeout callback and, for the server variant, a
 * polled condition on it. OnUpdate polls that condition while the window is shown and checks the
 * deadline; both outcomes go through HideLoading, which clears the deadline. The tip panel is
 * shown or hidden depending on whether a deadline was armed and on the rank cache or game state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UILoading : UIWindow
{
    /// <summary>
    /// Absolute deadline in Timer.GetSysTimeSinceStartUp units; values of 0.1 or less mean no
    /// timeout is armed.
    /// </summary>
    public float m_timeOutTime;
    /// <summary>
    /// Run at most once per arming, on timeout or a Failed result, then set to null.
    /// </summary>
    public Action m_timeOutCallBack;
    public Transform m_helpLoading;
    /// <summary>
    /// Polled every frame while the window is shown; null means there is nothing to poll.
    /// </summary>
    public Func<LoadingResult> m_loadingCondition;

    public enum LoadingResult
    {
        Waiting,
        Suc,
        Failed
    }

    /// <summary>
    /// Sets the callback only when a timeout is armed, and never touches m_loadingCondition.
    /// </summary>
    public static void ShowLoading(Action finishEffectFunc = null, float timeOutTime = 0f, Action callback = null)
    {
        GlobalVars.IsLoading = true;
        UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowWindow(finishEffectFunc);
        // Only a timeout above 0.1 arms the deadline, e.g. 5 seconds requested at time 100 gives a
        // deadline of 105.
        if (timeOutTime > 0.1f)
        {
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = Timer.GetSysTimeSinceStartUp() + timeOutTime;
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutCallBack = callback;
            if (!RankManager.Singleton.IsCachedDataAvailable())
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().RandChallengeTip();
                UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowTips();
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().HideTips();
            }
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = 0;
            if (MapController.Instance == null || GameLogic.Singleton == null)
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().RandSingleTip();
                UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowTips();
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().HideTips();
            }
        }
    }

    public void HideTips()
    {
        m_helpLoading.gameObject.SetActive(false);
    }

    public void ShowTips()
    {
        m_helpLoading.gameObject.SetActive(true);
    }


    /// <summary>
    /// Unlike ShowLoading, it stores the condition and the timeout callback whether or not a
    /// deadline is armed.
    /// </summary>
    public static void ShowLoadingWaitServer(Func<LoadingResult> condition, float timeOutTime, Action loadingFunc, Action timeOutFunc)
    {
        GlobalVars.IsLoading = true;
        UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowWindow(loadingFunc);
        UIWindowManager.Singleton.GetUIWindow<UILoading>().m_loadingCondition = condition;
        UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutCallBack = timeOutFunc;
        if (timeOutTime > 0.1f)
        {
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = Timer.GetSysTimeSinceStartUp() + timeOutTime;

            if (!RankManager.Singleton.IsCachedDataAvailable())
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().RandChallengeTip();
                UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowTips();
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().HideTips();
            }
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = 0;
            if (MapController.Instance == null || GameLogic.Singleton == null)
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().RandSingleTip();
                UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowTips();
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().HideTips();
            }
        }
    }

    public static void HideLoading(Action finishEffectFunc = null)
    {
        // IsLoading is cleared only after the window finishes hiding, and finishEffectFunc runs
        // after that.
        UIWindowManager.Singleton.GetUIWindow<UILoading>().HideWindow(() =>
        {
            GlobalVars.IsLoading = false;
            if (finishEffectFunc != null)
            {
                finishEffectFunc();
            }
        });
        // Zeroing the deadline stops OnUpdate from firing the timeout after the window is hidden.
        UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = 0f;

        // The native ad is hidden only when StageAvailableCount is above 40.
        if (LocalUser.Current.StageAvailableCount > 40)
        {
            GlobalVars.Ads.HideNativeAD();
        }
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_helpLoading = this.GetChildComponent<Transform>("LoadingHelp");
        // Landscape scales by width over 1136 and only enlarges, e.g. width 1704 gives 1.5;
        // portrait always scales by height, so height 960 shrinks it to about 0.845.
        if(BaseApplication.BaseSingleton.Width>BaseApplication.BaseSingleton.Height)
        {
            float scale = BaseApplication.BaseSingleton.Width / 1136f;
            if (scale > 1)
            {
                mUIObject.transform.localScale = new Vector3(scale, scale, 1);
            }
        }else
        {
            float scale = BaseApplication.BaseSingleton.Height / 1136f;
            mUIObject.transform.localScale = new Vector3(scale, scale, 1);
        }
    }

    public void RandSingleTip()
    {
    }

    public void RandChallengeTip()
    {
        var loadingTip = this.GetChildComponent<UILabel>("TipText");
        if (loadingTip != null)
        {
            // The integer Random.Range excludes its upper bound, so the keys run from LoadingTip1
            // to LoadingTip11.
            loadingTip.text = Localization.Get("TipsTxt") + Localization.Get("LoadingTip" + UnityEngine.Random.Range(1,12));
            loadingTip.gameObject.SetActive(true);
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // The condition is polled only while the window is in the Show state.
        if (uiWindowState == UIWindowStateEnum.Show && m_loadingCondition != null)
        {
            var result = m_loadingCondition();
            if (result == LoadingResult.Suc)
            {
                // On success the timeout callback is not run; HideLoading zeroes the deadline so
                // it cannot fire later.
                HideLoading();
                m_loadingCondition = null;
            }
            else if (result == LoadingResult.Failed)
            {
                HideLoading();
                m_loadingCondition = null;
                if (m_timeOutCallBack != null)
                {
                    m_timeOutCallBack();
                    m_timeOutCallBack = null;
                }
            }
        }

        // The deadline is reset before the callback runs, so the timeout path runs once instead of
        // every frame.
        if (m_timeOutTime > 0.1f && Timer.GetSysTimeSinceStartUp() > m_timeOutTime)
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
            HideLoading();
            UIMessageBox.Show(Localization.Get("ServerTimeOut"), true, null, "UIMessageTitle");
            m_timeOutTime = 0;
            if (m_timeOutCallBack != null)
            {
                m_timeOutCallBack();
                m_timeOutCallBack = null;
            }
        }
    }


    public override void OnHide()
    {
        base.OnHide();
    }
}
