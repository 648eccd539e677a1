using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Text;
using CloudServerStandIn;
using Newtonsoft.Json.Linq;
using Xunit;

// The rating window (UIComment), the player's info and name, and the settings with the reward code, driven
// through the host on a returning player's save (SavedPlayer).
public class SettingsTests
{
    const string Ui = "NGUIRootUI/CenterAnchor/", Set = Ui + "UISetting/Android/";
    // The start of a returning player: the map, with the gift bag the map offers at the login (if any) closed.
    public const string ToMap = "wait 10\nclick " + Ui + "UILogin/PlayBtn\nwait 5\nclick " + Ui + "UIGift/CancelBtn\nwait 1\n";
    public const string OpenSettings = "click " + Ui + "UIHud/MainBtn\nwait 1\nclick " + Ui + "UIHud/SettingBtn\nwait 1\n";

    // Puts an object into a bucket of the cloud stand-in (what the game's server would hold); returns the server's URL.
    public static string CloudPut(string bucket, string json)
    {
        string url = CloudServer.Start();
        using var http = new HttpClient();
        http.PostAsync(url + "/api/apps/cooky/buckets/" + bucket + "/objects",
            new StringContent(json, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        return url;
    }

    /// <summary>
    /// This is read after the host has quit, so it holds what the game wrote.
    /// </summary>
    public static JObject Saved(string dataDir) => JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "PlayerPrefs.json")));

    // Stage 22 won, the head not yet moved on: arriving at stage 23 the map asks for a rating (MapUI.CheckRatePop).
    // OK without a star does nothing; five stars thank the player, the window closes by itself and the map will
    // ask to rate the game in the store (DB NeedPopRate).
    [Fact]
    public void RatingAtStage23NeedsAStarAndFiveStarsAreKept()
    {
        const string Rate = "NGUIRootUI/BottomAnchor/UIComment/";
        // The save has 22 stages finished with the head still to move, so the arrival at stage 23
        // happens in this start.
        var data = SavedPlayer.Make(22, 0, 0, "NeedMoveHeadToNextStage=1");
        var output = HostRun.Run(ToMap + "wait 3\nscreen\nclick " + Rate + "OKBtn\nwait 1\nscreen\n"
            + "click " + Rate + "Star5\nclick " + Rate + "OKBtn\nwait 1\nscreen\nwait 4\nscreen\nquit\n", data);
        // screens[0] is the window as it pops and is not checked. screens[1] is after OK without a
        // star, [2] after five stars, and [3] four seconds later.
        var screens = output.Split("[screen end]");
        Assert.Contains(Rate + "CommentInfoTxt label=\"Do you like this game? Rate it!\"", screens[1]);
        // OK without a star leaves the question and a live OK. "\r" is removed so the newline
        // rules out "button(disabled)".
        Assert.Contains(Rate + "OKBtn button\n", screens[1].Replace("\r", ""));
        Assert.Contains(Rate + "CommentInfoTxt label=\"Thank you for your rating!\"", screens[2]);
        Assert.Contains(Rate + "Star5 sprite=starComment button", screens[2]);
        Assert.Contains("Social:Rate Stars5", output);
        Assert.DoesNotContain(Rate, screens[3]);
        Assert.Equal("1", (string)Saved(data)["NeedPopRate"]);
        Assert.DoesNotContain("[error]", output);
    }

    // MyInfoBtn shows the player's name, stages and stars; the name changed in UIChangeName is shown and kept. An empty
    // name leaves OK disabled and a name with a filtered word is refused (UIChangeName's own checks).
    [Fact]
    public void UserInfoShowsThePlayerAndTheChangedNameIsKept()
    {
        const string Info = Ui + "UIUserInfo/", Name = Ui + "UIChangeName/";
        var data = SavedPlayer.Make(5, 0, 0);
        // A type with no text empties the name; then comes a filtered word, then Alice, which is
        // accepted.
        var output = HostRun.Run(ToMap + "click " + Ui + "UIHud/MyInfoBtn\nwait 1\nscreen\nclick " + Info + "EditNameBtn\nwait 1\n"
            + "type " + Name + "NameTxt\nclick " + Name + "OKBtn\nwait 1\nscreen\n"
            + "type " + Name + "NameTxt fuckface\nclick " + Name + "OKBtn\nwait 1\nscreen\n"
            + "type " + Name + "NameTxt Alice\nclick " + Name + "OKBtn\nwait 1\nscreen\nquit\n", data);
        var screens = output.Split("[screen end]");
        Assert.Contains(Info + "NameText label=\"User\"", screens[0]);
        Assert.Contains(Info + "LevelTxt label=\"5\"", screens[0]);
        // 15 is the star count for the save's 5 stages.
        Assert.Contains(Info + "StarTxt label=\"15\"", screens[0]);
        Assert.Contains(Name + "OKBtn button(disabled)", screens[1]);
        Assert.Contains(Name + "EnterNameLabel label=\"At least 4 letters\"", screens[1]);
        Assert.Contains(Name + "EnterNameLabel label=\"This name cannot be used.\"", screens[2]);
        // The refused name is not kept, so the info still shows User.
        Assert.Contains(Info + "NameText label=\"User\"", screens[2]);
        Assert.DoesNotContain(Name, screens[3]);
        Assert.Contains(Info + "NameText label=\"Alice\"", screens[3]);
        Assert.Equal("Alice", (string)Saved(data)["DisplayName"]);
        Assert.DoesNotContain("[error]", output);
    }

    // SettingBtn opens UISetting: the music, sound, push and effect switches turn off and are kept in DB; a reward code
    // of the server gives its coins once, an unknown code is refused; CloseBtn closes.
    [Fact]
    public void SettingsSwitchesAreKeptAndRewardCodesGoToTheServer()
    {
        string code = "GOLD" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
        string url = CloudPut("RewardCode", "{\"Code\":\"" + code + "\",\"RewardType\":0,\"Value1\":\"100\"}");
        const string Box = Ui + "UIMessageBox/";
        // Each call opens the settings, enters a code, takes one screen and closes the message
        // box. screens[1] to [3] are the three codes, and screens[4] is the end.
        string typeCode(string c) => "click " + Ui + "UIHud/SettingBtn\nwait 1\ntype " + Set + "RewordCodeTxt " + c
            + "\nclick " + Set + "RewordCodeBtn\nwait 1\nscreen\nclick " + Box + "OKBtn\nwait 1\n";
        var data = SavedPlayer.Make(5, 0, 0);
        var output = HostRun.Run(ToMap + OpenSettings + "click " + Set + "MusicBtn\nclick " + Set + "SoundBtn\n"
            + "click " + Set + "OpenPushBtn\nclick " + Set + "OpenEffectBtn\nwait 0.5\nscreen\nclick " + Set + "CloseBtn\nwait 1\n"
            + typeCode(code.ToLower()) + typeCode(code) + typeCode("nosuchcode") + "screen\nquit\n", data, url);
        var screens = output.Split("[screen end]");
        foreach (var sw in new[] { "MusicBtn", "SoundBtn", "OpenPushBtn", "OpenEffectBtn" })
            Assert.Contains(Set + sw + " sprite=switch-off button", screens[0]);
        Assert.Contains(Box + "MessageLabel label=\"You got 100 coins!\"", screens[1]);
        Assert.Contains(Ui + "UIHud/MoneyNumber label=\"100\"", screens[1]);
        Assert.Contains(Box + "MessageLabel label=\"This code has been used.\"", screens[2]);
        Assert.Contains(Box + "MessageLabel label=\"This code does not exist.\"", screens[3]);
        Assert.DoesNotContain(Ui + "UISetting", screens[4]);
        Assert.Contains(Ui + "UIHud/MoneyNumber label=\"100\"", screens[4]);
        var saved = Saved(data);
        // These are the saved keys of the four switches, in the order of their buttons.
        foreach (var key in new[] { "Music", "SFX", "UsePush", "MoreEffect" })
            Assert.Equal("0", (string)saved[key]);
        Assert.DoesNotContain("[error]", output);
    }
}

