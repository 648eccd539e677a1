using System;
using UnityEngine;

/// <summary>
/// "Please wait": a text over the screen while a purchase, an upload or a server call runs. It ends with EndWait, or
/// when its time is up (the time-out callback runs). Its cancel button shows after SetCancelDisplayTime's seconds
/// (by default not before the time-out) and ends the wait (the cancel callback runs).
/// </summary>
public class UIWait : UIWindow
{
    UILabel m_messageLabel;
    GameObject m_cancelBtn;
    float m_startTime;
    float m_waitTime;
    float m_cancelDisplayTime;
    Action m_onTimeOut;
    Action m_onCancel;
    Action<RewardState, CloudRewardData> m_rewardCallback;

    public override void OnCreate()
    {
        base.OnCreate();
        m_messageLabel = GetChildComponent<UILabel>("MessageLabel");
        m_cancelBtn = GetChildComponent<UIButton>("CancelBtn").gameObject;
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            Action onCancel = m_onCancel;
            EndWait();
            if (onCancel != null)
                onCancel();
        });
    }

    public void StartWait(float time, string msg, Action onTimeOut = null, Action onCancel = null)
    {
        m_startTime = Timer.GetSysTimeSinceStartUp();
        m_waitTime = time;
        m_cancelDisplayTime = time;
        m_onTimeOut = onTimeOut;
        m_onCancel = onCancel;
        m_rewardCallback = null;
        m_messageLabel.text = msg;
        m_cancelBtn.SetActive(false);
        ShowWindow();
    }

    /// <summary>Waits for a reward code: EndWait(state, reward) hands the server's answer to callback.</summary>
    public void StartWaitRewardCode(float time, string msg, Action<RewardState, CloudRewardData> callback, Action onTimeOut = null)
    {
        StartWait(time, msg, onTimeOut);
        m_rewardCallback = callback;
    }

    /// <summary>Seconds after the start of the wait when the cancel button shows.</summary>
    public void SetCancelDisplayTime(float time)
    {
        m_cancelDisplayTime = time;
    }

    public void EndWait()
    {
        m_onTimeOut = null;
        m_onCancel = null;
        m_rewardCallback = null;
        HideWindow(true);
    }

    public void EndWait(RewardState state, CloudRewardData reward)
    {
        Action<RewardState, CloudRewardData> callback = m_rewardCallback;
        EndWait();
        if (callback != null)
            callback(state, reward);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (!Visible)
            return;
        float passed = Timer.GetSysTimeSinceStartUp() - m_startTime;
        if (!m_cancelBtn.activeSelf && passed >= m_cancelDisplayTime)
            m_cancelBtn.SetActive(true);
        if (passed >= m_waitTime)
        {
            Action onTimeOut = m_onTimeOut;
            EndWait();
            if (onTimeOut != null)
                onTimeOut();
        }
    }
}
