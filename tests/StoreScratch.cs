using System.IO;
using System.Net.Http;
using CloudServerStandIn;
using Xunit;

[Collection("game")]
public class StoreScratch
{
    [Fact]
    public void Explore()
    {
        string url = CloudServer.Start();
        using var http = new HttpClient();
        foreach (var json in File.ReadAllLines("/tmp/store/codes.txt"))
            http.PostAsync(url + "/api/apps/cooky/buckets/RewardCode/objects", new StringContent(json, System.Text.Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        var dir = HostRun.NewDataDir(); var output = "";
        if (File.Exists("/tmp/store/scratch0.txt")) output = HostRun.Run(File.ReadAllText("/tmp/store/scratch0.txt"), dir, url, 1);
        output += HostRun.Run(File.ReadAllText("/tmp/store/scratch.txt"), dir, url, 1);
        File.WriteAllText("/tmp/store/scratch.out", output);
    }
}
