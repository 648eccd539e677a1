using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// The player's cloud account with the game's attributes (progress, challenge, friends' hearts...), the player's
/// public data (what other players read and like), friends and messages. Other players are read into one from
/// their public data (CloudStore.GetOtherUserInfo).
/// </summary>
public class CloudGameUser : CloudUser
{
    /// <summary>The attributes copied into the public data, which other players can read.</summary>
    static readonly string[] PublicKeys =
    {
        "userID", "loginName", "internalUserID", "displayName", "HeadUrl", "AvailabeStage", "Stars", "TotalStar",
        "ChallengeReputation", "ChallengeFriendPoint", "Pets",
    };

    public CloudPublicData PublicData { get; set; }
    public List<CloudFriendData> Friends { get; set; }
    public List<CloudMessageData> Messages { get; set; }

    public CloudGameUser()
    {
        Friends = new List<CloudFriendData>();
        Messages = new List<CloudMessageData>();
        PublicData = new CloudPublicData();
    }

    /// <summary>Another player as its public data shows it.</summary>
    public static CloudGameUser FromPublicData(CloudPublicData data)
    {
        var user = new CloudGameUser { PublicData = data };
        // Sentiment is read from the public data, but it is not among PublicKeys, so
        // SavePublicData never overwrites it.
        foreach (var key in PublicKeys.Concat(new[] { "Sentiment" }))
            user[key] = data[key];
        return user;
    }

    public int AvailabeStage { get { return Get<int>("AvailabeStage"); } set { this["AvailabeStage"] = value; } }
    public int TotalStar { get { return Get<int>("TotalStar"); } set { this["TotalStar"] = value; } }
    public int FinishedStageCount { get { return Get<int>("FinishedStageCount"); } set { this["FinishedStageCount"] = value; } }
    /// <summary>
    /// Kept as a comma-separated string. A missing value gives an empty array.
    /// </summary>
    public int[] Stars { get { return CapsConfig.ParseStringToIntArray(Get<string>("Stars", string.Empty)); } }
    public string HeadUrl { get { return Get<string>("HeadUrl"); } set { this["HeadUrl"] = value; } }
    public string Pets { get { return Get<string>("Pets"); } set { this["Pets"] = value; } }
    public string PetInChallenge { get { return Get<string>("PetInChallenge"); } set { this["PetInChallenge"] = value; } }
    public string Archivements { get { return Get<string>("Archivements"); } set { this["Archivements"] = value; } }
    public int Sentiment { get { return Get<int>("Sentiment"); } set { this["Sentiment"] = value; } }
    /// <summary>Hearts got from friends today.</summary>
    public int FriendHeart { get { return Get<int>("FriendHeart"); } set { this["FriendHeart"] = value; } }
    /// <summary>Hearts sent to friends today.</summary>
    public int SendFriendHeart { get { return Get<int>("SendFriendHeart"); } set { this["SendFriendHeart"] = value; } }
    public int CheatUser { get { return Get<int>("CheatUser"); } set { this["CheatUser"] = value; } }
    public KiiUserType UserType { get { return (KiiUserType)Get<int>("UserType"); } set { this["UserType"] = (int)value; } }
    public DateTime LoginTime { get { return Get<DateTime>("LoginTime"); } set { this["LoginTime"] = value; } }

    public int ChallengeRoomId { get { return Get<int>("ChallengeRoomId"); } set { this["ChallengeRoomId"] = value; } }
    /// <summary>Stages passed in the last challenge day played (-1: none).</summary>
    public int ChallengeLevel { get { return Get<int>("ChallengeLevel", -1); } set { this["ChallengeLevel"] = value; } }
    /// <summary>Score of that day (without the stage count).</summary>
    public int ChallengeScore { get { return Get<int>("ChallengeScore"); } set { this["ChallengeScore"] = value; } }
    /// <summary>Day of the last challenge played, as DateTime.ToChallengeDay() writes it.</summary>
    public string ChallengeDay { get { return Get<string>("ChallengeDay", string.Empty); } set { this["ChallengeDay"] = value; } }
    public int ChallengeRank { get { return Get<int>("ChallengeRank"); } set { this["ChallengeRank"] = value; } }
    public int ChallengeCount { get { return Get<int>("ChallengeCount"); } set { this["ChallengeCount"] = value; } }
    public int ChallengeReputation { get { return Get<int>("ChallengeReputation"); } set { this["ChallengeReputation"] = value; } }
    public int ChallengeFriendPoint { get { return Get<int>("ChallengeFriendPoint"); } set { this["ChallengeFriendPoint"] = value; } }

    /// <summary>
    /// Drops the game's own attributes (progress, challenge, items...) so the next upload writes the local ones whole;
    /// the account's profile (name, head, type) stays unless clearProfile.
    /// </summary>
    public void ClearCustomerData(bool clearProfile)
    {
        // These identity keys survive even when clearProfile is set.
        var keep = new HashSet<string> { "userID", "loginName", "internalUserID", "displayName" };
        if (!clearProfile)
            keep.UnionWith(new[] { "HeadUrl", "UserType", "JoinVersion", "Device", "ChannelName" });
        // ToList first: removing properties while enumerating the live JObject would break the
        // enumeration. Names starting with _ are always kept.
        foreach (var property in m_data.Properties().ToList())
            if (!keep.Contains(property.Name) && !property.Name.StartsWith("_"))
                property.Remove();
    }

    /// <summary>Uploads the attributes, then the public data copied from them.</summary>
    public void Save(Action onSuccess, Action onError)
    {
        Update((user, state) =>
        {
            // On a failed update the public data is left untouched, so it never gets ahead of the
            // saved attributes.
            if (!state.ResponseSuccess)
            {
                if (onError != null)
                    onError();
                return;
            }
            SavePublicData(onSuccess, onError);
        });
    }

    /// <summary>Copies the public attributes (and the time) into the public data and saves it.</summary>
    public void SavePublicData(Action onSuccess, Action onError)
    {
        // Copies the current values, so attributes must be set before this call.
        foreach (var key in PublicKeys)
            PublicData[key] = this[key];
        PublicData["LastLoginTime"] = ServerTime;
        // Either callback may be null.
        PublicData.Save((obj, state) =>
        {
            if (state.ResponseSuccess)
            {
                if (onSuccess != null)
                    onSuccess();
            }
            else if (onError != null)
                onError();
        });
    }
}
