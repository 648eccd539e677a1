/*
 * Holds the riddle-stage data and per-player progress for reward boxes: it reads two tab- or
 * space-separated tables ("BoxStage" rows into m_datas, "BoxStageRule" rows into m_ruleDatas) and
 * restores the player's riddle arrays from DB. GetLevelState works out each stage's state from the
 * finished-stage count, the sub-level stars, the total stars and a box timer. That timer is a
 * RiddleIsOpening flag plus RiddleOpenCountDown, which stores the start time in seconds; friend
 * help moves this start time earlier. The map screen calls InitCurrentMap, then RefreshStages,
 * then Update each frame, while OnRiddleStageClick and EnterSubLevel set CurStageNum and
 * CurSubLevel for the parameterless methods. Asked and received helper ids are kept per box under
 * the key stageNum*10 + box progress.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using GameAnalyticsSDK.Wrapper;

/// <summary>
/// 猜谜数据
/// </summary>
public class RiddleData
{
    /// <summary>
    /// 第几张地图
    /// </summary>
    public int mapIndex;
    /// <summary>
    /// 猜谜关
    /// </summary>
    public int level;
    /// <summary>
    /// 解锁条件，关卡
    /// </summary>
    public int unlockStage;
    /// <summary>
    /// 解锁条件，总星数
    /// </summary>
    public List<int> unlockStars;

    /// <summary>
    /// Both values come from the fifth and sixth columns of a BoxStage row; GetStageBoxCount
    /// returns endBox as the stage's box count.
    /// </summary>
    public int startBox;
    public int endBox;
    /// <summary>
    /// One GameRewards for each '|'-separated entry in the seventh column; entry progress-1 is the
    /// box handed out by GetBoxRewards(stage, progress).
    /// </summary>
    public List<GameRewards> rewards;
}

/// <summary>
/// 猜谜规则数据
/// </summary>
public class RiddleRuleData
{
    /// <summary>
    /// 名称
    /// </summary>
    public string name;
    /// <summary>
    /// ID
    /// </summary>
    public int id;
    /// <summary>
    /// 掉落规则
    /// </summary>
    public int rewardId;
    /// <summary>
    /// 几小时可以开启
    /// </summary>
    public int openTime;
    /// <summary>
    /// 可以请求帮助几次
    /// </summary>
    public int helpFriendCount;
    /// <summary>
    /// 可以减少多长时间
    /// </summary>
    public int reduceTimePerFriend;
    /// <summary>
    /// 最少需要开启时间
    /// </summary>
    public int minOpenTime;
}

/// <summary>
/// 猜谜管理器
/// </summary>
public class RiddleManager : BaseManager
{
    /// <summary>
    /// Sub-levels per riddle stage; RiddleStars and RiddleScores are flat arrays indexed
    /// (stage-1)*LEVEL_NUM + (subLevel-1), so stage 2, sub-level 3 is index 5.
    /// </summary>
    public const int LEVEL_NUM = 3;
    public const int BOX_NUM = 4;

    /// <summary>
    /// Length of the per-stage arrays OnCreate loads from DB; RiddleStars gets MAX_LEVEL *
    /// LEVEL_NUM = 90 slots.
    /// </summary>
    public static readonly int MAX_LEVEL = 30;
    /// <summary>
    /// 猜谜数据
    /// </summary>
    public static List<RiddleData> m_datas = new List<RiddleData>();

    /// <summary>
    /// Pairs a countdown display with the riddle level it shows; RefreshStages rebuilds the list
    /// and Update writes the remaining seconds into it.
    /// </summary>
    private class MapTimer
    {
        public TimeNumber3D timeNumber;
        public int level;
    }

    /// <summary>
    /// The "RidleStages" child found by InitCurrentMap; RefreshStages passes it with -1 to clear
    /// the previous FTUE marker.
    /// </summary>
    private Transform m_riddleStagesTrans;
    /// <summary>
    /// Keyed by RiddleData.level, not by child order, so RefreshStages can pass the level straight
    /// to MapController.
    /// </summary>
    private Dictionary<int, Transform> m_stages = new Dictionary<int, Transform>();
    private List<MapTimer> m_mapTimers = new List<MapTimer>();

    /// <summary>
    /// States returned by GetLevelState; that method never returns NONE.
    /// </summary>
    public enum LevelState
    {
        NONE,
        NOT_ARRIVED,
        LOCKED,     // 闭锁
        CAN_NOT_OPEN,
        CAN_OPEN,
        OPENING,
        CAN_GET,    // 可领取
        EMPTY
    }

    /// <summary>
    /// GetCurrentBoxType casts RiddleRewardProgress straight to this enum, so progress 0 is Wood
    /// and 3 is Gold, and OpenCurrentBox refuses any progress above Gold.
    /// </summary>
    public enum RiddleBoxType
    {
        Wood,
        Copper,
        Silver,
        Gold
    }

    /// <summary>
    /// Rows are kept in file order and indexed by box progress (0 = first row), not by their id
    /// field.
    /// </summary>
    private List<RiddleRuleData> m_ruleDatas = new List<RiddleRuleData>();
    /// <summary>
    /// Friends this player asked for help, keyed stageNum*10 + box progress; stage 3 at progress 2
    /// gives key 32.
    /// </summary>
    private Dictionary<int, HashSet<string>> m_askedHelpFriends = new Dictionary<int, HashSet<string>>();
    /// <summary>
    /// Friends whose help message was applied by FriendReduceTime, under the same key scheme as the
    /// asked set.
    /// </summary>
    private Dictionary<int, HashSet<string>> m_recievedHelpFriends = new Dictionary<int, HashSet<string>>();

    /// <summary>
    /// FTUE stage shown by the last RefreshStages; it starts at -1, the same value GetFTUEStage
    /// returns when no stage qualifies.
    /// </summary>
    private int m_lastFTUEStage = -1;

    /// <summary>
    /// Only one instance may exist: the first one becomes Singleton and loads its data, and any
    /// later construction throws while Singleton is set.
    /// </summary>
    public RiddleManager()
    {
        if (Singleton == null)
        {
            Singleton = this;
            OnCreate();
        }
        else
        {
            throw new Exception();
        }
    }

    public override void Reload()
    {
        // Singleton must be cleared first, or the constructor throws; the new instance re-reads
        // both tables and every DB array.
        Singleton = null;
        new RiddleManager();
    }

    /// <summary>
    /// 当我们通过一个猜谜的回调
    /// </summary>
    public Action<int> OnPassCurrentLevel { private get; set; }
    /// <summary>
    /// 当前猜谜关卡
    /// </summary>
    public int CurStageNum { get; private set; }
    /// <summary>
    /// 当前关卡
    /// </summary>
    public int CurSubLevel { get; private set; }
    /// <summary>
    /// 单例
    /// </summary>
    public static RiddleManager Singleton { get; private set; }

    /// <summary>
    /// 初始化一些东西
    /// </summary>
    public void OnCreate()
    {
        // The tables must load before GetRiddleTotoalCount, because the per-box arrays below are
        // sized by the number of BoxStage rows.
        ReadConfig();
        ReadRuleConfig();
        int totalCount = GetRiddleTotoalCount();
        // Per-stage arrays use MAX_LEVEL slots and per-box arrays use totalCount slots, with 0 as
        // the default for missing values.
        LocalUser.Current.RiddleRewardProgress = DB.GetIntArray("RiddleRewardProgress", 0, MAX_LEVEL);
        LocalUser.Current.RiddleProgress = DB.GetIntArray("RiddleProgress", 0, MAX_LEVEL);
        LocalUser.Current.RiddleStars = DB.GetIntArray("RiddleStars", 0, MAX_LEVEL * LEVEL_NUM);
        // TotalStar adds main-stage stars to riddle stars; PassCurrentSubLevel recomputes it the
        // same way, and GetLevelState compares it with unlockStars.
        LocalUser.Current.TotalStar = LocalUser.Current.StageStars.Sum() + LocalUser.Current.RiddleStars.Sum();
        LocalUser.Current.RiddleIsOpening = DB.GetIntArray("RiddleIsOpening", 0, totalCount);
        LocalUser.Current.RiddleOpenCountDown = DB.GetIntArray("RiddleOpenCountDown", 0, totalCount);
        LocalUser.Current.RiddleAskFriendCount = DB.GetIntArray("RiddleAskFriendCount", 0, totalCount);

        ReadAskedHelpFriends();
        ReadRecievedHelpFriends();
    }

    /// <summary>
    /// 读取猜谜的配置信息
    /// </summary>
    public static void ReadConfig()
    {
        // m_datas is static and shared, so it is cleared before each read; if it were not, a
        // Reload would append duplicate rows.
        m_datas.Clear();
        String str = ResourceManager.Singleton.LoadTextFile("BoxStage");
        // An empty file leaves m_datas empty, so every count and lookup over the rows sees zero
        // stages.
        if (str != String.Empty)
        {
            using (StringReader stringReader = new StringReader(str))
            {
                string line = stringReader.ReadLine();
                while (line != null)
                {
                    // A line containing "//" anywhere is skipped, not only a line that starts with
                    // it.
                    if (line.Contains("//"))  // 注释行
                    {
                        line = stringReader.ReadLine();
                        continue;
                    }
                    if (String.IsNullOrEmpty(line))
                    {
                        line = stringReader.ReadLine();
                        continue;
                    }
                    // Runs of tabs and spaces collapse into one separator; the columns are MapN,
                    // level, unlockStage, comma-separated star thresholds, startBox, endBox and
                    // '|'-separated rewards, and a row with fewer than seven fields throws on
                    // indexing.
                    string[] result = line.Split(new string[] { "\t", " " }, StringSplitOptions.RemoveEmptyEntries);
                    if (result.Length > 0)
                    {
                        var data = new RiddleData();
                        // "Map2" becomes 2 and then the zero-based mapIndex 1, which
                        // InitCurrentMap compares with its mapIndex argument.
                        data.mapIndex = result[0].Replace("Map", string.Empty).ToInt() - 1;
                        data.level = result[1].ToInt();
                        data.unlockStage = result[2].ToInt();
                        var stars = new List<int>();
                        // "10,25" gives thresholds [10, 25], one for each box step; GetLevelState
                        // picks the threshold by RiddleRewardProgress.
                        string[] starStrs = result[3].Split(',');
                        foreach (var star in starStrs)
                        {
                            stars.Add(star.ToInt());
                        }
                        data.unlockStars = stars;
                        data.startBox = result[4].ToInt();
                        data.endBox = result[5].ToInt();

                        List<GameRewards> rewards = new List<GameRewards>();
                        string[] rewardStrs = result[6].Split('|');
                        foreach (var s in rewardStrs)
                        {
                            rewards.Add(CapsConfig.TranslateStrToRewards(s));
                        }
                        data.rewards = rewards;
                        m_datas.Add(data);
                    }

                    line = stringReader.ReadLine();
                }
            }
        }
    }

    /// <summary>
    /// This list is not cleared before reading, and only OnCreate calls this method, on a freshly
    /// built instance.
    /// </summary>
    private void ReadRuleConfig()
    {
        String str = ResourceManager.Singleton.LoadTextFile("BoxStageRule");
        if (str != String.Empty)
        {
            using (StringReader stringReader = new StringReader(str))
            {
                string line = stringReader.ReadLine();
                while (line != null)
                {
                    if (line.Contains("//"))  // 注释行
                    {
                        line = stringReader.ReadLine();
                        continue;
                    }
                    if (String.IsNullOrEmpty(line))
                    {
                        line = stringReader.ReadLine();
                        continue;
                    }
                    // Columns are name, id, rewardId, openTime, helpFriendCount,
                    // reduceTimePerFriend and minOpenTime; the row's position matches the box
                    // progress it governs.
                    string[] result = line.Split(new string[] { "\t", " " }, StringSplitOptions.RemoveEmptyEntries);
                    if (result.Length > 0)
                    {
                        RiddleRuleData data = new RiddleRuleData();
                        data.name = result[0];
                        data.id = result[1].ToInt();
                        data.rewardId = result[2].ToInt();
                        data.openTime = result[3].ToInt();
                        data.helpFriendCount = result[4].ToInt();
                        data.reduceTimePerFriend = result[5].ToInt();
                        data.minOpenTime = result[6].ToInt();
                        m_ruleDatas.Add(data);
                    }

                    line = stringReader.ReadLine();
                }
            }
        }
    }

    /// <summary>
    /// 只在地图界面用
    /// </summary>
    public void Update()
    {
        // Each frame recomputes the remaining time from server time rather than counting down
        // locally, so the displays stay right after help or back-dating.
        for (int i = 0; i < m_mapTimers.Count; i++)
        {
            int leftTime = GetCountDownLeftTime(m_mapTimers[i].level);
            m_mapTimers[i].timeNumber.SetSecond(leftTime);
        }
    }

    /// <summary>
    /// Returns the unlockStage of the first row whose level matches; when no row matches it returns
    /// 10000, which GetLevelState compares with FinishedStageCount.
    /// </summary>
    public int GetOpenStage(int riddleLevel)
    {
        for (int i = 0; i < m_datas.Count; i++)
        {
            if (m_datas[i].level == riddleLevel)
            {
                return m_datas[i].unlockStage;
            }
        }
        return 10000;
    }

    /// <summary>
    /// 是否是测试模式
    /// </summary>
    /// <returns></returns>
    public bool IsTestMode()
    {
        return false;
    }

    /// <summary>
    /// 猜谜关卡的总数量
    /// </summary>
    /// <returns></returns>
    public int GetRiddleTotoalCount()
    {
        return m_datas.Count;
    }

    /// <summary>
    /// 获得当前猜谜子关卡的星数
    /// </summary>
    /// <param name="stageNum"></param>
    public void GetSubLevelStar(int stageNum, out int star1, out int star2, out int star3)
    {
        // stageNum is 1-based, so stage 2 reads RiddleStars[3], [4] and [5].
        star1 = LocalUser.Current.RiddleStars[(stageNum - 1) * LEVEL_NUM + 0];
        star2 = LocalUser.Current.RiddleStars[(stageNum - 1) * LEVEL_NUM + 1];
        star3 = LocalUser.Current.RiddleStars[(stageNum - 1) * LEVEL_NUM + 2];
    }

    /// <summary>
    /// Checks run in this order: stage reached, all three sub-levels starred, boxes left, star
    /// threshold met, then the timer. For example, with unlockStars [10,25], progress 1 and
    /// TotalStar 30, the threshold is 25 and is met; an opening box with 0 seconds left then
    /// returns CAN_GET.
    /// </summary>
    public LevelState GetLevelState(int riddleLevel)
    {
        if (LocalUser.Current.FinishedStageCount < GetOpenStage(riddleLevel))
        {
            return LevelState.NOT_ARRIVED;
        }
        int stars = LocalUser.Current.TotalStar;
        int star1, star2, star3;
        GetSubLevelStar(riddleLevel, out star1, out star2, out star3);
        if (star1 == 0 || star2 == 0 || star3 == 0)
        {
            return LevelState.LOCKED;  //当前猜谜界面被锁
        }
        int currentProgress = LocalUser.Current.RiddleRewardProgress[riddleLevel - 1];
        // Indexes m_datas by riddleLevel-1, which assumes BoxStage rows are listed in level order
        // starting at 1.
        RiddleData currentData = m_datas[riddleLevel - 1];

        // After the last threshold has been rewarded the stage has no box left; GetTotalStar
        // clamps in the same situation.
        if (currentProgress >= currentData.unlockStars.Count)
        {
            return LevelState.EMPTY;
        }

        if (stars >= currentData.unlockStars[currentProgress])
        {
            if (LocalUser.Current.RiddleIsOpening[riddleLevel - 1] == 1)
            {
                int leftTime = GetCountDownLeftTime(riddleLevel);
                if (leftTime > 0)
                {
                    return LevelState.OPENING;
                }
                else
                {
                    return LevelState.CAN_GET;
                }
            }
            else
            {
                return LevelState.CAN_OPEN;
            }
        }
        return LevelState.CAN_NOT_OPEN;
    }

    /// <summary>
    /// Each child named "RiddleN" is matched to the Nth row of this map, counting from 1. If map 1
    /// has rows for levels 4, 5 and 6, then "Riddle2" is stored under level 5. Convert.ToInt32
    /// throws when the suffix is not a number.
    /// </summary>
    public void InitCurrentMap(Transform transform, int mapIndex)
    {
        m_mapTimers.Clear();
        m_stages.Clear();
        m_riddleStagesTrans = transform.FindComponent<Transform>("RidleStages");
        if (m_riddleStagesTrans != null)
        {
            for (int i = 0; i < m_riddleStagesTrans.childCount; i++)
            {
                Transform childTransform = m_riddleStagesTrans.GetChild(i);
                if (childTransform.name.StartsWith("Riddle"))
                {
                    // 当前的地图 
                    string numStr = childTransform.name.Substring("Riddle".Length);
                    int num = Convert.ToInt32(numStr);
                    var datas = m_datas.Where(p => p.mapIndex == mapIndex).ToList();
                    m_stages[datas[num - 1].level] = childTransform;
                }
            }
        }
    }

    /// <summary>
    /// Only NOT_ARRIVED is blocked; every other state, including LOCKED, selects the stage and
    /// opens UIRiddle.
    /// </summary>
    public bool OnRiddleStageClick(int riddleLevel)
    {
        if (GetLevelState(riddleLevel) == LevelState.NOT_ARRIVED)
        {
            InGameNoticeManager.Instance.AddNotice(String.Format(Localization.Get("RiddleStageNotOpen"), GetOpenStage(riddleLevel)), 1.5f);
            return false;
        }
        else
        {
            CurStageNum = riddleLevel;
            UIWindowManager.Singleton.GetUIWindow<UIRiddle>().ShowWindow();
            return true;
        }
    }

    /// <summary>
    /// 刷新一下猜谜关卡
    /// </summary>
    public void RefreshStages()
    {
        // Friend-help messages are applied before the stages are drawn, so the timers shown
        // already include the time those messages cut.
        List<CloudMessageData> reduceTimeDatas;
        if (CloudLoginManager.Instance != null && CloudLoginManager.Instance.CurrentUser != null &&
            CloudLoginManager.Instance.CurrentUser.Messages != null)
        {
            reduceTimeDatas = CloudLoginManager.Instance.CurrentUser.Messages
                .Where(p => p.MsgType == KiiMsgType.SendReduceRiddleTime).ToList();
        }
        else
        {
            reduceTimeDatas = new List<CloudMessageData>();
        }

        while (reduceTimeDatas.Count > 0)
        {
            // Only the first field of MsgData, the stage number, is used; a message without
            // exactly two fields is still marked read and dropped.
            string[] datas = reduceTimeDatas[0].MsgData.Split(new char[] { ',' });
            if (datas.Length == 2)
            {
                int stageNum = datas[0].ToInt();
                FriendReduceTime(stageNum, reduceTimeDatas[0].FromUserId);
            }
            // Each message is marked read and removed from the working list, so one call processes
            // it only once.
            reduceTimeDatas[0].Read();
            reduceTimeDatas.RemoveAt(0);
        }

        // Old timers are dropped here; the loop below registers one for each stage that currently
        // shows a countdown.
        m_mapTimers.Clear();

        // When the FTUE stage changes, the old marker is cleared through the container with -1
        // before the loop draws the new one.
        int ftueStage = GetFTUEStage();
        if (ftueStage != m_lastFTUEStage)
        {
            m_lastFTUEStage = ftueStage;
            if (MapController.Instance != null)
            {
                // remove last FTUE Stage
                MapController.Instance.RefreshRiddleFTUE(m_riddleStagesTrans, -1);
            }
        }

        if (MapController.Instance != null)
        {
            foreach (var stage in m_stages)
            {
                if (stage.Key == ftueStage)
                {
                    // new FTUE Stage
                    MapController.Instance.RefreshRiddleFTUE(stage.Value, stage.Key);
                }
                // A non-null result means the stage shows a countdown, so it is registered for
                // Update to tick.
                var timeNumber = MapController.Instance.RefreshRiddleStage(stage.Value, stage.Key);
                if (timeNumber != null)
                {
                    var mapTimer = new MapTimer();
                    mapTimer.timeNumber = timeNumber;
                    mapTimer.level = stage.Key;
                    m_mapTimers.Add(mapTimer);
                }
            }
        }
    }

    /// <summary>
    /// 获得总星的数量
    /// </summary>
    /// <returns></returns>
    public int GetTotalStar()
    {
        return GetTotalStar(CurStageNum);
    }

    /// <summary>
    /// 获得总星的数量
    /// </summary>
    /// <returns></returns>
    public int GetTotalStar(int riddleLevel)
    {
        // Progress past the last box is clamped to the final threshold; with [10,25] and progress
        // 2, the result is 25.
        int currentProgress = LocalUser.Current.RiddleRewardProgress[riddleLevel - 1];
        List<int> unlockStars = m_datas[riddleLevel - 1].unlockStars;
        if (currentProgress >= unlockStars.Count)
        {
            currentProgress = unlockStars.Count - 1;
        }
        return unlockStars[currentProgress];
    }

    /// <summary>
    /// 等级有几个箱子
    /// </summary>
    /// <param name="stage"></param>
    /// <returns></returns>
    public int GetStageBoxCount(int stage)
    {
        return m_datas[stage - 1].endBox;
    }

    /// <summary>
    /// 获得当前的箱子类型
    /// </summary>
    /// <returns></returns>
    public RiddleBoxType GetCurrentBoxType()
    {
        // Relies on the box progress lining up with the enum values, from 0 for Wood to 3 for
        // Gold.
        return (RiddleBoxType)LocalUser.Current.RiddleRewardProgress[CurStageNum - 1];
    }

    /// <summary>
    /// 点击进入关卡
    /// </summary>
    /// <param name="subLevel"></param>
    public void EnterSubLevel(int subLevel)
    {
        CurSubLevel = subLevel;
    }

    /// <summary>
    /// 获得当前的关卡
    /// </summary>
    /// <returns></returns>
    public int GetCurrentRiddleId()
    {
        // CurSubLevel is 1-based and is not reduced by 1 here, so stage 2, sub-level 1 gives id 4;
        // the array indexes elsewhere use (sub-1).
        return (CurStageNum - 1) * LEVEL_NUM + CurSubLevel;
    }

    /// <summary>
    /// 如果过关需要调用这个函数
    /// </summary>
    /// <param name="star"></param>
    /// <param name="score"></param>
    public void PassCurrentSubLevel(int star, int score)
    {
        // Only the first pass of a higher sub-level fires OnPassCurrentLevel and advances
        // RiddleProgress; replays skip both.
        if (LocalUser.Current.RiddleProgress[CurStageNum - 1] < CurSubLevel)
        {
            if (OnPassCurrentLevel != null)
            {
                OnPassCurrentLevel(CurSubLevel);
            }

            LocalUser.Current.RiddleProgress[CurStageNum - 1] = CurSubLevel;
        }

        /// 设置分数和星星
        int riddleId = (CurStageNum - 1) * LEVEL_NUM + (CurSubLevel - 1);
        // The old score is kept before the Max update below, so the cloud level upload happens
        // only when this pass beats it.
        int oldScore = LocalUser.Current.RiddleScores[riddleId];
        // Stars and scores keep the best result ever reached, so a worse replay never lowers them.
        LocalUser.Current.RiddleStars[riddleId] = Math.Max(star, LocalUser.Current.RiddleStars[riddleId]);
        LocalUser.Current.RiddleScores[riddleId] = Math.Max(score, LocalUser.Current.RiddleScores[riddleId]);
        LocalUser.Current.TotalStar = LocalUser.Current.StageStars.Sum() + LocalUser.Current.RiddleStars.Sum();

        ArchivementManager.Instance.RefreshArchivement();

        DB.SetIntArray("RiddleScores", LocalUser.Current.RiddleScores);
        DB.SetIntArray("RiddleStars", LocalUser.Current.RiddleStars);
        DB.SetIntArray("RiddleProgress", LocalUser.Current.RiddleProgress);

        // The user-data upload runs before the try; any exception from the level upload is
        // swallowed, so RefreshStages below still runs.
        CloudLoginManager.Instance.UploadUserData();
        try
        {
            if (oldScore < LocalUser.Current.RiddleScores[riddleId])
            {
                CloudStore.Instance.UploadLevelData(GetCurrentRiddleId(), LocalUser.Current.RiddleScores[riddleId], LocalUser.Current.RiddleStars[riddleId], "Riddle");
            }
        }
        catch (Exception)
        {
        }
        RefreshStages();
    }

    /// <summary>
    /// 启动当前箱子的解锁
    /// </summary>
    public bool OpenCurrentBox()
    {
        // Only CAN_OPEN starts a timer; LOCKED gets its own hint, and every other state gets the
        // generic hint.
        LevelState curState = GetLevelState(CurStageNum);
        if (curState == LevelState.LOCKED)
        {
            InGameNoticeManager.Instance.AddNotice(Localization.Get("UIRiddleRetryNeedPassStage"), 1.5f);
            return false;
        }
        else if (curState != LevelState.CAN_OPEN)
        {
            InGameNoticeManager.Instance.AddNotice(Localization.Get("UIRiddleRetryCanNotGetHint"), 1.5f);
            return false;
        }

        int currentProgress = LocalUser.Current.RiddleRewardProgress[CurStageNum - 1];
        // Progress above 3 (Gold) has no box type, so no timer starts.
        if (currentProgress > (int)RiddleBoxType.Gold)
        {
            return false;
        }

        // 开始倒记时
        LocalUser.Current.RiddleIsOpening[CurStageNum - 1] = 1;
        // The start time is stored, not an end time; GetCountDownLeftTime subtracts the elapsed
        // time from the configured duration.
        LocalUser.Current.RiddleOpenCountDown[CurStageNum - 1] = CurrentTime();

        DB.SetIntArray("RiddleIsOpening", LocalUser.Current.RiddleIsOpening);
        DB.SetIntArray("RiddleOpenCountDown", LocalUser.Current.RiddleOpenCountDown);

        return true;
    }

    /// <summary>
    /// 直接打开箱子
    /// </summary>
    /// <returns></returns>
    public void ImmediateGetReward()
    {
        // Moves the start time back by the full duration, so the remaining time becomes 0 and
        // GetLevelState reports CAN_GET. Only the in-memory array is changed here.
        int currentTime = CurrentTime();
        int countDown = GetTotalCountDown(CurStageNum);
        LocalUser.Current.RiddleOpenCountDown[CurStageNum - 1] = currentTime - countDown;
    }

    /// <summary>
    /// 领取奖励
    /// </summary>
    public void GetReward()
    {
        // Rewards are given only when the box timer has run out, which the state check above
        // confirms.
        LevelState curState = GetLevelState(CurStageNum);
        if (curState == LevelState.CAN_GET)
        {
            _GetReward();
        }
    }

    private void _GetReward()
    {
        // GetBoxRewards counts from 1, so progress 0 gives the first reward entry of the stage.
        List<GameRewards.RewardValue> currentRewards = GetBoxRewards(LocalUser.Current.RiddleRewardProgress[CurStageNum - 1] + 1);

        for (int i = 0; i < currentRewards.Count; i++)
        {
            switch (currentRewards[i].Type)
            {
                case GameRewardType.Gold:
                    // The source tag is set before AddCoins so the coin grant is recorded as a
                    // riddle reward; items do the same with ItemEvent.
                    PaymentManager.CoinsEvent = "RiddleReward";
                    PaymentManager.GetInstance().AddCoins(currentRewards[i].Value, true);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", currentRewards[i].Value, "Riddle", "Rewards" + CurStageNum);
                    }
                    //统计
                    TDGAVirtualCurrency.OnReward(currentRewards[i].Value, "Riddle");

                    break;
                case GameRewardType.Item:
                    GameUserItemManager.ItemEvent = "RiddleReward";
                    GameUserItemManager.Instance.AddItem(currentRewards[i].ItemId, currentRewards[i].Value, currentRewards[i].TimeLimit);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, currentRewards[i].ItemId.ToString().Replace("_", string.Empty), currentRewards[i].Value, "Riddle", "Rewards" + CurStageNum);
                    }
                    break;
                case GameRewardType.PetPoint:
                    PetManager.Singleton.AddPetPoint(currentRewards[i].Value);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", currentRewards[i].Value, "Riddle", "Rewards" + CurStageNum);
                    }
                    break;
            }
        }

        // The timer is reset before progress moves on. Because the timer length, the thresholds
        // and the help-set keys all depend on progress, the next box starts with its own duration
        // and empty helper sets.
        LocalUser.Current.RiddleIsOpening[CurStageNum - 1] = 0;
        LocalUser.Current.RiddleOpenCountDown[CurStageNum - 1] = 0;

        LocalUser.Current.RiddleRewardProgress[CurStageNum - 1]++;

        DB.SetIntArray("RiddleIsOpening", LocalUser.Current.RiddleIsOpening);
        DB.SetIntArray("RiddleOpenCountDown", LocalUser.Current.RiddleOpenCountDown);
        DB.SetIntArray("RiddleRewardProgress", LocalUser.Current.RiddleRewardProgress);

        CloudLoginManager.Instance.UploadUserData();
    }

    /// <summary>
    /// Applies one friend's help to a stage: it stops when the help limit is reached, then takes
    /// reduceTimePerFriend hours from the rule row of the current box.
    /// </summary>
    private void FriendReduceTime(int stageNum, string userId)
    {
        if (!CanAskFriendReduceTime(stageNum))
        {
            return;
        }
        int boxProgress = LocalUser.Current.RiddleRewardProgress[stageNum - 1];
        if (boxProgress < 0 || boxProgress >= m_ruleDatas.Count)
        {
            return;
        }
        // The statistics index is (stage-1)*4 + box progress; stage 2 at progress 1 gives index 5.
        int index = (stageNum - 1) * 4;
        index += LocalUser.Current.RiddleRewardProgress[stageNum - 1];
        LocalUser.Current.GameStatistics.UnLockBoxHelpCount[index]++;

        // Hours become seconds, and subtracting them moves the start time earlier; a
        // reduceTimePerFriend of 2 cuts 7200 seconds from the time left.
        int minusSecondTime = m_ruleDatas[boxProgress].reduceTimePerFriend * 3600;
        LocalUser.Current.RiddleOpenCountDown[stageNum - 1] -= minusSecondTime;
        // 增加一次被帮助的计数器
        LocalUser.Current.RiddleAskFriendCount[stageNum - 1]++;

        DB.SetIntArray("RiddleOpenCountDown", LocalUser.Current.RiddleOpenCountDown);
        DB.SetIntArray("RiddleAskFriendCount", LocalUser.Current.RiddleAskFriendCount);

        // The helper is stored under the current box key, so GetHelpedFriends lists them only
        // while this box is in progress.
        AddRecievedHelpFriends(stageNum, userId);
        SaveRecievedHelpFriendData();
    }

    /// <summary>
    /// 减少时间
    /// </summary>
    /// <param name="recudeHour"></param>
    public void ReduceTime(int recudeHour)
    {
        // Works like FriendReduceTime but for the current stage with a hour count given by the
        // caller; it skips the limit check and records no friend, though it still raises the help
        // count.
        int stageNum = RiddleManager.Singleton.CurStageNum;
        int index = (stageNum - 1) * 4;
        index += LocalUser.Current.RiddleRewardProgress[stageNum - 1];
        LocalUser.Current.GameStatistics.UnLockBoxHelpCount[index]++;

        int minusSecondTime = recudeHour * 3600;
        LocalUser.Current.RiddleOpenCountDown[stageNum - 1] -= minusSecondTime;
        // 增加一次被帮助的计数器
        LocalUser.Current.RiddleAskFriendCount[stageNum - 1]++;

        DB.SetIntArray("RiddleOpenCountDown", LocalUser.Current.RiddleOpenCountDown);
        DB.SetIntArray("RiddleAskFriendCount", LocalUser.Current.RiddleAskFriendCount);
    }

    /// <summary>
    /// 判断当前猜谜还可不可以被帮助
    /// </summary>
    /// <returns></returns>
    public bool CanAskFriendReduceTime(int stageNum)
    {
        // Stage and progress bounds are checked first so the array and rule lookups below cannot
        // go out of range; the limit comes from the rule row of the current box.
        if (stageNum < 1 || stageNum > LocalUser.Current.RiddleRewardProgress.Length)
        {
            return false;
        }
        int boxProgress = LocalUser.Current.RiddleRewardProgress[stageNum - 1];
        if (boxProgress < 0 || boxProgress >= m_ruleDatas.Count)
        {
            return false;
        }
        // 如果当前的请求帮助次数，已经大于助力次数
        if (LocalUser.Current.RiddleAskFriendCount[stageNum - 1] >= m_ruleDatas[boxProgress].helpFriendCount)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 获得当前开启的剩余时间
    /// </summary>
    /// <returns></returns>
    public int GetCountDownLeftTime()
    {
        return GetCountDownLeftTime(CurStageNum);
    }

    /// <summary>
    /// 获得当前开启的剩余时间
    /// </summary>
    /// <returns></returns>
    public int GetCountDownLeftTime(int riddleLevel)
    {
        // An out-of-range level gives 0, which GetLevelState reads as a finished timer.
        if (riddleLevel < 1 || riddleLevel > LocalUser.Current.RiddleOpenCountDown.Length)
        {
            return 0;
        }
        // 当前猜谜盒子所要的时间
        int currentTime = CurrentTime();
        int totalTime = GetTotalCountDown(riddleLevel);

        // 好友帮助减少的时间已经直接把开始时间提前
        int leftTime = totalTime - (currentTime - LocalUser.Current.RiddleOpenCountDown[riddleLevel - 1]);
        if (leftTime < 0)
        {
            leftTime = 0;
        }
        return leftTime;
    }

    /// <summary>
    /// 只有到超时之后，才能接收奖励
    /// </summary>
    public int GetCurStageTotalCountDown()
    {
        return GetTotalCountDown(CurStageNum);
    }

    /// <param name="stageNum"></param>
    /// <returns></returns>
    public int GetTotalCountDown(int stageNum)
    {
        if (stageNum < 1 || stageNum > LocalUser.Current.RiddleRewardProgress.Length)
        {
            return 0;
        }
        int currentProgress = LocalUser.Current.RiddleRewardProgress[stageNum - 1];
        // The hours come from CapsConfig.RiddleBoxOpenTime indexed by box progress; progress
        // outside that table gives a duration of 0.
        if (currentProgress < 0 || currentProgress >= CapsConfig.RiddleBoxOpenTime.Length)
        {
            return 0;
        }
        int totalTime = CapsConfig.RiddleBoxOpenTime[currentProgress] * 3600;
        return totalTime;
    }

    /// <summary>
    /// 获得立刻完成需要的金币
    /// </summary>
    /// <returns></returns>
    public int GetImmediateOpenGold()
    {

        int leftTime = GetCountDownLeftTime(CurStageNum);

        // The remaining time is rounded up to whole hours, so 3601 s counts as 2 hours.
        int wei = leftTime / 3600;
        if (leftTime % 3600 != 0)
        {
            wei++;
        }
        // Tiered price, continuous at the tier edges: 2 h costs 8; 30 h costs 96 + 6*2 = 108; 100
        // h costs 240 + 4 = 244. The edges give 96 at 24 h and 240 at 96 h.
        if (wei <= 24)
        {
            return wei * 4;
        }
        else if (wei <= 96)
        {
            return 96 + (wei - 24) * 2;
        }
        else
        {
            return 240 + (wei - 96);
        }
    }

    private int CurrentTime()
    {
        // Seconds from 1970-1-1 to GlobalVars.ServerTime, cut to int; every stored start time uses
        // this same clock, so the two compare directly.
        DateTime currentDateTime = DateTime.Parse("1970-1-1");
        int secondTime = (int)(GlobalVars.ServerTime - currentDateTime).TotalSeconds;
        return secondTime;
    }

    /// <summary>
    /// 获得当前等级的奖励
    /// </summary>
    /// <returns></returns>
    public List<GameRewards.RewardValue> GetStageRewards()
    {
        return GetStageRewards(CurStageNum);
    }

    /// <summary>
    /// Joins the items of every box of the stage into one list; an out-of-range stage gives an
    /// empty list.
    /// </summary>
    public List<GameRewards.RewardValue> GetStageRewards(int stageNum)
    {
        if (stageNum < 1 || stageNum > m_datas.Count)
        {
            return new List<GameRewards.RewardValue>();
        }
        var rewards = m_datas[stageNum - 1].rewards;
        List<GameRewards.RewardValue> allRewardValue = new List<GameRewards.RewardValue>();
        for (int i = 0; i < rewards.Count; i++)
        {
            allRewardValue.AddRange(rewards[i].Items);
        }
        return allRewardValue;
    }

    /// <summary>
    /// 获得当前应该获得的奖励
    /// </summary>
    /// <returns></returns>
    public List<GameRewards.RewardValue> GetNextBoxRewards()
    {
        // RiddleRewardProgress counts boxes already claimed, so +1 names the box being worked on
        // in GetBoxRewards' 1-based numbering.
        return GetBoxRewards(CurStageNum, GetCurrentRewardProgress() + 1);
    }

    /// <summary>
    /// 获取当前等级的宝箱奖励进度
    /// </summary>
    /// <returns></returns>
    public List<GameRewards.RewardValue> GetBoxRewards(int progress)
    {
        return GetBoxRewards(CurStageNum, progress);
    }

    public List<GameRewards.RewardValue> GetBoxRewards(int stageNum, int progress)
    {
        // A stage or progress out of range gives an empty list rather than throwing.
        if (stageNum < 1 || stageNum > m_datas.Count || progress < 1 || progress > m_datas[stageNum - 1].rewards.Count)
        {
            return new List<GameRewards.RewardValue>();
        }
        return m_datas[stageNum - 1].rewards[progress - 1].Items;
    }

    /// <summary>
    /// 当前阶段猜谜的奖励个数
    /// </summary>
    /// <returns></returns>
    public int GetCurStageRewardCount()
    {
        return m_datas[CurStageNum - 1].rewards.Count;
    }

    /// <summary>
    /// 获得当前的宝箱的进度
    /// </summary>
    /// <returns></returns>
    public int GetCurrentRewardProgress()
    {
        return LocalUser.Current.RiddleRewardProgress[CurStageNum - 1];
    }

    /// <summary>
    /// 获得当前星星数量
    /// </summary>
    /// <returns></returns>
    public int GetCurStageStar(int subLevel)
    {
        return GetStar(CurStageNum, subLevel);
    }

    public int GetStar(int stageNum, int subLevel)
    {
        // Uses the same flat layout as GetSubLevelStar; subLevel counts from 1.
        return LocalUser.Current.RiddleStars[(stageNum - 1) * LEVEL_NUM + (subLevel - 1)];
    }

    /// <summary>
    /// 获得需要助力的好友数量
    /// </summary>
    public int GetHelpFriendCount()
    {
        // Doubles once per claimed box, so the result is 2^progress: 1 at progress 0, 8 at
        // progress 3.
        int exponent = 1;
        for (int i = 0; i < LocalUser.Current.RiddleRewardProgress[CurStageNum - 1]; i++)
        {
            exponent *= 2;
        }
        return exponent;
    }

    /// <summary>
    /// 获得当前箱子的规则数据
    /// </summary>
    /// <returns></returns>
    public RiddleRuleData GetCurrentRuleData()
    {
        // The rule row is picked by position, so the current box progress must be below the number
        // of BoxStageRule rows.
        return m_ruleDatas[GetCurrentRewardProgress()];
    }

    public void StatisticsGameBegin()
    {
        int riddleId = GetCurrentRiddleId();

        // GetCurrentRiddleId counts from 1, so riddleId-1 is the RiddleStars index; the design
        // event fires only while that sub-level has no star.
        if (LocalUser.Current.RiddleStars[riddleId - 1] == 0)
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("Riddle" + riddleId + "Stage" + CurStageNum);
            }
        }

        if (GameEnviroment.Instance.EnableGA)
        {
            // D3 pads the id to three digits, so id 7 becomes "Riddle007"; the completed and
            // failed events below use the unpadded id.
            GA_Wrapper.AddProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, string.Format("Riddle{0:D3}", Singleton.GetCurrentRiddleId()), string.Empty, string.Empty);
        }

        TDGAMission.OnBegin(string.Format("CookyRiddle{0:D3}Stage{1}", riddleId, CurStageNum));
    }

    public void StatisticsGameCompleted()
    {
        TDGAMission.OnCompleted(string.Format("CookyRiddle{0:D3}Stage{1}", GetCurrentRiddleId(), CurStageNum));

        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Riddle" + Singleton.GetCurrentRiddleId(), string.Empty, string.Empty);
        }
    }

    public void StatisticsGameFailed(TGameFailReason failReason)
    {
        TDGAMission.OnFailed(string.Format("CookyRiddle{0:D3}Stage{1}", GetCurrentRiddleId(), CurStageNum), failReason.ToString());

        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Fail, "Riddle" + Singleton.GetCurrentRiddleId(), string.Empty, string.Empty);
        }
    }

    /// <summary>
    /// Turns the helper ids stored for the current box into friend records; ids missing from the
    /// friend list are dropped.
    /// </summary>
    public List<CloudFriendData> GetHelpedFriends()
    {
        var helpedFriendIds = GetRecievedHelpFriends(CurStageNum);
        var helpedFriends = new List<CloudFriendData>();
        if (CloudLoginManager.Instance.CurrentUser.Friends == null)
        {
            return helpedFriends;
        }
        foreach (var id in helpedFriendIds)
        {
            var friend = CloudLoginManager.Instance.CurrentUser.Friends.Find(p => p.FriendUserId == id);
            if (friend != null)
            {
                helpedFriends.Add(friend);
            }
        }
        return helpedFriends;
    }

    /// <summary>
    /// Lists friends not yet asked for the current box; an unknown box key gives an empty set, so
    /// every friend is offered.
    /// </summary>
    public List<CloudFriendData> GetCanHelpFriends()
    {
        var helpedFriendIds = GetAskedHelpFriends(CurStageNum);
        var canHelpFriends = new List<CloudFriendData>();
        if (CloudLoginManager.Instance.CurrentUser.Friends == null)
        {
            return canHelpFriends;
        }
        foreach (var friend in CloudLoginManager.Instance.CurrentUser.Friends)
        {
            if (!helpedFriendIds.Contains(friend.FriendUserId))
            {
                canHelpFriends.Add(friend);
            }
        }
        return canHelpFriends;
    }

    private void ReadRecievedHelpFriends()
    {
        string jsonStr = DB.GetString("RiddleRecievedHelpFriends");
        // The stored text is "key|userId," repeated; the empty piece after the last comma fails
        // the two-field check and is skipped.
        string[] strArray = jsonStr.Split(new char[] { ',' });
        for (int i = 0; i < strArray.Length; i++)
        {
            string[] infos = strArray[i].Split(new char[] { '|' });
            if (infos.Length == 2)
            {
                int riddleBoxNum = infos[0].ToInt();
                _AddRecievedHelpFriends(riddleBoxNum, infos[1]);
            }
        }
    }

    private void ReadAskedHelpFriends()
    {
        string jsonStr = DB.GetString("RiddleAskedHelpFriends");
        string[] strArray = jsonStr.Split(new char[] { ',' });
        for (int i = 0; i < strArray.Length; i++)
        {
            string[] infos = strArray[i].Split(new char[] { '|' });
            if (infos.Length == 2)
            {
                int riddleBoxNum = infos[0].ToInt();
                _AddAskedHelpFriends(riddleBoxNum, infos[1]);
            }
        }
    }

    public void AddAskedHelpFriends(string userId)
    {
        AddAskedHelpFriends(CurStageNum, userId);
    }

    private void AddAskedHelpFriends(int stageNum, string userId)
    {
        // The key is built from CurStageNum and its box progress, so the stageNum argument does
        // not change which box is used.
        int riddleBoxNum = CurStageNum * 10;
        riddleBoxNum += LocalUser.Current.RiddleRewardProgress[CurStageNum - 1];
        _AddAskedHelpFriends(riddleBoxNum, userId);
    }

    /// <summary>
    /// The HashSet ignores repeated ids, so asking the same friend twice for one box records them
    /// once.
    /// </summary>
    private void _AddAskedHelpFriends(int riddleBoxNum, string userId)
    {
        if (!m_askedHelpFriends.ContainsKey(riddleBoxNum))
        {
            m_askedHelpFriends[riddleBoxNum] = new HashSet<string>();
        }
        m_askedHelpFriends[riddleBoxNum].Add(userId);
    }

    private void AddRecievedHelpFriends(int stageNum, string userId)
    {
        int riddleBoxNum = stageNum * 10;
        riddleBoxNum += LocalUser.Current.RiddleRewardProgress[stageNum - 1];
        _AddRecievedHelpFriends(riddleBoxNum, userId);
    }

    private void _AddRecievedHelpFriends(int riddleBoxNum, string userId)
    {
        if (!m_recievedHelpFriends.ContainsKey(riddleBoxNum))
        {
            m_recievedHelpFriends[riddleBoxNum] = new HashSet<string>();
        }
        m_recievedHelpFriends[riddleBoxNum].Add(userId);
    }

    /// <summary>
    /// The whole map is written out again on each save, replacing the stored string.
    /// </summary>
    public void SaveRecievedHelpFriendData()
    {
        string jsonStr = HelpedMapToString(m_recievedHelpFriends);
        DB.SetString("RiddleRecievedHelpFriends", jsonStr);
    }

    public void SaveAskedHelpFriendsData()
    {
        string jsonStr = HelpedMapToString(m_askedHelpFriends);
        // The string is also copied to LocalUser.Current.RiddleAskedHelpFriends before it is saved
        // under the same name in DB.
        LocalUser.Current.RiddleAskedHelpFriends = jsonStr;
        DB.SetString("RiddleAskedHelpFriends", LocalUser.Current.RiddleAskedHelpFriends);
    }

    /// <summary>
    /// Writes one "key|userId," entry per id, so key 32 with ids a and b gives "32|a,32|b,", the
    /// format the read methods parse.
    /// </summary>
    public string HelpedMapToString(Dictionary<int, HashSet<string>> map)
    {
        StringBuilder infosBuilder = new StringBuilder();
        foreach (var pair in map)
        {
            int riddleBoxNum = pair.Key;
            foreach (var userId in pair.Value)
            {
                infosBuilder.Append(riddleBoxNum);
                infosBuilder.Append("|");
                infosBuilder.Append(userId);
                infosBuilder.Append(",");
            }
        }
        return infosBuilder.ToString();
    }

    /// <summary>
    /// Returns the stored set itself when the key exists, so changes made by the caller reach the
    /// map; otherwise it returns a new empty set.
    /// </summary>
    public HashSet<string> GetAskedHelpFriends(int stageNum)
    {
        int riddleBoxNum = stageNum * 10;
        riddleBoxNum += LocalUser.Current.RiddleRewardProgress[stageNum - 1];

        if (m_askedHelpFriends.ContainsKey(riddleBoxNum))
        {
            var askedFriends = m_askedHelpFriends[riddleBoxNum];
            return askedFriends;
        }
        return new HashSet<string>();
    }

    public HashSet<string> GetRecievedHelpFriends(int stageNum)
    {
        int riddleBoxNum = stageNum * 10;
        riddleBoxNum += LocalUser.Current.RiddleRewardProgress[stageNum - 1];

        if (m_recievedHelpFriends.ContainsKey(riddleBoxNum))
        {
            var recievedFriends = m_recievedHelpFriends[riddleBoxNum];
            return recievedFriends;
        }
        return new HashSet<string>();
    }

    /// <summary>
    /// Walks stages in order and returns false at the first stage not yet reached, so later stages
    /// are not checked; it returns true at the first CAN_OPEN or CAN_GET.
    /// </summary>
    public bool HasAvailableBox()
    {
        for (int i = 0; i < m_datas.Count; i++)
        {
            if (LocalUser.Current.FinishedStageCount < m_datas[i].unlockStage)
            {
                return false;
            }
            if (LocalUser.Current.RiddleRewardProgress[i] > m_ruleDatas.Count)
            {
                return false;
            }

            LevelState curState = GetLevelState(i + 1);
            if (curState == LevelState.CAN_OPEN || curState == LevelState.CAN_GET)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Searches from the last stage back for a reached stage that still has a sub-level without
    /// stars, so the highest such stage wins; -1 means none.
    /// </summary>
    public int GetFTUEStage()
    {
        for (int i = m_datas.Count - 1; i >= 0; i--)
        {
            if (LocalUser.Current.FinishedStageCount >= m_datas[i].unlockStage)
            {
                int star1, star2, star3;
                GetSubLevelStar(i + 1, out star1, out star2, out star3);
                if (star1 == 0 || star2 == 0 || star3 == 0)
                {
                    return i + 1;
                }
            }
        }
        return -1;
    }
}
