/*
 * Login-required popup: Cancel closes it through the current game state's ClosePopUpWindow, and
 * the social login button is only looked up here, with no handler attached.
 */
using UnityEngine;

public class UINeedLogin : UIWindow
{
    public UINeedLogin():base()
    {

    }

    UIButton m_socialLoginBtn;

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("CancelBtn", delegate()
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true,false);
        });
		m_socialLoginBtn = GetChildComponent<UIButton>("SocialLoginBtn");
    }
    public override void OnShow()
    {
        base.OnShow();
        
    }

}
