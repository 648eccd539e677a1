/// <summary>
/// A player's result of one challenge day in a room (bucket ChallengeScore), or of a week (bucket ChallengeWeek).
/// ChallengeScore counts the stages passed too: ChallengeLevel * 10000000 + the score.
/// </summary>
public class CloudChallenge : CloudObject
{
    public const string DayBucket = "ChallengeScore";
    public const string WeekBucket = "ChallengeWeek";
    /// <summary>What one stage passed counts in ChallengeScore.</summary>
    public const int LevelScore = 10000000;

    public CloudChallenge() : base(new CloudBucket(DayBucket))
    {
    }

    /// <summary>The player's account (login name).</summary>
    public string UserId { get { return Get<string>("UserId"); } set { this["UserId"] = value; } }
    public string ChallengeName { get { return Get<string>("ChallengeName", string.Empty); } set { this["ChallengeName"] = value; } }
    public string HeadUrl { get { return Get<string>("HeadUrl"); } set { this["HeadUrl"] = value; } }
    public int ChallengeLevel { get { return Get<int>("ChallengeLevel"); } set { this["ChallengeLevel"] = value; } }
    public int ChallengeScore { get { return Get<int>("ChallengeScore"); } set { this["ChallengeScore"] = value; } }
    public int RoomId { get { return Get<int>("RoomId"); } set { this["RoomId"] = value; } }
    public string ChallengeDay { get { return Get<string>("ChallengeDay"); } set { this["ChallengeDay"] = value; } }
    public int Week { get { return Get<int>("Week"); } set { this["Week"] = value; } }
}
