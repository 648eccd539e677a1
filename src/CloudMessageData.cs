using System;

/// <summary>
/// A message from a friend (bucket GameMessage): asking for or sending a heart, a friend request, help requests.
/// Read does what the message asks and removes it; Delete only removes it.
/// </summary>
public class CloudMessageData : CloudObject
{
    public const string BucketName = "GameMessage";

    public CloudMessageData() : base(new CloudBucket(BucketName))
    {
    }

    public string FromUserId { get { return Get<string>("FromUserId"); } set { this["FromUserId"] = value; } }
    public string ToUserId { get { return Get<string>("ToUserId"); } set { this["ToUserId"] = value; } }
    public KiiMsgType MsgType { get { return (KiiMsgType)Get<int>("MsgType"); } set { this["MsgType"] = (int)value; } }
    public string MsgData { get { return Get<string>("MsgData", string.Empty); } set { this["MsgData"] = value; } }
    public string DisplayName { get { return Get<string>("DisplayName", string.Empty); } set { this["DisplayName"] = value; } }
    public string HeadUrl { get { return Get<string>("HeadUrl"); } set { this["HeadUrl"] = value; } }
    public bool IsRead { get; set; }

    /// <summary>
    /// Accepts the message: a friend request makes both players friends, a heart sent adds a heart, a heart or help
    /// asked for is sent back; then the message leaves the inbox and the server.
    /// </summary>
    public void Read(Action callback = null)
    {
        if (IsRead)
            return;
        IsRead = true;
        CloudLoginManager.Instance.CurrentUser.Messages.Remove(this);
        Delete(null);
        switch (MsgType)
        {
            case KiiMsgType.SendFriendRequest:
                CloudStore.Instance.AddFriend(FromUserId, KiiFriendEnterMode.Request, callback);
                return;
            case KiiMsgType.SendGiftHeart:
            case KiiMsgType.SendAskHeart:
                HeartManager.AddHeart(1);
                break;
            case KiiMsgType.AskHeart:
                CloudStore.Instance.UploadGameMessage(FromUserId, KiiMsgType.SendAskHeart);
                break;
            case KiiMsgType.AskUnLockHelp:
                CloudStore.Instance.UploadGameMessage(FromUserId, KiiMsgType.AgreeUnLockHelp, null, null, MsgData);
                break;
            case KiiMsgType.AskReduceRiddleTime:
                CloudStore.Instance.UploadGameMessage(FromUserId, KiiMsgType.SendReduceRiddleTime, null, null, MsgData);
                break;
        }
        if (callback != null)
            callback();
    }
}
