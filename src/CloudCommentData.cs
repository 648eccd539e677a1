/// <summary>
/// A player's comment on a stage (bucket StageComment) or on a challenge day of a room (bucket ChallengeComment),
/// with the likes it got.
/// </summary>
public class CloudCommentData : CloudObject
{
    /// <summary>
    /// New objects start in StageBucket. A challenge comment needs its Bucket set to a
    /// ChallengeBucket bucket before Save, because ObjectUrl builds the address from the bucket's
    /// Name.
    /// </summary>
    public const string StageBucket = "StageComment";
    public const string ChallengeBucket = "ChallengeComment";

    public CloudCommentData() : base(new CloudBucket(StageBucket))
    {
    }

    /// <summary>
    /// Comment and DisplayName read as an empty string when the field is missing or JSON null.
    /// UserId and HeadUrl read as null in that case.
    /// </summary>
    public string Comment { get { return Get<string>("Comment", string.Empty); } set { this["Comment"] = value; } }
    public string DisplayName { get { return Get<string>("DisplayName", string.Empty); } set { this["DisplayName"] = value; } }
    public string UserId { get { return Get<string>("UserId"); } set { this["UserId"] = value; } }
    public string HeadUrl { get { return Get<string>("HeadUrl"); } set { this["HeadUrl"] = value; } }
    /// <summary>
    /// The number fields read 0 when absent, through Get's default value.
    /// </summary>
    public int Sentiment { get { return Get<int>("Sentiment"); } set { this["Sentiment"] = value; } }
    public int Level { get { return Get<int>("Level"); } set { this["Level"] = value; } }
    public int RoomId { get { return Get<int>("RoomId"); } set { this["RoomId"] = value; } }
    public string ChallengeDay { get { return Get<string>("ChallengeDay"); } set { this["ChallengeDay"] = value; } }
    public int Rank { get { return Get<int>("Rank"); } set { this["Rank"] = value; } }
    public int Score { get { return Get<int>("Score"); } set { this["Score"] = value; } }
}
