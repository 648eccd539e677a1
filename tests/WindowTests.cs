using System.Linq;
using CloudServerStandIn;
using UnityEngine;
using Xunit;

// The message box and the first-time guide, opened by the first-commit code that uses them.
[Collection("game")]
public class WindowTests
{
    readonly GameFixture m_game;
    public WindowTests(GameFixture game) { m_game = game; }

    const string Box = "NGUIRootUI/CenterAnchor/UIMessageBox/";

    // A new player (no coins) clicks the store's 150-coin Hammer Bag: UIStore asks by UIMessageBox.ShowConfirm
    // whether to get coins; Cancel or the back key only closes the box (OK's coin tab: StoreTests).
    [Theory]
    [InlineData("click " + Box + "LeftBtn")]
    [InlineData("back")]
    public void StoreConfirmCancelOrBackOnlyClosesTheBox(string answer)
    {
        // The Hammer Bag costs 150, so this precondition makes UIStore ask for coins instead of
        // offering the purchase.
        Assert.True(LocalUser.Current.Coins < 150);
        LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.GIFT);
        m_game.Run("wait 0.5");
        // Single requires exactly one active "Hammer Bag" label; inactive children are skipped.
        var bag = GameObject.Find("NGUIRootUI/CenterAnchor/UIStore").GetComponentsInChildren<UILabel>(false)
            .Single(l => l.name == "GiftBagName" && l.text == "Hammer Bag").transform.parent;
        bag.Find("Texture").gameObject.SendMessage("OnClick");
        var asked = m_game.Run("wait 0.5\nscreen");
        var answered = m_game.Run(answer + "\nwait 0.5\nscreen");
        // Closing the store returns the shared game to the map for the tests that follow.
        m_game.Run("click NGUIRootUI/CenterAnchor/UIStore/Other/CloseBtn\nwait 0.5");

        Assert.Contains(Box + "MessageLabel label=\"Not enough coins. Get more?\"", asked);
        Assert.Contains(Box + "RightBtn/Label label=\"OK\"", asked);
        Assert.DoesNotContain(Box, answered);
        // No coin tab may appear, because only OK leads there.
        Assert.DoesNotContain("UIStore/Other/GoldTrans/", answered);
        Assert.Contains("GiftBagName label=\"Hammer Bag\"", answered);
    }

    // The first-time guide of stage 2 (Ftue.txt) shows when a returning player's map comes up; after its NextBtn the
    // step is done: the map opens stage 2 instead, and the next start (same data folder) shows no guide.
    [Fact]
    public void FirstTimeGuideShowsOnceAndNotAgainAfterARestart()
    {
        const string Ui = "NGUIRootUI/CenterAnchor/", Map = "wait 10\nclick " + Ui + "UILogin/PlayBtn\nwait 3\nscreen\n";
        // These three runs share their own cloud server and a new data folder, so each one sees
        // what the previous run saved.
        string url = CloudServer.Start(), dir = HostRun.NewDataDir();
        HostRun.Run(CloudTests.WinStage1 + "quit\n", dir, url, 1);
        // The first dump is the map with the guide; the second comes after NextBtn.
        var first = HostRun.Run(Map + "click " + Ui + "UIFTUENew/NextBtn\nwait 1\nscreen\nquit\n", dir, url).Split("[screen end]");
        var second = HostRun.Run(Map + "quit\n", dir, url);

        Assert.Contains(Ui + "UIFTUENew/ContentLabel label=\"Well done! Tap the next level on the map to keep playing.\"", first[0]);
        Assert.DoesNotContain("UIFTUENew", first[1]);
        Assert.Contains(Ui + "UIStageInfo/StageLabel label=\"Level 2\"", first[1]);
        Assert.Contains(Ui + "UIHud/MainBtn", second);
        Assert.DoesNotContain("UIFTUENew", second);
        Assert.DoesNotContain("[error]", string.Join("", first) + second);
    }
}
