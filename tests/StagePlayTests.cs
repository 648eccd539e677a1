using System.Linq;
using Xunit;

// A stage played from the map and the match-3 play of GameLogic as GameStateDefaultImpl sets it up: each test drives
// the host as a player would, picking its swaps from the board on the screen (HostSession).
public class StagePlayTests
{
    const string Ui = "NGUIRootUI/CenterAnchor/", Head = "NGUIRootGameArea/TopAnchor/UIGameHead/";
    const string Bottom = "NGUIRootGameArea/BottomLeftAnchor/UIGameBottom/", Area = HostSession.Area;
    /// <summary>
    /// This is a new player's start: the comic, skipped, leads straight into stage 1.
    /// </summary>
    const string Comic = "wait 10\nclick " + Ui + "UIComic/BtSkip\nwait 5";
    const string ToMap = MapBlockerTests.ToMap;

    /// <summary>
    /// Enter uses only MapArea1's buttons, so it reaches only stages of the first area.
    /// </summary>
    static string Enter(int stage) => $"tap Map3D/MapArea1(Clone)/StageButtons/Stage{stage}\nwait 1\nclick {Ui}UIStageInfo/PlayBtn\nwait 5";

    // On the map a tap on a stage opens UIStageInfo with the stage's number and target; its play button starts
    // the stage: the head shows the stage, its step limit and target, the board is up.
    [Fact]
    public void MapStageOpensItsWindowAndPlayStartsIt()
    {
        using var s = new HostSession(1, SavedPlayer.Make(2, 0, 0));
        s.Run(ToMap);
        var info = s.Run("tap Map3D/MapArea1(Clone)/StageButtons/Stage3\nwait 1");
        Assert.Equal("Level 3", HostSession.Label(info, Ui + "UIStageInfo/StageLabel"));
        Assert.Contains(Ui + "UIStageInfo/TargetItem1 sprite=Green", info);
        var game = s.Run("click " + Ui + "UIStageInfo/PlayBtn\nwait 5");
        Assert.Equal("Level 3", HostSession.Label(game, Head + "StageLabel"));
        Assert.Equal("20", HostSession.Label(game, Head + "MoveStep"));
        Assert.Contains(Head + "Collect0 sprite=Green", game);
        Assert.Equal("14", HostSession.Label(game, Head + "Collect0Num"));
        Assert.Equal(49, HostSession.Board(game).Count);
        Assert.DoesNotContain("[error]", s.Output.ToString());
    }

    // A new player's stage 1: a swap that makes no line goes back and spends nothing, as does a drag over a neighbour
    // (whose swap would make a line) onto the block behind it; a swap that makes a line clears it (the head counts up
    // to its whole score), the board refills and one step is spent; played on to its target the stage ends won: the
    // map, stage 2's window, the stars.
    [Fact]
    public void SwapsPlayTheStageToItsTargetAndWinIt()
    {
        using var s = new HostSession(1);
        var start = s.Run(Comic);
        var board = HostSession.Board(start);
        // This swap makes no line, so the game swaps it back.
        var miss = HostSession.Swaps(board).First(m => m.line.Count == 0);
        // This is a sideways swap that would make a line, with a block two to the right. The drag
        // below skips the neighbour and lands there, which the game refuses.
        var far = HostSession.Swaps(board).First(m => m.line.Count > 0 && m.b.y == m.a.y && board.ContainsKey((m.a.x + 2, m.a.y)));
        var after = s.Run(HostSession.Drag(miss.a, miss.b) + "\nwait 2\n" + HostSession.Drag(far.a, (far.a.x + 2, far.a.y)) + "\nwait 2");
        Assert.Equal("20", HostSession.Label(after, Head + "MoveStep"));
        // Both swaps were refused, so no step is spent and the board is as before; moves found on
        // it still hold.
        Assert.Equal(board, HostSession.Board(after));

        // This is picked from the first board, which is unchanged.
        var hit = HostSession.Swaps(board).First(m => m.line.Count > 0);
        after = s.Run(HostSession.Drag(hit.a, hit.b) + "\nwait 3");
        Assert.Equal("19", HostSession.Label(after, Head + "MoveStep"));
        Assert.Equal("1140", HostSession.Label(after, Head + "ScoreNumber"));   // the whole score of the swap (seed 1)
        Assert.Equal(49, HostSession.Board(after).Count);
        // The cleared line is refilled: still 49 blocks, but not the same ones.
        Assert.NotEqual(board, HostSession.Board(after));

        s.Play(win: true);
        // After stage 1 is won, the story and the FTUE window come before the map.
        var map = s.Run("wait 10\n" + CloudTests.Story + "click " + Ui + "UIFTUENew/NextBtn\nwait 3");
        Assert.Contains(Ui + "UIHud/MainBtn", map);
        Assert.Equal("Level 2", HostSession.Label(map, Ui + "UIStageInfo/StageLabel"));
        Assert.Matches("^[1-3]/", HostSession.Label(map, Ui + "UIHud/TotalStarTxt"));
        Assert.DoesNotContain("[error]", s.Output.ToString());
    }

