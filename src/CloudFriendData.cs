using System;

/// <summary>
/// One friendship as its owner sees it (bucket GameFriend: one object each way) with the friend's public data
/// (name, head, progress, last login) filled in by CloudStore.SyncFriendsDatas.
/// </summary>
public class CloudFriendData : CloudObject
{
    public const string BucketName = "GameFriend";

    public CloudFriendData() : base(new CloudBucket(BucketName))
    {
        DisplayName = string.Empty;
        Stars = new int[0];
    }

    public string UserId { get { return Get<string>("UserId"); } set { this["UserId"] = value; } }
    public string FriendUserId { get { return Get<string>("FriendUserId"); } set { this["FriendUserId"] = value; } }
    public KiiFriendEnterMode EnterMode { get { return (KiiFriendEnterMode)Get<int>("EnterMode"); } set { this["EnterMode"] = (int)value; } }
    public bool IsNew { get { return Get<bool>("IsNew"); } set { this["IsNew"] = value; } }
    public string SocialPlateformId { get { return Get<string>("SocialPlateformId"); } set { this["SocialPlateformId"] = value; } }
    /// <summary>When this friend may be asked for a heart again.</summary>
    public DateTime RequestHeartTime { get { return Get<DateTime>("RequestHeartTime"); } set { this["RequestHeartTime"] = value; } }
    /// <summary>When this friend may be asked for help again.</summary>
    public DateTime RequestHelpTime { get { return Get<DateTime>("RequestHelpTime"); } set { this["RequestHelpTime"] = value; } }
    public DateTime SendHelpTime { get { return Get<DateTime>("SendHelpTime"); } set { this["SendHelpTime"] = value; } }

    public string DisplayName { get; set; }
    public string HeadUrl { get; set; }
    public int AvailabeStage { get; set; }
    public int[] Stars { get; set; }
    public int TotalStars { get; set; }
    public DateTime LastLoginTime { get; set; }

    /// <summary>Takes the friend's public data in.</summary>
    public void SetPublicData(CloudPublicData data)
    {
        DisplayName = data.Get<string>("displayName", string.Empty);
        HeadUrl = data.Get<string>("HeadUrl");
        AvailabeStage = data.Get<int>("AvailabeStage");
        Stars = CapsConfig.ParseStringToIntArray(data.Get<string>("Stars", string.Empty));
        TotalStars = data.Get<int>("TotalStar");
        LastLoginTime = data.Get<DateTime>("LastLoginTime");
    }
}
