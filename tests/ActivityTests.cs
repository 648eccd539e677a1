using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

// The lucky draw of ActivityManager (its Activity* files) in UIActivityDraw, opened from the HUD of a returning player
// who has passed the 8 stages that open it (SavedPlayer writes the save before the start).
public class ActivityTests
{
    /// <summary>
    /// Open ends with a screen dump, so the first part of the split output shows the draw panel
    /// before any draw.
    /// </summary>
    const string Ui = "NGUIRootUI/CenterAnchor/", Hud = Ui + "UIHud/", Draw = Ui + "UIActivityDraw/";
    const string Open = "wait 10\nclick " + Ui + "UILogin/PlayBtn\nwait 3\nclick " + Hud + "LuckyDrawBtn\nwait 0.5\nscreen\n";

    // The day's first start gives a free draw ticket, which the draw spends before any coin: the wheel picks one of
    // ActivityLuckyDrawReward.txt's rewards by its weights, and Get adds it (coins, pet points, hearts or an item).
    [Fact]
    public void FreeTicketIsDrawnFirstAndItsRewardAdded()
    {
        // 8 stages passed and 40 coins. The HUD still showing 40 after the draw is how the test
        // tells that the ticket was spent instead of coins.
        var data = SavedPlayer.Make(8, 40, 0);
        // Three screens: s[0] the panel as opened, s[1] once the wheel has stopped (15 s), s[2]
        // after Get. What follows the last screen falls into s[3].
        var s = HostRun.Run(Open + "click " + Draw + "DrawTrans/DrawBtn\nwait 15\nscreen\nclick " + Draw + "RewardTrans/GetBtn\n"
            + "wait 8\nscreen\nquit\n", data).Split("[screen end]");
        Assert.Contains("AddItem Item = ItemDrawChance count = 1", s[0]);
        Assert.Equal("x1", HostSession.Label(s[0], Draw + "DrawTrans/Item/ItemNum"));
        Assert.Equal("Hammer", HostSession.Label(s[0], Draw + "Wheel/Fan(Clone)/Item/ItemName"));
        Assert.Contains("Gamb:StartWithFreeTicket", s[1]);
        Assert.Equal("x0", HostSession.Label(s[1], Draw + "DrawTrans/Item/ItemNum"));
        Assert.Equal("40", HostSession.Label(s[1], Hud + "MoneyNumber"));
        string name = HostSession.Label(s[1], Draw + "RewardTrans/Item/ItemName"), count = HostSession.Label(s[1], Draw + "RewardTrans/Item/Count");
        // The wheel's pick is weighted, not fixed, so the check follows whichever reward name the
        // panel shows.
        if (name == "Coins")
            Assert.Equal((40 + int.Parse(count)).ToString(), HostSession.Label(s[2], Hud + "MoneyNumber"));
        else if (name == "Pet points")
            Assert.Equal(SavedPlayer.Obscure(int.Parse(count)), (string)JObject.Parse(File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")))["PetPoint"]);
        else if (name == "Unlimited Hearts")
            Assert.Contains(Hud + "HeartBtn sprite=HeartLimit", s[2]);
        else
            Assert.Contains("AddItem Item = ", s[2]);
        // Get closes the reward panel.
        Assert.DoesNotContain(Draw + "RewardTrans/", s[2]);
        Assert.DoesNotContain("[error]", string.Concat(s));
    }

    // No ticket left (the three free draws used): a draw costs 35 coins and the first coin draws follow
    // ActivityLuckyDrawRand.txt (3: the Rainbow); with 0 coins the next draw is refused, the store's coin tab opens and
    // nothing is spent.
    [Fact]
    public void CoinDrawSpendsItsCostAndNothingLeftIsRefused()
    {
        // LukyDrawFreeTimes is spelled as the game's key. At 3, no free ticket is left, and 35
        // coins pay for exactly one draw.
        var s = HostRun.Run(Open + "click " + Draw + "DrawTrans/DrawBtn\nwait 15\nscreen\nclick " + Draw + "RewardTrans/GetBtn\n"
            + "wait 8\nscreen\nclick " + Draw + "DrawTrans/DrawBtn\nwait 1\nscreen\nquit\n",
            SavedPlayer.Make(8, 35, 0, "LukyDrawFreeTimes=3")).Split("[screen end]");
        Assert.Equal("x0", HostSession.Label(s[0], Draw + "DrawTrans/Item/ItemNum"));
        Assert.Equal("35", HostSession.Label(s[0], Draw + "DrawTrans/DrawBtn/ByCoin/DrawCoin"));
        // 35 - 35 = 0: the single coin draw took all the starting coins, so the next draw has
        // nothing to spend.
        Assert.Equal("0", HostSession.Label(s[1], Hud + "MoneyNumber"));
        Assert.Equal("Rainbow", HostSession.Label(s[1], Draw + "RewardTrans/Item/ItemName"));
        Assert.Contains("AddItem Item = ItemInGame_Rainbow count = 1", s[2]);
        Assert.Contains(Ui + "UIStore/", s[3]);
        Assert.Equal("0", HostSession.Label(s[3], Hud + "MoneyNumber"));
        // Exactly one match over the whole output, so the refused draw must not log a second one.
        Assert.Single(Regex.Matches(string.Concat(s), "CoinStartCount"));
        Assert.DoesNotContain("[error]", string.Concat(s));
    }
}
