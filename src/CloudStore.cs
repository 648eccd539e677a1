using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The game's data on the cloud server besides the account itself: server config and notices, the player's public
/// data, friends and messages, stage and challenge comments, challenge rooms and ranks, level data, reward codes.
/// Every call answers through its callbacks, on the main thread.
/// </summary>
public class CloudStore
{
    const float MessageRefreshInterval = 60f;

    public static CloudStore Instance { get; private set; }
    /// <summary>Whether the saved notices are loaded (the loading screen waits for it).</summary>
    public static bool isInitFinished { get; private set; }

    float m_lastMessageRefresh;
    readonly Dictionary<string, CloudGameUser> m_otherUsers = new Dictionary<string, CloudGameUser>();

    public CloudConfig ServerConfig { get; set; }
    /// <summary>Notices from the server, with what the player has read (kept in DB "ServerNotice").</summary>
    public List<NoticeItem> LocalNotice { get; private set; }
    /// <summary>The week's challenge ranking, best first.</summary>
    public List<CloudChallenge> ChallengeWeekList { get; private set; }
    /// <summary>The player's place in ChallengeWeekList (0: not in it).</summary>
    public int ChallengeWeekRank { get; set; }
    /// <summary>Today's players of the room that the player can pass in the stage being played, lowest first.</summary>
    public List<CloudChallenge> CurrLevelChallengeRankList { get; private set; }

    public CloudGameUser CurrentUser
    {
        get { return CloudLoginManager.Instance.CurrentUser; }
    }

    bool LoggedIn
    {
        get { return CloudLoginManager.Instance != null && CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess; }
    }

    static string Today
    {
        get { return GlobalVars.ServerTime.ToChallengeDay(); }
    }

    public CloudStore()
    {
        Instance = this;
        ServerConfig = new CloudConfig();
        ChallengeWeekList = new List<CloudChallenge>();
        CurrLevelChallengeRankList = new List<CloudChallenge>();
        LocalNotice = new List<NoticeItem>();
        string saved = DB.GetString("ServerNotice");
        if (!string.IsNullOrEmpty(saved))
            LocalNotice = JsonConvert.DeserializeObject<List<NoticeItem>>(ZipHelper.GZipDecompressString(saved));
        isInitFinished = true;
    }

    /// <summary>Fetches new messages now and then while logged in.</summary>
    public void Update()
    {
        if (!LoggedIn || Time.realtimeSinceStartup - m_lastMessageRefresh < MessageRefreshInterval)
            return;
        m_lastMessageRefresh = Time.realtimeSinceStartup;
        RefreshMessages(CurrentUser, null, null);
    }

    static void Call(Action action)
    {
        if (action != null)
            action();
    }

    static CloudQuery Where(string field, string value)
    {
        return new CloudQuery(CloudClause.Equals(field, value));
    }

    static CloudClause RoomDay(int roomId, string day)
    {
        return CloudClause.And(CloudClause.Equals("RoomId", roomId), CloudClause.Equals("ChallengeDay", day));
    }

    /// <summary>Runs a query on a bucket and hands on its objects, or runs onError.</summary>
    static void Query<T>(string bucket, CloudQuery query, Action<List<T>> onSuccess, Action onError) where T : CloudObject, new()
    {
        new CloudBucket(bucket).Query<T>(query, (list, state) =>
        {
            if (state.ResponseSuccess)
                onSuccess(list);
            else
                Call(onError);
        });
    }

    static void Save(CloudObject obj, Action onSuccess, Action onError)
    {
        obj.Save((o, state) => Call(state.ResponseSuccess ? onSuccess : onError));
    }

    /// <summary>Whether the player may be shown to others (friend nomination): no cheater, and past the first stage.</summary>
    public bool CheckUserQuality()
    {
        return CurrentUser.CheatUser == 0 && CurrentUser.AvailabeStage > 1;
    }

