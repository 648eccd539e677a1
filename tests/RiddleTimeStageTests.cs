using Xunit;

public class RiddleTimeStageTests
{
    /// <summary>
    /// UIRiddle sits under TopAnchor, while the other windows sit under CenterAnchor.
    /// </summary>
    const string Riddle = "NGUIRootUI/TopAnchor/UIRiddle/";
    const string ReduceTime = "NGUIRootUI/CenterAnchor/UIRiddleReduceTime/";

    // Riddle 1's three stages passed (BoxStage.txt: opens at stage 8, first box at 10 stars): tapping the riddle on
    // the map opens UIRiddle, the wooden box starts its hour (RiddleBoxOpenTime), UIRiddleReduceTime opens it at once
    // for 4 coins, and the box gives its 20 coins; the next start shows the second box.
    [Fact]
    public void RiddleBoxOpensAfterItsTimeIsBoughtAndGivesItsReward()
    {
        // The save has three stages at 3 stars each and 500 coins; the money checks below start
        // from these 500.
        var data = SavedPlayer.Make(11, 500, 0, "RiddleStars=3,3,3", "RiddleProgress=3");
        // BoxCurrent is clicked three times. The first click starts the box's hour; the second,
        // with the box still opening, brings up UIRiddleReduceTime; the third, after the time is
        // bought, takes the reward.
        var output = HostRun.Run(SavedPlayer.ToMap + "tap Map3D/MapArea1(Clone)/RidleStages/Riddle1\nwait 1\n"
            + "click " + Riddle + "BoxCurrent\nwait 3\nclick " + Riddle + "BoxCurrent\nwait 1\nscreen\n"
            + "click " + ReduceTime + "OpenImmediateBtn\nwait 1\nclick " + Riddle + "BoxCurrent\nwait 5\nscreen\n"
            + "click NGUIRootUI/CenterAnchor/UIUnlockItem/OKBtn\nwait 2\nclick " + Riddle + "CancelBtn\nwait 1\nscreen\nquit\n", data);
        Assert.Contains(ReduceTime + "OpenBoxTimeTxt label=\"01:00:00\"", output);
        Assert.Contains(ReduceTime + "UnlockGoldTxt label=\"4\"", output);
        Assert.Contains("NGUIRootUI/CenterAnchor/UIUnlockItem/Item/UnlockitemCount label=\" x 20\"", output);
        // 500 coins, minus 4 for the time, plus the box's 20, gives 516.
        Assert.Contains("UIHud/MoneyNumber label=\"516\"", output);
        Assert.DoesNotContain("[error]", output);

        // This run uses the same data directory, so it reads the save the first run left.
        output = HostRun.Run(SavedPlayer.ToMap + "click NGUIRootUI/CenterAnchor/UIHud/RiddleBtn\nwait 0.5\n"
            + "click NGUIRootUI/CenterAnchor/UIRiddleRetry/List/Item/PlayBtn\nwait 1\nscreen\nquit\n", data);
        Assert.Contains(Riddle + "BoxCurrent sprite=PuzzleBox2", output);
        Assert.Contains(Riddle + "BoxNo sprite=TxtBox2", output);
    }

