using System.Text.RegularExpressions;
using CloudServerStandIn;
using Xunit;

// Social: the friends window, friend requests and hearts between two players on one cloud stand-in, the social
// (Facebook) sign-in that the sign-in stand-in answers cancelled, and the cloud login the social button waits for.
public class SocialTests
{
    const string Ui = "NGUIRootUI/CenterAnchor/";
    const string Map = "click " + Ui + "UIStageInfo/CloseBtn\nwait 1\n";   // after stage 1: the map, stage 2's info closed
    const string Returning = "wait 10\nclick " + Ui + "UILogin/PlayBtn\nwait 3\nclick " + Ui + "UIFTUENew/NextBtn\nwait 1\n";
    const string Social = "click " + Ui + "UIHud/SocialBtn\nwait 1\n";

    // Alice finds Bob by his number and sends a friend request; Bob sees it in his messages, accepts and finds Alice among
    // his friends, then asks her for a heart (a game message); Alice sees the request and Bob among her friends.
    [Fact]
    public void FriendRequestAcceptedMakesBothFriendsAndAHeartRequestReachesTheFriend()
    {
        string url = CloudServer.Start(), alice = HostRun.NewDataDir(), bob = HostRun.NewDataDir();
        // Bob's number is read from the output of his first start.
        var bobNumber = Regex.Match(HostRun.Run(CloudTests.WinStage1, bob, url, 1), @"number id:(\d+)").Groups[1].Value;

        // The first AddFriendBtn asks for a name, which Alice gives; the second then opens
        // UIAddFriend.
        var sent = HostRun.Run(CloudTests.WinStage1 + Map + Social + "click " + Ui + "UISocial/AddFriendBtn\nwait 1\n" +
            "type " + Ui + "UIChangeName/NameTxt Alice\nclick " + Ui + "UIChangeName/OKBtn\nwait 1\n" +
            "click " + Ui + "UISocial/AddFriendBtn\nwait 1\ntype " + Ui + "UIAddFriend/IdTxt " + bobNumber + "\nwait 1\nscreen\n" +
            "click " + Ui + "UIAddFriend/AddBtn\nwait 1\nscreen\n", alice, url, 1);
        // Bob won stage 1, so the search shows him at stage 2.
        Assert.Contains(Ui + "UIAddFriend/Result/Stage label=\"2\"", sent);
        Assert.Contains(Ui + "UIMessageBox/MessageLabel label=\"Your friend request has been sent.\"", sent);

        // Btn1 of the request accepts it; HeartBtn on Alice's friend item asks her for a heart.
        var accepted = HostRun.Run(Returning + Social + "screen\nclick " + Ui + "UISocial/Message/MessageItem/Btn1\nwait 1\nscreen\n" +
            "click " + Ui + "UISocial/Friend/FriendList/FriendItem/HeartBtn\nwait 1\n", bob, url);
        Assert.Contains(Ui + "UISocial/Message/MessageItem/UserName label=\"Alice\"", accepted);
        Assert.Contains(Ui + "UISocial/Message/MessageItem/Content label=\"wants to be your friend.\"", accepted);
        Assert.Contains(Ui + "UISocial/Friend/FriendList/FriendItem/UserName label=\"Alice\"", accepted);

        var asked = HostRun.Run(Returning + Social + "screen\nclick " + Ui + "UISocial/TabBtn1\nwait 1\nscreen\n", alice, url);
        Assert.Contains(Ui + "UISocial/Message/MessageItem/Content label=\"asks you for a heart.\"", asked);
        Assert.Contains(Ui + "UISocial/Friend/FriendList/FriendItem/StageNum label=\"2\"", asked);
        Assert.DoesNotContain("[error]", sent + accepted + asked);
    }

    // Looking for a player by a number nobody has: the game's own "not found" message.
    [Fact]
    public void AddingAFriendByAnUnknownIdShowsNotFound()
    {
        var output = HostRun.Run(CloudTests.WinStage1 + Map + Social + "click " + Ui + "UISocial/AddFriendBtn\nwait 1\n" +
            "type " + Ui + "UIChangeName/NameTxt Alice\nclick " + Ui + "UIChangeName/OKBtn\nwait 1\n" +
            "click " + Ui + "UISocial/AddFriendBtn\nwait 1\ntype " + Ui + "UIAddFriend/IdTxt 999999\nwait 1\nscreen\n", null, CloudServer.Start(), 1);
        Assert.Contains(Ui + "UIMessageBox/MessageLabel label=\"No player was found with this name or ID.\"", output);
        Assert.DoesNotContain(Ui + "UIAddFriend/Result", output);
    }

    // The social sign-in on the start screen: the sign-in stand-in answers cancelled, the game says the connection
    // failed, and the player goes on as the local player; with the cloud down the social button waits for the login.
    [Fact]
    public void SocialSignInCancelledKeepsTheLocalPlayerAndTheSocialButtonWaitsForTheCloud()
    {
        // Nothing listens on port 1 of the local host, so every cloud call fails.
        string dir = HostRun.NewDataDir(), down = "http://127.0.0.1:1";
        HostRun.Run(CloudTests.WinStage1, dir, down, 1);
        var output = HostRun.Run("wait 10\nclick " + Ui + "UILogin/LoginBtn\nwait 1\nscreen\nclick " + Ui + "UISocialLoginConnect/OKBtn\nwait 1\n" +
            Returning + Social + "screen\n", dir, down);
        Assert.Contains("[socialLogin]failed!", output);
        Assert.Contains(Ui + "UISocialLoginConnect/IntroduceLabel label=\"Connection failed.\"", output);
        // The local save's star from stage 1 is still there.
        Assert.Contains(Ui + "UIHud/TotalStarTxt label=\"1/45\"", output);
        Assert.Contains(Ui + "UIConnectWaitting/CloseBtn button", output);
        Assert.DoesNotContain(Ui + "UISocial/", output);
    }
}