    /// <summary>
    /// Reads the server's config files (bucket GameConfig: Name, Content, Version; "ServerFlag" feeds ServerFlag) into
    /// ServerConfig and DB, and its notices (bucket GameNotice) into LocalNotice.
    /// </summary>
    public void GetGameInformation(Action onDone)
    {
        Query<CloudObject>("GameConfig", null, files =>
        {
            foreach (var file in files)
                ServerConfig.LocalMap[file.Get<string>("Name")] = file.Get<string>("Content", string.Empty);
            if (files.Count > 0)
            {
                DB.SetString("DownloadedConfigContent", ZipHelper.GZipCompressString(JsonConvert.SerializeObject(ServerConfig.LocalMap)));
                DB.SetInt("DownloadedConfigVersion", files.Max(f => f.Get<int>("Version")));
            }
            string flags;
            if (ServerConfig.LocalMap.TryGetValue("ServerFlag", out flags))
                ServerFlag.Instance.LoadServerFlag(flags);
            Query<CloudObject>("GameNotice", null, notices =>
            {
                foreach (var notice in notices.Where(n => !LocalNotice.Any(p => p.Id == n.Id)))
                    LocalNotice.Add(new NoticeItem
                    {
                        Id = notice.Id,
                        DialogContent = notice.Get<string>("DialogContent"),
                        OKType = notice.Get<string>("OKType"),
                        OKContent = notice.Get<string>("OKContent"),
                    });
                DB.SetString("ServerNotice", ZipHelper.GZipCompressString(JsonConvert.SerializeObject(LocalNotice)));
                Call(onDone);
            }, onDone);
        }, onDone);
    }

    #region player, friends, messages

    /// <summary>
    /// Loads (or first creates) the player's public data and brings it up to date with the account, then loads the
    /// friends (with their public data) and the messages.
    /// </summary>
    public void RefreshPublicData(CloudGameUser user, Action onSuccess, Action onError)
    {
        DB.SetString("UserShortId", user.NumberId.ToString());
        Query<CloudPublicData>(CloudPublicData.BucketName, Where("userID", user.UserId), list =>
        {
            if (list.Count > 0)
                user.PublicData = list[0];
            user.SavePublicData(() =>
            {
                Query<CloudFriendData>(CloudFriendData.BucketName, Where("UserId", user.UserId), friends =>
                {
                    user.Friends = friends;
                    SyncFriends(friends, () => RefreshMessages(user, onSuccess, onError));
                }, onError);
            }, onError);
        }, onError);
    }

    void RefreshMessages(CloudGameUser user, Action onSuccess, Action onError)
    {
        var query = Where("ToUserId", user.UserId).OrderBy("_created", true);
        Query<CloudMessageData>(CloudMessageData.BucketName, query, messages =>
        {
            user.Messages = messages;
            Call(onSuccess);
        }, onError);
    }

    /// <summary>Reads the friends' public data (name, head, progress, last login) again.</summary>
    public void SyncFriendsDatas()
    {
        SyncFriends(CurrentUser.Friends, null);
    }

    void SyncFriends(List<CloudFriendData> friends, Action onDone)
    {
        if (friends.Count == 0)
        {
            Call(onDone);
            return;
        }
        var query = new CloudQuery(CloudClause.InWithStringValue("userID", friends.Select(f => f.FriendUserId).ToArray()));
        new CloudBucket(CloudPublicData.BucketName).Query<CloudPublicData>(query, (list, state) =>
        {
            foreach (var data in list)
                foreach (var friend in friends.Where(f => f.FriendUserId == data.Get<string>("userID")))
                    friend.SetPublicData(data);
            Call(onDone);
        });
    }

    public CloudFriendData GetFriend(string userId)
    {
        return CurrentUser.Friends.Find(p => p.FriendUserId == userId);
    }

