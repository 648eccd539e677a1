using System;
using System.Diagnostics;
using System.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Runs the built host as a child process (the game allows one start per process), with its own data folder and a
// script of commands, and returns all it printed.
public static class HostRun
{
    public static string NewDataDir() => Path.Combine(Path.GetTempPath(), "cooky-test-" + Guid.NewGuid().ToString("N"));

    public static string Run(string script, string dataDir = null, string cloudUrl = null, int seed = -1)
    {
        dataDir = dataDir ?? NewDataDir();
        Directory.CreateDirectory(dataDir);
        var scriptFile = Path.Combine(dataDir, "script.txt");
        File.WriteAllText(scriptFile, script.Replace("\r", ""));
        var psi = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        foreach (var a in new[] { "--data", dataDir, "--script", scriptFile })
            psi.ArgumentList.Add(a);
        if (seed >= 0)
        {
            psi.ArgumentList.Add("--seed");
            psi.ArgumentList.Add(seed.ToString());
        }
        if (cloudUrl != null)
        {
            psi.ArgumentList.Add("--cloud");
            psi.ArgumentList.Add(cloudUrl);
        }
        using var p = Process.Start(psi);
        var err = p.StandardError.ReadToEndAsync();
        var output = p.StandardOutput.ReadToEnd();
        if (!p.WaitForExit(120000))
            p.Kill();
        return output + err.Result;
    }
}
