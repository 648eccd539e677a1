/*
 * Confirms quitting: the confirm button shows the loading screen, passing 0, and calls
 * Application.Quit from its callback, while cancel closes the popup through the current game
 * state.
 */
using UnityEngine;

public class UIQuitConfirm : UIWindow
{
    // Use this for initialization
    public override void OnCreate()
    {
        base.OnCreate();
        
        this.AddChildComponentMouseClick("ConfirmBtn", delegate
        {
            UILoading.ShowLoading(() =>
            {
                Application.Quit();
            }, 0);
        });
        this.AddChildComponentMouseClick("CancelBtn", delegate
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });
    }
    
    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
    }
}
