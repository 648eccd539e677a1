/// <summary>
/// The start screen: play (as a guest, or signed in on the social platform) and the game comes up: the comic and
/// the first stage for a new player, else the map.
/// </summary>
public class UILogin : UIWindow
{
    UIButton m_loginBtn;

    public override void OnCreate()
    {
        base.OnCreate();
        m_loginBtn = GetChildComponent<UIButton>("LoginBtn");
        AddChildComponentMouseClick("PlayBtn", () =>
        {
            GlobalVars.InitFinished = true;
            GlobalVars.InvokeStarterStep(StarterStep.ClickPlayBtn);
            EnterGame();
        });
        AddChildComponentMouseClick("LoginBtn", () =>
        {
            GlobalVars.InitFinished = true;
            SocialLoginManager.Instance.Login(() => SocialLoginManager.Instance.OnLoginSuccess());
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        RefreshLoginUI(SocialLoginManager.Instance.CurrentLoginState);
    }

    /// <summary>The social login button while signing in (disabled) or not.</summary>
    public void RefreshLoginUI(SocialLoginState state)
    {
        bool logining = state == SocialLoginState.LoginingToSDK || state == SocialLoginState.LoginingToKii;
        m_loginBtn.isEnabled = !logining;
        m_loginBtn.transform.FindComponent<UILabel>("Label").text = Localization.Get(logining ? "Logining" : "Login");
    }

    /// <summary>Brings the game up after loading or the start screen: the comic (stage 1) or the map.</summary>
    public static void EnterGame()
    {
        if (LocalUser.Current.StageAvailableCount == 1)
        {
            if (GameEnviroment.Instance.useComic)
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIComic>());
            else
                UIComic.EnterGame();
        }
        else
        {
            if (MapController.Instance == null)
                Match3Application.Singleton.EnterLoading();
            GlobalVars.CurAppFlow = TAppFlow.Map;
            Initor.CheckMapInit();
            GlobalVars.EnterToMapStep1();
            GlobalVars.EnterToMapStep2();
            MapController.Instance.StartMapFtue();
        }
        if (UIWindowManager.Singleton.IsVisible<UILogin>())
            UIWindowManager.Singleton.GetUIWindow<UILogin>().HideWindow(true);
    }
}
