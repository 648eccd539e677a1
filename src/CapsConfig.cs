using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// The game's configuration, read from the data files in Resources: CapsConfig.txt (Key/Value settings), GameItems,
/// GiftBags, HardStages, Blockers, BlockerTips and AreaTips. Match3Application creates it with new CapsConfig().
/// </summary>
public class CapsConfig
{
    /// <summary>A change of LocalUser.HardScore / PayScore: val the first time, valWhenRepeat after.</summary>
    public class ScoreChange
    {
        public float val;
        public float valWhenRepeat;
    }

    public static CapsConfig Instance { get; private set; }

    public static int TotalStageCount;
    /// <summary>The last stage of each map area.</summary>
    public static int[] MapAreaEndStageArray;
    /// <summary>The camera's end z in each map area (CustomConfig.InitBuildConfig sets it).</summary>
    public static float[] MapAreaEndPoszArray;
    public static float MapStartPosZ;
    public static float[] Map2FogColor;
    /// <summary>Hours a riddle box takes to open, per box.</summary>
    public static int[] RiddleBoxOpenTime;
    public static int PetSpinNeedPoint;
    /// <summary>Challenge rank rewards (coins) for rooms under 500, 1000, 10000 and more users, per rank group.</summary>
    public static int[] ChallengeGold499;
    public static int[] ChallengeGold999;
    public static int[] ChallengeGold9999;
    public static int[] ChallengeGold99999;
    public static int[] ChallengeReputation;
    /// <summary>Coins for passing each of the 5 challenge stages the first time / again.</summary>
    public static int[] ChallengeFirstReward;
    public static int[] ChallengeReward;

    public static List<GameItem> GameItems = new List<GameItem>();
    public static List<GiftBag> GiftBags = new List<GiftBag>();
    public static List<HardStage> HardStages = new List<HardStage>();
    public static List<BlockerData> Blockers = new List<BlockerData>();
    /// <summary>The blockers of each map area.</summary>
    public static List<List<BlockerData>> MapBlockers = new List<List<BlockerData>>();
    /// <summary>The tip of each blocker, in the order of Blockers.</summary>
    public static List<StoryData> BlockerTips;
    public static List<StoryData> AreaTips = new List<StoryData>();
    private static List<StoryData> m_afterBlockTips = new List<StoryData>();

    public int OpenChallengeStageNum;
    public int OpenDailyRewardsStageNum;
    public int OpenMissionStageNum;
    public int OpenActivityStageNum;
    public int OpenMapStory;
    /// <summary>Seconds until the next heart.</summary>
    public int GetHeartInterval;
    public float GameSpeed = 1f;
    /// <summary>
    /// The stages each of the 5 challenge stages (progress 0..4) is drawn from. The first stage is drawn while the
    /// challenge screen still has progress -1, so -1 holds the first list too.
    /// </summary>
    public Dictionary<int, List<int>> ChallengeLeve = new Dictionary<int, List<int>>();
    public Dictionary<HardScores, ScoreChange> HardScoresMap = new Dictionary<HardScores, ScoreChange>();
    public Dictionary<PayScores, ScoreChange> PayScoresMap = new Dictionary<PayScores, ScoreChange>();