    /// <summary>Makes the player and userId friends of each other.</summary>
    public void AddFriend(string userId, KiiFriendEnterMode mode, Action onDone)
    {
        if (GetFriend(userId) != null || userId == CurrentUser.UserId)
        {
            Call(onDone);
            return;
        }
        var mine = new CloudFriendData { UserId = CurrentUser.UserId, FriendUserId = userId, EnterMode = mode, IsNew = true };
        var theirs = new CloudFriendData { UserId = userId, FriendUserId = CurrentUser.UserId, EnterMode = mode, IsNew = true };
        Save(mine, () =>
        {
            CurrentUser.Friends.Add(mine);
            Save(theirs, () => SyncFriends(new List<CloudFriendData> { mine }, onDone), onDone);
        }, onDone);
    }

    /// <summary>Ends the friendship both ways.</summary>
    public void DeleteFriend(string friendUserId, Action onSuccess)
    {
        string me = CurrentUser.UserId;
        CurrentUser.Friends.RemoveAll(p => p.FriendUserId == friendUserId);
        var query = new CloudQuery(CloudClause.Or(
            CloudClause.And(CloudClause.Equals("UserId", me), CloudClause.Equals("FriendUserId", friendUserId)),
            CloudClause.And(CloudClause.Equals("UserId", friendUserId), CloudClause.Equals("FriendUserId", me))));
        Query<CloudFriendData>(CloudFriendData.BucketName, query, list =>
        {
            foreach (var friendship in list)
                friendship.Delete(null);
            Call(onSuccess);
        }, null);
    }

    /// <summary>Sends a message of the given kind (with its data, e.g. a stage) to another player.</summary>
    public void UploadGameMessage(string toUserId, KiiMsgType type, Action onSuccess = null, Action onError = null, string data = "")
    {
        var message = new CloudMessageData
        {
            FromUserId = CurrentUser.UserId,
            ToUserId = toUserId,
            MsgType = type,
            MsgData = data ?? string.Empty,
            DisplayName = CurrentUser.DisplayName,
            HeadUrl = CurrentUser.HeadUrl,
        };
        Save(message, onSuccess, onError);
    }

    /// <summary>
    /// Another player (by account id or login name) as its public data shows it; refresh reads it again even when it
    /// was read before. Nothing is handed on when the player is not found.
    /// </summary>
    public void GetOtherUserInfo(string userId, bool refresh, Action<CloudGameUser> callback)
    {
        CloudGameUser user;
        if (!refresh && m_otherUsers.TryGetValue(userId, out user))
        {
            callback(user);
            return;
        }
        var query = new CloudQuery(CloudClause.Or(CloudClause.Equals("userID", userId), CloudClause.Equals("loginName", userId)));
        Query<CloudPublicData>(CloudPublicData.BucketName, query, list =>
        {
            if (list.Count == 0)
                return;
            m_otherUsers[userId] = user = CloudGameUser.FromPublicData(list[0]);
            callback(user);
        }, null);
    }

    /// <summary>Players whose name is nameOrNumberId, or whose number (NumberId) it is.</summary>
    public void FindUser(string nameOrNumberId, Action<List<CloudGameUser>> onFound, Action onError)
    {
        long number;
        var clause = long.TryParse(nameOrNumberId, out number)
            ? CloudClause.Or(CloudClause.Equals("displayName", nameOrNumberId), CloudClause.Equals("internalUserID", number))
            : CloudClause.Equals("displayName", nameOrNumberId);
        Query<CloudPublicData>(CloudPublicData.BucketName, new CloudQuery(clause),
            list => onFound(list.Select(CloudGameUser.FromPublicData).ToList()), onError);
    }

    /// <summary>Forgets the local progress (the synced LocalUser fields and the statistics kept in DB).</summary>
    public void ClearLocalProgress()
    {
        foreach (var field in typeof(LocalUser).GetFields())
            if (field.GetCustomAttributes(typeof(CloudSyncFlag), false).Length > 0)
                DB.DeleteKey(field.Name);
        DB.DeleteKey("GameStatistics");
        DB.Save();
    }

    #endregion

    #region stage data and comments

