using System;
using System.IO;
using CloudServerStandIn;
using Xunit;

// The game started once in this process, as the host starts it (one start per process), against the cloud stand-in,
// for the tests that call the game's classes directly.
public class GameFixture : IDisposable
{
    /// <summary>
    /// Out is a StringWriter so that Run can read and clear what the game printed.
    /// </summary>
    public GameHost Host { get; } = new GameHost { Out = new StringWriter() };
    public string DataDir { get; } = HostRun.NewDataDir();
    public string CloudUrl { get; } = CloudServer.Start();

    public GameFixture()
    {
        Host.Start(DataDir, CloudUrl);
        // Waits for the start and the cloud login to finish before any test touches the managers.
        Host.Run("wait 10");
    }

    // Runs the script's lines on the game in this process and returns what they printed.
    public string Run(string script)
    {
        var log = ((StringWriter)Host.Out).GetStringBuilder();
        // The log is cleared on each call, so the result holds only this script's output.
        log.Clear();
        foreach (var line in script.Split('\n'))
            Host.Run(line);
        return log.ToString();
    }

    public void Dispose() => CloudServer.Stop();
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<GameFixture> { }
