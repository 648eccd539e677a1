using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

// The daily sign-in reward, the missions and the achievements, each from the HUD of a returning player's map
// (SavedPlayer writes the save before the start).
public class RewardsTests
{
    const string Ui = "NGUIRootUI/CenterAnchor/", Hud = Ui + "UIHud/", Daily = Ui + "UIDailyRewards/";
    const string Mission = Ui + "UIMission/", Item = Ui + "UIArchivement/Item/";
    const string Login = "wait 10\nclick " + Ui + "UILogin/PlayBtn\nwait 3\n";

    static string[] Screens(string output) => output.Split("[screen end]");

    // Stage 5 reached, never signed in: the map pops the sign-in window with day 1's 20 coins; taken once, a second
    // claim that day only closes the window. The next day (the claim date of the save and of the cloud account moved
    // back one day) DailyRewardBtn opens the window on day 2, whose hammer is added.
    [Fact]
    public void DailyRewardIsTakenOnceADayAndTheNextDayGivesTheNext()
    {
        // DailyGetRewardDay=0 means no claim date yet, so the map pops the sign-in window at once
        // on day 1.
        var data = SavedPlayer.Make(4, 0, 0, "DailyGetRewardDay=0");
        // The first screen is the window the map popped. OK takes day 1, DailyRewardBtn reopens
        // the window, and the second OK only closes it.
        var s = Screens(HostRun.Run(Login + "screen\nclick " + Daily + "OKBtn\nwait 3\nclick " + Hud + "DailyRewardBtn\n"
            + "wait 0.5\nscreen\nclick " + Daily + "OKBtn\nwait 1\nscreen\nquit\n", data));
        Assert.Equal("Get", HostSession.Label(s[0], Daily + "OKText"));
        Assert.Contains(Daily + "Day1Board/Selected", s[0]);
        Assert.Equal("OK", HostSession.Label(s[1], Daily + "OKText"));
        Assert.Contains(Daily + "Day1Board/Checked", s[1]);
        Assert.Equal("20", HostSession.Label(s[1], Hud + "MoneyNumber"));
        Assert.DoesNotContain(Daily, s[2]);
        Assert.Equal("20", HostSession.Label(s[2], Hud + "MoneyNumber"));
        // This counts over all screens: the coin source is logged once, so the second OK paid
        // nothing.
        Assert.Single(Regex.Matches(string.Concat(s), "Source Coins 20 DailyRewards"));

        var prefs = Path.Combine(data, "PlayerPrefs.json");
        var json = JObject.Parse(File.ReadAllText(prefs));
        // AddDays handles the turn of a month or a year, so the first of a month gives the last
        // day of the month before.
        var yesterday = DateTime.Now.AddDays(-1);
        // The claim date is packed as one yyMMdd number; month 3, day 7 end in 0307.
        int day = (yesterday.Year % 100) * 10000 + yesterday.Month * 100 + yesterday.Day;
        json["DailyGetRewardDay"] = day.ToString();
        File.WriteAllText(prefs, json.ToString());
        var cloud = Path.Combine(data, "..", "cloud.json"); // the account on the host's cloud keeps the date too
        var kept = JObject.Parse(File.ReadAllText(cloud));
        kept.SelectToken("users.*")["DailyGetRewardDay"] = day;
        File.WriteAllText(cloud, kept.ToString());
        var output = HostRun.Run(Login + "click " + Hud + "DailyRewardBtn\nwait 0.5\nscreen\n"
            + "click " + Daily + "OKBtn\nwait 8\nscreen\nquit\n", data);
        s = Screens(output);
        Assert.Contains(Daily + "Day2Board/Selected", s[0]);
        Assert.Equal("Get", HostSession.Label(s[0], Daily + "OKText"));
        // Day 2 gives the hammer alone, so the money stays at day 1's 20.
        Assert.Contains("AddItem Item = ItemInGame_Hammer count = 1", s[1]);
        Assert.Equal("20", HostSession.Label(s[1], Hud + "MoneyNumber"));
        Assert.DoesNotContain("[error]", output);
    }