    // The 15 steps of stage 9 (a hard stage, played again) run out and UIGameEnd tells why (the step limit); its offer
    // of 5 more steps for money answers unpaid; giving up loses the stage: UIRetry, and the heart spent on entering
    // stays spent on the map.
    [Fact]
    public void StepsRunOutIntoTheLostStageAndItsHeart()
    {
        // With 9 stages finished, stage 9 is played again and stage 10 is the head.
        using var s = new HostSession(1, SavedPlayer.Make(9, 0, 0));
        s.Run(ToMap + "\n" + Enter(9));
        var end = s.Play(win: false);
        Assert.Equal("0", HostSession.Label(end, Head + "MoveStep"));
        // The target is not met when the steps run out.
        Assert.NotEqual("0", HostSession.Label(end, Head + "Collect0Num"));
        Assert.Equal("No more moves!", HostSession.Label(end, "UIGameEnd/AlertInfo"));   // TGameFailReason.StepLimit
        // The host answers the purchase as failed, so no steps are added.
        var unpaid = s.Run("click NGUIRootUI/BottomAnchor/UIGameEnd/PlayOnWithBuy1\nwait 2");
        Assert.Equal("The purchase failed.", HostSession.Label(unpaid, Ui + "UIMessageBox/MessageLabel"));
        var lost = s.Run("click " + Ui + "UIMessageBox/OKBtn\nwait 1\nclick NGUIRootUI/BottomAnchor/UIGameEnd/GiveUpBtn\nwait 3");
        Assert.Equal("Level 9", HostSession.Label(lost, Ui + "UIRetry/StageLabel"));
        var map = s.Run("click " + Ui + "UIRetry/CloseBtn\nwait 3");
        // Five hearts, minus the one spent on entering.
        Assert.Equal("4/5", HostSession.Label(map, Ui + "UIHud/HeartNum"));
        Assert.Contains("StageButtons/Stage10", map);
        Assert.DoesNotContain("[error]", s.Output.ToString());
    }

    // The player owns a hammer, a rainbow and an exchange (stage 9, all three unlocked): the hammer smashes the
    // block touched, the rainbow clears every block of the touched one's colour, the exchange swaps two blocks far
    // apart; each is used up and no step is spent.
    [Fact]
    public void OwnedItemsWorkOnTheBoardWithoutSpendingSteps()
    {
        // FreeItems=0,1,1,1 gives one each of the hammer, the rainbow and the exchange.
        using var s = new HostSession(1, SavedPlayer.Make(8, 0, 0, "FreeItems=0,1,1,1"));
        var game = s.Run(ToMap + "\n" + Enter(9));
        Assert.Equal("1", HostSession.Label(game, Bottom + "FreeItem1"));
        // An item is used by picking it and then dragging a block onto itself, which is the host's
        // tap on a block.
        var hammer = s.Run("click " + Bottom + "UseItem1Btn\nwait 1\ndrag " + Area + "Block_3_3 " + Area + "Block_3_3\nwait 3");
        // Once the only hammer is used, its count turns into the "+" of buying.
        Assert.Equal("+", HostSession.Label(hammer, Bottom + "FreeItem1"));
        Assert.NotEqual("0", HostSession.Label(hammer, Head + "ScoreNumber"));

        var board = HostSession.Board(hammer);
        // This is the colour under (0,0) after the hammer's refill.
        var colour = board[(0, 0)];
        var rainbow = s.Run("click " + Bottom + "UseItem3Btn\nwait 1\ndrag " + Area + "Block_0_0 " + Area + "Block_0_0\nwait 3");
        Assert.Equal("+", HostSession.Label(rainbow, Bottom + "FreeItem3"));
        Assert.True(HostSession.Board(rainbow).Count(b => b.Value == colour) < board.Count(b => b.Value == colour));

        board = HostSession.Board(rainbow);
        var exchange = s.Run("click " + Bottom + "UseItem4Btn\nwait 1\ndrag " + Area + "Block_0_0 " + Area + "Block_0_0\nwait 1\n"
            + "drag " + Area + "Block_5_5 " + Area + "Block_5_5\nwait 3");
        Assert.Equal("+", HostSession.Label(exchange, Bottom + "FreeItem4"));
        // The exchange moved (5,5)'s block to (0,0).
        Assert.Equal(board[(5, 5)], HostSession.Board(exchange)[(0, 0)]);
        // Stage 9 has 15 steps, and the three items spent none.
        Assert.Equal("15", HostSession.Label(exchange, Head + "MoveStep"));
        Assert.DoesNotContain("[error]", s.Output.ToString());
    }

    // After a move the back key asks to quit (UIQuitGame); quitting loses the stage (UIRetry), whose close
    // button goes back to the map.
    [Fact]
    public void BackKeyQuitsTheStageAfterAskingAndGoesToTheMap()
    {
        using var s = new HostSession(1);
        var board = HostSession.Board(s.Run(Comic));
        var hit = HostSession.Swaps(board).First(m => m.line.Count > 0);
        // A move is made first, so the stage is under way when back is pressed.
        var ask = s.Run(HostSession.Drag(hit.a, hit.b) + "\nwait 3\nback\nwait 1");
        Assert.Contains(Ui + "UIQuitGame/QuitBtn button", ask);
        var lost = s.Run("click " + Ui + "UIQuitGame/QuitBtn\nwait 3");
        Assert.Equal("Level 1", HostSession.Label(lost, Ui + "UIRetry/StageLabel"));
        var map = s.Run("click " + Ui + "UIRetry/CloseBtn\nwait 3");
        Assert.Contains(Ui + "UIHud/MainBtn", map);
        // The map is up with stage 1 still to play.
        Assert.Contains("StageButtons/Stage1/Number", map);
        Assert.DoesNotContain(Head, map);
        Assert.DoesNotContain("[error]", s.Output.ToString());
    }
}