    /// <summary>Keeps the player's best score and stars of a level of a kind (e.g. "Riddle") in bucket LevelData{type}.</summary>
    public void UploadLevelData(int level, int score, int stars, string type)
    {
        var bucket = new CloudBucket("LevelData" + type);
        var query = new CloudQuery(CloudClause.And(CloudClause.Equals("UserId", CurrentUser.UserId), CloudClause.Equals("Level", level)));
        bucket.Query(query, (list, state) =>
        {
            if (!state.ResponseSuccess)
                return;
            var data = list.Count > 0 ? list[0] : bucket.CreateNewObj();
            data["UserId"] = CurrentUser.UserId;
            data["Level"] = level;
            data["Score"] = score;
            data["Stars"] = stars;
            data.Save(null);
        });
    }

    static CloudQuery StageComments(int level)
    {
        return new CloudQuery(CloudClause.Equals("Level", level));
    }

    public void GetStageCommentCount(int level, Action<int> callback, Action onError)
    {
        Query<CloudCommentData>(CloudCommentData.StageBucket, StageComments(level), list => callback(list.Count), onError);
    }

    /// <summary>The count most liked comments of a stage.</summary>
    public void GetStageComment(int level, int count, Action<List<CloudCommentData>> callback, Action onError)
    {
        var query = StageComments(level).OrderBy("Sentiment", true);
        query.Limit = count;
        Query(CloudCommentData.StageBucket, query, callback, onError);
    }

    public void GetAllStageComment(int level, Action<List<CloudCommentData>> callback, Action onError)
    {
        Query(CloudCommentData.StageBucket, StageComments(level), callback, onError);
    }

    /// <summary>Likes a comment.</summary>
    public void SentimentComment(int level, string commentId)
    {
        var comment = new CloudCommentData { Id = commentId };
        comment.Refresh((obj, state) =>
        {
            if (!state.ResponseSuccess)
                return;
            comment.Sentiment++;
            comment.Save(null);
        });
    }

    /// <summary>Posts the player's comment on a stage, then hands on the stage's comments.</summary>
    public void UploadStageComment(string text, int level, Action<List<CloudCommentData>> onSuccess, Action onError)
    {
        var comment = new CloudCommentData
        {
            Comment = text,
            Level = level,
            UserId = CurrentUser.UserId,
            DisplayName = LocalUser.Current.GetDisplayName(),
            HeadUrl = CloudLoginManager.Instance.GetUserHeadStr(),
        };
        Save(comment, () => GetAllStageComment(level, onSuccess, onError), onError);
    }

    /// <summary>Today's newest comments of a challenge room (kept in ChallengeManager.Comments).</summary>
    public void GetChallangeComments(int roomId, Action<List<CloudCommentData>> callback)
    {
        var query = new CloudQuery(RoomDay(roomId, Today)).OrderBy("_created", true);
        query.Limit = 20;
        new CloudBucket(CloudCommentData.ChallengeBucket).Query<CloudCommentData>(query, (list, state) =>
        {
            ChallengeManager.Comments = list;
            callback(list);
        });
    }

    public void UploadChallangeComment(string text, int roomId, int rank, int score, Action onSuccess, Action onError)
    {
        var comment = new CloudCommentData
        {
            Bucket = new CloudBucket(CloudCommentData.ChallengeBucket),
            Comment = text,
            RoomId = roomId,
            ChallengeDay = Today,
            Rank = rank,
            Score = score,
            UserId = CurrentUser.Account,
            DisplayName = LocalUser.Current.GetDisplayName(),
            HeadUrl = CloudLoginManager.Instance.GetUserHeadStr(),
        };
        Save(comment, () =>
        {
            ChallengeManager.Comments.Insert(0, comment);
            Call(onSuccess);
        }, onError);
    }

    #endregion

    #region challenge

    /// <summary>Loads the challenge rooms (kept in ChallengeManager.ChallengeRooms).</summary>
    internal void LoadRooms(Action<List<CloudRoom>> onSuccess, Action onError)
    {
        Query<CloudRoom>(CloudRoom.BucketName, null, rooms =>
        {
            ChallengeManager.ChallengeRooms = rooms;
            onSuccess(rooms);
        }, onError);
    }

