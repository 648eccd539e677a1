using System;
using Xunit;

// The in-game notices and the server's notice, driven through the host on a returning player's save.
// (The blocker's story in UIStory is driven by MapBlockerTests, the comic's skip into stage 1 by the start tests.)
public class NoticeStoryTests
{
    const string Ui = "NGUIRootUI/CenterAnchor/";

    // Back two days after the reminder set at the last quit (NotificationManager's PushBackTime): the map pops the
    // welcome-back notice (CookyNotification -> UINoticeAlert) with its gift (CapsConfig PushBackRewards), whose
    // button adds it, and InGameNoticeManager shows the achievement reached
    // (UIInGameNotice at the top), which hides after a while.
    [Fact]
    public void ComingBackByTheReminderAndAnAchievementRaiseTheirNotices()
    {
        // PushTime is three days back and PushBackTime two days back. The notice reports 3 days,
        // so the time away counts from PushTime.
        long now = DateTime.Now.Ticks, day = TimeSpan.TicksPerDay;
        var data = SavedPlayer.Make(5, 0, 0, "PushTime=" + (now - 3 * day), "PushBackTime=" + (now - 2 * day));
        // The first screen is taken before the gift window is closed; the second after a 4-second
        // wait, by which time the achievement notice has hidden; the third after the notice
        // button.
        var output = HostRun.Run("wait 10\nclick " + Ui + "UILogin/PlayBtn\nwait 1\nscreen\nclick " + Ui + "UIGift/CancelBtn\nwait 4\nscreen\n"
            + "click " + Ui + "UINoticeAlert/MidBtn\nwait 3\nscreen\nquit\n", data);
        // Each part is one screen's output, in the order the screens were taken.
        var screens = output.Split("[screen end]");
        Assert.Contains("notice success", screens[0]);
        Assert.Contains("NGUIRootUI/TopAnchor/UIInGameNotice/NoticeLabel label=\"Achievement reached: Stage master\"", screens[0]);
        Assert.DoesNotContain("UIInGameNotice", screens[1]);
        Assert.Contains(Ui + "UINoticeAlert/MessageLabel label=\"Welcome back! You were away 3 days. Here is a gift.\"", screens[1]);
        Assert.Contains(Ui + "UINoticeAlert/Item1/Img sprite=BoxGold", screens[1]);
        Assert.Contains(Ui + "UINoticeAlert/Item1/Num label=\"50\"", screens[1]);
        // The gift is only added by the button: coins are 0 here and 50 in the next screen.
        Assert.Contains(Ui + "UIHud/MoneyNumber label=\"0\"", screens[1]);
        Assert.DoesNotContain("UINoticeAlert", screens[2]);
        Assert.Contains(Ui + "UIHud/MoneyNumber label=\"50\"", screens[2]);
        Assert.DoesNotContain("[error]", output);
    }

    // The server's notice (cloud bucket GameNotice) pops up on the map with its text; OK closes it. It is kept as
    // read, so the next start does not show it again.
    [Fact]
    public void ServerNoticeShowsOnceAndNotAgainAtTheNextStart()
    {
        // A new text on each run, so the check can only match the notice this run put.
        string text = "Maintenance " + Guid.NewGuid().ToString("N").Substring(0, 6);
        string url = SettingsTests.CloudPut("GameNotice", "{\"DialogContent\":\"" + text + "\",\"OKType\":\"\",\"OKContent\":\"\"}");
        var data = SavedPlayer.Make(5, 0, 0);
        // Both runs use the same data folder, so the second start reads the mark the first one
        // saved.
        var first = HostRun.Run(SettingsTests.ToMap + "screen\nclick " + Ui + "UIServerNotice/OKBtn\nwait 1\nscreen\nquit\n", data, url);
        var screens = first.Split("[screen end]");
        Assert.Contains(Ui + "UIServerNotice/MessageLabel label=\"" + text + "\"", screens[0]);
        Assert.DoesNotContain("UIServerNotice", screens[1]);

        var second = HostRun.Run(SettingsTests.ToMap + "screen\nquit\n", data, url);
        // MainBtn shows the map was reached, so the absent notice was not missed because the start
        // stopped early.
        Assert.Contains(Ui + "UIHud/MainBtn", second);
        Assert.DoesNotContain("UIServerNotice", second);
        Assert.DoesNotContain("[error]", first + second);
    }
}
