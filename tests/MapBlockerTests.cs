using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The blocker at the end of the first map area (Blockers.txt: after stage 15, 30 stars), stages to win
// more stars, and the hard ("devil") stages with their rewards; driven through the host on a returning player's save.
public class MapBlockerTests
{
    /// <summary>
    /// Ui is the centre anchor, Board is UIBlocker's stage board, and Blocker is the blocker object
    /// tapped on the map.
    /// </summary>
    const string Ui = "NGUIRootUI/CenterAnchor/", Board = Ui + "UIBlocker/StageBoard/", Blocker = "Map3D/MapArea1(Clone)/Blocker1";
    // A returning player's start (SavedPlayer): the map, with the offers its arrival pops up closed.
    public const string ToMap = "wait 10\nclick " + Ui + "UILogin/PlayBtn\nwait 3\nclick " + Ui + "UIGift/CancelBtn\nwait 1\n"
        + "click " + Ui + "UIChallengeNotice/CloseBtn\nwait 1\n";

    // Stage 15 won with `stars` stars on every stage of the area: the head stands at the blocker.
    static string AtBlocker(int stars, int coins) => SavedPlayer.Make(15, coins, 0, "StageAvailableCount=" + SavedPlayer.Obscure(15),
        "StageStars=" + string.Join(",", Enumerable.Range(0, 30).Select(i => i < 15 ? stars : 0)));

    // After the blocker opens: its story, a touch, then the second area with stage 16 and its own story (AreaTips.txt),
    // a touch; the area picker (HUD MapBtn) offers the second area.
    static void AssertNextAreaOpen(HostSession s)
    {
        // Gives the blocker's story time to come up after it opens.
        var story = s.Run("wait 6");
        Assert.Equal("The way is open. On to new lands!", HostSession.Label(story, Ui + "UIStory/DialogContent"));
        var map = s.Run($"drag {Ui}UIStory/DialogImg {Ui}UIStory/DialogImg\nwait 8");
        Assert.Contains("Map3D/MapArea2(Clone)/StageButtons/Stage1/Number label=\"16\"", map);
        Assert.Equal("Welcome to the Candy Hills!", HostSession.Label(map, Ui + "UIStory/DialogContent"));
        s.Run($"drag {Ui}UIStory/DialogImg {Ui}UIStory/DialogImg\nwait 3");
        Assert.Contains(Ui + "UIBlockerSelector/Area2 button", s.Run("click " + Ui + "UIHud/MapBtn\nwait 1"));
        Assert.DoesNotContain("[error]", s.Output.ToString());
    }

    // 15 stars of 30: UIBlocker shows the stars needed, the coin price and the three friends to ask; its "more stars"
    // button lists the stages not yet won with three stars, once each when opened again; 100 coins pay the 90 of the
    // unlock: 10 left, the next area opens.
    [Fact]
    public void BlockerOpensForCoinsAndListsStagesForMoreStars()
    {
        // One star on each of stages 1..15 gives 15 stars, and 100 coins.
        using var s = new HostSession(1, AtBlocker(1, 100));
        s.Run(ToMap);
        var blocker = s.Run("tap " + Blocker + "\nwait 2");
        Assert.Equal("Collect 30 stars", HostSession.Label(blocker, Board + "CollectLeftLabel"));
        Assert.Equal("15/30", HostSession.Label(blocker, Board + "StarCountLabel"));
        Assert.Equal("Unlock for 90 coins", HostSession.Label(blocker, Board + "CostGoldLabel"));
        Assert.Equal("Ask friends", HostSession.Label(blocker, Board + "AskBtnLabel"));
        Assert.Contains(Board + "Head3 button(disabled)", blocker);
        var more = s.Run("click " + Ui + "UIBlocker/CollectMoreStar\nwait 1");
        // Each of stages 1..15 is listed once, in order, and each has fewer than three stars.
        Assert.Equal(Enumerable.Range(1, 15).Select(i => i.ToString()),
            Regex.Matches(more, @"UIGetMoreStar/ListLevel/Level\(Clone\)/LevelTxt label=""(\d+)""").Select(m => m.Groups[1].Value));
        Assert.Contains("Level(Clone)/Star sprite=MapPointStar1_hard", more);
        // Opened a second time, the list holds 15 entries again, not 30.
        var again = s.Run("click " + Ui + "UIGetMoreStar/CancelBtn\nwait 1\ntap " + Blocker + "\nwait 2\nclick " + Ui + "UIBlocker/CollectMoreStar\nwait 1");
        Assert.Equal(15, Regex.Matches(again, @"UIGetMoreStar/ListLevel/Level\(Clone\)/LevelTxt").Count);
        // 100 coins less the 90 of the unlock leaves 10.
        var paid = s.Run("click " + Ui + "UIGetMoreStar/CancelBtn\nwait 1\ntap " + Blocker + "\nwait 2\nclick " + Board + "BuyBtn\nwait 1");
        Assert.Equal("10", HostSession.Label(paid, Ui + "UIHud/MoneyNumber"));
        AssertNextAreaOpen(s);
    }

