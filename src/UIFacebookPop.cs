/*
 * A social-login reward pop-up. Its login button sets the Facebook gold reward to 100, sends an
 * analytics event when GA is enabled, and starts social login. Its close button asks the login
 * state to close the pop-up.
 */
using UnityEngine;
using Newtonsoft.Json;

public class UIFacebookPop : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        this.AddChildComponentMouseClick("SocialLoginBtn", this.OnFacebookLogin);
        this.AddChildComponentMouseClick("CloseBtn", ()=>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }

    public override void OnShow()
    {
        base.OnShow();

        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Social:Pop Facebook Rewards");
        }
    }

    private void OnFacebookLogin()
    {
        // The reward is stored before Login is called, so the value is already set by the time
        // login begins.
        GlobalVars.GiveFacebookGold = 100;

        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Social:Facebook Rewards Login");
        }

        SocialLoginManager.Instance.Login(null, null);
    }
}
