using Newtonsoft.Json.Linq;

/// <summary>
/// A challenge room (bucket ChallengeRoom): its number, star area, open state, free places and its best three today.
/// </summary>
public class CloudRoom : CloudObject
{
    public const string BucketName = "ChallengeRoom";
    public const int Places = 1000;

    public CloudRoom() : base(new CloudBucket(BucketName))
    {
    }

    public int RoomId { get { return Get<int>("RoomId"); } set { this["RoomId"] = value; } }
    /// <summary>0, 1, 2: rooms for one-, two-, three-star players.</summary>
    public int Area { get { return Get<int>("Area"); } set { this["Area"] = value; } }
    /// <summary>0: closed, 1: open.</summary>
    public int State { get { return Get<int>("State"); } set { this["State"] = value; } }
    public int EmptyPosition { get { return Get<int>("EmptyPosition"); } set { this["EmptyPosition"] = value; } }

    /// <summary>The best three (entries with an empty name where there are fewer).</summary>
    public CloudChallenge[] Top3
    {
        get
        {
            var top = new CloudChallenge[3];
            var saved = this["Top3"] as JArray;
            for (int i = 0; i < 3; i++)
            {
                top[i] = new CloudChallenge();
                if (saved != null && i < saved.Count)
                {
                    top[i].ChallengeName = (string)saved[i]["ChallengeName"];
                    top[i].HeadUrl = (string)saved[i]["HeadUrl"];
                }
            }
            return top;
        }
    }
}
