using System;

/// <summary>
/// A reward code (bucket RewardCode) and what it gives; the players who used it are kept in bucket RewardCodeUsed.
/// </summary>
public class CloudRewardData : CloudObject
{
    public const string BucketName = "RewardCode";
    public const string UsedBucketName = "RewardCodeUsed";

    public CloudRewardData() : base(new CloudBucket(BucketName))
    {
    }

    public RewardCodeGives RewardType { get { return (RewardCodeGives)Get<int>("RewardType"); } set { this["RewardType"] = (int)value; } }
    public string Value1 { get { return Get<string>("Value1", string.Empty); } set { this["Value1"] = value; } }
    public DateTime StartTime { get { return Get<DateTime>("StartTime", DateTime.MinValue); } set { this["StartTime"] = value; } }
    public DateTime EndTime { get { return Get<DateTime>("EndTime", DateTime.MaxValue); } set { this["EndTime"] = value; } }
}
