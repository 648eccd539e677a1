/*
 * Runs the game's time-limited and daily activities: it parses several config tables into
 * in-memory lists, restores each player's activity progress from DB keys, and answers the UI's
 * availability, progress and reward-claim queries. The constructor sets the singleton and calls
 * OnCreate, which reads every config table before any init step, because those steps index into
 * the config lists. Timed activities get a per-player end date that InitTimeActivity fixes the
 * first time the server clock falls inside the configured window. That end date is saved to DB as
 * text and republished by type in m_timeActivities for IsTimeActivityAvailable. The level-day,
 * daily-goal, lucky-draw, phone-fare and new-badge features each keep their own counters and
 * arrays, written back to DB whenever they change. All time checks go through Now(), so the server
 * time drives day rollovers.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Text;
using GameAnalyticsSDK.Wrapper;
using TDAnalyticsExchange;

/// <summary>
/// Only one instance may exist at a time, because a second construction throws while Singleton is
/// set.
/// </summary>
public class ActivityManager : BaseManager
{
    /// <summary>
    /// ReadConfig casts config column 3 straight to this enum, so the member order is the numbering
    /// used in the config (LEVEL is 0, MISSION is 6). Rows without that column default to LEVEL.
    /// </summary>
    public enum ActivityType
    {
        LEVEL,
        NOLIMIT_HEART,
        NOLIMIT_CHALLENGE,
        DAILY,
        LUCKY_DRAW,
        PHONE_FARE,
        MISSION,
    }

    /// <summary>
    /// Config column 2 equal to "1" selects TEXTURE; any other value keeps SPRITE.
    /// </summary>
    public enum IconType
    {
        SPRITE,
        TEXTURE
    }

    /// <summary>
    /// The window during which a timed activity can first be entered by a player.
    /// </summary>
    public class ActivityTimeParam
    {
        public DateTime startDate;
        public DateTime endDate;
        /// <summary>
        /// Duration in minutes counted from the player's first entry; 0 means the activity lasts
        /// until endDate instead.
        /// </summary>
        public int lastTime;
    }

    /// <summary>
    /// Lets GetOpenedActivitiesData list an activity from preshowBeginDate onward, before its
    /// startDate.
    /// </summary>
    public class ActivityPreshowParam
    {
        public DateTime preshowBeginDate;
        public string preshowImgPath;
    }

    /// <summary>
    /// GetActivityData, IsTimeActivityPreshow and the new-badge array treat id k as the k-th config
    /// row, so these lookups only match when rows are listed in id order starting at 1.
    /// </summary>
    public class Activity
    {
        public int id;
        public bool isOpen;
        public IconType iconType;
        public ActivityType type;
        public string iconPath;
        public string imgPath;

        public ActivityTimeParam timeParam;
        public ActivityPreshowParam preshowParam;
    }


    /// <summary>
    /// One row per activity day, with config row k becoming day k. The level field is the
    /// finished-stage count required to unlock the day, and restartGold is the coin price to reopen
    /// a missed day.
    /// </summary>
    public class ActivityLevel
    {
        public int level;
        public GameRewards rewards;
        public int restartGold;
        /// <summary>
        /// Mirrors LocalUser.Current.ActivityLevelRewardGet; RefreshLevelState rebuilds it, and
        /// GetLevelReward sets it on claim.
        /// </summary>
        public bool hasGot;
    }

    /// <summary>
    /// Resolved end date of a started timed activity, stored per type for the availability checks.
    /// </summary>
    public class ActivityTime
    {
        public ActivityType type;
        public DateTime endDate;
    }

    /// <summary>
    /// nums holds ascending progress thresholds for each reward tier, and rewards[i] is paid when
    /// threshold nums[i] is reached.
    /// </summary>
    public class ActivityDailyData
    {
        public int id;
        public TBlockColor color;
        public int[] nums;
        public HashSet<TAppFlow> gameModes = new HashSet<TAppFlow>();
        public List<GameRewards> rewards = new List<GameRewards>();
    }

    /// <summary>
    /// weight feeds LuckyDrawRandCooky and goldWeight feeds LuckyDrawRandCookyGold. Rows marked
    /// isDrawAgain carry no rewards and give back a free chance.
    /// </summary>
    public class ActivityLuckyDrawReward
    {
        public int weight;
        public GameRewards rewards;
        public string path;
        public bool isDrawAgain;
		public int goldWeight;
        public int sellPrice;
        public bool isGoldBoard;
    }

    public class ActivityLuckyDrawGift
    {
        /// <summary>
        /// Number of draws (LuckyDrawTimes) needed before this gift can be claimed.
        /// </summary>
        public int time;
		public GameRewards rewards;
    }

    public class ActivityLuckyDrawRand
    {
        /// <summary>
        /// A scripted sequence of 1-based reward indices that LuckyDrawRand returns one per call.
        /// </summary>
        public int[] sec;
    }

    /// <summary>
    /// Cast from config column 1 of ActivityPhoneFare, so member order is the config numbering.
    /// </summary>
    public enum ActivityPhoneFareType
    {
        STAGE,
        STAR,
        LOGIN,
        CHALLENGE_RANK,
    }

    public class ActivityPhoneFare
    {
        public ActivityPhoneFareType type;
        /// <summary>
        /// Target whose meaning depends on type: stage count, star total, consecutive login days,
        /// or the worst rank that still counts for CHALLENGE_RANK.
        /// </summary>
        public int param;
    }


    /// <summary>
    /// Length of the per-day arrays read from DB. RefreshLevelState indexes these arrays with each
    /// ActivityLevel row index, so they line up with that table only up to this count.
    /// </summary>
    public static readonly int MAX_LEVEL = 7;

    /// <summary>
    /// Today's progress toward the daily tiers, valid only for the date held in
    /// m_dailyActivityDate.
    /// </summary>
    private int m_dailyActivityProgress;
    /// <summary>
    /// Short date string of the day the daily counters belong to; CheckDailyActivityDate compares
    /// it with today to detect a rollover.
    /// </summary>
    private string m_dailyActivityDate;
    /// <summary>
    /// Index of the next daily reward tier to claim, which also equals the number of tiers already
    /// claimed today.
    /// </summary>
    private int m_dailyActivityRewardGetProgress = 0;

    /// <summary>
    /// Per day (index = day - 1): 1 marks a past day the player paid to reopen.
    /// </summary>
    private int[] m_levelRestart;
    /// <summary>
    /// Per day: 1 marks a reward that is unlocked but not yet claimed.
    /// </summary>
    private int[] m_levelCanGet;

    /// <summary>
    /// Per gift row: 1 once that gift has been claimed.
    /// </summary>
    private int[] m_luckyDrawGiftState;
    
    /// <summary>
    /// Index of the current scripted sequence in m_luckyDrawRand, or -1 to pick a new one on the
    /// next LuckyDrawRand call. The position inside that sequence is the next field.
    /// </summary>
    private int m_luckyDrawRandIndex = 0;
    private int m_luckyDrawRandSecIndex = 0;

    /// <summary>
    /// Per activity (index = id - 1): 0 while the activity still shows as new, and 1 after
    /// SetActivityNotNew.
    /// </summary>
    private int[] m_newActivityState;

    public static ActivityManager Singleton { get; private set; }

    /// <summary>
    /// Counts draws made through LuckyDraw; gift thresholds are compared against it.
    /// </summary>
    public int LuckyDrawTimes { get; private set; }

    /// <summary>
    /// Reset to 0 on each new day by CheckLuckyDrawActivityDate.
    /// </summary>
    public int LukyDrawPayedTimes { get; private set; }

    /// <summary>
    /// Rises by one per new day and per draw-again result, and drops by one per LuckyDraw.
    /// </summary>
    public int LuckyDrawFreeChance { get; private set; }

    public int LuckyDrawFriendHelpCount { get; private set; }

    public List<ActivityPhoneFare> PhoneFareActivities { get; private set; }

    public List<MissionManager.MissionData> MissionActivities { get; private set; }

    /// <summary>
    /// Set from outside this class; 0 means no rank is known. It is cleared when a CHALLENGE_RANK
    /// step completes.
    /// </summary>
    public int PhoneFareActivityChallengeRank { get; set; }

    /// <summary>
    /// Exposes the live scripted-sequence list, not a copy.
    /// </summary>
    public List<ActivityLuckyDrawRand> LuckyDrawRandSec
    {
        get
        {
            return m_luckyDrawRand;
        }

        private set
        {

        }
    }
        
    /// <summary>
    /// The current phone-fare step is PhoneFareActivities[ActivityPhoneFareProgress]. It is null
    /// when the activity is closed or every step is done; with 3 steps and progress 3, it returns
    /// null.
    /// </summary>
    public ActivityPhoneFare CurrentPhoneFareActivity
    {
        get
        {
            if (!IsPhoneFareActivityOpen)
            {
                return null;
            }
            if (LocalUser.Current.ActivityPhoneFareProgress >= PhoneFareActivities.Count)
            {
                return null;
            }

            ActivityPhoneFare current = PhoneFareActivities[LocalUser.Current.ActivityPhoneFareProgress];
            return current;
        }

        private set
        {

        }
    }

    /// <summary>
    /// Taken from the isOpen flag of the PHONE_FARE config row, so with several such rows the last
    /// one read wins.
    /// </summary>
    public bool IsPhoneFareActivityOpen { get; private set; }

    /// <summary>
    /// Activity id mapped to the player's fixed end date, recorded on first entry and saved by
    /// SaveActivityTimeData.
    /// </summary>
    private Dictionary<int, DateTime> m_timeActivityDate = new Dictionary<int, DateTime>();

    /// <summary>
    /// Keyed by type, so when two started rows share a type the later one read replaces the
    /// earlier.
    /// </summary>
    private Dictionary<ActivityType, ActivityTime> m_timeActivities = new Dictionary<ActivityType, ActivityTime>();

    /// <summary>
    /// Reload clears Singleton before constructing again, which is why it avoids the exception
    /// below.
    /// </summary>
    public ActivityManager() : base()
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

    private List<Activity> m_activities = new List<Activity>();
    private List<ActivityLevel> m_levelActivities = new List<ActivityLevel>();

    /// <summary>
    /// Epoch for the level-activity start time stored as seconds; parsed with DateTime.Parse at
    /// each use.
    /// </summary>
    readonly string startTime = "2000-1-1";

    /// <summary>
    /// Filled with Dictionary.Add, so a duplicate id, or a duplicate date in the schedule below,
    /// throws while loading config.
    /// </summary>
    private Dictionary<int, ActivityDailyData> m_dailyActivityDatas = new Dictionary<int, ActivityDailyData>();
    /// <summary>
    /// Keys are ToShortDateString texts, matched against today's short date in
    /// GetCurrentDailyActivity.
    /// </summary>
    private Dictionary<string, int> m_dailyActivities = new Dictionary<string, int>();

    private List<ActivityLuckyDrawReward> m_luckyDrawRewards = new List<ActivityLuckyDrawReward>();
    private List<ActivityLuckyDrawGift> m_luckyDrawGifts = new List<ActivityLuckyDrawGift>();
    private List<ActivityLuckyDrawRand> m_luckyDrawRand = new List<ActivityLuckyDrawRand>();

    public int[] ActivityMissionProgress = new int[3];

    /// <summary>
    /// Order matters. Configs must load first because the init steps walk m_activities,
    /// m_levelActivities and m_luckyDrawGifts. InitTimeActivities must also run before
    /// InitLukyDrawActivityData, whose date check needs the LUCKY_DRAW entry in m_timeActivities.
    /// </summary>
    public void OnCreate()
    {
        ReadConfig();
        ReadLevelConfig();
        ReadDailyConfig();
        ReadLuckyDrawConfig();
        ReadPhoneFareConfig();
        ReadMissionConfig();

        // The LocalUser fields are loaded before RefreshLevelState, which reads them.
        LocalUser.Current.ActivityLevelStartTime = DB.GetInt("ActivityLevelStartTime");
        LocalUser.Current.ActivityLevelRewardGet = DB.GetIntArray("ActivityLevelRewardGet", 0, MAX_LEVEL);
        LocalUser.Current.ActivityPhoneFareProgress = DB.GetInt("ActivityPhoneFareProgress");

        // Both arrays are sized MAX_LEVEL and default to 0 when the key is absent.
        m_levelRestart = DB.GetIntArray("ActivityLevelRestart", 0, MAX_LEVEL);
        m_levelCanGet = DB.GetIntArray("ActivityLevelCanGet", 0, MAX_LEVEL);

        RefreshLevelState();
        InitTimeActivities();
        InitDailyActivityData();
        InitLukyDrawActivityData();

        // Sized by the number of activity rows so that any id can index it as id - 1.
        m_newActivityState = DB.GetIntArray("ActivityNewState", 0, m_activities.Count);
    }

    /// <summary>
    /// Re-runs the day unlock check, for example after more stages are finished.
    /// </summary>
    public void GetNewProgress()
    {
        RefreshLevelState();
    }

    #region read config
    /// <summary>
    /// Throws away this instance's state: the new instance sets Singleton and re-reads every config
    /// and DB value. Callers holding the old reference keep the old data.
    /// </summary>
    public override void Reload()
    {
        Singleton = null;
        new ActivityManager();
    }
    /// <summary>
    /// Read in this class only by IsZalrerelParamPhoneFareActivityOpen; the values are assigned
    /// elsewhere.
    /// </summary>
    public static bool HasZalrerelActiviyPhoneFareParam = false;

    public static DateTime ZalrerelActiviyPhoneFareStart;
     
    public static DateTime ZalrerelActiviyPhoneFareEnd;
    

    /// <summary>
    /// Row layout: 0 id, 1 open flag, 2 icon kind, 3 type, 4 icon path, 5 image path, 6 window as
    /// "start|end|minutes", and 7 optional preshow as "begin|imagePath". Underscores in the date
    /// texts become spaces before DateTime.Parse.
    /// </summary>
    private void ReadConfig()
    {
        
        CapsConfig.LoadConfigFile("Activity", (values) =>
        {
            Activity activity = new Activity();
            activity.id = TypeExtend.ToInt(values[0]);
            activity.isOpen = "1".Equals(values[1]);
            activity.iconType = IconType.SPRITE;
            if ("1".Equals(values[2]))
            {
                activity.iconType = IconType.TEXTURE;
            }
            if (values.Length > 3)
            {
                activity.type = (ActivityType)int.Parse(values[3]);
            }
            if (values.Length > 4)
            {
                activity.iconPath = values[4];
            }
            if (values.Length > 5)
            {
                activity.imgPath = values[5];
            }

            // Only these types need column 6. LEVEL and DAILY rows get no timeParam and are
            // treated as always open by GetOpenedActivitiesData.
            if (activity.type == ActivityType.NOLIMIT_CHALLENGE || 
                activity.type == ActivityType.NOLIMIT_HEART ||
                activity.type == ActivityType.LUCKY_DRAW || 
                activity.type == ActivityType.PHONE_FARE || activity.type == ActivityType.MISSION)
            {
                activity.timeParam = new ActivityTimeParam();
                // StringSplitOptions.None keeps empty pieces, so start, end and minutes stay at
                // fixed positions.
                string[] timeParamArr = values[6].Split(new string[] { "|" }, StringSplitOptions.None);
                activity.timeParam.startDate = DateTime.Parse(timeParamArr[0].Replace('_',' '));
                activity.timeParam.endDate = DateTime.Parse(timeParamArr[1].Replace('_', ' '));
                if (timeParamArr.Length > 2)
                {
                    activity.timeParam.lastTime = TypeExtend.ToInt(timeParamArr[2]);
                }

                // A preshow is read only for timed rows, so any activity with a preshowParam also
                // has a timeParam.
                if (values.Length > 7 && !string.IsNullOrEmpty(values[7]))
                {
                    activity.preshowParam = new ActivityPreshowParam();
                    timeParamArr = values[7].Split(new string[] { "|" }, StringSplitOptions.None);
                    activity.preshowParam.preshowBeginDate = DateTime.Parse(timeParamArr[0].Replace('_', ' '));
                    activity.preshowParam.preshowImgPath = timeParamArr[1];
                }
            }

            if (activity.type == ActivityType.PHONE_FARE)
            {
                IsPhoneFareActivityOpen = activity.isOpen;
            }

            m_activities.Add(activity);
        });
    }

    /// <summary>
    /// Column 0 is not read. Rows become days 1, 2, and so on in file order, and GetLevelData
    /// returns them by that order.
    /// </summary>
    private void ReadLevelConfig()
    {
        CapsConfig.LoadConfigFile("ActivityLevel", (values) =>
        {
            ActivityLevel activity = new ActivityLevel();
            activity.level = TypeExtend.ToInt(values[1]);
            activity.restartGold = TypeExtend.ToInt(values[2]);
            activity.rewards = CapsConfig.TranslateStrToRewards(values[3]);

            m_levelActivities.Add(activity);
        });
    }

    /// <summary>
    /// Mode codes in column 1 map as 1 normal, 2 challenge and 3 riddle; other codes are ignored.
    /// Column 4 rewards are split on "|" with empty pieces dropped, so reward i pairs with
    /// threshold nums[i].
    /// </summary>
    void ReadDailyConfig()
    {
        CapsConfig.LoadConfigFile("ActivityDailyData", (values) =>
        {
            ActivityDailyData activity = new ActivityDailyData();
            activity.id = TypeExtend.ToInt(values[0]);
            int[] arr = CapsConfig.ParseStringToIntArray(values[1]);
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i] == 1)
                {
                    activity.gameModes.Add(TAppFlow.GameMode_Normal);
                }
                else if (arr[i] == 2)
                {
                    activity.gameModes.Add(TAppFlow.GameMode_Challenge);
                }
                else if (arr[i] == 3)
                {
                    activity.gameModes.Add(TAppFlow.GameMode_Riddle);
                }
                
            }
            activity.color = (TBlockColor)TypeExtend.ToInt(values[2]);
            activity.nums = CapsConfig.ParseStringToIntArray(values[3]);

            string[] strArr = values[4].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < strArr.Length; i++)
            {
                GameRewards gr = CapsConfig.TranslateStrToRewards(strArr[i]);
                activity.rewards.Add(gr);
            }

            m_dailyActivityDatas.Add(activity.id, activity);
        });
        // The date-to-id schedule. Each date is normalized to its short date text so it can match
        // the lookup made from Now().
        CapsConfig.LoadConfigFile("ActivityDaily", (values) =>
        {
            DateTime date = DateTime.Parse(values[0]);
            int id = TypeExtend.ToInt(values[1]);

            m_dailyActivities.Add(date.ToShortDateString(), id);
        });
    }

    /// <summary>
    /// A reward text starting with "again" makes a draw-again row and skips the remaining columns.
    /// Its goldWeight stays 0, so the gold roll never lands on it unless every goldWeight is 0.
    /// </summary>
    void ReadLuckyDrawConfig()
    {
        CapsConfig.LoadConfigFile("ActivityLuckyDrawReward", (values) =>
        {
            ActivityLuckyDrawReward reward = new ActivityLuckyDrawReward();
            reward.weight = TypeExtend.ToInt(values[0]);

            if (values[1].StartsWith("again"))
            {
                reward.isDrawAgain = true;
            }
            else
            {
                reward.rewards = CapsConfig.TranslateStrToRewards(values[1]);
                if (values.Length > 2)
                {
                    reward.path = values[2];
                }
	            reward.goldWeight = TypeExtend.ToInt(values[2]);
                reward.sellPrice = TypeExtend.ToInt(values[3]);
                reward.isGoldBoard = !(values[4].Equals("0"));
            }

            m_luckyDrawRewards.Add(reward);
        });
        // GetLuckyDrawTotalProgress reports the time of the last row read as the overall target.
        CapsConfig.LoadConfigFile("ActivityLuckyDrawGift", (values) =>
        {
            ActivityLuckyDrawGift reward = new ActivityLuckyDrawGift();
            reward.time = TypeExtend.ToInt(values[0]);
            reward.rewards = CapsConfig.TranslateStrToRewards(values[1]);
            
            m_luckyDrawGifts.Add(reward);
        });
        // Each row becomes one sequence that LuckyDrawRand may pick.
        CapsConfig.LoadConfigFile("ActivityLuckyDrawRand", (values) =>
        {
            ActivityLuckyDrawRand rand = new ActivityLuckyDrawRand();
            rand.sec = CapsConfig.ParseStringToIntArray(values[0]);
            
            m_luckyDrawRand.Add(rand);
        });
    }

    /// <summary>
    /// List order is the order in which the phone-fare steps must be completed; column 0 is not
    /// read.
    /// </summary>
    void ReadPhoneFareConfig()
    {
        PhoneFareActivities = new List<ActivityPhoneFare>();
        CapsConfig.LoadConfigFile("ActivityPhoneFare", (values) =>
        {
            ActivityPhoneFare data = new ActivityPhoneFare();
            data.type = (ActivityPhoneFareType)TypeExtend.ToInt(values[1]);
            data.param = TypeExtend.ToInt(values[2]);

            PhoneFareActivities.Add(data);
        });
    }

    /// <summary>
    /// Parsing is delegated to MissionManager.ReadMissionData; the resulting list is not used
    /// elsewhere in this class.
    /// </summary>
    void ReadMissionConfig()
    {
        MissionActivities = new List<MissionManager.MissionData>();

        CapsConfig.LoadConfigFile("ActivityMission", (values) =>
        {
            MissionManager.MissionData data = MissionManager.ReadMissionData(values);
            MissionActivities.Add(data);
        });
    }
    #endregion

    #region time activity
    /// <summary>
    /// Restores the "id,date|" text written by SaveActivityTimeData. The trailing "|" leaves an
    /// empty last piece, which is skipped. Every activity is then passed through InitTimeActivity
    /// to start new ones and publish started ones.
    /// </summary>
    public void InitTimeActivities()
    {
        if (DB.HasKey("ActivityTimeDate"))
        {
            string str = DB.GetString("ActivityTimeDate");
            string[] strArr = str.Split('|');
            for (int i = 0; i < strArr.Length; i++)
            {
                if (!string.IsNullOrEmpty(strArr[i]))
                {
                    string[] param = strArr[i].Split(',');

                    m_timeActivityDate.Add(TypeExtend.ToInt(param[0]), DateTime.Parse(param[1]));
                }
            }
        }

        for (int i = 0; i < m_activities.Count; i++)
        {
            Activity activity = m_activities[i];
            InitTimeActivity(activity);
        }
    }

    /// <summary>
    /// The first time now falls inside the window and the id has no stored date, the player's end
    /// date is fixed. With lastTime 0 it is the window end; with lastTime 1440 it is one day after
    /// now, even if that goes past endDate. Later calls keep the stored date. Any stored date is
    /// then published by type for the availability checks.
    /// </summary>
    public void InitTimeActivity(Activity activity)
    {
        DateTime now = Now();

        if (activity.isOpen && activity.timeParam != null)
        {
            ActivityTimeParam timeParam = activity.timeParam;
            if (!m_timeActivityDate.ContainsKey(activity.id) && now.CompareTo(timeParam.startDate) >= 0 && now.CompareTo(timeParam.endDate) <= 0)
            {
                if (timeParam.lastTime == 0)
                {
                    m_timeActivityDate[activity.id] = timeParam.endDate;
                }
                else
                {
                    m_timeActivityDate[activity.id] = now.AddMinutes(timeParam.lastTime);
                }

                // Saved at once so that a restart reuses the same end date instead of starting a
                // new duration.
                SaveActivityTimeData();
            }

            if (m_timeActivityDate.ContainsKey(activity.id))
            {
                ActivityTime activityTime = new ActivityTime();
                activityTime.type = activity.type;
                activityTime.endDate = m_timeActivityDate[activity.id];

                m_timeActivities[activityTime.type] = activityTime;
            }
        }
    }

    /// <summary>
    /// True only for an open timed activity that this player has not started yet while now is
    /// inside its window, which is the same test InitTimeActivity uses to start one.
    /// </summary>
    public bool IsTimeActivityCanStart(Activity activity)
    {
        DateTime now = Now();
        if (activity.isOpen && activity.timeParam != null)
        {
            if (!m_timeActivityDate.ContainsKey(activity.id) && now.CompareTo(activity.timeParam.startDate) >= 0 && now.CompareTo(activity.timeParam.endDate) <= 0)
            {
                return true;
            }
        }

        return false;
    }
    #endregion

    #region Daily
    /// <summary>
    /// Restores the daily counters, then CheckDailyActivityDate zeroes them if they belong to an
    /// earlier day.
    /// </summary>
    private void InitDailyActivityData()
    {
        if (DB.HasKey("ActivityDailyProgress"))
        {
            m_dailyActivityProgress = DB.GetInt("ActivityDailyProgress");
        }
        if (DB.HasKey("ActivityDailyDate"))
        {
            m_dailyActivityDate = DB.GetString("ActivityDailyDate");
        }
        if (DB.HasKey("ActivityRewardGetProgress"))
        {
            m_dailyActivityRewardGetProgress = DB.GetInt("ActivityRewardGetProgress");
        }
        CheckDailyActivityDate();
    }
    #endregion

    #region LuckyDraw
    /// <summary>
    /// Runs only while LUCKY_DRAW is available; otherwise LuckyDrawFreeChance keeps its current
    /// value. On the first call of a new date it grants one free chance and resets paid times. A
    /// gap of several days still adds only one chance. The date is rewritten on every call.
    /// </summary>
    public void CheckLuckyDrawActivityDate()
    {
        if (!IsTimeActivityAvailable(ActivityType.LUCKY_DRAW))
        {
            return;
        }
        if (DB.HasKey("ActivityLuckyDrawChance"))
        {
            LuckyDrawFreeChance = DB.GetInt("ActivityLuckyDrawChance");
        }
        string now = Now().ToShortDateString();
        string last = DB.GetString("ActivityLuckyDrawDate");
        if (string.IsNullOrEmpty(last) || !now.Equals(last))
        {
            LuckyDrawFreeChance++;
            DB.SetInt("ActivityLuckyDrawChance", LuckyDrawFreeChance);

            LukyDrawPayedTimes = 0;
            DB.SetInt("ActivityLuckyDrawPayedTimes", LukyDrawPayedTimes);
        }

        DB.SetString("ActivityLuckyDrawDate", now);
    }

    /// <summary>
    /// Gift state is sized by the gift rows. Missing sequence keys become -1, so the first
    /// LuckyDrawRand call picks a fresh sequence.
    /// </summary>
    private void InitLukyDrawActivityData()
    {
        CheckLuckyDrawActivityDate();

        m_luckyDrawGiftState = DB.GetIntArray("ActivityLuckyDrawGiftState", 0, m_luckyDrawGifts.Count);

        if (DB.HasKey("ActivityLukyDrawRandIndex"))
        {
            m_luckyDrawRandIndex = DB.GetInt("ActivityLukyDrawRandIndex");
        }
        else
        {
            m_luckyDrawRandIndex = -1;
        }
        if (DB.HasKey("ActivityLukyDrawRandSecIndex"))
        {
            m_luckyDrawRandSecIndex = DB.GetInt("ActivityLukyDrawRandSecIndex");
        }
        else
        {
            m_luckyDrawRandSecIndex = -1;
        }

        // Read after CheckLuckyDrawActivityDate, so a daily reset it wrote to DB is what gets
        // loaded here.
        LukyDrawPayedTimes = DB.GetInt("ActivityLuckyDrawPayedTimes");
        LuckyDrawTimes = DB.GetInt("ActivityLuckyDrawTimes");
    }
    #endregion

    #region Save
    /// <summary>
    /// Writes each entry as "id,date|". The date uses DateTime.ToString and is read back with
    /// DateTime.Parse in InitTimeActivities.
    /// </summary>
    private void SaveActivityTimeData()
    {
        StringBuilder builder = new StringBuilder();

        foreach (var activity in m_timeActivityDate)
        {
            builder.Append(activity.Key.ToString());
            builder.Append(",");
            builder.Append(activity.Value.ToString());
            builder.Append("|");
        }

        DB.SetString("ActivityTimeDate", builder.ToString());
    }
    #endregion

    #region Get Data
    /// <summary>
    /// Lists what the activity menu should show. PHONE_FARE and MISSION are always left out, and
    /// untimed rows always appear. A timed row appears until its configured endDate, starting from
    /// preshowBeginDate if it has one and otherwise from startDate. This uses the config window,
    /// not the player's stored end date.
    /// </summary>
    public List<Activity> GetOpenedActivitiesData()
    {
        DateTime now = Now();
        List<Activity> opened = new List<Activity>();
        for (int i = 0; i < m_activities.Count; i++)
        {
            Activity activity = m_activities[i];
            if (activity.isOpen)
            {
                if (activity.type == ActivityType.PHONE_FARE || activity.type == ActivityType.MISSION)
                {
                    continue;
                }

                if (activity.timeParam == null)
                {
                    opened.Add(activity);
                }
                else
                {
                    if (now.CompareTo(activity.timeParam.endDate) <= 0)
                    {
                        if (activity.preshowParam != null)
                        {
                            if (now.CompareTo(activity.preshowParam.preshowBeginDate) >= 0)
                            {
                                opened.Add(activity);
                            }
                        }
                        else
                        {
                            if (now.CompareTo(activity.timeParam.startDate) >= 0)
                            {
                                opened.Add(activity);
                            }
                        }
                    }
                }
            }
        }

        return opened;
    }

    /// <summary>
    /// day is 1-based; anything outside 1..row count returns null.
    /// </summary>
    public ActivityLevel GetLevelData(int day)
    {
        if (day <= 0 || day > m_levelActivities.Count)
        {
            return null;
        }

        return m_levelActivities[day - 1];
    }
    #endregion

    /// <summary>
    /// Seconds since startTime as an int, which the int range allows for about 68 years after that
    /// epoch.
    /// </summary>
    private int TimeToSec(DateTime now)
    {
        DateTime start = DateTime.Parse(startTime);
        int num = (int)(now - start).TotalSeconds;
        return num;
    }

    /// <summary>
    /// Every time rule in this class reads GlobalVars.ServerTime, not the device clock.
    /// </summary>
    public DateTime Now()
    {
        DateTime now = GlobalVars.ServerTime;
        return now;
    }

    /// <summary>
    /// Time left until the next midnight, as hh:mm:ss. At 22:15:30 it gives 01:44:30; at exactly
    /// midnight the span is a full day, whose Hours part is 0, so it shows 00:00:00.
    /// </summary>
    public string GetLevelTimeRest()
    {
        DateTime now = Now();
        DateTime date = new DateTime(now.Year,now.Month,now.Day,0,0,0);
        DateTime next = date.AddDays(1);
        TimeSpan sp = next - now;
        return string.Format("{0:D2}:{1:D2}:{2:D2}", sp.Hours, sp.Minutes, sp.Seconds);
    }

    /// <summary>
    /// ActivityLevelStartTime 0 means the level activity has not started yet; it starts the first
    /// time FinishedStageCount reaches OpenActivityStageNum. Only today's day and reopened days can
    /// become claimable, and a day that becomes 1 stays 1 until it is claimed. For example, if
    /// today is day 2, that day needs level 30 and the player has finished 32 stages, then
    /// m_levelCanGet[1] becomes 1.
    /// </summary>
    public void RefreshLevelState()
    {
        if (LocalUser.Current.FinishedStageCount >= CapsConfig.Instance.OpenActivityStageNum && LocalUser.Current.ActivityLevelStartTime == 0)
        {
            LocalUser.Current.ActivityLevelStartTime = TimeToSec(Now());
            DB.SetInt("ActivityLevelStartTime", LocalUser.Current.ActivityLevelStartTime);
        }

        // Before the start time is set, the day is counted from the epoch, so it matches no row
        // and nothing unlocks.
        int dayInLevelActivity = GetLevelCurrentDay();
        for (int i = 0; i < m_levelActivities.Count; i++)
        {
            m_levelActivities[i].hasGot = LocalUser.Current.ActivityLevelRewardGet[i] == 1;

            if (i + 1 == dayInLevelActivity || m_levelRestart[i] == 1)
            {
                if (m_levelCanGet[i] == 0)
                {
                    m_levelCanGet[i] = LocalUser.Current.FinishedStageCount >= m_levelActivities[i].level ? 1 : 0;
                }
            }
        }
        DB.SetIntArray("ActivityLevelCanGet", m_levelCanGet);
    }

    /// <summary>
    /// Succeeds only for an unclaimed day that is either claimable or reopened. It records the
    /// claim in LocalUser and DB before uploading user data and playing the reward animation.
    /// </summary>
    public bool GetLevelReward(int day, Transform trans, Action cb)
    {
        if (day <= 0 || day > m_levelActivities.Count)
        {
            return false;
        }
        if (m_levelActivities[day - 1].hasGot)
        {
            return false;
        }
        if (m_levelCanGet[day - 1] != 1 && m_levelRestart[day - 1] != 1)
        {
            return false;
        }

        GameRewards rewards = m_levelActivities[day - 1].rewards;

        LocalUser.Current.ActivityLevelRewardGet[day - 1] = 1;
        m_levelCanGet[day - 1] = 0;
        m_levelActivities[day - 1].hasGot = true;

        DB.SetIntArray("ActivityLevelRewardGet", LocalUser.Current.ActivityLevelRewardGet);
        DB.SetIntArray("ActivityLevelCanGet", m_levelCanGet);

        CloudLoginManager.Instance.UploadUserData();
        HudManager.Instance.SubmitRewards("Activity", "Level");
        HudManager.Instance.PlayFlyRewards(rewards, trans, cb);

        return true;
    }

    /// <summary>
    /// Only a past, unclaimed day (day &lt; today) can be reopened, for restartGold coins. On
    /// success RefreshLevelState may unlock it at once. If the coin payment fails, the store opens
    /// on the coin tab and false is returned.
    /// </summary>
    public bool LevelRestart(int day)
    {
        if (day <= 0 || day > m_levelRestart.Length)
        {
            return false;
        }

        int toDay = GetLevelCurrentDay();
        if (day >= toDay)
        {
            return false;
        }

        if (LocalUser.Current.ActivityLevelRewardGet[day - 1] == 0)
        {
            ActivityLevel level = m_levelActivities[day - 1];
            if (PaymentManager.GetInstance().ConsumeCoins(level.restartGold))
            {
                TDGAItem.OnPurchase("Item_RestartActivity", 1, level.restartGold);
                TDGAItem.OnUse("Item_RestartActivity", level.restartGold);

                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", level.restartGold, "Activity", "Restart");
                }

                m_levelRestart[day - 1] = 1;
                DB.SetIntArray("ActivityLevelRestart", m_levelRestart);

                RefreshLevelState();
                return true;
            }
            else
            {
                PaymentManager.GetInstance().CartType = "UIActivity";
                PaymentManager.GetInstance().CartType = "UIActivity";
                UIStore uiStore = UIWindowManager.Singleton.GetUIWindow<UIStore>();
                uiStore.SetTab(UIStore.StoreTab.COIN);
                LoginState.Instance.PopUpWindow(uiStore);
            }
        }

        return false;
    }

    /// <summary>
    /// Both dates are reduced to midnight through short date text before subtracting, so the start
    /// day is day 1. Starting in the evening makes the next morning day 2.
    /// </summary>
    public int GetLevelCurrentDay()
    {
        DateTime time = Now();
        string nowDate = time.ToShortDateString();
        time = DateTime.Parse(nowDate);

        DateTime startTime = DateTime.Parse(this.startTime).AddSeconds(LocalUser.Current.ActivityLevelStartTime);
        string startDate = startTime.ToShortDateString();
        startTime = DateTime.Parse(startDate);

        int day = (int)(time - startTime).TotalDays + 1;

        return day;
    }

    /// <summary>
    /// A day can be played only if it is today or it was reopened through LevelRestart.
    /// </summary>
    public bool IsLevelAvailabelByDay(int day)
    {
        if (day <= 0 || day > m_levelRestart.Length)
        {
            return false;
        }
        int toDay = GetLevelCurrentDay();
        if (day == toDay)
        {
            return true;
        }
        if (m_levelRestart[day - 1] == 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Counts days that are unlocked but not yet claimed.
    /// </summary>
    public int GetRewardCount()
    {
        int count = 0;
        for (int i = 0; i < m_levelActivities.Count; i++)
        {
            if (m_levelCanGet[i] == 1 && !m_levelActivities[i].hasGot)
            {
                count++;
            }
        }
        return count;
    }

    public bool CanGetRewardByDay(int day)
    {
        if (day <= 0 || day > m_levelCanGet.Length)
        {
            return false;
        }
        return m_levelCanGet[day-1] == 1;
    }

    // NO_LIMIT_HEART
    public bool IsNoLimitHeartAvailable()
    {
        return IsTimeActivityAvailable(ActivityType.NOLIMIT_HEART);
    }

    // NO_LIMIT_CHALLENGE
    public bool IsNoLimitChallengeAvailable()
    {
        return IsTimeActivityAvailable(ActivityType.NOLIMIT_CHALLENGE);
    }

    // common
    public bool IsTimeActivityAvailable(ActivityType type)
    {
        DateTime now = Now();

        if (!m_timeActivities.ContainsKey(type))
        {
            return false;
        }

        if (now.CompareTo(m_timeActivities[type].endDate) <= 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns default(DateTime) when the type was never started.
    /// </summary>
    public DateTime GetTimeActivityEndDate(ActivityType type)
    {
        if (!m_timeActivities.ContainsKey(type))
        {
            return default(DateTime);
        }

        return m_timeActivities[type].endDate;
    }

    /// <summary>
    /// Uses id as a 1-based row index. The preshow period runs from preshowBeginDate through
    /// startDate inclusive; timeParam always exists here because ReadConfig creates preshowParam
    /// only on timed rows.
    /// </summary>
    public bool IsTimeActivityPreshow(int id)
    {
        if (id < 1 || id > m_activities.Count)
        {
            return false;
        }

        Activity activity = m_activities[id - 1];
        if (activity.preshowParam == null)
        {
            return false;
        }

        DateTime now = Now();
        if (now.CompareTo(activity.preshowParam.preshowBeginDate) >= 0 && now.CompareTo(activity.timeParam.startDate) <= 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the live list, so changes made by callers affect this manager.
    /// </summary>
    public List<Activity> GetActivitiesData()
    {
        return m_activities;
    }

    public Activity GetActivityData(int id)
    {
        if (id <= 0 || id > m_activities.Count)
        {
            return null;
        }

        return m_activities[id-1];
    }

    public List<ActivityLuckyDrawGift> GetLuckyDrawGiftData()
    {
        return m_luckyDrawGifts;
    }

    public List<ActivityLuckyDrawReward> GetLuckyDrawRewardData()
    {
        return m_luckyDrawRewards;
    }

    // daily activity
    public ActivityDailyData GetCurrentDailyActivity()
    {
        DateTime date = Now();
        string key = date.ToShortDateString();
        if (m_dailyActivities.ContainsKey(key))
        {
            int id = m_dailyActivities[key];

            if (m_dailyActivityDatas.ContainsKey(id))
            {
                return m_dailyActivityDatas[id];
            }
        }

        return null;
    }

    public int DailyActivityProgress
    {
        get{ return m_dailyActivityProgress; }
    }

    public int DailyActivityRewardProgress
    {
        get { return m_dailyActivityRewardGetProgress; }
    }

    /// <summary>
    /// Rolls the day over first. The next tier is claimable when progress meets its threshold: with
    /// nums {10,30,60}, one tier already claimed and progress 35, tier index 1 needs 30, so the
    /// result is true.
    /// </summary>
    public bool IsDailyActivityRewardAvailable()
    {
        CheckDailyActivityDate();
        
        ActivityDailyData data = GetCurrentDailyActivity();

        if (data != null && m_dailyActivityRewardGetProgress < data.nums.Length && data.nums[m_dailyActivityRewardGetProgress] <= m_dailyActivityProgress)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A day with no scheduled activity counts as finished; otherwise the day is finished once
    /// every tier has been claimed.
    /// </summary>
    public bool IsDailyActivityFinished()
    {
        ActivityDailyData data = GetCurrentDailyActivity();
        if (data == null) return true;
        return m_dailyActivityRewardGetProgress == GetCurrentDailyActivity().rewards.Count;
    }

    /// <summary>
    /// Pays one tier per call, then advances the tier index and saves it; the availability check
    /// guards the index.
    /// </summary>
    public bool GetDailyActivityReward(Transform[] trans, Action endCb)
    {
        if (!IsDailyActivityRewardAvailable())
        {
            return false;
        }

        ActivityDailyData data = GetCurrentDailyActivity();

        HudManager.Instance.SubmitRewards("Activity", "Daily");
        HudManager.Instance.PlayFlyRewards(data.rewards[m_dailyActivityRewardGetProgress], trans, endCb);
        m_dailyActivityRewardGetProgress++;

        DB.SetInt("ActivityRewardGetProgress", m_dailyActivityRewardGetProgress);

        return true;
    }

   
	public void AddEatBlock(TBlockColor color, int count)
    {
    }

    /// <summary>
    /// CheckDailyActivityDate calls back here only when the stored date differs. It sets
    /// m_dailyActivityDate to today first, so this recursion stops after one level.
    /// </summary>
    public void SaveDailyActivityProgress()
    {
        DB.SetInt("ActivityDailyProgress", m_dailyActivityProgress);
        DB.SetString("ActivityDailyDate", m_dailyActivityDate);

        CheckDailyActivityDate();
    }

    /// <summary>
    /// On a new day it zeroes progress and claimed tiers and saves the new date.
    /// </summary>
    private void CheckDailyActivityDate()
    {
        DateTime date = Now();

        string today = date.ToShortDateString();
        if (!today.Equals(m_dailyActivityDate))
        {
            m_dailyActivityProgress = 0;
            m_dailyActivityDate = today;
            m_dailyActivityRewardGetProgress = 0;
            DB.SetInt("ActivityRewardGetProgress", m_dailyActivityRewardGetProgress);

            SaveDailyActivityProgress();
        }
    }

    // lucky draw
    public int GetLuckyDrawTotalProgress()
    {
        ActivityLuckyDrawGift gift = m_luckyDrawGifts[m_luckyDrawGifts.Count-1];
        return gift.time;
    }

    public bool IsLukyDrawGiftGet(int index)
    {
        if (index < 0 || index >= m_luckyDrawGiftState.Length)
        {
            return false;
        }

        return m_luckyDrawGiftState[index] == 1;
    }

    /// <summary>
    /// Weighted pick over reward rows. With weights {5,3,2}, rand is in 0..9: 0-4 gives 0, 5-7
    /// gives 1, and 8-9 gives 2. If all weights are 0, Random.Range(0,0) returns 0, nothing
    /// matches, and the result is 0.
    /// </summary>
    public int LuckyDrawRandCooky()
    {
        int allWeight = 0;
        for (int i = 0; i < m_luckyDrawRewards.Count; i++)
        {
            allWeight += m_luckyDrawRewards[i].weight;
        }
        int rand = UnityEngine.Random.Range(0, allWeight);

        allWeight = 0;
        int res = 0;
        for (int i = 0; i < m_luckyDrawRewards.Count; i++)
        {
            if (rand >= allWeight && rand < allWeight + m_luckyDrawRewards[i].weight)
            {
                res = i;
                break;
            }
            allWeight += m_luckyDrawRewards[i].weight;
        }

        return res;
    }
	
	/// <summary>
	/// Same weighted pick, but using goldWeight, so draw-again rows (goldWeight 0) are never chosen
	/// unless all weights are 0.
	/// </summary>
	public int LuckyDrawRandCookyGold()
    {
        int allWeight = 0;
        for (int i = 0; i < m_luckyDrawRewards.Count; i++)
        {
            allWeight += m_luckyDrawRewards[i].goldWeight;
        }
        int rand = UnityEngine.Random.Range(0, allWeight);

        allWeight = 0;
        int res = 0;
        for (int i = 0; i < m_luckyDrawRewards.Count; i++)
        {
            if (rand >= allWeight && rand < allWeight + m_luckyDrawRewards[i].goldWeight)
            {
                res = i;
                break;
            }
            allWeight += m_luckyDrawRewards[i].goldWeight;
        }

        return res;
    }

    /// <summary>
    /// Returns scripted results: it picks a random sequence, then returns its entries in order,
    /// converted to 0-based. Sequence {3,1} yields 2, then 0, and the next call picks a new
    /// sequence. Both indices are saved so a sequence continues across sessions.
    /// </summary>
    public int LuckyDrawRand()
    {
        if (m_luckyDrawRandIndex == -1)
        {
            m_luckyDrawRandIndex = UnityEngine.Random.Range(0, m_luckyDrawRand.Count);
            m_luckyDrawRandSecIndex = 0;
        }

        int sec = m_luckyDrawRand[m_luckyDrawRandIndex].sec[m_luckyDrawRandSecIndex];
        m_luckyDrawRandSecIndex++;
        if (m_luckyDrawRandSecIndex >= m_luckyDrawRand[m_luckyDrawRandIndex].sec.Length)
        {
            m_luckyDrawRandIndex = -1;
        }

        DB.SetInt("ActivityLukyDrawRandIndex", m_luckyDrawRandIndex);
        DB.SetInt("ActivityLukyDrawRandSecIndex", m_luckyDrawRandSecIndex);

        return sec - 1;
    }

    /// <summary>
    /// Spends one free chance and counts the draw toward gift thresholds; it does not pick a reward
    /// itself. Returns false when no chance is left.
    /// </summary>
    public bool LuckyDraw()
    {
        if (LuckyDrawFreeChance > 0)
        {
            LuckyDrawFreeChance--;
            DB.SetInt("ActivityLuckyDrawChance", LuckyDrawFreeChance);

            TDGAItem.OnUse("DrawActivity", 1);

            AddLuckyDrawTimes();

            return true;
        }
        return false;
    }

    void AddLuckyDrawTimes()
    {
        LuckyDrawTimes++;
        DB.SetInt("ActivityLuckyDrawTimes", LuckyDrawTimes);
    }

    /// <summary>
    /// A draw-again row returns a free chance instead of an item; any other row is granted through
    /// AddRewardItem.
    /// </summary>
    public bool GetLuckyDrawReward(int index)
    {
        if (index < 0 || index >= m_luckyDrawRewards.Count)
        {
            return false;
        }

        if (m_luckyDrawRewards[index].isDrawAgain)
        {
            LuckyDrawFreeChance++;
            DB.SetInt("ActivityLuckyDrawChance", LuckyDrawFreeChance);
            return true;
        }

        AddRewardItem(m_luckyDrawRewards[index].rewards);

        return true;
    }

    /// <summary>
    /// True once the draw count reaches the gift's time and the gift is still unclaimed.
    /// </summary>
    public bool CanGetLuckyDrawGift(int index)
    {
        if (index < 0 || index >= m_luckyDrawGifts.Count)
        {
            return false;
        }

        if (LuckyDrawTimes >= m_luckyDrawGifts[index].time && m_luckyDrawGiftState[index] == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Marks the gift claimed and saves the state after starting the reward animation.
    /// </summary>
    public bool GetLuckyDrawGift(int index, Transform[] trans, Action endCb)
    {
        if (CanGetLuckyDrawGift(index))
        {
            HudManager.Instance.SubmitRewards("Activity", "LuckyDraw");  
            HudManager.Instance.PlayFlyRewards(m_luckyDrawGifts[index].rewards, trans, endCb);
            m_luckyDrawGiftState[index] = 1;
            DB.SetIntArray("ActivityLuckyDrawGiftState", m_luckyDrawGiftState);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Applies each item by its type. Gold and pet points are also reported to the analytics calls.
    /// A Gift item is expanded by looking up the GiftBag whose Id equals the item value and
    /// granting its rewards recursively.
    /// </summary>
    void AddRewardItem(GameRewards rewards)
    {
        for (int i = 0; i < rewards.Items.Count; ++i)
        {
            switch (rewards.Items[i].Type)
            {
                case GameRewardType.Gold:
                    PaymentManager.GetInstance().AddCoins(rewards.Items[i].Value, true);

                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", rewards.Items[i].Value, "Activity", "LuckyDraw");
                    }
                    TDGAVirtualCurrency.OnReward(rewards.Items[i].Value, "ActLuckyDraw");
                    break;
                case GameRewardType.PetPoint:
                    PetManager.Singleton.AddPetPoint(rewards.Items[i].Value);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", rewards.Items[i].Value, "Activity", "LuckyDraw");
                    }
                    break;
                case GameRewardType.Item:
                    GameUserItemManager.Instance.AddItem(rewards.Items[i].ItemId, rewards.Items[i].Value, rewards.Items[i].TimeLimit);
                    break;
                case GameRewardType.Gift:
                    {
                        GiftBag gift = CapsConfig.GiftBags.Find((p) => { return p.Id == rewards.Items[i].Value; });
                        AddRewardItem(gift.Rewards);
                    }
                    break;
            }
        }
    }

    // new activity
    public bool HasNewActivity()
    {
        List<ActivityManager.Activity> list = GetOpenedActivitiesData();
        for (int i = 0; i < list.Count; i++)
        {
            if (m_newActivityState[list[i].id-1] == 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Ids outside 1..count read as not new.
    /// </summary>
    public bool IsNewActivity(int id)
    {
        if (id < 1 || id > m_newActivityState.Length)
        {
            return false;
        }

        return m_newActivityState[id-1] == 0;
    }

    /// <summary>
    /// Saves only when the state actually changes from 0 to 1.
    /// </summary>
    public void SetActivityNotNew(int id)
    {
        if (id < 1 || id > m_newActivityState.Length)
        {
            return;
        }

        if (m_newActivityState[id-1] == 0)
        {
            m_newActivityState[id-1] = 1;
            DB.SetIntArray("ActivityNewState", m_newActivityState);
        }
    }

    /// <summary>
    /// True only when the current step has the given type and its goal is met; it does not advance
    /// the step.
    /// </summary>
    public bool InvokePhoneFareMission(ActivityPhoneFareType type)
    {
        ActivityPhoneFare currentActivity = CurrentPhoneFareActivity;

        if (currentActivity == null)
        {
            return false;
        }

        if (currentActivity.type != type)
        {
            return false;
        }
        if (IsCurrentPhoneFareMissionFinished())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Advances to the next step once the current one is met. A CHALLENGE_RANK step also clears the
    /// stored rank so that it cannot complete a later rank step.
    /// </summary>
    public bool PhoneFareMissionFinish()
    {
        if (IsCurrentPhoneFareMissionFinished())
        {
            if (CurrentPhoneFareActivity.type == ActivityPhoneFareType.CHALLENGE_RANK)
            {
                PhoneFareActivityChallengeRank = 0;
            }

            LocalUser.Current.ActivityPhoneFareProgress++;
            DB.SetInt("ActivityPhoneFareProgress", LocalUser.Current.ActivityPhoneFareProgress);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Updates the login streak before measuring. A rank step counts as done when its progress is
    /// 1; other steps are done when progress reaches param.
    /// </summary>
    public bool IsCurrentPhoneFareMissionFinished()
    {
        ActivityPhoneFare currentActivity = CurrentPhoneFareActivity;
        if (currentActivity == null)
        {
            return false;
        }

        RefreshPhoneFareMissionLogin();

        if (currentActivity.type == ActivityPhoneFareType.CHALLENGE_RANK)
        {
            return GetCurrentPhoneFareMissionProgress() == 1;
        }
        
        return GetCurrentPhoneFareMissionProgress() >= currentActivity.param;
    }

    /// <summary>
    /// Goal shown for the current step: 1 for a rank step, param for the others, and 0 when there
    /// is no step.
    /// </summary>
    public int GetCurrentPhoneFareMissionTotalProgress()
    {
        ActivityPhoneFare currentActivity = CurrentPhoneFareActivity;
        if (currentActivity == null)
        {
            return 0;
        }

        if (currentActivity.type == ActivityPhoneFareType.CHALLENGE_RANK)
        {
            return 1;
        }

        return currentActivity.param;
    }

    /// <summary>
    /// LOGIN progress is the whole days since the streak start plus one, so a start two days ago
    /// gives 3. CHALLENGE_RANK gives 1 when a rank is known and is no worse than param.
    /// </summary>
    public int GetCurrentPhoneFareMissionProgress()
    {
        ActivityPhoneFare currentActivity = CurrentPhoneFareActivity;
        if (currentActivity == null)
        {
            return 0;
        }

        switch(currentActivity.type)
        {
            case ActivityPhoneFareType.STAGE:
                return LocalUser.Current.FinishedStageCount;
            case ActivityPhoneFareType.STAR:
                return LocalUser.Current.TotalStar;
            case ActivityPhoneFareType.LOGIN:
                if (!DB.HasKey("ActivityPhoneFareLoginDate"))
                {
                    return 0;
                }
                DateTime loginDate = DateTime.Parse(DB.GetString("ActivityPhoneFareLoginDate"));
                return (Now() - loginDate).Days + 1;
            case ActivityPhoneFareType.CHALLENGE_RANK:
                if (PhoneFareActivityChallengeRank != 0 && PhoneFareActivityChallengeRank <= currentActivity.param)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            default:
                return 0;
        }
    }

    /// <summary>
    /// Tracks a streak of consecutive login days for a LOGIN step. If the gap since the streak
    /// start is exactly one more than the stored count, the count grows. If the gap is larger, a
    /// day was missed and the streak restarts today. For example, starting Monday with count 0,
    /// Tuesday (gap 1) makes the count 1, while Thursday (gap 3 &gt; 2) restarts the streak.
    /// </summary>
    public void RefreshPhoneFareMissionLogin()
    {
        ActivityPhoneFare currentActivity = CurrentPhoneFareActivity;
        if (currentActivity == null)
        {
            return;
        }

        if (currentActivity.type == ActivityPhoneFareType.LOGIN)
        {
            DateTime today = Now();
            if (!DB.HasKey("ActivityPhoneFareLoginDate"))
            {
                DB.SetString("ActivityPhoneFareLoginDate", today.ToShortDateString());
                DB.SetInt("ActivityPhoneFareLoginDay", 0);
            }
            DateTime loginDate = DateTime.Parse(DB.GetString("ActivityPhoneFareLoginDate"));
            int count = DB.GetInt("ActivityPhoneFareLoginDay");

            TimeSpan t = today - loginDate;
            if (t.Days == count + 1)
            {
                count = t.Days;
                DB.SetInt("ActivityPhoneFareLoginDay", count);
            }
            if (t.Days > count + 1)
            {
                DB.SetString("ActivityPhoneFareLoginDate", today.ToShortDateString());
                DB.SetInt("ActivityPhoneFareLoginDay", 0);
            }
        }
    }

    /// <summary>
    /// True only when the flag is set and the server time lies within the start and end dates
    /// inclusive. It reads Singleton.Now(), so an instance must already exist.
    /// </summary>
    public static bool IsZalrerelParamPhoneFareActivityOpen()
    {
        if(HasZalrerelActiviyPhoneFareParam)
        {
            DateTime time = ActivityManager.Singleton.Now();
            if (time.CompareTo(ZalrerelActiviyPhoneFareStart) >= 0 && time.CompareTo(ZalrerelActiviyPhoneFareEnd) <= 0)
            {
                return true;
            }
            return false;
        }
        return false;
    }
}
