using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using CloudServerStandIn;
using Xunit;

// Challenges: the list, its rule and reward, the rooms, a challenge run whose result the room's ranking reads back,
// and the reward of the last challenge day, taken once, that also counts in the week's ranking.
public class ChallengeTests
{
    const string Ui = "NGUIRootUI/CenterAnchor/";
    const string List = "click " + Ui + "UIHud/ChallengeBtn\nwait 2\n";

    // A player who reached stage 10 (where challenges open) on another device: the account on the cloud stand-in,
    // and this device's data folder whose device id is that account; extra is more of the account's attributes.
    static string PlayerFromAnotherDevice(string url, string name, string extra = "")
    {
        string account = "device" + Guid.NewGuid().ToString("N"), dir = HostRun.NewDataDir();
        // AvailabeStage is spelled as the account attribute is named. Stage 10 open, with nine
        // stages won at 3 stars each.
        Post(url + "/api/apps/cooky/users", "{\"loginName\":\"" + account + "\",\"password\":\"DEFAULT_PASSWORD_PLACEHOLDER\"," +
            "\"displayName\":\"" + name + "\",\"AvailabeStage\":10,\"FinishedStageCount\":9,\"Stars\":\"3,3,3,3,3,3,3,3,3\"" + extra + "}");
        Directory.CreateDirectory(dir);
        // With this file as the device id, the game on this device signs in as the account just
        // made.
        File.WriteAllText(Path.Combine(dir, "TalkingDataDeviceId.txt"), account);
        return dir;
    }

    static string Post(string url, string json, string token = null)
    {
        using var http = new HttpClient();
        var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        var response = http.Send(request);
        Assert.True(response.IsSuccessStatusCode, url);
        return response.Content.ReadAsStringAsync().Result;
    }

    // The list (its rule and reward, its rooms: joining another room), then a challenge run (the challenge head
    // shows its round) whose first stage is passed and second lost: the list that comes back at once has the day's
    // result in the room's ranking and its player count, and the passed stage counts for "Challenger". A second entry
    // with no chance left and no coins is refused by the code's own check: the coin store opens instead of a challenge.
    [Fact]
    public void ChallengeListRoomsAndADaysResultInTheRoomsRankingAndAchievementThenNoChanceNoCoinsIsRefused()
    {
        string url = CloudServer.Start(), dir = PlayerFromAnotherDevice(url, "Gina");
        // The one room the list can offer. The list shows it as "Room 900".
        Post(url + "/api/apps/cooky/buckets/ChallengeRoom/objects", "{\"RoomId\":10900,\"Area\":1,\"State\":1,\"EmptyPosition\":1000}");
        HostRun.Run("wait 10\nquit\n", dir, url);   // the first start on this device downloads the progress
        using var s = new HostSession(1, dir, url);
        s.Run("wait 10\nclick " + Ui + "UILogin/PlayBtn\nwait 3\n" + List + "click " + Ui + "UIChallengeList/RewardBtn\nwait 1");
        s.Run("click " + Ui + "UIChallengeRuleAndReward/CancelBtn\nwait 1\nclick " + Ui + "UIChallengeList/RoomBtn\nwait 1\n" +
            "click " + Ui + "UIChallengeRoomList/RoomItem1(Clone)/JoinBtn\nwait 3");
        s.Run("click " + Ui + "UIChallengeList/ChallengeBtn\nwait 5");
        // The first stage of the run is passed; the second is lost below, and giving up returns to
        // the list.
        s.Play(win: true);
        s.Run("wait 10\nclick " + Ui + "UIChallengeStage/ConfirmBtn\nwait 5");
        s.Play(win: false);
        var list = s.Run("click NGUIRootUI/BottomAnchor/UIGameEnd/GiveUpChallengeBtn\nwait 3\nclick " + Ui + "UIChallengeStage/ConfirmBtn\nwait 3");
        var achievements = s.Run("click " + Ui + "UIChallengeList/CancelBtn\nwait 2\nclick " + Ui + "UIHud/MainBtn\nwait 1\nclick " + Ui + "UIHud/ArchivementBtn\nwait 1");
        s.Run("click " + Ui + "UIArchivement/CloseBtn\nwait 1\n" + List + "click " + Ui + "UIChallengeList/ChallengeBtn\nwait 2");
        var output = s.Output.ToString();
        Assert.Contains(Ui + "UIChallengeRuleAndReward/item1/GoldTxt label=\"200\"", output);
        Assert.Contains(Ui + "UIChallengeList/SectionLabel label=\"Room 900\"", output);
        Assert.Contains("NGUIRootGameArea/TopAnchor/UIGameChallengeHead/RoundLabel label=\"Round 1\"", output);
        Assert.Contains(Ui + "UIChallengeList/ClipPanel/RankItem1/Name label=\"Gina\"", list);
        Assert.Contains(Ui + "UIChallengeList/Notice label=\"You are No.1 of 1 players!\"", list);
        // The day's one chance is used here, so the later entry needs coins, and this player has
        // none.
        Assert.Contains(Ui + "UIChallengeList/ChanceTxt label=\"0\"", list);
        Assert.Contains(Ui + "UIChallengeList/UserCount label=\"1\"", list);
        // "." does not cross lines: the name line, any one line, then the progress line of the
        // same achievement.
        Assert.Matches("Name label=\"Challenger\"\n.*\n.*Progress label=\"1/5\"", achievements);
        Assert.Contains(Ui + "UIStore/Other/GoldTrans/BuyItem1Btn/CoinBtn1", output);
        Assert.Single(Regex.Matches(output, @"Load stage 10\d\d"));   // the refused entry played no stage
        Assert.DoesNotContain("[error]", output);
    }

