using System;
using System.Diagnostics;
using System.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Runs the built host as a child process (the game allows one start per process), with its own data folder and a
// script of commands, and returns all it printed.
public static class HostRun
{
    // A data folder in a fresh folder of its own, so the host's cloud.json beside it is the test's own too.
    public static string NewDataDir() => Path.Combine(Path.GetTempPath(), "cooky-test-" + Guid.NewGuid().ToString("N"), "data");

    // The built host's command line (HostRun and HostSession): its own data folder, --seed and --cloud when given.
    public static ProcessStartInfo Start(string dataDir, string cloudUrl, int seed)
    {
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false, WorkingDirectory = AppContext.BaseDirectory };
        foreach (var a in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), "--data", dataDir })
            psi.ArgumentList.Add(a);
        // A negative seed (the default of Run) adds no --seed.
        if (seed >= 0)
        {
            psi.ArgumentList.Add("--seed");
            psi.ArgumentList.Add(seed.ToString());
        }
        // A null URL adds no --cloud.
        if (cloudUrl != null)
        {
            psi.ArgumentList.Add("--cloud");
            psi.ArgumentList.Add(cloudUrl);
        }
        return psi;
    }

    public static string Run(string script, string dataDir = null, string cloudUrl = null, int seed = -1)
    {
        dataDir = dataDir ?? NewDataDir();
        Directory.CreateDirectory(dataDir);
        var scriptFile = Path.Combine(dataDir, "script.txt");
        // Carriage returns are dropped so that a script from a verbatim literal with CRLF line
        // ends gives commands with no trailing \r.
        File.WriteAllText(scriptFile, script.Replace("\r", ""));
        var psi = Start(dataDir, cloudUrl, seed);
        psi.RedirectStandardError = true;
        psi.ArgumentList.Add("--script");
        psi.ArgumentList.Add(scriptFile);
        using var p = Process.Start(psi);
        // Stderr is read in the background while stdout is read to the end, so the child cannot
        // block on a full pipe.
        var err = p.StandardError.ReadToEndAsync();
        var output = p.StandardOutput.ReadToEnd();
        if (!p.WaitForExit(120000))
            p.Kill();
        // Stderr is appended after stdout, not interleaved with it.
        return output + err.Result;
    }
}
