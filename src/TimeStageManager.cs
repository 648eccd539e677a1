/*
 * Runs a timed bonus event in which three chosen stages pay rewards for two days, with its state
 * saved in DB keys so a restart resumes it. Init reads the saved end time and wipes all saved
 * event keys once it has passed, loads the reward table, then calls StartTimeStage. StartTimeStage
 * either opens a new event or rebuilds the running one from saved keys. Paying players get a
 * designed set keyed by their available stage count; others get three random stages inside a
 * weekend window. Finished records cleared targets, and CanCollect and CollectRewards hand out one
 * reward per step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

public class TimeStageManager : BaseManager
{
    /// <summary>
    /// One target of the event: the stage number to clear and the rewards it pays; Rewards stays
    /// null when its config text fails to parse.
    /// </summary>
    public class TimeStage
    {
        public int Stage { get; set; }

        public GameRewards Rewards { get; set; }
    }

    public enum TimeStageType
    {
        None,
        Random,
        Design,
    }

    /// <summary>
    /// Reward table rows keyed by the table's first column, each holding exactly three entries.
    /// Designed events use the row whose key equals the available stage count, and random events
    /// use row 99999.
    /// </summary>
    private Dictionary<int, List<TimeStage>> m_timeStageMap;
    /// <summary>
    /// Stage numbers of the current targets, in the same order as m_targetRewards; Finished
    /// searches this list.
    /// </summary>
    private List<int> m_targetStages { get; set; }
    /// <summary>
    /// Reward entries of the current event; the random path writes its chosen stage numbers into
    /// the row 99999 objects, so the map itself changes.
    /// </summary>
    private List<TimeStage> m_targetRewards;

    public static TimeStageManager Instance;
    private TimeStageType m_stageType;

    private DateTime m_endTime;

    private bool m_active;

    /// <summary>
    /// Building a second instance throws; Reload clears Instance first so its new instance passes
    /// this check.
    /// </summary>
    public TimeStageManager()
    {
        if (Instance == null)
        {
            Instance = this;
            Init();
        }
        else
        {
            throw new Exception("重复的单例!");
        }
    }

    public override void Reload()
    {
        Instance = null;
        new TimeStageManager();
    }

    private void Init()
    {
        // With the feature switch off nothing loads, so the map and both target lists stay null.
        if (!GameEnviroment.Instance.OpenTimeStage)
        {
            return;
        }

        m_stageType = (TimeStageType)DB.GetInt("TimeStageType", 0);
        m_targetRewards = new List<TimeStage>();

        // A missing key gives DateTime.MinValue, which is never later than now and so falls into
        // the reset below.
        m_endTime = new DateTime(DB.GetLong("TimeStageEndTime", DateTime.MinValue.Ticks));
        // Once the end time has passed, every saved index goes to -1 and the stage list and type
        // keys are removed, so StartTimeStage sees no event and may open a new one.
        if (m_endTime <= GlobalVars.TimeNow)
        {
            m_endTime = DateTime.MinValue;
            DB.SetLong("TimeStageEndTime", DateTime.MinValue.Ticks);
            m_stageType = TimeStageType.None;

            DB.SetInt("TimeStageRewardIndex", -1);
            DB.SetInt("TimeStageFinishedIndex", -1);
            DB.SetInt("TimeStageCurrentIndex", -1);
            DB.DeleteKey("TimeStages");
            DB.DeleteKey("TimeStageType");
        }

        var stages = DB.GetIntArray("TimeStages");
        if (stages != null)
        {
            m_targetStages = new List<int>(stages);
        }
        else
        {
            m_targetStages = new List<int>();
        }

        m_timeStageMap = new Dictionary<int, List<TimeStage>>();

        var allTextCsv = ResourceManager.Singleton.LoadTextFile("TimeStage");
        var configOperator = new ConfigOperator();
        var rewardConfigs = configOperator.ReadTextTable(allTextCsv, new string[] { "\t", " " });
        foreach (var item in rewardConfigs)
        {
            var timeGroup = new List<TimeStage>();
            // Columns 1 to 3 each hold text split on '|' into a stage number and a reward string.
            for (int index = 0; index < 3; index++)
            {
                var timeStage = new TimeStage();
                var ary = item[index + 1].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                // A reward string that fails to translate is logged and left null, while the stage
                // number is still read.
                try
                {
                    timeStage.Rewards = CapsConfig.TranslateStrToRewards(ary[1]);
                }
                catch
                {
                    Debug.Log("TimeStage:" + item[0] + "配置错误!");
                }

                timeStage.Stage = ary[0].ToInt();
                timeGroup.Add(timeStage);
            }

            // A repeated first-column key throws on Add.
            m_timeStageMap.Add(item[0].ToInt(), timeGroup);
        }

        StartTimeStage();
    }

    public TimeStageType StageType
    {
        get
        {
            return m_stageType;
        }
    }

    public DateTime EndTime
    {
        get
        {
            return m_endTime;
        }
    }

    /// <summary>
    /// Returns the reward entries, not the int list of stage numbers.
    /// </summary>
    public List<TimeStage> TargetStages
    {
        get
        {
            return m_targetRewards;
        }
    }

    /// <summary>
    /// Also requires the global switch, so turning it off hides an event already marked active.
    /// </summary>
    public bool Active
    {
        get
        {
            return GameEnviroment.Instance.OpenTimeStage && m_active;
        }
    }

    public int RewardIndex { get; private set; }

    public int CurrentIndex { get; private set; }

    public int FinishedStageIndex { get; private set; }

    public bool StageClear { get; private set; }

    public bool FirstActivite { get; set; }

    public void StartTimeStage()
    {
        if (!GameEnviroment.Instance.OpenTimeStage)
        {
            return;
        }

        // A new event opens only with more than 29 stages available and no saved end time;
        // otherwise the else-if branches rebuild a running event from saved keys.
        if (LocalUser.Current.StageAvailableCount > 29 && EndTime == DateTime.MinValue)
        {
            m_active = true;
            var type = (TimeStageType)DB.GetInt("TimeStageType", TimeStageType.None.ToInt());
            if (type == TimeStageType.None)
            {
                // Players whose PayScore exceeds the normal threshold get the designed event; the
                // rest get the random one.
                if (LocalUser.Current.PayScore > CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val)
                {
                    type = TimeStageType.Design;
                }
                else
                {
                    type = TimeStageType.Random;
                }
            }

            if (type == TimeStageType.Design)
            {
                // Starts only when the available count equals a row key exactly; a row keyed 40
                // fires at 40 but not at 41.
                if (m_timeStageMap.ContainsKey(LocalUser.Current.StageAvailableCount))
                {
                    m_targetStages.Clear();
                    m_targetRewards = m_timeStageMap[LocalUser.Current.StageAvailableCount];
                    m_targetStages = new List<int>(
                        from p in m_targetRewards
                        select
                            p.Stage);

                    m_stageType = TimeStageType.Design;
                    DB.SetInt("TimeStageType", m_stageType.ToInt());

                    CurrentIndex = 0;

                    // The trigger count is saved so the restart path can find the same row;
                    // designed events do not save the stage list itself.
                    DB.SetInt("TimeStageTrigger", LocalUser.Current.StageAvailableCount);

                    DB.SetInt("TimeStageCurrentIndex", CurrentIndex);

                    m_endTime = GlobalVars.TimeNow.AddDays(2);
                    DB.SetLong("TimeStageEndTime", m_endTime.Ticks);

                    FirstActivite = true;

                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddDesignEvent("TimeStage:PaymentUserStart");
                        GA_Wrapper.AddDesignEvent("TimeStage:PaymentUserStart" + LocalUser.Current.StageAvailableCount);
                        GA_Wrapper.AddDesignEvent("TimeStage:TotalStart");
                    }
                }
                else
                {
                    m_active = false;
                }
            }
            else
            {
                m_active = false;
                // DayOfWeek counts Sunday as 0 and Saturday as 6, so this accepts Friday, Saturday
                // and Sunday; with the hour checks below, the window runs from Friday 15:00 to
                // Sunday 15:59.
                if ((GlobalVars.TimeNow.DayOfWeek.ToInt() >= 5 || GlobalVars.TimeNow.DayOfWeek == DayOfWeek.Sunday) &&
                    GlobalVars.TimeNow.DayOfWeek.ToInt() <= 7)
                {
                    m_active = true;
                    if (GlobalVars.TimeNow.DayOfWeek == DayOfWeek.Friday)
                    {
                        if (GlobalVars.TimeNow.Hour < 15)
                        {
                            m_active = false;
                        }
                    }

                    if (GlobalVars.TimeNow.DayOfWeek == DayOfWeek.Sunday)
                    {
                        if (GlobalVars.TimeNow.Hour > 15)
                        {
                            m_active = false;
                        }
                    }
                }

                // TestTimeStage opens the window on any day; the remaining-stage check below still
                // applies.
                if (GameEnviroment.Instance.TestTimeStage)
                {
                    m_active = true;
                }

                // Needs more than 10 stages left beyond the available count, since the three
                // targets lie 9 to 13 stages ahead.
                if (CapsConfig.TotalStageCount - LocalUser.Current.StageAvailableCount > 10 && m_active)
                {
                    m_targetStages.Clear();
                    var randomer = new System.Random(GlobalVars.TimeNow.Millisecond);
                    var current = LocalUser.Current.StageAvailableCount;
                    // Next excludes its upper bound, so the gaps are 2–3, 3–4 and 4–6; with 40
                    // available and gaps 3, 4 and 5, the targets are 43, 47 and 52.
                    var offset = randomer.Next(2, 4);
                    current += offset;
                    m_targetStages.Add(current);
                    offset = randomer.Next(3, 5);
                    current += offset;
                    m_targetStages.Add(current);
                    offset = randomer.Next(4, 7);
                    current += offset;
                    m_targetStages.Add(current);
                    DB.SetIntArray("TimeStages", m_targetStages.ToArray());

                    m_stageType = TimeStageType.Random;
                    m_targetRewards = m_timeStageMap[99999];
                    // Row 99999 has three entries, matching the three targets just added, so each
                    // index exists in m_targetStages.
                    for (int index = 0; index < m_targetRewards.Count; index++)
                    {
                        m_targetRewards[index].Stage = m_targetStages[index];
                    }

                    DB.SetInt("TimeStageType", m_stageType.ToInt());

                    CurrentIndex = 0;
                    DB.SetInt("TimeStageCurrentIndex", CurrentIndex);

                    m_endTime = GlobalVars.TimeNow.AddDays(2);
                    DB.SetLong("TimeStageEndTime", m_endTime.Ticks);
                    FirstActivite = true;

                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddDesignEvent("TimeStage:FreeUserStart");
                        GA_Wrapper.AddDesignEvent("TimeStage:TotalStart");
                    }
                }
                else
                {
                    m_active = false;
                }
            }
        }
        else if (m_stageType == TimeStageType.Random)
        {
            // Restores a running random event: its stage numbers come from the saved TimeStages
            // array, which must hold at least three values.
            m_targetRewards = m_timeStageMap[99999];
            for (int index = 0; index < m_targetRewards.Count; index++)
            {
                m_targetRewards[index].Stage = m_targetStages[index];
            }

            m_active = true;
        }
        else if (m_stageType == TimeStageType.Design)
        {
            m_targetStages.Clear();
            // Restores a designed event through the row of the saved trigger count.
            m_targetRewards = m_timeStageMap[DB.GetInt("TimeStageTrigger")];
            m_targetStages = new List<int>(
                m_targetRewards.Select((p) =>
                {
                    return p.Stage;
                }));
            m_active = true;
        }

        // Progress is read back from the saved keys, so on a fresh start the 0 just written for
        // CurrentIndex returns here.
        RewardIndex = DB.GetInt("TimeStageRewardIndex", -1);
        FinishedStageIndex = DB.GetInt("TimeStageFinishedIndex", -1);
        CurrentIndex = DB.GetInt("TimeStageCurrentIndex", -1);

        // An event whose last reward is already taken (RewardIndex 2 for three targets) is
        // switched off while its time still runs.
        if (m_active && m_endTime > GlobalVars.TimeNow)
        {
            if (RewardIndex == m_targetStages.Count - 1)
            {
                m_active = false;
            }
        }
    }

    public bool IsTimeStage(int stageNum)
    {
        if (TargetStages == null)
        {
            return false;
        }

        // True for a target not yet finished: with targets 43, 47 and 52 and FinishedStageIndex 0,
        // only 47 and 52 count.
        int index = TargetStages.FindIndex((p) =>
        {
            return p.Stage == stageNum;
        });
        return Active && TargetStages != null && !StageClear && index != -1 && index > FinishedStageIndex;
    }

    public void Finished(int stage)
    {
        if (!GameEnviroment.Instance.OpenTimeStage)
        {
            return;
        }
        
        // Targets may be finished out of order; FinishedStageIndex then jumps to that index, so
        // earlier targets stop counting in IsTimeStage.
        int index = m_targetStages.IndexOf(stage);
        if (index == -1)
        {
            return;
        }

        // Clearing the last target moves CurrentIndex past the list and sets StageClear, which is
        // kept in memory and not saved.
        if (index == m_targetStages.Count - 1)
        {
            CurrentIndex = m_targetStages.Count;
            FinishedStageIndex = m_targetRewards.Count - 1;
            StageClear = true;
        }
        else if (index != -1)
        {
            CurrentIndex = index + 1;
            FinishedStageIndex = index;
        }
        else
        {
            CurrentIndex = -1;
            FinishedStageIndex = -1;
        }

        DB.SetInt("TimeStageCurrentIndex", CurrentIndex);
        DB.SetInt("TimeStageFinishedIndex", FinishedStageIndex);
    }

    public void CloseTimeStage()
    {
        m_active = false;
    }

    public bool CanCollect()
    {
        if (!GameEnviroment.Instance.OpenTimeStage)
        {
            return false;
        }

        // CurrentIndex -1 means no event has started.
        if (CurrentIndex == -1)
        {
            return false;
        }

        // RewardIndex 2 means all three rewards are taken.
        if (RewardIndex == 2)
        {
            return false;
        }

        bool returnValue = false;
        // The first reward can be claimed once the event starts; each later one needs
        // FinishedStageIndex above the last claimed index, so after claiming index 0 the next
        // claim waits for FinishedStageIndex 1.
        if (RewardIndex == -1)
        { 
            returnValue = true;
        }
        else if (RewardIndex >= 0 && RewardIndex < FinishedStageIndex)
        {
            returnValue = true;
        }

        return returnValue;
    }

    public bool CollectRewards(Transform[] items, Action callback = null)
    {
        if (!GameEnviroment.Instance.OpenTimeStage)
        {
            return false;
        }

        GameRewards rewards = null;
        if (CanCollect())
        {
            // The index advances and is saved before the null check, so a reward that failed to
            // parse still uses up its turn and returns false.
            RewardIndex++; 
            rewards = m_targetRewards[RewardIndex].Rewards;
            DB.SetInt("TimeStageRewardIndex", RewardIndex);
            if (rewards != null)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    if (LocalUser.Current.PayScore > CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val)
                    {
                        GA_Wrapper.AddDesignEvent("TimeStage:PaymentUserReward_" + (RewardIndex + 1));
                    }
                    else
                    {
                        GA_Wrapper.AddDesignEvent("TimeStage:FreeUserReward" + (RewardIndex + 1));
                    }

                    foreach (var item in rewards.Items)
                    {
                        if (item.Type == GameRewardType.Gold)
                        {
                            GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "Coins", item.Value, "TimeStage", "GetCoins");
                        }
                        else if (item.Type == GameRewardType.Item)
                        {
                            // Item ids are logged with underscores removed.
                            GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, item.ItemId.ToString().Replace("_", string.Empty), item.Value, "TimeStage", "GetItems");
                        }
                        else if (item.Type == GameRewardType.PetPoint)
                        {
                            GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "PetPoint", item.Value, "TimeStage", "GetPetPoints");
                        }
                    }
                }

                // Hands the rewards, target transforms and callback to the HUD; only this path
                // returns true.
                HudManager.Instance.PlayFlyRewards(rewards, items, callback, 0.6f);
                return true;
            }

            return false;
        }

        return false;
    }
}
