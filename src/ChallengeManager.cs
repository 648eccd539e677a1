/*
 * Keeps static state for a daily challenge: the day's stage picks, the player's progress, rank and
 * score, and reward lookups by player count and rank. Stages come from a MyRandom seeded from the
 * date, and a shared cache stops the same stage being picked twice, so the isStart call must come
 * first to reset it. The reward lookup picks a gold table by player count, then maps the rank to
 * one of eleven tiers and also returns the next better tier. Each availability check first
 * requires a successful login, then reads the current user's challenge fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class ChallengeManager
{
    /// <summary>
    /// Per-level claim flags. This must be assigned before RefreshChallengeChance runs, because
    /// that method loops over its Length, zeroes every entry and saves the array.
    /// </summary>
    public static int[] CanGetChallengeRewardLevelToday = null;

    /// <summary>
    /// Selects which ChallengeLeve row supplies every stage after the first.
    /// </summary>
    public static int CurrChallengeProgress = 0;
    public static int CurrChallengeRank = 0;
    public static int CurrChallengeRankChange = 0;
    public static int CurrChallengeScore = 0;
    public static int SavedCurrChallengeRank = 0;

    public static int CostCoinsInChallenge = 0;
    public static int HasOpenChallenge = 0;
    public static bool HasGetChallengeReward = false; // 今天领过挑战奖励，禁止再领

    /// <summary>
    /// Holds the stages already picked for the current sequence. Only the isStart call clears it,
    /// so later picks cannot repeat an earlier one.
    /// </summary>
    static List<int> m_challengeStageCache = new List<int>();

    static public List<CloudRoom> ChallengeRooms;


    public static int GetChallengStage(bool isStart = false)
    {
        return GetChallengStage(GlobalVars.ServerTime, isStart);
    }

    /// <summary>
    /// 初始化每天挑战关卡
    /// </summary>
    public static int GetChallengStage(DateTime time, bool isStart = false)
    {
        int index = 0;
        int stage = 0;
        // The seed is the sum of the day of year, the year and the month, so calls for the same
        // date start from the same seed.
        MyRandom seed = new MyRandom(time.DayOfYear + time.Year + time.Month);

        if (isStart)
        {
            m_challengeStageCache.Clear();
            // The first stage always comes from row 0, whatever CurrChallengeProgress is.
            index = seed.Next(0, (CapsConfig.Instance.ChallengeLeve[0].Count));
            stage = CapsConfig.Instance.ChallengeLeve[0][index];
            m_challengeStageCache.Add(stage);
        }
        else
            stage = GetChallengeStage(seed);
        return stage;
    }

    static int GetChallengeStage(MyRandom seed)
    {
        // Each call draws from the seed it is given, so repeated calls keep advancing the same
        // random sequence.
        int index = seed.Next(0, (CapsConfig.Instance.ChallengeLeve[CurrChallengeProgress].Count));
        int stage = CapsConfig.Instance.ChallengeLeve[CurrChallengeProgress][index];
        // A stage that is already cached is drawn again. The row must hold at least one uncached
        // stage, or the redraws never stop.
        if (m_challengeStageCache.Contains(stage))
        {
            return GetChallengeStage(seed);
        }
        else
        {
            m_challengeStageCache.Add(stage);
            return stage;
        }
    }

    public static string GetChallengeStageStr(DateTime day)
    {
        string stageStr = string.Empty;
        // Makes five picks joined by underscores, such as "12_7_30_4_19". Pick 0 resets the cache
        // and uses row 0. Picks 1 to 4 all use the current progress row, because nothing changes
        // the progress inside this loop.
        for (int i = 0; i < 5; i++)
        {
            if (stageStr.Length > 0)
                stageStr += "_";
            stageStr += GetChallengStage(day, i == 0).ToString();
        }
        return stageStr;
    }


    /// <summary>
    /// 挑战赛奖杯
    /// </summary>
    public static int GetChallengeRewardGold(int userCount, int rank)
    {
        // Only gold is returned, and the other out values are discarded.
        int gold, reputation, nextRank, nextGold, nextReputation;
        GetChallengeReward(userCount, rank, out gold, out reputation, out nextRank, out nextGold, out nextReputation);
        return gold;
    }

    public static void GetChallengeReward(int userCount, int rank,
        out int gold, out int reputation, out int nextRank, out int nextGold, out int nextReputation)
    {
        gold = 0;
        reputation = 0;
        nextRank = 0;
        nextGold = 0;
        nextReputation = 0;

        int[] golds = null;

        // Table bands: 0 to 499, 500 to 999, 1000 to 9998, and the last table for 9999 and above.
        // For example, 9999 fails the < 9999 test and falls through to ChallengeGold99999.
        if (userCount < 500)
        {
            golds = CapsConfig.ChallengeGold499;
        }
        else if (userCount < 1000)
        {
            golds = CapsConfig.ChallengeGold999;

        }
        else if (userCount > 999 && userCount < 9999)
        {
            golds = CapsConfig.ChallengeGold9999;
        }
        else
        {
            golds = CapsConfig.ChallengeGold99999;
        }

        // A rank of 0 is treated as last place, which is userCount, or as 2 when the count is 0.
        if (rank == 0)
        {
            if (userCount == 0)
            {
                rank = 2;
            }
            else
            {
                rank = userCount;
            }
        }

        // Ranks 1 to 5 use indices 0 to 4. The golds table and ChallengeReputation both need at
        // least 11 entries. Rank 1 has no better tier, so nextRank, nextGold and nextReputation
        // stay 0.
        if (rank == 1)
        {
            gold = golds[0];
            reputation = CapsConfig.ChallengeReputation[0];
        }
        else if (rank == 2)
        {
            gold = golds[1];
            reputation = CapsConfig.ChallengeReputation[1];

            nextGold = golds[0];
            nextReputation = CapsConfig.ChallengeReputation[0];
            nextRank = 1;
        }
        else if (rank == 3)
        {
            gold = golds[2];
            reputation = CapsConfig.ChallengeReputation[2];

            nextGold = golds[1];
            nextReputation = CapsConfig.ChallengeReputation[1];
            nextRank = 2;
        }
        else if (rank == 4)
        {
            gold = golds[3];
            reputation = CapsConfig.ChallengeReputation[3];

            nextGold = golds[2];
            nextReputation = CapsConfig.ChallengeReputation[2];
            nextRank = 3;
        }
        else if (rank == 5)
        {
            gold = golds[4];
            reputation = CapsConfig.ChallengeReputation[4];

            nextGold = golds[3];
            nextReputation = CapsConfig.ChallengeReputation[3];
            nextRank = 4;
        }
        else if (rank > 5 && rank <= 10)
        {
            gold = golds[5];
            reputation = CapsConfig.ChallengeReputation[5];

            nextGold = golds[4];
            nextReputation = CapsConfig.ChallengeReputation[4];
            nextRank = 5;
        }
        else if (rank > 10 && rank <= 20)
        {
            gold = golds[6];
            reputation = CapsConfig.ChallengeReputation[6];

            nextGold = golds[5];
            nextReputation = CapsConfig.ChallengeReputation[5];
            nextRank = 10;
        }
        else if (rank > 20 && rank <= 50)
        {
            gold = golds[7];
            reputation = CapsConfig.ChallengeReputation[7];

            nextGold = golds[6];
            nextReputation = CapsConfig.ChallengeReputation[6];
            nextRank = 20;
        }
        else if (rank > 50 && rank <= 100)
        {
            gold = golds[8];
            reputation = CapsConfig.ChallengeReputation[8];

            nextGold = golds[7];
            nextReputation = CapsConfig.ChallengeReputation[7];
            nextRank = 50;
        }
        else if (rank > 100 && rank <= 200)
        {
            gold = golds[9];
            reputation = CapsConfig.ChallengeReputation[9];

            nextGold = golds[8];
            nextReputation = CapsConfig.ChallengeReputation[8];
            nextRank = 100;
        }
        else
        {
            gold = golds[10];
            reputation = CapsConfig.ChallengeReputation[10];

            nextGold = golds[9];
            nextReputation = CapsConfig.ChallengeReputation[9];
            nextRank = 200;
        }
    }

    public static void RefreshChallengeChance()
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
            return;

        // The base chance is one, plus any extra chances that pets grant.
        int chance = PetManager.Singleton.GetPetExtraChallengeChance();
        chance += 1;

        for (int i = 0; i < CanGetChallengeRewardLevelToday.Length; i++)
        {
            CanGetChallengeRewardLevelToday[i] = 0;
        }
        // The zeroed flags are saved before the challenge item count is reset to the new chance.
        DB.SetIntArray("CanGetChallengeRewardLevelToday", CanGetChallengeRewardLevelToday);

        GameUserItemManager.Instance.RefreshItem(PurchasedItem.Item_Challenge, chance);
    }

    public static bool HasChallengeToday()
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
            return false;
        if (CloudLoginManager.Instance.CurrentUser.ChallengeCount == 0)
            return false;
        // A ChallengeLevel of -1 means no level was recorded. The stored ChallengeDay must match
        // the server time after it is converted by ToChallengeDay.
        return CloudLoginManager.Instance.CurrentUser.ChallengeLevel > -1
            && CloudLoginManager.Instance.CurrentUser.ChallengeDay.Equals(
            GlobalVars.ServerTime.ToChallengeDay());
    }

    public static bool HasChallengeBeforeNow()
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
            return false;
        return CloudLoginManager.Instance.CurrentUser.ChallengeCount > 0;
    }

    public static bool CanGetChallengeReward()
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
            return false;
        // The reward can be claimed only when the user has an earlier challenge, a non-zero room
        // id and a recorded level, has not challenged today, and has not claimed already.
        return !HasGetChallengeReward && CloudLoginManager.Instance.CurrentUser.ChallengeRoomId != 0
            && HasChallengeBeforeNow() && !HasChallengeToday() && CloudLoginManager.Instance.CurrentUser.ChallengeLevel > -1;
    }

    public static void PopStartChallenge()
    {
        // The reward window is shown when a reward can be claimed, and the notice window
        // otherwise.
        if (HasChallengeBeforeNow() && CanGetChallengeReward())
        {
            GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChallengeReward>());
        }
        else
        {
            GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChallengeNotice>());
        }
    }
    static public List<CloudCommentData> Comments = new List<CloudCommentData>();
}