    // 4 of mission 0's 5 stages finished; its Go button leads to stage 5, played to a win; then the mission is at 5/5
    // and its 50 coins are claimed once: the next mission (a hammer used) starts at 0/1, and its OK, the reward not
    // reached, only closes the window.
    [Fact]
    public void MissionProgressesWithStagesAndItsRewardIsClaimedOnce()
    {
        using var s = new HostSession(1, SavedPlayer.Make(4, 0, 0));
        // The gift bag offered at login is closed before the HUD is used.
        s.Run(Login + "click " + Ui + "UIGift/CancelBtn\nwait 1");
        var m = s.Run("click " + Hud + "MissionBtn\nwait 0.5");
        Assert.Equal("First steps", HostSession.Label(m, Mission + "MissionTitle"));
        Assert.Equal("4/5", HostSession.Label(m, Mission + "ProgressLabel"));
        Assert.Equal("Go", HostSession.Label(m, Mission + "OKBtnLabel"));
        // Go leads to stage 5's info on the map, and its PlayBtn starts the stage.
        var game = s.Run("click " + Mission + "OKBtn\nwait 3\nclick " + Ui + "UIStageInfo/PlayBtn\nwait 5");
        Assert.Contains("UIGameHead/StageLabel label=\"Level 5\"", game);
        s.Play(win: true);
        // After the win the map shows the next stage's info; it is closed so MissionBtn can be
        // reached.
        s.Run("wait 10\nclick " + Ui + "UIStageInfo/CloseBtn\nwait 1");
        m = s.Run("click " + Hud + "MissionBtn\nwait 0.5");
        Assert.Equal("5/5", HostSession.Label(m, Mission + "ProgressLabel"));
        Assert.Equal("Get reward", HostSession.Label(m, Mission + "OKBtnLabel"));
        // The money is read after the win, not fixed, so the +50 check holds whatever the win
        // itself paid.
        var coins = int.Parse(HostSession.Label(m, Hud + "MoneyNumber"));
        var next = s.Run("click " + Mission + "OKBtn\nwait 3");
        Assert.Equal((coins + 50).ToString(), HostSession.Label(next, Hud + "MoneyNumber"));
        Assert.Equal("Smash!", HostSession.Label(next, Mission + "MissionTitle"));
        Assert.Equal("0/1", HostSession.Label(next, Mission + "ProgressLabel"));
        // The new mission's target is not reached, so its OK only closes the window and the money
        // stays at coins + 50.
        var closed = s.Run("click " + Mission + "OKBtn\nwait 1");
        Assert.DoesNotContain(Mission, closed);
        Assert.Equal((coins + 50).ToString(), HostSession.Label(closed, Hud + "MoneyNumber"));
        Assert.DoesNotContain("[error]", s.Output.ToString());
    }

    // Stage 5 won by play reaches the first target of "Stage master" in the same start: its reward (20 coins) is
    // claimed once from the achievements of the main menu; then it aims at 15 stages and its button, the target not
    // reached, gives nothing.
    [Fact]
    public void AchievementReachedInPlayIsClaimedOnce()
    {
        using var p = new HostSession(1, SavedPlayer.Make(4, 0, 0));
        p.Run(Login + "click " + Ui + "UIGift/CancelBtn\nwait 1\ntap Map3D/MapArea1(Clone)/StageButtons/Stage5\nwait 1\n"
            + "click " + Ui + "UIStageInfo/PlayBtn\nwait 5");
        p.Play(win: true);
        // The array initializer runs the three Runs in order: s[0] opens the achievements, s[1] is
        // the first claim and s[2] the second.
        var s = new[] { p.Run("wait 10\nclick " + Ui + "UIStageInfo/CloseBtn\nwait 1\nclick " + Hud + "MainBtn\nwait 1\n"
            + "click " + Hud + "ArchivementBtn\nwait 0.5"), p.Run("click " + Item + "GetBtn\nwait 2"), p.Run("click " + Item + "GetBtn\nwait 2") };
        // This is the money before any claim, plus the achievement's 20.
        var coins = int.Parse(HostSession.Label(s[0], Hud + "MoneyNumber")) + 20;
        Assert.Equal("Stage master", HostSession.Label(s[0], Item + "Name"));
        Assert.Equal("5/5", HostSession.Label(s[0], Item + "Progress"));
        // The newline after "button" rules out "button(disabled)": the button is live only while
        // the target is reached.
        Assert.Contains(Item + "GetBtn button\n", s[0]);
        Assert.Equal("5/15", HostSession.Label(s[1], Item + "Progress"));
        Assert.Contains(Item + "GetBtn button(disabled)", s[1]);
        Assert.Equal(coins.ToString(), HostSession.Label(s[1], Hud + "MoneyNumber"));
        Assert.Equal(coins.ToString(), HostSession.Label(s[2], Hud + "MoneyNumber"));
        // This counts over the whole output: two clicks, one payment of 20.
        Assert.Single(Regex.Matches(p.Output.ToString(), "Source Coins 20 Archivement"));
        Assert.DoesNotContain("[error]", p.Output.ToString());
    }
}
