using Xunit;

public class StartTests
{
    // A new player's first start: loading completes and the game's own first screen, the comic, is up.
    [Fact]
    public void FirstStartLoadsAndShowsTheComic()
    {
        var output = HostRun.Run("wait 10\nscreen\nquit\n");
        Assert.Contains("NGUIRootUI/CenterAnchor/UIComic/BtSkip button", output);
        Assert.DoesNotContain("[error]", output);
    }

    // The new player wins stage 1 and comes to the map with its HUD and area 1's story (AreaTips.txt). The second start
    // with the same data folder logs in with the saved token to the cloud its host kept (cloud.json beside the folder)
    // and ends its loading at the login screen; PlayBtn brings the map with the star and stage 2 the first one saved,
    // and not the story again.
    [Fact]
    public void MapHudComesUpAndASecondStartKeepsWhatTheFirstSaved()
    {
        const string Ui = "NGUIRootUI/CenterAnchor/";
        string dir = HostRun.NewDataDir();
        // Seed 1 makes the board the same on every run, so the fixed moves in CloudTests.FirstMap
        // win stage 1.
        var first = HostRun.Run(CloudTests.FirstMap + "screen\nquit\n", dir, null, 1);
        var second = HostRun.Run("wait 10\nscreen\nclick " + Ui + "UILogin/PlayBtn\nwait 3\nscreen\nquit\n", dir);
        // The first screen dump is the login screen; the rest of the output, after PlayBtn, is the
        // map of the second start.
        var login = second.Split("[screen end]")[0];

        Assert.Contains(Ui + "UILogin/PlayBtn button", login);
        Assert.DoesNotContain("UIHud", login);
        Assert.DoesNotContain("ConnectFailedBtn", login);
        foreach (var map in new[] { first, second.Substring(login.Length) })
        {
            Assert.Contains(Ui + "UIHud/MapBtn button", map);
            Assert.Contains(Ui + "UIHud/TotalStarTxt label=\"1/45\"", map);
            // Only stages 1 and 2 are open after one win, so stage 3's buttons must be absent on
            // both maps.
            Assert.DoesNotContain("StageButtons/Stage3/", map);
        }
        Assert.Contains(Ui + "UIStory/DialogContent label=\"Welcome to Cooky Town!\"", first);
        Assert.Contains("Map3D/MapArea1(Clone)/StageButtons/Stage2/Number label=\"2\"", second);
        Assert.DoesNotContain("UIStory", second);
        Assert.DoesNotContain("[error]", first + second);
    }
}
