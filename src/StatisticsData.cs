/*
 * Keeps a player's running gameplay statistics (counters, per-stage records for normal and riddle
 * stages, and fixed-length per-index tallies) and saves them as JSON. Call Init after creating or
 * loading an instance, before any index-based update: it replaces null lists and pads them with
 * zeros, so AddEatBlock, FinishedChallengeStage and PayGetGolds can index straight into them.
 * GetStageStatistics uses GlobalVars.CurAppFlow to choose between the normal and riddle stage
 * lists, and grows the chosen list first. Each StageStatistics record times one play through
 * StartPlay and EndPlay and counts item uses per game mode. Save always serializes
 * LocalUser.Current.GameStatistics, whichever instance it is called on.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class StatisticsData
{
    public int MaxCombo { get; set; }
    public int MaxOneStepEatIce { get; set; }
    public int MaxOneStepEatBottle { get; set; }
    public int MaxOneStepEatCage { get; set; }
    public int MaxOneStepEatColorBomb { get; set; }
    public int MaxOneStepEatCream { get; set; }
    public int MaxOneStepEatTimeBomb { get; set; }
    public int MaxUseHammerInGame { get; set; }
    public int MaxUse5MoreStepInGame { get; set; }
    public int LeftZeroStepInGame { get; set; }

    public bool HasPayment { get; set; }
    public int TotalCostGold { get; set; }
    public int TotalMoveSteps { get; set; }
    public int TotalUseHeart { get; set; }
    public int TotalusePetPoint { get; set; }
    public int ContinuousLoginCount { get; set; }
    public int PetTotalLevel { get; set; }
    public int TotalSentiment { get; set; }
    public int SendHeartCount { get; set; }
    public int GetHeartCount { get; set; }
    public int DeleteFriendCount { get; set; } 
    public int UnLockBlockHelpCount { get; set; }
    public int PlayCount { get; set; }
    /// <summary>
    /// Each list-backed property's setter replaces the whole list and accepts null, so an assigned
    /// or deserialized value can leave the field null until Init runs again.
    /// </summary>
    private List<int> m_unlockBoxHelps = new List<int>();
    public List<int> UnLockBoxHelpCount { get { return m_unlockBoxHelps; } set { m_unlockBoxHelps = value; } }
    public int FriendCount { get; set; }

    private List<int> m_openBoxGolds = new List<int>();
    public List<int> OpenBoxUseGold { get { return m_openBoxGolds; } set { m_openBoxGolds = value; } }

    private List<StageStatistics> m_riddleStageDatas = new List<StageStatistics>();
    private List<StageStatistics> m_stagedatas = new List<StageStatistics>();
    private List<int> m_finishedStages = new List<int>();
    public List<int> ChallengeStageFinished { get { return m_finishedStages; } set { m_finishedStages = value; } }

    private List<int> m_totalEatBlocks = new List<int>();
    public List<int> TotalEatSomeBlocks { get { return m_totalEatBlocks; } set { m_totalEatBlocks = value; } }

    private List<int> m_payGetGolds = new List<int>();
    public List<int> PayGolds { get { return m_payGetGolds; } set { m_payGetGolds = value; } }

    public List<StageStatistics> Stages { get { return m_stagedatas; } set { m_stagedatas = value; } }
    public List<StageStatistics> RiddleStages { get { return m_riddleStageDatas; } set { m_riddleStageDatas = value; } }

    public float MaxPurchase { get; set; }
    /// <summary>
    /// Unlike the other lists, this has no initializer and stays null until Init or a caller
    /// assigns it.
    /// </summary>
    public List<int> UsedItems { get; set; }
    public int UseAddStepItemAfterFail3Times { get; set; }
    public int UseGoldAfterFail3Times { get; set; }
    public int Failed3TimesWithItemCount { get; set; }
    public int Failed3TimesWithGoldCount { get; set; }
    public int DontUseHeartItemWhenNoHeart { get; set; }
    public int DontUseGoldWhenNoHeart { get; set; }
    public int NoHeartWithItemCount { get; set; }
    public int NoHeartWithCoinsCount { get; set; }
    public int FinishedStage { get; set; }

    /// <summary>
    /// Init only grows lists and never trims them, so lists already longer than these targets keep
    /// their extra entries.
    /// </summary>
    public void Init()
    {
        if (m_totalEatBlocks == null)
        {
            m_totalEatBlocks = new List<int>();
        }

        if (m_finishedStages == null)
        {
            m_finishedStages = new List<int>();
        }

        if (m_payGetGolds == null)
        {
            m_payGetGolds = new List<int>();
        }

        if (UsedItems == null)
        {
            UsedItems = new List<int>();
        }

        if (m_stagedatas == null)
        {
            m_stagedatas = new List<StageStatistics>();
        }
        if (m_riddleStageDatas == null)
        {
            m_riddleStageDatas = new List<StageStatistics>();
        }

        if (m_openBoxGolds == null)
        {
            m_openBoxGolds = new List<int>();
        }

        if (m_unlockBoxHelps == null)
        {
            m_unlockBoxHelps = new List<int>();
        }


        // Each pass adds at most one zero, and the list reaches length i after pass i. An empty
        // list therefore ends with 47 entries (indices 0 to 46), which are the slots AddEatBlock
        // reaches with color values 1 to 47.
        for (int i = 1; i < 48; i++)
        {
            if (m_totalEatBlocks.Count <= i)
            {
                m_totalEatBlocks.Add(0);
            }
        }

        // A loop from 0 to n - 1 leaves at least n entries, so UsedItems gets 29 slots,
        // ChallengeStageFinished 6 and PayGolds 15.
        for (int i = 0; i < 29; i++)
        {
            if (UsedItems.Count <= i)
            {
                UsedItems.Add(0);
            }
        }

        for (int i = 0; i < 6; i++)
        {
            if (m_finishedStages.Count <= i)
            {
                m_finishedStages.Add(0);
            }
        }

        for (int i = 0; i < 15; i++)
        {
            if (m_payGetGolds.Count <= i)
            {
                m_payGetGolds.Add(0);
            }
        }
        // These targets are read from LocalUser.Current and RiddleManager.Singleton, so both must
        // be set up before Init is called.
        while (m_stagedatas.Count < LocalUser.Current.StageAvailableCount)
        {
            m_stagedatas.Add(new StageStatistics());
        }
        while (m_riddleStageDatas.Count < RiddleManager.Singleton.GetRiddleTotoalCount())
        {
            m_riddleStageDatas.Add(new StageStatistics());
        }
        // Box lists get four entries per riddle stage, so 10 riddle stages give 40 entries in
        // OpenBoxUseGold and in UnLockBoxHelpCount.
        int totalRiddleBoxCount = RiddleManager.Singleton.GetRiddleTotoalCount()*4;
        while (m_openBoxGolds.Count < totalRiddleBoxCount)
        {
            m_openBoxGolds.Add(0);
        }
        while (m_unlockBoxHelps.Count < totalRiddleBoxCount)
        {
            m_unlockBoxHelps.Add(0);
        }
    }

    /// <summary>
    /// Returns the live stored record for the current stage, so changes made to the returned object
    /// are kept and written by the next Save.
    /// </summary>
    public StageStatistics GetStageStatistics()
    {
        if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
        {
            if (m_stagedatas.Count < LocalUser.Current.StageAvailableCount)
            {
                int missingCount = LocalUser.Current.StageAvailableCount - m_stagedatas.Count;
                // The loop runs missingCount + 1 times. For example, 5 entries and 8 available
                // stages leave 9 entries.
                for (int i = 0; i <= missingCount; i++)
                {
                    m_stagedatas.Add(new StageStatistics());
                }
            }

            // CurStageNum is 1-based. If it is zero, negative or past the list, a new detached
            // record is returned, and changes to it are never stored.
            if (GlobalVars.CurStageNum > 0 && GlobalVars.CurStageNum <= m_stagedatas.Count)
            {
                return m_stagedatas[GlobalVars.CurStageNum - 1];
            }
            else
            {
                return new StageStatistics();
            }
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            if (m_riddleStageDatas.Count < RiddleManager.Singleton.GetRiddleTotoalCount())
            {
                int missingCount = RiddleManager.Singleton.GetRiddleTotoalCount() - m_riddleStageDatas.Count;
                for (int i = 0; i <= missingCount; i++)
                {
                    m_riddleStageDatas.Add(new StageStatistics());
                }
            }
            // RiddleManager.Singleton.CurStageNum is used as a 1-based index with no range check,
            // so a value of 0 or one past the list throws.
            return m_riddleStageDatas[RiddleManager.Singleton.CurStageNum - 1];
        }

        return new StageStatistics();
    }

    /// <summary>
    /// The short JsonProperty names keep each per-stage entry small in the saved JSON string.
    /// </summary>
    public class StageStatistics
    {
        [JsonProperty("w")] public int WinCount { get; set; }
        [JsonProperty("f")] public int FaileCount { get; set; }
        [JsonProperty("f1")] public int FaileCount1 { get; set; }
        [JsonProperty("f2")] public int FaileCount2 { get; set; }
        [JsonProperty("f3")] public int FaileCount3 { get; set; }
        [JsonProperty("f4")] public int FaileCount4 { get; set; }
        [JsonProperty("q")] public int QuitCount { get; set; }
        [JsonProperty("p")] public int PlayTime { get; set; }
        [JsonProperty("u")] public int UseSteps { get; set; }
        [JsonProperty("q1")] public int QuitStep { get; set; }

        [JsonProperty("i1")] public List<int> Items1 { get; set; }
        [JsonProperty("i2")] public List<int> Items2 { get; set; }

        public StageStatistics()
        {
            Items1 = new List<int>();
            Items2 = new List<int>();
        }

        /// <summary>
        /// PlayTime first holds the start timestamp in whole seconds. EndPlay then replaces it with
        /// the elapsed time, so the two calls must come in this order and once each per play.
        /// </summary>
        public void StartPlay()
        {
            PlayTime = (int) UnityEngine.Time.realtimeSinceStartup;
        }

        public void EndPlay()
        {
            // Both timestamps are truncated to whole seconds. For example, a start at 100.7 and an
            // end at 160.2 give 160 - 100 = 60.
            PlayTime = (int) UnityEngine.Time.realtimeSinceStartup - PlayTime;
        }

        /// <summary>
        /// Lists are sized lazily here because deserialized or new records may hold empty lists.
        /// </summary>
        public void UserItem(PurchasedItem item)
        {
            // When fewer than 10 entries exist, ten more zeros are appended, so an empty list
            // becomes 10 long. The same applies to Items2 with 7.
            if (Items1.Count < 10)
            {
                for (int i = 0; i < 10; i++)
                {
                    Items1.Add(0);
                }
            }

            if (Items2.Count < 7)
            {
                for (int i = 0; i < 7; i++)
                {
                    Items2.Add(0);
                }
            }

            // Normal and riddle play share the Items1 counters. Challenge play uses Items2, which
            // has no slots for BlockQuest or the pre-game items. Any other flow records nothing.
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                if (item == PurchasedItem.ItemInGame_Hammer)
                {
                    Items1[0]++;
                }
                if (item == PurchasedItem.ItemInGame_Resort)
                {
                    Items1[1]++;
                }
                if (item == PurchasedItem.ItemInGame_Rainbow)
                {
                    Items1[2]++;
                }
                if (item == PurchasedItem.ItemInGame_Exchange)
                {
                    Items1[3]++;
                }

                if (item == PurchasedItem.ItemAfterGame_PlusStep)
                {
                    Items1[4]++;
                }
                if (item == PurchasedItem.ItemAfterGame_PlusBombTime)
                {
                    Items1[5]++;
                }
                if (item == PurchasedItem.ItemAfterGame_PlusBombTimeAndStep)
                {
                    Items1[6]++;
                }
                if (item == PurchasedItem.ItemAfterGame_BlockQuest)
                {
                    Items1[7]++;
                }

                if (item == PurchasedItem.ItemPreGame_AddEatColor)
                {
                    Items1[8]++;
                }
                if (item == PurchasedItem.ItemPreGame_AddBomb)
                {
                    Items1[9]++;
                }
            }
            else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                if (item == PurchasedItem.ItemInGame_Hammer)
                {
                    Items2[0]++;
                }
                if (item == PurchasedItem.ItemInGame_Resort)
                {
                    Items2[1]++;
                }
                if (item == PurchasedItem.ItemInGame_Rainbow)
                {
                    Items2[2]++;
                }
                if (item == PurchasedItem.ItemInGame_Exchange)
                {
                    Items2[3]++;
                }
                if (item == PurchasedItem.ItemAfterGame_PlusStep)
                {
                    Items2[4]++;
                }
                if (item == PurchasedItem.ItemAfterGame_PlusBombTime)
                {
                    Items2[5]++;
                }
                if (item == PurchasedItem.ItemAfterGame_PlusBombTimeAndStep)
                {
                    Items2[6]++;
                }
            }
        }
    }

    /// <summary>
    /// stage is a 0-based index into the six slots that Init creates, so only values 0 to 5 are
    /// valid after Init.
    /// </summary>
    public void FinishedChallengeStage(int stage)
    {
        m_finishedStages[stage]++;
    }

    /// <summary>
    /// Color values map to slot value - 1. For example, a color of value 3 adds count to index 2,
    /// and a value of 0 would index -1 and throw.
    /// </summary>
    public void AddEatBlock(TBlockColor color, int count = 1)
    {
        m_totalEatBlocks[(int) color - 1] += count;
    }

    /// <summary>
    /// index must fall inside the 15 slots that Init creates. A gold of zero or less is ignored, so
    /// the tallies never decrease through this method.
    /// </summary>
    public void PayGetGolds(int index, int gold)
    {
        if (gold > 0)
        {
            m_payGetGolds[index] += gold;
        }
    }

    public void Save()
    {
        // When the current user has no statistics object, nothing is written and the stored value
        // stays unchanged.
        if (LocalUser.Current.GameStatistics == null)
            return;

        // The whole object graph, including every stage record, is stored as one JSON string under
        // the "GameStatistics" key.
        DB.SetString("GameStatistics", JsonConvert.SerializeObject(LocalUser.Current.GameStatistics));
    }
}
