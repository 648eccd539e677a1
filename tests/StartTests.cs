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
}
