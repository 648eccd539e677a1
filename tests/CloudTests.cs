using System.Collections.Generic;
using System.IO;
using CloudServerStandIn;
using Xunit;

// The cloud layer against the local cloud stand-in: anonymous login, progress saved and read back on a second device,
// and the error path with the server down.
[Collection("game")]
public class CloudTests
{
    readonly GameFixture m_game;
    public CloudTests(GameFixture game) { m_game = game; }

    // A new player's start with --seed 1: the comic, then stage 1 won in two swaps, then the map with area 1's story,
    // its two lines touched through.
    public const string WinStage1 = FirstMap + Story;
    const string Tip = "NGUIRootUI/CenterAnchor/UIStory/DialogImg";
    /// <summary>
    /// Each story line is passed by dragging the dialog image onto itself, with a wait so the next
    /// line has appeared.
    /// </summary>
    public const string Story = $"drag {Tip} {Tip}\nwait 3\ndrag {Tip} {Tip}\nwait 10\n";
    public const string FirstMap = @"wait 10
click NGUIRootUI/CenterAnchor/UIComic/BtSkip
wait 5
drag NGUIRootGameArea/CenterAnchor/GameArea/Block_1_3 NGUIRootGameArea/CenterAnchor/GameArea/Block_1_4
wait 3
drag NGUIRootGameArea/CenterAnchor/GameArea/Block_6_2 NGUIRootGameArea/CenterAnchor/GameArea/Block_6_3
wait 10
";

    // A new player logs in anonymously (the device id is the account), wins stage 1 and the map uploads the progress
    // (CloudSyncManager.SyncDataToCloud); a second device on the same account downloads it at its login.
    [Fact]
    public void ProgressSavedOnOneDeviceComesBackOnASecondDevice()
    {
        string url = CloudServer.Start();
        string dir1 = HostRun.NewDataDir(), dir2 = HostRun.NewDataDir();
        // Seed 1 gives the board that WinStage1's two swaps expect. The device id file this run
        // writes in dir1 is the account name it logs in with.
        var first = HostRun.Run(WinStage1 + "quit\n", dir1, url, 1);
        string account = File.ReadAllText(Path.Combine(dir1, "TalkingDataDeviceId.txt"));
        Assert.Contains("[kiicloud] login account:" + account, first);

        // Copying the device id file is what puts the second run on the same account; without it
        // the second run would be a new account with nothing to download.
        Directory.CreateDirectory(dir2);
        File.Copy(Path.Combine(dir1, "TalkingDataDeviceId.txt"), Path.Combine(dir2, "TalkingDataDeviceId.txt"));
        // No seed: the second device only logs in and waits for the download.
        var second = HostRun.Run("wait 10\nquit\n", dir2, url);
        Assert.Contains("Got new progress, stage count = 2", second);
        Assert.Contains("[kiicloud] login account:" + account, second);
    }

    // With no server listening, the login fails and the game offers its reconnect button.
    [Fact]
    public void ServerDownShowsTheReconnectButton()
    {
        // Nothing listens on port 1 of the loopback address, so every connection attempt fails.
        var output = HostRun.Run("wait 10\nscreen\nquit\n", null, "http://127.0.0.1:1");
        Assert.Contains("[Cloud] can't connect server!", output);
        Assert.Contains("LoginTrack:Login Failed", output);
        Assert.Contains("NGUIRootUI/TopAnchor/UICloudConnect/ConnectFailedBtn button", output);
    }
}
