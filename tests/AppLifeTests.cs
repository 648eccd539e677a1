using System;
using Xunit;

// Rewarded videos with no ad ready, the developer panel, quitting, pausing and resuming, driven through the
// host on a returning player's save.
public class AppLifeTests
{
    const string Ui = "NGUIRootUI/CenterAnchor/", Set = Ui + "UISetting/Android/";

    // The HUD's free-coins video and the settings' ad buttons ask GlobalVars.Ads; no ad is ever ready: the code's "not
    // ready" lines and no reward.
    [Fact]
    public void VideoButtonsWithNoAdReadyGiveNothing()
    {
        // The save holds 40 coins. Clicking the HUD video and both settings ad buttons must leave
        // them unchanged.
        var output = HostRun.Run(SettingsTests.ToMap + "click " + Ui + "UIHud/VideoADBtn\nwait 1\n" + SettingsTests.OpenSettings
            + "click " + Ui + "UISetting/VideoADBtn\nclick " + Ui + "UISetting/GiftAdBtn\nwait 1\nscreen\nquit\n", SavedPlayer.Make(5, 40, 0));
        Assert.Contains("[log] VideoAD Not Ready", output);
        Assert.Contains("[log] GiftAD Not Ready", output);
        Assert.DoesNotContain("VideoAD reward", output);
        Assert.DoesNotContain("GiftAD reward", output);
        // A "not ready" ad shows no message box either; it only logs.
        Assert.DoesNotContain("UIMessageBox", output);
        Assert.Contains(Ui + "UIHud/MoneyNumber label=\"40\"", output);
        Assert.DoesNotContain("[error]", output);
    }

    // The version label opens the developer panel only once the server's OpenDev reward code was used (before, the
    // click does nothing); the panel adds coins and moves the player to stage 12 (11 won with 2 stars each) on this
    // device; an empty field is ignored. Nothing is bought: no purchase goes through it.
    [Fact]
    public void DeveloperPanelOpensByTheServersCodeAndSetsCoinsAndStage()
    {
        const string Dev = Ui + "UIDevelopControl/";
        // A new code on each run, "DEV" plus the first six hex digits of a GUID in capitals, e.g.
        // "DEV3F9A0C".
        string code = "DEV" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
        string url = SettingsTests.CloudPut("RewardCode", "{\"Code\":\"" + code + "\",\"RewardType\":4,\"Value1\":\"0\"}");
        var data = SavedPlayer.Make(5, 0, 0);
        var output = HostRun.Run(SettingsTests.ToMap + SettingsTests.OpenSettings + "click " + Set + "Version\nwait 1\nscreen\n"
            + "type " + Set + "RewordCodeTxt " + code + "\nclick " + Set + "RewordCodeBtn\nwait 1\n"
            + "click " + Ui + "UIHud/SettingBtn\nwait 1\nclick " + Set + "Version\nwait 1\n"
            + "click " + Dev + "OKBtn2\nclick " + Dev + "OKBtn4\nwait 0.5\nscreen\n"
            + "type " + Dev + "GoldTxt 500\nclick " + Dev + "OKBtn2\n"
            + "type " + Dev + "StageTxt1 12\ntype " + Dev + "StarNum 2\nclick " + Dev + "OKBtn4\nwait 2\nscreen\nquit\n", data, url);
        // screens[0]: Version clicked before the code, so no panel. screens[1]: both OK buttons
        // with empty fields, so the panel stays and coins stay 0. screens[2]: coins and stage set,
        // so the panel is closed.
        var screens = output.Split("[screen end]");
        Assert.Contains(Set + "Version label=\"Version 0\" button", screens[0]);
        Assert.DoesNotContain("UIDevelopControl", screens[0]);
        Assert.Contains(Dev + "OKBtn2 button", screens[1]);
        Assert.Contains(Ui + "UIHud/MoneyNumber label=\"0\"", screens[1]);
        Assert.DoesNotContain("UIDevelopControl", screens[2]);
        Assert.Contains(Ui + "UIHud/MoneyNumber label=\"500\"", screens[2]);
        var saved = SettingsTests.Saved(data);
        Assert.Equal(SavedPlayer.Obscure(12), (string)saved["StageAvailableCount"]);
        // Eleven 2s then a 0: stages 1 to 11 won with 2 stars each, stage 12 open but not yet
        // played.
        Assert.StartsWith("2,2,2,2,2,2,2,2,2,2,2,0,", (string)saved["StageStars"]);
        Assert.DoesNotContain("purchase", output);
        Assert.DoesNotContain("[error]", output);
    }

    // OutBtn on the map asks UIQuitConfirm; cancel closes it; the back key with a popup open (UIUserInfo) only closes
    // the popup, with none open it asks again; confirm quits through UILoading and Application.Quit, and the game's
    // quit handler saves first (play time, the reminder of NotificationManager).
    [Fact]
    public void QuitIsAskedAndConfirmedAndBackClosesAPopupFirst()
    {
        const string Quit = Ui + "UIQuitConfirm/";
        var data = SavedPlayer.Make(5, 0, 0);
        // No trailing quit command: ConfirmBtn ends the app itself.
        var output = HostRun.Run(SettingsTests.ToMap + "click " + Ui + "UIHud/MainBtn\nwait 1\nclick " + Ui + "UIHud/OutBtn\nwait 1\nscreen\n"
            + "click " + Quit + "CancelBtn\nwait 1\nscreen\nclick " + Ui + "UIHud/MyInfoBtn\nwait 1\nback\nwait 1\nscreen\n"
            + "back\nwait 1\nscreen\nclick " + Quit + "ConfirmBtn\nwait 3\nscreen\n", data);
        var screens = output.Split("[screen end]");
        Assert.Contains(Quit + "ConfirmBtn button", screens[0]);
        Assert.DoesNotContain("UIQuitConfirm", screens[1]);
        Assert.DoesNotContain("UIQuitConfirm", screens[2]);
        Assert.DoesNotContain("UIUserInfo", screens[2]);
        Assert.Contains(Quit + "ConfirmBtn button", screens[3]);
        // Five screen commands but only four dumps, because the app had quit before the last one
        // ran.
        Assert.Equal(4, screens.Length - 1);
        // Read from the data folder after exit, so these keys prove the quit handler saved before
        // Application.Quit.
        var saved = SettingsTests.Saved(data);
        Assert.NotNull(saved["PushBackTime"]);
        Assert.NotNull(saved["PlayTime"]);
        Assert.DoesNotContain("[error]", output);
    }

    // pause: the game saves its statistics, ends the analytics session and pauses the social login; resume starts the
    // analytics session again and resumes the social login.
    [Fact]
    public void PauseAndResumeReachTheGame()
    {
        var output = HostRun.Run(SettingsTests.ToMap + "pause\nwait 1\nresume\nwait 1\nquit\n", SavedPlayer.Make(5, 0, 0));
        // Only the output after the pause line is searched. If that line is missing, IndexOf gives
        // -1 and Substring throws, failing the test.
        var paused = output.Substring(output.IndexOf("App Paused = True"));
        Assert.Contains("[TalkingData] OnEnd", paused);
        Assert.Contains("Social Login Pause", paused);
        // Searching only after the resume line keeps the OnStart of the first start from counting.
        var resumed = paused.Substring(paused.IndexOf("App Paused = False"));
        Assert.Contains("[TalkingData] OnStart", resumed);
        Assert.Contains("[socialLogin]resume", resumed);
        Assert.DoesNotContain("[error]", output);
    }
}