    public CapsConfig()
    {
        // Set before anything is read, so Instance already points at this object while the rest of
        // the constructor runs.
        Instance = this;
        var config = new ConfigOperator("CapsConfig");
        TotalStageCount = config.GetIntValue("TotalStageCount");
        MapAreaEndStageArray = ParseStringToIntArray(config.GetStringValue("MapAreaEndStage"));
        // Invariant culture, so "1.5" keeps its decimal point under locales that use a comma.
        MapStartPosZ = Convert.ToSingle(config.GetStringValue("MapStartPosZ"), CultureInfo.InvariantCulture);
        // Empty parts are not dropped here, so the value must be a full list of numbers. An empty
        // part fails to parse.
        Map2FogColor = config.GetStringValue("Map2FogColor").Split(',').Select(p => Convert.ToSingle(p, CultureInfo.InvariantCulture)).ToArray();
        RiddleBoxOpenTime = ParseStringToIntArray(config.GetStringValue("RiddleBoxOpenTime"));
        PetSpinNeedPoint = config.GetIntValue("PetSpinNeedPoint");
        ChallengeGold499 = ParseStringToIntArray(config.GetStringValue("ChallengeGold499"));
        ChallengeGold999 = ParseStringToIntArray(config.GetStringValue("ChallengeGold999"));
        ChallengeGold9999 = ParseStringToIntArray(config.GetStringValue("ChallengeGold9999"));
        ChallengeGold99999 = ParseStringToIntArray(config.GetStringValue("ChallengeGold99999"));
        ChallengeReputation = ParseStringToIntArray(config.GetStringValue("ChallengeReputation"));
        ChallengeFirstReward = ParseStringToIntArray(config.GetStringValue("ChallengeFirstReward"));
        ChallengeReward = ParseStringToIntArray(config.GetStringValue("ChallengeReward"));
        // Reads ChallengeLevel1, ChallengeLevel2 ... and stops at the first empty one. Keys count
        // from 1, entries from 0: ChallengeLevel1..5 fill entries 0..4.
        for (int i = 1; config.GetStringValue("ChallengeLevel" + i) != string.Empty; i++)
        {
            ChallengeLeve[i - 1] = ParseStringToIntArray(config.GetStringValue("ChallengeLevel" + i)).ToList();
        }
        // ChallengeLevel1 must be present, or entry 0 is missing here. -1 and 0 share one list
        // object, so a change to one shows in the other.
        ChallengeLeve[-1] = ChallengeLeve[0];
        OpenChallengeStageNum = config.GetIntValue("OpenChallengeStageNum");
        OpenDailyRewardsStageNum = config.GetIntValue("OpenDailyRewardsStageNum");
        OpenMissionStageNum = config.GetIntValue("OpenMissionStageNum");
        OpenActivityStageNum = config.GetIntValue("OpenActivityStageNum");
        OpenMapStory = config.GetIntValue("OpenMapStory");
        GetHeartInterval = config.GetIntValue("GetHeartInterval");
        // Each member M reads the key "HardM" (and "PayM" below). A missing value reads as 0.
        foreach (HardScores reason in Enum.GetValues(typeof(HardScores)))
        {
            HardScoresMap[reason] = ReadScore(config, "Hard" + reason);
        }
        foreach (PayScores reason in Enum.GetValues(typeof(PayScores)))
        {
            PayScoresMap[reason] = ReadScore(config, "Pay" + reason);
        }
        CustomConfig.Init(config);
        CustomConfig.InitBuildConfig(config);

        // A new list, so building CapsConfig again does not double the hard stages.
        HardStages = new List<HardStage>();
        LoadConfigFile("HardStages", (values) =>
        {
            HardStages.Add(new HardStage { StageNum = values[0].ToInt(), Rewards = TranslateStrToRewards(values[1]) });
        });
    }

