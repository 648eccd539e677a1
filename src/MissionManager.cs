/*
 * Loads a mission table from a text resource into a dictionary keyed by mission ID, restores the
 * saved mission index and progress counter from DB, and tracks how far the player is toward the
 * current mission's target. Game code reports events through InvokeMission,
 * InvokeMissionCumulative or InvokeMissionOnce; a matching event either bumps the stored counter
 * or re-reads live player state, and reaching the target sets the finished flag and posts an
 * in-game notice. StartNewMission advances to the next ID, resets and saves the counter, and
 * reports analytics events. After each change of mission, SkipOfflineMission is looped so that
 * challenge, social, pet and riddle missions are stepped over while their features are turned off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MissionManager : BaseManager
{
    /// <summary>
    /// Highest ID seen while loading; Init uses it to decide whether the saved index can still name
    /// a mission.
    /// </summary>
    private int m_MaxMissionID;
    /// <summary>
    /// Null means no mission is available. MissionAvailable and GetCurMissionProgress check for
    /// null, but the other current-mission getters read it directly, so callers should check
    /// MissionAvailable first.
    /// </summary>
    private MissionData m_curMission = null;
    /// <summary>
    /// Raw counter saved under "CurMissionProgress". Only counted mission types report it as
    /// progress; the other types compute progress from player state in GetMissionProgress.
    /// </summary>
    private int m_curMissionProgress;
    /// <summary>
    /// Once set, all three Invoke methods return false until StartNewMission or Init recomputes the
    /// flag for a mission.
    /// </summary>
    private bool m_curMissionFinished;
    /// <summary>
    /// Keyed by the first column of the table; Dictionary.Add throws if the file repeats an ID.
    /// </summary>
    private Dictionary<int, MissionData> m_missionMap = new Dictionary<int, MissionData>();

    /// <summary>
    /// The first instance registers itself as Instance and loads at once. A second construction
    /// throws while Instance is set, so Reload clears Instance before it builds a replacement.
    /// </summary>
    public MissionManager()
    {
        if(Instance == null){
            Instance = this;
            Init();
        }
        else{
            throw new Exception();
        }
    }
    /// <summary>
    /// The new object reloads the table and re-reads saved state from DB; the old object's
    /// in-memory state is simply abandoned.
    /// </summary>
    public override void Reload(){
        Instance = null;
        new MissionManager();
    }
    public static MissionManager Instance{ get;set;}
    /// <summary>
    /// Progress and the finished flag are left as they are here. If the ID is not in the table,
    /// m_curMission keeps whatever mission it held before.
    /// </summary>
    public void ChangeMission(int missionID)
    {
        LocalUser.Current.CurMission = missionID;
        if (m_missionMap.ContainsKey(LocalUser.Current.CurMission))
        {
            m_curMission = m_missionMap[LocalUser.Current.CurMission];
        }

        // Each call advances by only one ID, so the loop runs until the mission is null or not
        // skippable. For example, offline with 5 = Challenge, 6 = UnlockPet and 7 = FinishStage,
        // it runs twice and stops at 7.
        while (SkipOfflineMission())
        {
        }

        // Saved after skipping, so a reload resumes at the first playable mission rather than the
        // skipped one.
        DB.SetInt("CurMission", LocalUser.Current.CurMission);
    }

    /// <summary>
    /// Returns true after stepping one ID past a mission whose feature is off, and false when the
    /// current mission may stay. The next ID may be absent, leaving m_curMission null.
    /// </summary>
    private bool SkipOfflineMission()
    {

        // Challenge, social and pet missions are skipped when the game is offline or challenges
        // are disabled.
        if (GameEnviroment.Instance.OffLineMode || !GameEnviroment.Instance.UseChallenge)
        {
            if (m_curMission != null)
            {
                if (m_curMission.Type == (int) MissionCase.Challenge ||
                    m_curMission.Type == (int) MissionCase.FriendsCount ||
                    m_curMission.Type == (int) MissionCase.UnlockPet ||
                    m_curMission.Type == (int) MissionCase.UpgragePet ||
                    m_curMission.Type == (int) MissionCase.UsePetSkill ||
                    m_curMission.Type == (int) MissionCase.FinishChallengeStage
                    )
                {
                    LocalUser.Current.CurMission += 1;
                    if (m_missionMap.ContainsKey(LocalUser.Current.CurMission))
                    {
                        m_curMission = m_missionMap[LocalUser.Current.CurMission];
                    }
                    else
                    {
                        m_curMission = null;
                    }

                    return true;
                }
            }
        }

        // Riddle missions are checked separately, against their own flag, and only when the first
        // group did not already skip on this call.
        if (!GameEnviroment.Instance.EnableRiddleStage)
        {
            if (m_curMission != null)
            {
                if (m_curMission.Type == (int) MissionCase.RiddleBoxOpen ||
                    m_curMission.Type == (int) MissionCase.RiddleSubLevelPass ||
                    m_curMission.Type == (int) MissionCase.RiddleStageClear)
                {
                    LocalUser.Current.CurMission += 1;
                    if (m_missionMap.ContainsKey(LocalUser.Current.CurMission))
                    {
                        m_curMission = m_missionMap[LocalUser.Current.CurMission];
                    }
                    else
                    {
                        m_curMission = null;
                    }

                    return true;
                }
            }
        }

        return false;
    }

    public MissionData CurMission
    {
        get { return m_curMission; }
    }
    public void Init()
    {
        // A table containing only comments or blank lines leaves the map empty, and the mission
        // stays null.
        string file = ResourceManager.Singleton.LoadTextFile("Mission");
        if (file != string.Empty)
        {
            using (StringReader reader = new StringReader(file))
            {
                string line = reader.ReadLine();
                while (line != null)
                {
                    // Lines starting with "//" and empty lines are ignored, so the file can hold
                    // comments and spacing.
                    if (line.StartsWith("//"))
                    {
                        line = reader.ReadLine();
                        continue;
                    }
                    else if (string.IsNullOrEmpty(line))
                    {
                        line = reader.ReadLine();
                        continue;
                    }
                    // Fields are split on tabs and spaces alike, so no field can contain a space.
                    // The columns are ID, Type, a value list, and optional rewards.
                    string[] values = line.Split(new[] { "\t", " " }, StringSplitOptions.RemoveEmptyEntries);
                    if (values.Length > 0)
                    {
                        MissionData item = ReadMissionData(values);
                        m_missionMap.Add(item.ID, item);
                        if (item.ID > m_MaxMissionID)
                        {
                            m_MaxMissionID = item.ID;
                        }
                    }
                    line = reader.ReadLine();
                }
            }
        }
        // The analytics begin event for Mission000 is sent only when no mission index has ever
        // been saved.
        if (!DB.HasKey("CurMission"))
        {
            // The D3 format pads to three digits, so mission 7 is reported as "Mission007".
            TDGAMission.OnBegin(string.Format("Mission{0:D3}",0));
        }
        LocalUser.Current.CurMission = DB.GetInt("CurMission");
        m_curMissionProgress = DB.GetInt("CurMissionProgress");
        // A saved index above every loaded ID leaves m_curMission null, which is how having run
        // past the last mission appears.
        if (LocalUser.Current.CurMission <= m_MaxMissionID)
        {
            m_curMission = m_missionMap[LocalUser.Current.CurMission];
        }

        while (SkipOfflineMission())
        {
        }


        // Computed mission types can already meet their target at load time, so the flag is
        // derived here rather than saved.
        if (m_curMission != null)
        {
            if (GetCurMissionProgress() < GetCurMissionTargetProgress())
            {
                m_curMissionFinished = false;
            }
            else
            {
                m_curMissionFinished = true;
            }
        }
    }


    /// <summary>
    /// Column 2 is split on ',' or '|', so "10,3|2" gives Values [10, 3, 2]. Values[0] is normally
    /// the target and Values[1] and Values[2] act as filters. Convert.ToInt32 throws on non-numeric
    /// text, which aborts Init.
    /// </summary>
    public static MissionData ReadMissionData(string[] values)
    {
        if (values.Length > 0)
        {
            MissionData newItem = new MissionData();
            int missionID = Convert.ToInt32(values[0]);
            newItem.ID = missionID;
            newItem.Type = Convert.ToInt32(values[1]);
            string[] setValues = values[2].Split(',', '|');
            newItem.Values = new int[setValues.Length];
            for (int i = 0; i < newItem.Values.Length; i++)
            {
                newItem.Values[i] = Convert.ToInt32(setValues[i]);
            }
            if (values.Length > 3)
            {
                // Rewards stay null when the row has only three fields.
                newItem.Rewards = CapsConfig.TranslateStrToRewards(values[3]);
            }

            return newItem;
        }

        return null;
    }

    /// <summary>
    /// Completion of the current ID is reported, then the next index and a zero counter are saved
    /// before the lookup. The method returns false when there is no next mission, either because
    /// the ID is missing or because skipping ran off the table.
    /// </summary>
    public bool StartNewMission()
    {
        TDGAMission.OnCompleted(string.Format("Mission{0:D3}",LocalUser.Current.CurMission));
        LocalUser.Current.CurMission = LocalUser.Current.CurMission + 1;
        m_curMissionProgress = 0;
        DB.SetInt("CurMission", LocalUser.Current.CurMission);
        DB.SetInt("CurMissionProgress", m_curMissionProgress);
        // When the key is missing, TryGetValue writes null into the out field, and the assignment
        // below keeps that result explicit.
        if (m_missionMap.TryGetValue(LocalUser.Current.CurMission, out m_curMission))
        {
            while (SkipOfflineMission())
            {
            }

            if (m_curMission == null)
            {
                return false;
            }

            TDGAMission.OnBegin(string.Format("Mission{0:D3}", LocalUser.Current.CurMission));
            // A computed mission can be met on arrival. For example, GetStars with target 30 and
            // 35 total stars finishes at once and posts its notice here.
            if (GetCurMissionProgress() < GetCurMissionTargetProgress())
            {
                m_curMissionFinished = false;
            }
            else
            {
                InGameNoticeManager.Instance.AddMission();
                m_curMissionFinished = true;
            }

            return true;
        }
        m_curMission = null;

        return false;
    }

    /// <summary>
    /// The Type column is compared with these members as integers, so the declaration order is the
    /// numbering used in the table file. Reordering or inserting members changes the meaning of
    /// every row.
    /// </summary>
    public enum MissionCase
    {
        CollectColorsInStage,
        CollectColors,
        FinishStageWithStar,
        FinishStage,
        UseItem,
        Challenge,
        FinishChallengeStage,
        GetStars,
        UpgragePet,
        UnlockPet,
        UsePetSkill,
        FriendsCount,
        RiddleStageClear,
        RiddleBoxOpen,
        RiddleSubLevelPass,
        ChallengeRankByDay
    }

    public enum MissionJumpTo
    {
        None,
        Stage,
        Challenge,
        UserInfo,
        Social,
    }

    /// <summary>
    /// Used for computed types: the counter is not touched, and progress is re-read from player
    /// state after the event. Returns true only on the call that moves the mission to finished.
    /// </summary>
    public bool InvokeMission(MissionCase invokeCase)
    {
        if (!MissionAvailable())
        {
            return false;
        }
        if (m_curMissionFinished)
        {
            return false;
        }

        if ((int) invokeCase != (int) m_curMission.Type)
        {
            return false;
        }

        if (GetCurMissionProgress() >= GetCurMissionTargetProgress())
        {
            m_curMissionFinished = true;
            InGameNoticeManager.Instance.AddMission();
            return true;
        }

        return false;
    }

    /// <summary>
    /// For counted types, each matching event adds count to the saved counter. value1 and value2
    /// must match the mission's filters.
    /// </summary>
    public bool InvokeMissionCumulative(MissionCase invokeCase, int count = 1, int value1 = 0, int value2 = 0)
    {
        if (!MissionAvailable())
        {
            return false;
        }
        if (m_curMissionFinished)
        {
            return false;
        }

        if (IsMatchMission(m_curMission, invokeCase, value1, value2))
        {
            return AddCurMissionProgress(count);
        }

        return false;
    }

    /// <summary>
    /// Values[0] is the target and is never compared. Values[1] and Values[2] are filters only when
    /// present, so Values [5, 3] matches any value2 when value1 is 3.
    /// </summary>
    public static bool IsMatchMission(MissionData missionData, MissionCase invokeCase, int value1, int value2)
    {
        if (missionData == null)
        {
            return false;
        }
        if ((int) invokeCase == missionData.Type)
        {
            if (missionData.Values.Length > 1)
            {
                if (missionData.Values[1] != value1)
                {
                    return false;
                }
            }

            if (missionData.Values.Length > 2)
            {
                if (missionData.Values[2] != value2)
                {
                    return false;
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Treats count as a best-so-far total and adds only the difference, so progress becomes the
    /// maximum seen. With progress 2, count 5 adds 3, while count 1 adds nothing.
    /// </summary>
    public bool InvokeMissionOnce(MissionCase invokeCase, int count = 1, int value1 = 0, int value2 = 0)
    {
        if (!MissionAvailable())
        {
            return false;
        }
        if (m_curMissionFinished)
        {
            return false;
        }

        if (IsMatchMission(m_curMission, invokeCase, value1, value2))
        {
            int newValue = Mathf.Max(count, m_curMissionProgress);
            if (newValue > m_curMissionProgress)
            {
                return AddCurMissionProgress(newValue - m_curMissionProgress);
            }
        }

        return false;
    }

    /// <summary>
    /// The counter is saved on every increment. Finishing is tested against Values[0] directly,
    /// which equals GetCurMissionTargetProgress for the counted types that reach this method.
    /// </summary>
    private bool AddCurMissionProgress(int count)
    {
        m_curMissionProgress += count;
        DB.SetInt("CurMissionProgress", m_curMissionProgress);
        if (m_curMissionProgress >= m_curMission.Values[0])
        {
            m_curMissionFinished = true;
            // The copy kept on LocalUser is set to the target, not to the counter, which may
            // overshoot it.
            LocalUser.Current.CurMissionProgress = m_curMission.Values[0];
            InGameNoticeManager.Instance.AddMission();
            return true;
        }

        return false;
    }

    public bool MissionAvailable()
    {
        return m_curMission != null;
    }

    /// <summary>
    /// Localization keys are the prefix plus the ID, e.g. "TxtMissionTitle12".
    /// </summary>
    public string GetCurMissionTitle()
    {
        return Localization.Get("TxtMissionTitle" + m_curMission.ID);
    }

    public string GetCurMissionContent()
    {
        return Localization.Get("TxtMissionContent" + m_curMission.ID);
    }

    public string GetCurMissionDiscribe()
    {
        return Localization.Get("TxtMissionDiscribe" + m_curMission.ID);
    }

    public GameRewards GetCurMissionReward()
    {
        return m_curMission.Rewards;
    }

    /// <summary>
    /// Reads the index from LocalUser, so it still returns a number when m_curMission is null.
    /// </summary>
    public int GetCurMissionID()
    {
        return LocalUser.Current.CurMission;
    }

    public int GetCurMissionTargetProgress()
    {
        return GetMissionTargetProgress(m_curMission);
    }

    /// <summary>
    /// UnlockPet progress is only 0 or 1, so its target is fixed at 1. For RiddleStageClear,
    /// Values[0] is a riddle index rather than a target, so the target is fixed at 3.
    /// </summary>
    public static int GetMissionTargetProgress(MissionData mission)
    {
        if (mission.Type == (int) MissionCase.UnlockPet)
        {
            return 1;
        }
        if (mission.Type == (int) MissionCase.RiddleStageClear)
        {
            return 3;
        }
        return mission.Values[0];
    }

    public int GetCurMissionProgress()
    {
        if (m_curMission == null)
        {
            return 0;
        }
        return GetMissionProgress(m_curMission, m_curMissionProgress);
    }

    /// <summary>
    /// Counted types return the stored counter; the other types read live state and ignore it.
    /// </summary>
    public static int GetMissionProgress(MissionData mission, int missionProgress)
    {
        switch ((MissionCase) mission.Type)
        {
            case MissionCase.CollectColorsInStage:
                return missionProgress;
            case MissionCase.CollectColors:
                return missionProgress;
            case MissionCase.FinishStageWithStar:
                // Values[1] is a one-based stage number, so a value of 4 reads StageStars[3].
                return LocalUser.Current.StageStars[mission.Values[1]-1];
            case MissionCase.FinishStage:
                return LocalUser.Current.FinishedStageCount;
            case MissionCase.FriendsCount:
                if (CloudLoginManager.Instance.CurrentUser.Friends == null)
                {
                    return 0;
                }
                return CloudLoginManager.Instance.CurrentUser.Friends.Count;
            case MissionCase.UseItem:
                return missionProgress;
            case MissionCase.Challenge:
                return missionProgress;
            case MissionCase.FinishChallengeStage:
                return missionProgress;
            case MissionCase.GetStars:
                return LocalUser.Current.TotalStar;
            case MissionCase.UpgragePet:
                PetObj petObj = PetManager.Singleton.GetPetObj((PetEnum) mission.Values[1]);
                if (petObj == null)
                {
                    return 0;
                }
                return petObj.level;
            case MissionCase.UnlockPet:
                // Here the pet comes from Values[0], whereas UpgragePet reads Values[1]. Any level
                // above zero counts as unlocked.
                PetObj petUnlock = PetManager.Singleton.GetPetObj((PetEnum) mission.Values[0]);
                if (petUnlock == null)
                {
                    return 0;
                }
                if (petUnlock.level > 0)
                {
                    return 1;
                }
                return 0;
            case MissionCase.UsePetSkill:
                return missionProgress;
            case MissionCase.RiddleStageClear:
                if (LocalUser.Current == null || LocalUser.Current.RiddleProgress == null)
                {
                    return 0;
                }
                // One-based index into RiddleProgress; a value out of range yields 0, so the
                // mission cannot finish.
                int riddleProgressIndex = mission.Values[0];
                if (riddleProgressIndex < 1 || riddleProgressIndex > LocalUser.Current.RiddleProgress.Length)
                {
                    return 0;
                }
                return LocalUser.Current.RiddleProgress[riddleProgressIndex - 1];
            case MissionCase.RiddleBoxOpen:
                if (LocalUser.Current == null || LocalUser.Current.RiddleRewardProgress == null)
                {
                    return 0;
                }
                // Counts riddle entries whose reward progress has reached Values[1]. For example,
                // entries [2, 0, 3] with a threshold of 2 give 2.
                int riddleTargetIndex = mission.Values[1];
                int riddleCount = 0;
                for (int i = 0; i < LocalUser.Current.RiddleRewardProgress.Length; i++)
                {
                    if (LocalUser.Current.RiddleRewardProgress[i] >= riddleTargetIndex)
                    {
                        riddleCount += 1;
                    }
                }
                return riddleCount;
            case MissionCase.RiddleSubLevelPass:
                if (LocalUser.Current == null || LocalUser.Current.RiddleProgress == null)
                {
                    return 0;
                }
                // Sums the progress of every riddle entry.
                int passCount = 0;
                for (int i = 0; i < LocalUser.Current.RiddleProgress.Length; i++)
                {
                    passCount += LocalUser.Current.RiddleProgress[i];
                }
                return passCount;
            case MissionCase.ChallengeRankByDay:
                return missionProgress;
        }
        // A Type value outside the enum falls through to the stored counter.
        return missionProgress;
    }

    /// <summary>
    /// Each result joins a prefix and a sprite name with a colon. Types without an icon case, such
    /// as ChallengeRankByDay, return an empty string.
    /// </summary>
    public string GetCurMissionIconName()
    {
        switch ((MissionCase) m_curMission.Type)
        {
            case MissionCase.CollectColorsInStage:
                return "UISingle:" + GameUitil.CollectColorToIcon((TBlockColor) (m_curMission.Values[2]), true);
            case MissionCase.CollectColors:
                return "UISingle:" + GameUitil.CollectColorToIcon((TBlockColor) (m_curMission.Values[1]), true);
            case MissionCase.FinishStageWithStar:
                return "UIBoard:IconStar";
            case MissionCase.FinishStage:
                return "UISingle:pic-userdetails-levels";
            case MissionCase.FriendsCount:
                return "UIBoard:mail";
            case MissionCase.UseItem:
                // Uses the enum member name of the item as the sprite name.
                return "UISingle:" + (PurchasedItem) m_curMission.Values[1];
            case MissionCase.Challenge:
                return "UIBoard:Campain";
            case MissionCase.FinishChallengeStage:
                return "UIBoard:Campain";
            case MissionCase.GetStars:
                return "UIBoard:IconStar";
            case MissionCase.UpgragePet:
                return "UIBackground:Block" + m_curMission.Values[1];
            case MissionCase.UnlockPet:
                return "UIBackground:Block" + m_curMission.Values[0];
            case MissionCase.UsePetSkill:
                return "UIBackground:Block" + m_curMission.Values[1];
            case MissionCase.RiddleStageClear:
            case MissionCase.RiddleBoxOpen:
            case MissionCase.RiddleSubLevelPass:
                return "UIRiddle:Riddle4";
        }
        return string.Empty;
    }

    /// <summary>
    /// stageNumber defaults to 1 and is meaningful only for a Stage result. A stage jump is offered
    /// only if that stage is unlocked, so Values[1] = 12 with StageAvailableCount 10 gives None.
    /// Riddle types and types without a case also give None.
    /// </summary>
    public MissionJumpTo GetCurMissionJumpTo(out int stageNumber)
    {
        stageNumber = 1;
        switch ((MissionCase) m_curMission.Type)
        {
            case MissionCase.CollectColorsInStage:
                stageNumber = m_curMission.Values[1];
                if (LocalUser.Current.StageAvailableCount >= stageNumber)
                {
                    return MissionJumpTo.Stage;
                }
                return MissionJumpTo.None;
            case MissionCase.CollectColors:
                return MissionJumpTo.None;
            case MissionCase.FinishStageWithStar:
                stageNumber = m_curMission.Values[1];
                if (LocalUser.Current.StageAvailableCount >= stageNumber)
                {
                    return MissionJumpTo.Stage;
                }
                return MissionJumpTo.None;
            case MissionCase.FriendsCount:
                return MissionJumpTo.Social;
            case MissionCase.FinishStage:
                stageNumber = m_curMission.Values[0];
                if (LocalUser.Current.StageAvailableCount >= stageNumber)
                {
                    return MissionJumpTo.Stage;
                }
                return MissionJumpTo.None;
            case MissionCase.UseItem:
                return MissionJumpTo.None;
            case MissionCase.Challenge:
                return MissionJumpTo.Challenge;
            case MissionCase.FinishChallengeStage:
                return MissionJumpTo.Challenge;
            case MissionCase.GetStars:
                return MissionJumpTo.None;
            case MissionCase.UpgragePet:
                return MissionJumpTo.UserInfo;
            case MissionCase.UnlockPet:
                return MissionJumpTo.UserInfo;
            case MissionCase.UsePetSkill:
                return MissionJumpTo.Challenge;
        }
        return MissionJumpTo.None;
    }

    /// <summary>
    /// Requires a current mission; m_curMission is read without a null check.
    /// </summary>
    public bool CurrentIsRiddleMission()
    {
        var missionType = (MissionCase) m_curMission.Type;
        if (missionType == MissionCase.RiddleBoxOpen || missionType == MissionCase.RiddleStageClear ||
            missionType == MissionCase.RiddleSubLevelPass)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// One table row. Type holds a MissionCase number, Values holds the parsed value list, and
    /// Rewards is null when the row omits it.
    /// </summary>
    public class MissionData
    {
        public int ID;
        public int Type;
        public int[] Values;
        public GameRewards Rewards;
    }
}
