/*
 * A failure window for the guided tutorial. The Need Help button runs NeedHelpFunc and the Try
 * Again button runs RestartFunc, both assigned by the caller, and a click does nothing while its
 * action is null.
 */
using System;
using UnityEngine;

/// <summary>
/// 新手引导失败界面
/// </summary>
public class UIFailedFTUE : UIWindow
{
    public Action RestartFunc;
    public Action NeedHelpFunc;

    public override void OnCreate()
    {
        base.OnCreate();

        this.AddChildComponentMouseClick("NeedHelpBtn", () =>
        {
            if (NeedHelpFunc != null)
            {
                NeedHelpFunc();
            }
        });

        this.AddChildComponentMouseClick("TryAgainBtn", () =>
        {
            if (RestartFunc != null)
            {
                RestartFunc();
            }
        });
    }
}