    // Riddle 1's first stage (Stages/Riddle1: 14 Yellow in 18 moves), chosen in UIRiddle, played and won: back on the
    // map, UIRiddle shows it passed with its star and opens the second stage.
    [Fact]
    public void RiddleStageWonFromUIRiddleIsKept()
    {
        // ToRiddle is used twice: to choose the stage, and after the win to look at UIRiddle
        // again.
        const string ToRiddle = "click NGUIRootUI/CenterAnchor/UIHud/RiddleBtn\nwait 0.5\n"
            + "click NGUIRootUI/CenterAnchor/UIRiddleRetry/List/Item/PlayBtn\nwait 1";
        using var s = new HostSession(1, SavedPlayer.Make(11, 500, 0));
        var start = s.Run(SavedPlayer.ToMap + ToRiddle + "\nclick " + Riddle + "Stage1\nwait 1\n"
            + "click NGUIRootUI/CenterAnchor/UIStageInfo/PlayBtn\nwait 5");
        Assert.Contains("UIGameHead/StageLabel label=\"Riddle 1\"", start);
        s.Play(win: true);
        var riddle = s.Run("wait 10\n" + ToRiddle);
        Assert.Contains(Riddle + "Stage1/Pass", riddle);
        Assert.Contains(Riddle + "Stage1/Star1", riddle);
        // With "\r" removed, the newline after "button" rules out "button(disabled)" on either
        // line ending: stage 2 is open.
        Assert.Contains(Riddle + "Stage2 button\n", riddle.Replace("\r", ""));
        Assert.DoesNotContain("[error]", s.Output.ToString());
    }

    // Tapping the box while it is still opening only offers to shorten its time: no reward, nothing spent; a riddle
    // whose stage is not reached yet does not open at all.
    [Fact]
    public void RiddleBoxBeforeItsTimeOrRiddleNotReachedIsRefused()
    {
        var data = SavedPlayer.Make(11, 500, 0, "RiddleStars=3,3,3", "RiddleProgress=3");
        var output = HostRun.Run(SavedPlayer.ToMap + "tap Map3D/MapArea1(Clone)/RidleStages/Riddle1\nwait 1\n"
            + "click " + Riddle + "BoxCurrent\nwait 3\nclick " + Riddle + "BoxCurrent\nwait 1\n"
            + "click " + ReduceTime + "CloseBtn\nwait 1\nclick " + Riddle + "CancelBtn\nwait 1\nscreen\nquit\n", data);
        // The reduce-time window is closed instead of paid, so no box opens and the 500 coins
        // stay.
        Assert.DoesNotContain("UIUnlockItem", output);
        Assert.Contains("UIHud/MoneyNumber label=\"500\"", output);

        // A save with 5 stages finished is short of stage 8, where Riddle 1 opens.
        output = HostRun.Run(SavedPlayer.ToMap + "wait 5\ntap Map3D/MapArea1(Clone)/RidleStages/Riddle1\nwait 0.5\nscreen\nquit\n",
            SavedPlayer.Make(5, 500, 0));
        Assert.Contains("UIInGameNotice/NoticeLabel label=\"Opens at stage 8.\"", output);
        Assert.DoesNotContain(Riddle, output);
    }

    const string TimeStage = "NGUIRootUI/CenterAnchor/UITimeStage/";