    void JoinRoom(CloudRoom room, Action onSuccess, Action onError)
    {
        room.EmptyPosition--;
        Save(room, () =>
        {
            CurrentUser.ChallengeRoomId = room.RoomId;
            CurrentUser.Save(onSuccess, onError);
        }, onError);
    }

    /// <summary>Puts the player in the first open room of its area with a free place, or in a new room.</summary>
    public void AutoJoinRoom(Action onSuccess, Action onError)
    {
        int stage = CurrentUser.AvailabeStage;
        int area = stage < 60 ? 0 : stage < 150 ? 1 : 2;
        LoadRooms(rooms =>
        {
            var room = rooms.Where(r => r.State == 1 && r.Area == area && r.EmptyPosition > 0).OrderBy(r => r.RoomId).FirstOrDefault();
            if (room == null)
            {
                room = new CloudRoom { RoomId = rooms.Count == 0 ? 10001 : rooms.Max(r => r.RoomId) + 1, Area = area, State = 1, EmptyPosition = CloudRoom.Places };
                rooms.Add(room);
            }
            JoinRoom(room, onSuccess, onError);
        }, onError);
    }

    /// <summary>Moves the player to another room; today's result there starts anew.</summary>
    public void ChangeChallengeRoom(int roomId, Action onSuccess, Action onError)
    {
        LoadRooms(rooms =>
        {
            var room = rooms.Find(r => r.RoomId == roomId);
            if (room == null || room.EmptyPosition <= 0)
            {
                Call(onError);
                return;
            }
            var old = rooms.Find(r => r.RoomId == CurrentUser.ChallengeRoomId);
            if (old != null)
            {
                old.EmptyPosition++;
                old.Save(null);
            }
            if (CurrentUser.ChallengeDay == Today)
            {
                CurrentUser.ChallengeLevel = -1;
                CurrentUser.ChallengeScore = 0;
            }
            JoinRoom(room, onSuccess, onError);
        }, onError);
    }

    /// <summary>Loads the room's players of today whom the player, with score after level - 1 stages, can pass in stage level.</summary>
    public void GetChallengeLevelScoreRankList(int level, int score, bool clear)
    {
        if (clear)
            CurrLevelChallengeRankList = new List<CloudChallenge>();
        var query = new CloudQuery(CloudClause.And(RoomDay(CurrentUser.ChallengeRoomId, Today),
            CloudClause.GreaterThan("ChallengeScore", (level - 1) * CloudChallenge.LevelScore + score),
            CloudClause.LessThan("ChallengeScore", (level + 1) * CloudChallenge.LevelScore),
            CloudClause.NotEquals("UserId", CurrentUser.Account ?? string.Empty))).OrderBy("ChallengeScore", false);
        Query<CloudChallenge>(CloudChallenge.DayBucket, query, list => CurrLevelChallengeRankList = list, null);
    }

    /// <summary>The player's place in the room today with this result (ChallengeManager.CurrChallengeRank and its change).</summary>
    public void GetMyChallengeRankByScore(int progress, int score, Action callback)
    {
        var query = new CloudQuery(CloudClause.And(RoomDay(CurrentUser.ChallengeRoomId, Today),
            CloudClause.GreaterThan("ChallengeScore", progress * CloudChallenge.LevelScore + score),
            CloudClause.NotEquals("UserId", CurrentUser.Account ?? string.Empty)));
        Query<CloudChallenge>(CloudChallenge.DayBucket, query, list =>
        {
            int rank = list.Count + 1;
            ChallengeManager.CurrChallengeRankChange = ChallengeManager.CurrChallengeRank - rank;
            ChallengeManager.CurrChallengeRank = rank;
            Call(callback);
        }, null);
    }

