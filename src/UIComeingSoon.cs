/*
 * Shows a popup whose OK button closes it through LoginState's popup handling.
 */
using UnityEngine;

public class UIComeingSoon : UIWindow
{
    public UIComeingSoon()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("OKBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
    }
}
