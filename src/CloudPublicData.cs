/// <summary>
/// A player's public data (bucket UserPublicData, one object per player): the public attributes copied from the
/// account, the last login time, and the likes (Sentiment) other players give.
/// </summary>
public class CloudPublicData : CloudObject
{
    public const string BucketName = "UserPublicData";

    public CloudPublicData() : base(new CloudBucket(BucketName))
    {
    }

    public int Sentiment
    {
        get { return Get<int>("Sentiment"); }
        set { this["Sentiment"] = value; }
    }
}
