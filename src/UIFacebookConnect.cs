/*
 * Keeps a finished flag that is set to false whenever the window is created, and calls
 * RefreshState, which currently has an empty body, each time the window is shown.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 社交连接界面
/// </summary>
public class UIFacebookConnect : UIWindow
{
    /// <summary>
    /// 是否结束
    /// </summary>
    public bool IsFinished { get; set; }

    public override void OnCreate()
    {
        base.OnCreate();
        IsFinished = false;
    }

    public override void OnShow()
    {
        base.OnShow();
        this.RefreshState();
    }

    /// <summary>
    /// 刷新状态
    /// </summary>
    public void RefreshState()
    {
    }

    public override void OnHide()
    {
        base.OnHide();
    }
}