// Level comments: no window of the first commit lists them (UIComment is the rating window), so the like is driven
// through LevelCommentManager in the game started in this process.
[Collection("game")]
public class LevelCommentTests
{
    /// <summary>
    /// The "game" collection shares one GameFixture, and its tests do not run in parallel.
    /// </summary>
    readonly GameFixture m_game;
    public LevelCommentTests(GameFixture game) { m_game = game; }

    // A comment of stage 5 liked once (LevelCommentManager.Sentiment -> CloudStore.SentimentComment): the server's
    // copy counts one like and the game remembers it was liked.
    [Fact]
    public void CommentLikedCountsOnTheServer()
    {
        List<CloudCommentData> posted = null, read = null;
        LevelCommentManager.Singleton.Comment(5, "Hard one", list => posted = list, null);
        // The callbacks run as the host plays frames; without this wait, posted is still null.
        m_game.Host.Run("wait 0.2");
        // Single needs exactly one comment with this text in stage 5's list.
        var id = posted.Single(c => c.Comment == "Hard one").Id;
        LevelCommentManager.Singleton.Sentiment(5, id);
        m_game.Host.Run("wait 0.2");
        LevelCommentManager.Singleton.GetCommentList(5, 10, list => read = list);
        m_game.Host.Run("wait 0.2");
        Assert.Equal(1, read.Single(c => c.Id == id).Sentiment);
        Assert.True(LevelCommentManager.Singleton.IsSentimented(id));
    }
}
