/*
 * Help popup whose CloseBtn closes the current popup window through GameState.
 */
using UnityEngine;

public class UITargetHelp : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();

        AddChildComponentMouseClick("CloseBtn", () =>
            {
                GameState.Instance.ClosePopUpWindow();
            });
    }
}
