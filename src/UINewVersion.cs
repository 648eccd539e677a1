using System;

/// <summary>
/// A newer version of the game is out: the update button opens the store; unless the update is forced
/// (DB "ForceUpdate"), the window can be closed. It shows at most once a day (DB "LastShowNewVersionDay").
/// </summary>
public class UINewVersion : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("UpdateBtn", () => GameEnviroment.Instance.OpenMarket());
        AddChildComponentMouseClick("CloseBtn", () => LoginState.Instance.ClosePopUpWindow());
    }

    public void SetNewVersion(int serverVersion, int clientVersion)
    {
        GetChildComponent<UILabel>("MessageLabel").text = string.Format(Localization.Get("NewVersionMessage"), serverVersion, clientVersion);
        GetChildComponent<UIButton>("CloseBtn").gameObject.SetActive(DB.GetInt("ForceUpdate") == 0);
    }

    public override void OnShow()
    {
        base.OnShow();
        DB.SetInt("LastShowNewVersionDay", DateTime.Today.DayOfYear);
    }
}