    private static ScoreChange ReadScore(ConfigOperator config, string key)
    {
        var values = config.GetStringValue(key).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => Convert.ToSingle(p, CultureInfo.InvariantCulture)).ToArray();
        // "5" gives val 5 and valWhenRepeat 0; "5,2" gives 5 and 2; an empty value gives 0 and 0.
        return new ScoreChange { val = values.Length > 0 ? values[0] : 0, valWhenRepeat = values.Length > 1 ? values[1] : 0 };
    }

    /// <summary>
    /// Calls the callback with the tab-separated values of each line of the data file NAME.
    /// </summary>
    public static void LoadConfigFile(string name, Action<string[]> callback)
    {
        foreach (var values in new ConfigOperator().ReadTextTable(ResourceManager.Singleton.LoadTextFile(name), new[] { "\t" }))
        {
            callback(values);
        }
    }

    /// <summary>
    /// "1,2,3" to {1, 2, 3}; "" to {}.
    /// </summary>
    public static int[] ParseStringToIntArray(string str)
    {
        // Empty parts are dropped and the rest trimmed: " 1, 2," gives {1, 2}.
        return str.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => Convert.ToInt32(p.Trim())).ToArray();
    }

    /// <summary>
    /// Reads rewards written as items separated by ';': "gold:N", "petpoint:N", "gift:BAGID", and
    /// "item:ITEM:COUNT[:HOURS]" where ITEM is a PurchasedItem name (or number) and HOURS a time limit.
    /// </summary>
    public static GameRewards TranslateStrToRewards(string str)
    {
        var rewards = new GameRewards();
        foreach (var itemStr in str.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = itemStr.Trim().Split(':');
            var value = new GameRewards.RewardValue();
            // The kind is matched case-insensitively: "Gold" is read like "gold".
            switch (parts[0].ToLower())
            {
                case "gold":
                    value.Type = GameRewardType.Gold;
                    break;
                case "petpoint":
                    value.Type = GameRewardType.PetPoint;
                    break;
                case "gift":
                    value.Type = GameRewardType.Gift;
                    break;
                case "item":
                    value.Type = GameRewardType.Item;
                    // Enum.Parse takes a name or a number. Dropping the kind puts the count at [1]
                    // and the hours at [2], as for the other kinds: "item:ITEM:3:24" gives Value 3
                    // and TimeLimit 24, while "gold:500" gives Value 500 and TimeLimit 0.
                    value.ItemId = (PurchasedItem)Enum.Parse(typeof(PurchasedItem), parts[1]);
                    parts = parts.Skip(1).ToArray();
                    break;
            }
            value.Value = Convert.ToInt32(parts[1]);
            value.TimeLimit = parts.Length > 2 ? Convert.ToInt32(parts[2]) : 0;
            rewards.Items.Add(value);
        }
        return rewards;
    }

    public static int GetItemPrice(PurchasedItem item)
    {
        // Indexes by enum value. This needs LoadItems to have filled one entry per PurchasedItem,
        // in enum order.
        return GameItems[(int)item].Price;
    }

    public static HardStage GetHardStage(int stage)
    {
        return HardStages.FirstOrDefault(p => p.StageNum == stage);
    }

    /// <summary>
    /// The story shown when the blocker after this stage opens, or null.
    /// </summary>
    public static StoryData GetAfterBlockData(int blockStage)
    {
        // The first tip for that stage, or null when none matches.
        return m_afterBlockTips.FirstOrDefault(p => p.BlockStage == blockStage);
    }

    /// <summary>
    /// GameItems.txt: Item Price UnLockStage IsStore StoreOrder BagOrder UseInBag; one GameItem per PurchasedItem.
    /// </summary>
    public void LoadItems()
    {
        GameItems = new List<GameItem>();
        // One entry per value below None, so an entry's index equals (int)Item. Items with no row
        // in the file keep default values.
        for (int i = 0; i < (int)PurchasedItem.None; i++)
        {
            GameItems.Add(new GameItem { Item = (PurchasedItem)i });
        }
        LoadConfigFile("GameItems", (values) =>
        {
            // The row names its item, so rows may come in any order. An unknown name throws.
            var item = GameItems[(int)(PurchasedItem)Enum.Parse(typeof(PurchasedItem), values[0])];
            item.Price = values[1].ToInt();
            item.UnLockStage = values[2].ToInt();
            // Only "1" counts as true.
            item.IsStore = values[3] == "1";
            item.StoreOrder = values[4].ToInt();
            item.BagOrder = values[5].ToInt();
            item.UseInBag = values[6] == "1";
        });
    }

    /// <summary>
    /// GiftBags.txt: Id Name type PayType Price PayPrice PayIndex BuyCount ShowInStore Order IsOpen ImgBg Rewards.
    /// </summary>
    public void LoadGiftBag()
    {
        GiftBags = new List<GiftBag>();
        LoadConfigFile("GiftBags", (values) =>
        {
            GiftBags.Add(new GiftBag
            {
                Id = values[0].ToInt(),
                Name = values[1],
                type = values[2].ToInt(),
                PayType = values[3].ToInt(),
                Price = Convert.ToSingle(values[4], CultureInfo.InvariantCulture),
                PayPrice = Convert.ToSingle(values[5], CultureInfo.InvariantCulture),
                PayIndex = values[6].ToInt(),
                BuyCount = values[7].ToInt(),
                ShowInStore = values[8] == "1",
                Order = values[9].ToInt(),
                IsOpen = values[10] == "1",
                ImgBg = values[11],
                Rewards = TranslateStrToRewards(values[12]),
            });
        });
    }

    /// <summary>
    /// Blockers.txt: Stage UnLockStar UnLockUser; MapBlockers groups them by map area.
    /// </summary>
    public void LoadBlockerDatas()
    {
        Blockers = new List<BlockerData>();
        LoadConfigFile("Blockers", (values) =>
        {
            Blockers.Add(new BlockerData { Stage = values[0].ToInt(), UnLockStar = values[1].ToInt(), UnLockUser = values[2].ToInt() });
        });
        MapBlockers = new List<List<BlockerData>>();
        for (int i = 0; i < MapAreaEndStageArray.Length; i++)
        {
            // Area i covers the stages after the previous area's end, up to its own end. With
            // MapAreaEndStageArray {20, 45}, area 0 holds stages 1..20 and area 1 holds 21..45.
            // Blockers past the last end go into no area.
            int start = i == 0 ? 1 : MapAreaEndStageArray[i - 1] + 1;
            MapBlockers.Add(Blockers.Where(p => p.Stage >= start && p.Stage <= MapAreaEndStageArray[i]).ToList());
        }
    }

    /// <summary>
    /// BlockerTips.txt, one row per blocker in the order of Blockers.txt: Stage Img TipKey AfterImg AfterKey
    /// (localization keys: the tip on the blocker, and the story told when it opens).
    /// </summary>
    public void LoadBlockerTips()
    {
        // Both lists grow one entry per row, so index i means the same blocker in BlockerTips and
        // in the after-block tips.
        BlockerTips = new List<StoryData>();
        m_afterBlockTips = new List<StoryData>();
        LoadConfigFile("BlockerTips", (values) =>
        {
            int stage = values[0].ToInt();
            BlockerTips.Add(new StoryData { BlockStage = stage, Img = values[1], Content = Localization.Get(values[2]) });
            m_afterBlockTips.Add(new StoryData { BlockStage = stage, Img = values[3], Content = Localization.Get(values[4]) });
        });
    }

    /// <summary>
    /// AreaTips.txt: MapArea(1..) Img Key; the story told when a map area is first shown.
    /// </summary>
    public void LoadAreaTips()
    {
        AreaTips = new List<StoryData>();
        LoadConfigFile("AreaTips", (values) =>
        {
            AreaTips.Add(new StoryData { BlockStage = values[0].ToInt(), Img = values[1], Content = Localization.Get(values[2]) });
        });
    }
}