    // A player who played yesterday's challenge (first in the room) is offered its reward on the first start of the
    // day: taking it adds the coins and the reputation, and the result goes into the week's ranking; the next start
    // does not offer it again.
    [Fact]
    public void YesterdaysRewardIsTakenOnceAndCountsInTheWeeksRanking()
    {
        // Written with underscores, the same form used for ChallengeDay on the account and on the
        // score object.
        string url = CloudServer.Start(), yesterday = DateTime.Now.AddDays(-1).ToString("yyyy_MM_dd");
        string dir = PlayerFromAnotherDevice(url, "Hank", ",\"ChallengeDay\":\"" + yesterday + "\",\"ChallengeLevel\":2," +
            "\"ChallengeScore\":5000,\"ChallengeRoomId\":10901,\"ChallengeCount\":1");
        string account = File.ReadAllText(Path.Combine(dir, "TalkingDataDeviceId.txt"));
        // Yesterday's score in room 10901, the same room id set on the account.
        Post(url + "/api/apps/cooky/buckets/ChallengeScore/objects", "{\"UserId\":\"" + account + "\",\"ChallengeDay\":\"" + yesterday +
            "\",\"RoomId\":10901,\"ChallengeName\":\"Hank\",\"ChallengeLevel\":2,\"ChallengeScore\":20005000}");

        // this device's first start: stage 9 comes up after the comic; leaving it goes to the map, where the
        // downloaded progress and the reward are shown
        var first = HostRun.Run("wait 10\nclick " + Ui + "UIComic/BtSkip\nwait 5\nback\nwait 3\n" +
            "click " + Ui + "UIDownloadProgress/OKBtn\nwait 3\nscreen\nclick " + Ui + "UIChallengeReward/ConfirmBtn\nwait 3\n" +
            List + "click " + Ui + "UIChallengeList/WeekRankBtn\nwait 2\nscreen\n", dir, url);
        Assert.Contains(Ui + "UIChallengeReward/RankGold label=\"200\"", first);
        Assert.Contains(Ui + "UIChallengeReward/RankReputation label=\"100\"", first);
        Assert.Contains("Challenge:GetChallengeRankReputation = 100", first);
        Assert.Contains(Ui + "UIWeekRankList/Item/Name label=\"Hank\"", first);

        // A second start on the same data folder: it must show the coins kept from the reward and
        // no reward panel.
        var next = HostRun.Run("wait 10\nclick " + Ui + "UILogin/PlayBtn\nwait 3\nscreen\n", dir, url);
        // 200 is the RankGold taken on the first start.
        Assert.Contains(Ui + "UIHud/MoneyNumber label=\"200\"", next);
        Assert.DoesNotContain(Ui + "UIChallengeReward/", next);
        // Signs in as the account, to check what the server, not the device, holds.
        var token = Post(url + "/api/oauth2/token", "{\"username\":\"" + account + "\",\"password\":\"DEFAULT_PASSWORD_PLACEHOLDER\"}");
        // The reputation reached the account on the server.
        Assert.Contains("\"ChallengeReputation\":100", Me(url, token));
        Assert.DoesNotContain("[error]", first + next);
    }

    /// <summary>
    /// Takes access_token from the token answer and reads the signed-in account's attributes with
    /// it.
    /// </summary>
    static string Me(string url, string tokenAnswer)
    {
        string token = Newtonsoft.Json.Linq.JObject.Parse(tokenAnswer)["access_token"].ToString();
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
        return http.GetStringAsync(url + "/api/apps/cooky/users/me").Result;
    }
}