    // A paying player (PayScore above NormalScore) who wins stage 31 and so reaches 32 gets TimeStage.txt's group for
    // 32: stage 32's info lists 33, 35 and 38 with their 48 hours; the map's marker on 35 opens UITimeStageInfo with its
    // reward, whose PlayBtn only closes it, and stage 35 itself, not reached, does not open. Stage 32 won: the head
    // reaches 33, its box opens and gives its 20 coins; the next start (the day's second login pops the lucky draw)
    // keeps the opened box and the coins.
    [Fact]
    public void TimeStagesStartAtTheirTriggerAndTheReachedOneIsKept()
    {
        const string Area3 = "Map3D/MapArea3(Clone)/";
        const string Play = "\nwait 1\nclick NGUIRootUI/CenterAnchor/UIStageInfo/PlayBtn\nwait 5";
        // With 30 stages finished the head is on stage 31; PayScore=30 makes the player a paying
        // one.
        var data = SavedPlayer.Make(30, 500, 0, "PayScore=30");
        // The session is disposed before the second run starts on the same data directory.
        using (var s = new HostSession(1, data))
        {
            // Each map area holds 15 stages here, so MapArea3's StageN is stage 30 + N: Stage1 is
            // 31, Stage2 is 32, Stage5 is 35. No time stage shows before the win.
            Assert.DoesNotContain(TimeStage, s.Run(SavedPlayer.ToMap + "tap " + Area3 + "StageButtons/Stage1" + Play));
            s.Play(win: true);
            var list = s.Run("wait 10");
            Assert.Contains(TimeStage + "Stage1/StageInfo/StageNum label=\"33\"", list);
            Assert.Contains(TimeStage + "Stage3/StageInfo/StageNum label=\"38\"", list);
            // The 48 hours count down from the moment the group starts, so the label reads
            // 48:00:00 or 47:59:xx.
            Assert.Matches(TimeStage + "Time label=\"4[78]:\\d\\d:\\d\\d\"", list);
            // The stage info and the challenge notice that follow the win are closed before the
            // marker of stage 35 is tapped.
            var info = s.Run("click NGUIRootUI/CenterAnchor/UIStageInfo/CloseBtn\nwait 1\n"
                + "click NGUIRootUI/CenterAnchor/UIChallengeNotice/CloseBtn\nwait 1\ntap " + Area3 + "Reward35/StageRewardBoard\nwait 1");
            Assert.Contains("UITimeStageInfo/RewardInfo label=\"Reach stage 35 in time for this reward!\"", info);
            var refused = s.Run("click NGUIRootUI/CenterAnchor/UITimeStageInfo/PlayBtn\nwait 1\ntap " + Area3 + "StageButtons/Stage5\nwait 1");
            // Neither window is up: PlayBtn closed UITimeStageInfo, and stage 35, not reached,
            // opened nothing.
            Assert.DoesNotContain("UIStageInfo/", refused);
            Assert.DoesNotContain("UITimeStageInfo/", refused);
            s.Run("tap " + Area3 + "StageButtons/Stage2" + Play);
            s.Play(win: true);
            var reached = s.Run("wait 10");
            Assert.Contains(TimeStage + "lblAlert label=\"You reached stage 33!\"", reached);
            Assert.Contains(TimeStage + "Reward1/CountLabel label=\"x20\"", reached);
            s.Run("click " + TimeStage + "BtCollect\nwait 5");
            Assert.DoesNotContain("[error]", s.Output.ToString());
        }
        // The lucky draw popped by the day's second login is closed first; Stage3 is stage 33.
        var output = HostRun.Run(SavedPlayer.ToMap + "click NGUIRootUI/CenterAnchor/UIActivityDraw/CancelBtn\nwait 1\ntap " + Area3 + "StageButtons/Stage3\nwait 3\nscreen\nquit\n", data);
        Assert.Contains(TimeStage + "Box1_1", output);
        Assert.Contains(TimeStage + "Stage2/StageInfo/StageNum label=\"35\"", output);
        // This is the save's 500 coins plus the box's 20.
        Assert.Contains("UIHud/MoneyNumber label=\"520\"", output);
    }

    // An event whose time is over is not offered: the stage info shows the ranking, not the time stages (a paying
    // player at stage 30, for which TimeStage.txt has no group, so no new event starts).
    [Fact]
    public void TimeStagesWhoseTimeIsOverAreNotOffered()
    {
        // TimeStageEndTime is DateTime ticks one day back, so the event has ended whenever the
        // test runs.
        var data = SavedPlayer.Make(29, 500, 0, "PayScore=30", "TimeStageType=1", "TimeStages=31,33,36", "TimeStageCurrentIndex=0",
            "TimeStageEndTime=" + System.DateTime.Now.AddDays(-1).Ticks, "TimeStageRewardIndex=-1", "TimeStageFinishedIndex=-1");
        // MapArea2's Stage15 is stage 30.
        var output = HostRun.Run(SavedPlayer.ToMap + "tap Map3D/MapArea2(Clone)/StageButtons/Stage15\nwait 3\nscreen\nquit\n", data);
        Assert.Contains("NGUIRootUI/CenterAnchor/UIStageInfo/PlayBtn", output);
        Assert.DoesNotContain(TimeStage, output);
    }
}
