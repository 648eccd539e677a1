using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// The ranking of the player's challenge room for a day (bucket ChallengeScore), kept until the day, the room or a
/// new result makes it stale; and the submitting of the player's challenge results.
/// </summary>
public class RankManager
{
    public enum LoadingState
    {
        Idle,
        Loading,
        Succeed,
        Failed,
    }

    public static RankManager Singleton { get; private set; }

    List<CloudChallenge> m_rankList = new List<CloudChallenge>();
    string m_rankDay;
    int m_rankRoom;

    public LoadingState CurLoadingState { get; set; }
    public int CurrChallengeUserCount { get; private set; }
    /// <summary>The player's place in the loaded ranking (0: not in it).</summary>
    public int MyRank { get; private set; }

    public RankManager()
    {
        Singleton = this;
    }

    static string Today
    {
        get { return GlobalVars.ServerTime.ToChallengeDay(); }
    }

    /// <summary>Today's ranking goes stale at midnight.</summary>
    public void Update()
    {
        if (CurLoadingState == LoadingState.Succeed && m_rankDay != Today && IsTodayLoaded)
            ClearCache();
    }

    bool IsTodayLoaded { get; set; }

    public bool IsCachedDataAvailable()
    {
        return CurLoadingState == LoadingState.Succeed && IsTodayLoaded && m_rankDay == Today
            && m_rankRoom == CloudLoginManager.Instance.CurrentUser.ChallengeRoomId;
    }

    public bool IsLoadingRank()
    {
        return CurLoadingState == LoadingState.Loading;
    }

    public void ClearCache()
    {
        m_rankList = new List<CloudChallenge>();
        m_rankDay = null;
        MyRank = 0;
        CurrChallengeUserCount = 0;
        CurLoadingState = LoadingState.Idle;
    }

    /// <summary>
    /// Loads the ranking of the player's room for today, or (today false) for the player's last challenge day, whose
    /// place becomes the account's ChallengeRank; onFinish runs when it is loaded.
    /// </summary>
    public void InitChallengeData(Action onFinish, bool today = true)
    {
        var user = CloudLoginManager.Instance.CurrentUser;
        string day = today ? Today : user.ChallengeDay;
        int room = user.ChallengeRoomId;
        CurLoadingState = LoadingState.Loading;
        var query = new CloudQuery(CloudClause.And(CloudClause.Equals("RoomId", room), CloudClause.Equals("ChallengeDay", day))).OrderBy("ChallengeScore", true);
        new CloudBucket(CloudChallenge.DayBucket).Query<CloudChallenge>(query, (list, state) =>
        {
            if (!state.ResponseSuccess)
            {
                CurLoadingState = LoadingState.Failed;
                return;
            }
            m_rankList = list;
            m_rankDay = day;
            m_rankRoom = room;
            IsTodayLoaded = today;
            CurrChallengeUserCount = list.Count;
            MyRank = list.FindIndex(p => p.UserId == user.Account) + 1;
            if (today)
                CloudStore.Instance.LoadRooms(rooms => SaveRoomTop3(rooms, room), null);
            else
                user.ChallengeRank = MyRank;
            CurLoadingState = LoadingState.Succeed;
            if (onFinish != null)
                onFinish();
        });
    }

    // Keeps the room's best three (shown in the room list) in step with the ranking.
    void SaveRoomTop3(List<CloudRoom> rooms, int roomId)
    {
        var room = rooms.Find(r => r.RoomId == roomId);
        if (room == null)
            return;
        var top3 = new JArray(m_rankList.Take(3).Select(p => new JObject { ["ChallengeName"] = p.ChallengeName, ["HeadUrl"] = p.HeadUrl }));
        if (!JToken.DeepEquals(top3, room["Top3"]))
        {
            room["Top3"] = top3;
            room.Save(null);
        }
    }

    /// <summary>The top 20; when the player is below 20th, the top 10 and the ten places around the player.</summary>
    public List<CloudChallenge> GetRankList()
    {
        if (MyRank <= 20)
            return m_rankList.Take(20).ToList();
        return m_rankList.Take(10).Concat(m_rankList.Skip(MyRank - 6).Take(10)).ToList();
    }

    /// <summary>
    /// At the end of a challenge run: a result better than today's best (stages passed, then score) becomes the
    /// player's result of the day, in the account and in the room's ranking.
    /// </summary>
    public void QuitChallenge(bool submitData)
    {
        if (!submitData || CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
            return;
        var user = CloudLoginManager.Instance.CurrentUser;
        string today = Today;
        if (user.ChallengeDay != today)
        {
            user.ChallengeDay = today;
            user.ChallengeLevel = -1;
            user.ChallengeScore = 0;
            user.ChallengeCount++;
        }
        int level = ChallengeManager.CurrChallengeProgress;
        int score = ChallengeManager.CurrChallengeScore;
        if (level < user.ChallengeLevel || level == user.ChallengeLevel && score <= user.ChallengeScore)
            return;
        user.ChallengeLevel = level;
        user.ChallengeScore = score;
        CurLoadingState = LoadingState.Idle;

        var bucket = new CloudBucket(CloudChallenge.DayBucket);
        var query = new CloudQuery(CloudClause.And(CloudClause.Equals("UserId", user.Account), CloudClause.Equals("ChallengeDay", today)));
        bucket.Query<CloudChallenge>(query, (list, state) =>
        {
            if (!state.ResponseSuccess)
                return;
            var record = list.Count > 0 ? list[0] : new CloudChallenge { Bucket = bucket, UserId = user.Account, ChallengeDay = today };
            record.RoomId = user.ChallengeRoomId;
            record.ChallengeName = LocalUser.Current.GetDisplayName();
            record.HeadUrl = CloudLoginManager.Instance.GetUserHeadStr();
            record.ChallengeLevel = level;
            record.ChallengeScore = level * CloudChallenge.LevelScore + score;
            record.Save((o, s) => InitChallengeData(UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().OnFinishLoadingRank));
        });
        CloudLoginManager.Instance.UploadUserData();
    }
}