    /// <summary>Takes the reward of the last challenge day (once).</summary>
    public void GetChallengeReward(Action onSuccess, Action onError)
    {
        if (!LoggedIn || ChallengeManager.HasGetChallengeReward)
        {
            Call(onError);
            return;
        }
        ChallengeManager.HasGetChallengeReward = true;
        Call(onSuccess);
    }

    /// <summary>
    /// Adds the last challenge day's result to the player's record of the week (bucket ChallengeWeek); unless
    /// keepDayResult, that day's result is then spent.
    /// </summary>
    public void UploadMonthChallengeData(bool keepDayResult)
    {
        int level = CurrentUser.ChallengeLevel;
        if (level > -1)
        {
            int week = GlobalVars.ServerTime.Year * 100 + GlobalVars.ServerTime.WeekOfYear();
            int score = level * CloudChallenge.LevelScore + CurrentUser.ChallengeScore;
            var bucket = new CloudBucket(CloudChallenge.WeekBucket);
            var query = new CloudQuery(CloudClause.And(CloudClause.Equals("UserId", CurrentUser.Account), CloudClause.Equals("Week", week)));
            bucket.Query<CloudChallenge>(query, (list, state) =>
            {
                if (!state.ResponseSuccess)
                    return;
                var record = list.Count > 0 ? list[0] : new CloudChallenge { Bucket = bucket, UserId = CurrentUser.Account, Week = week };
                record.ChallengeName = LocalUser.Current.GetDisplayName();
                record.HeadUrl = CloudLoginManager.Instance.GetUserHeadStr();
                record.ChallengeLevel += level;
                record.ChallengeScore += score;
                record.Save(null);
            });
        }
        if (!keepDayResult)
        {
            CurrentUser.ChallengeLevel = -1;
            CurrentUser.ChallengeScore = 0;
            CurrentUser.ChallengeRank = 0;
            CloudLoginManager.Instance.UploadUserData();
        }
    }

    /// <summary>Loads the ranking of a week of this year (ChallengeWeekList), best first.</summary>
    public void GetChallengeWeekRank(int week, Action onSuccess, Action onError)
    {
        var query = new CloudQuery(CloudClause.Equals("Week", GlobalVars.ServerTime.Year * 100 + week)).OrderBy("ChallengeScore", true);
        query.Limit = 100;
        Query<CloudChallenge>(CloudChallenge.WeekBucket, query, list =>
        {
            ChallengeWeekList = list;
            Call(onSuccess);
        }, onError);
    }

    #endregion

    /// <summary>
    /// Opens a reward code (bucket RewardCode; who used it: bucket RewardCodeUsed) and hands on the outcome and the
    /// reward.
    /// </summary>
    public void OpenRewardCode(string code, Action<RewardState, CloudRewardData> onEnd)
    {
        if (!LoggedIn)
        {
            onEnd(RewardState.UnLogin, null);
            return;
        }
        Query<CloudRewardData>(CloudRewardData.BucketName, Where("Code", code), rewards =>
        {
            if (rewards.Count == 0)
            {
                onEnd(RewardState.CodeNotExist, null);
                return;
            }
            var reward = rewards[0];
            var used = new CloudQuery(CloudClause.And(CloudClause.Equals("Code", code), CloudClause.Equals("UserId", CurrentUser.UserId)));
            var usedBucket = new CloudBucket(CloudRewardData.UsedBucketName);
            usedBucket.Query(used, (list, state) =>
            {
                if (!state.ResponseSuccess)
                {
                    onEnd(RewardState.SeverError, reward);
                    return;
                }
                if (list.Count > 0)
                {
                    onEnd(RewardState.CodeHasBeenUsed, reward);
                    return;
                }
                var record = usedBucket.CreateNewObj();
                record["Code"] = code;
                record["UserId"] = CurrentUser.UserId;
                record.Save((obj, saved) => onEnd(saved.ResponseSuccess ? RewardState.GetRewardSuccess : RewardState.SeverError, reward));
            });
        }, () => onEnd(RewardState.SeverError, null));
    }
}