    // 45 stars of 30: the blocker offers to open (UIBlockComplete with the stars counted) and its confirm opens the
    // next area.
    [Fact]
    public void BlockerOpensWithEnoughStars()
    {
        // Three stars on each of stages 1..15 gives 45. With no coins, only the star path can open
        // the blocker.
        using var s = new HostSession(1, AtBlocker(3, 0));
        s.Run(ToMap);
        var complete = s.Run("tap " + Blocker + "\nwait 2");
        // When the stars are enough, the count is wrapped in colour markup.
        Assert.Equal("[88ff88]45[-]/30", HostSession.Label(complete, Ui + "UIBlockComplete/StarCount"));
        s.Run("click " + Ui + "UIBlockComplete/ConfirmBtn");
        AssertNextAreaOpen(s);
    }

    // Too few stars and no coins: the unlock is refused (the store opens at its coins), nothing is taken and the
    // blocker stays.
    [Fact]
    public void BlockerWithTooFewStarsAndCoinsStaysClosed()
    {
        // With 15 stars and 0 coins neither path can open the blocker.
        using var s = new HostSession(1, AtBlocker(1, 0));
        s.Run(ToMap);
        var store = s.Run("tap " + Blocker + "\nwait 2\nclick " + Board + "BuyBtn\nwait 1");
        Assert.Contains(Ui + "UIStore/TabBtn3 sprite=store_button_CoinsBright_page", store);
        // The store and the blocker window are closed, and the blocker is tapped again to check
        // that its state is unchanged.
        var again = s.Run("click " + Ui + "UIStore/Other/CloseBtn\nwait 1\nclick " + Ui + "UIBlocker/CloseBtn\nwait 1\ntap " + Blocker + "\nwait 2");
        Assert.Equal("15/30", HostSession.Label(again, Board + "StarCountLabel"));
        Assert.Equal("0", HostSession.Label(again, Ui + "UIHud/MoneyNumber"));
        Assert.Contains("Map3D/MapArea1(Clone)/StageButtons/Stage15", again);
        Assert.DoesNotContain("MapArea2", again);
        Assert.DoesNotContain("[error]", s.Output.ToString());
    }

    // Stage 9 is a hard stage (HardStages.txt): its window is the devil's, it plays its own file (15 steps, Green and
    // Orange 25 each); lost the first time with no moves left, UIDevilRewards gives the rewards of HardStages.txt's
    // row that UIDevilRewards reads (stage 18's: 50 coins and a Rainbow), then UIRetry.
    [Fact]
    public void HardStageLostGivesTheDevilRewards()
    {
        // With 8 stages finished, stage 9 is the next one open.
        using var s = new HostSession(1, SavedPlayer.Make(8, 0, 0));
        s.Run(ToMap);
        var info = s.Run("tap Map3D/MapArea1(Clone)/StageButtons/Stage9\nwait 1");
        Assert.Contains(Ui + "UIStageInfo/WindowTitle sprite=title-difficult", info);
        Assert.Contains(Ui + "UIStageInfo/PlayBtn sprite=btn-play-devil", info);
        var game = s.Run("click " + Ui + "UIStageInfo/PlayBtn\nwait 5");
        Assert.Contains("UIGameHead/MoveStep label=\"15\"", game);
        Assert.Contains("UIGameHead/Collect1 sprite=Orange", game);
        // Plays to lose: each move takes the lines that collect the least, until the steps run
        // out.
        s.Play(win: false);
        var devil = s.Run("click NGUIRootUI/BottomAnchor/UIGameEnd/GiveUpBtn\nwait 3");
        Assert.Equal("x50", HostSession.Label(devil, Ui + "UIDevilRewards/Reward0/CountLabel"));
        Assert.Equal("Rainbow", HostSession.Label(devil, Ui + "UIDevilRewards/Reward1/ItemName"));
        var retry = s.Run("click " + Ui + "UIDevilRewards/NextLevelBtn\nwait 8");
        Assert.Equal("Level 9", HostSession.Label(retry, Ui + "UIRetry/StageLabel"));
        // The map and bag are reopened to check that the coins and the item were kept.
        var bag = s.Run("click " + Ui + "UIRetry/CloseBtn\nwait 3\nclick " + Ui + "UIHud/MainBtn\nwait 1\nclick " + Ui + "UIHud/BagBtn\nwait 1");
        Assert.Equal("50", HostSession.Label(bag, Ui + "UIHud/MoneyNumber"));
        Assert.Equal("Rainbow", HostSession.Label(bag, Ui + "UIBaggage/Item0/ItemName"));
        Assert.DoesNotContain("[error]", s.Output.ToString());
    }
}
