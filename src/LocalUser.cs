/*
 * Holds the player's persistent state in one static Current instance: progress, currencies,
 * rewards, VIP and login tracking. Cloud-synced fields are marked with CloudSyncFlag keys and
 * modes. The methods adjust two adaptive scores, HardScore and PayScore, using per-reason
 * increments from CapsConfig, and map those scores to difficulty and pay levels. They also manage
 * VIP and daily reward days stored as packed yyMMdd integers, and they enforce per-day and
 * per-account limits. Several methods write the changed field to DB under a matching key.
 */
using UnityEngine;
using System;
using System.Linq;
using Newtonsoft.Json;
using GameAnalyticsSDK.Wrapper;
using System.Collections.Generic;

public class LocalUser
{
    /// <summary>
    /// Shared instance; GetHardLevel and GetPayLevel read Current rather than the instance they are
    /// called on.
    /// </summary>
    public static LocalUser Current = new LocalUser();

    //云同步数据
    [CloudSyncFlag(CloudKey = "Pets", UploadMode = CloudSyncMode.Customer, DownloadMode = CloudSyncMode.Customer)]
    public string Pets;

    [CloudSyncFlag(CloudKey = "PetInChallenge", UploadMode = CloudSyncMode.Customer, DownloadMode = CloudSyncMode.Customer)]
    public string PetsInChallenge;

    [CloudSyncFlag(CloudKey = "Archivements", UploadMode = CloudSyncMode.Customer, DownloadMode = CloudSyncMode.Customer)]
    public string ArchivementData;

    [CloudSyncFlag(CloudKey = "Sentiment", UploadMode = CloudSyncMode.Customer, DownloadMode = CloudSyncMode.Customer)]
    public int Sentiment;

    [CloudSyncFlag(CloudKey = "TotalStar", UploadMode = CloudSyncMode.Customer, DownloadMode = CloudSyncMode.Customer)]
    public int TotalStar;



    //统计数据
    public StatisticsData GameStatistics;

    //难度值
    public float HardScore = 15f;
    /// <summary>
    /// Per-reason counts indexed by the HardScores value; a nonzero count makes ChangeHardScore use
    /// the repeat increment. The array must be long enough for every reason, or ChangeHardScore
    /// throws and only logs.
    /// </summary>
    public int[] HardScoresCountArray;

    /// <summary>
    /// A/B测试
    /// </summary>
    public int IAPTest_UseCoinsIn1_15;
    public int IAPTest_UseCoinsIn16_30;
    public int IAPTest_UseCoinsIn31_40;
    public int IAPTest_FailedCount1_15;
    public int IAPTest_FailedCount16_30;
    public int IAPTest_StepChange;
    public bool IAPTest_HideAd;

    public float PayScore = 15f;
    /// <summary>
    /// Same role as HardScoresCountArray, for PayScores reasons in ChangePayScore.
    /// </summary>
    public int[] PayScoresCountArray;

    [CloudSyncFlag(CloudKey = "FinishedStageCount")]
    public int FinishedStageCount;

    [CloudSyncFlag(CloudKey = "NeedMoveHeadToNextStage")]
    public int NeedMoveHeadToNextStage;

    [CloudSyncFlag(CloudKey = "AvailabeStage")]
    public int StageAvailableCount = 1;
    [CloudSyncFlag(CloudKey = "Stars")]
    public int[] StageStars;

    [CloudSyncFlag(CloudKey = "Scores")]
    public int[] StageScores;

    [CloudSyncFlag(CloudKey = "RiddleScores")]
    public int[] RiddleScores;

    [CloudSyncFlag(CloudKey = "RiddleStars")]
    public int[] RiddleStars;
    

    [CloudSyncFlag(CloudKey = "HasBuyGiftBags")]
    public int[] HasBuyGiftBags;

    [CloudSyncFlag(CloudKey = "ChallengeReputation")]
    public int Reputation;

    [CloudSyncFlag(CloudKey = "ChallengeFriendPoint", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseClient)]
    public int PetPoint;

    [CloudSyncFlag(CloudKey = "LoginGotRewardCount")]
    public int LoginGotRewardCount;

    [CloudSyncFlag(CloudKey = "CurrentMissionID")]
    public int CurMission;
    [CloudSyncFlag(CloudKey = "CurMissionProgress")]
    public int CurMissionProgress;

    /// <summary>
    /// Two-digit year, month and day packed as yy*10000 + MM*100 + dd; 0 means no VIP is active.
    /// </summary>
    [CloudSyncFlag(CloudKey = "VipStartDay")]
    public int VipStartDay;
    [CloudSyncFlag(CloudKey = "VipRewardedDay")]
    public int VipRewardedDay;
    [CloudSyncFlag(CloudKey = "DailyRewardedDay")]
    public int DailyRewardedDay;
    [CloudSyncFlag(CloudKey = "ChallengeTakePetCount")]
    public int ChallengeTakePetCount = 1;

    [CloudSyncFlag(CloudKey = "HeadUrl", UploadMode = CloudSyncMode.Customer, DownloadMode = CloudSyncMode.Customer)]
    public string LocalHead = "1";

    [CloudSyncFlag(CloudKey = "VipGetRewardDay")]
    public int VipGetRewardDay = -1;

    /// <summary>
    /// -1 means no reward has been claimed. CanGetDailyReward compares this field with yesterday in
    /// the same packed yyMMdd form.
    /// </summary>
    [CloudSyncFlag(CloudKey = "DailyGetRewardDay")]
    public int DailyGetRewardDay = -1;


    [CloudSyncFlag(CloudKey = "Gold", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseClient)]
    public int Coins;

    [CloudSyncFlag(CloudKey = "Items", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseClient)]
    public string FreeItems;

    [CloudSyncFlag(CloudKey = "HasPassedChallenge")]
    public int[] HasPassedChallenge;

    [CloudSyncFlag(CloudKey = "RiddleProgress")]
    public int[] RiddleProgress;
    [CloudSyncFlag(CloudKey = "RiddleRewardProgress")]
    public int[] RiddleRewardProgress;


    [CloudSyncFlag(CloudKey = "ActivityLevelRewardGet")]
    public int[] ActivityLevelRewardGet;
    [CloudSyncFlag(CloudKey = "ActivityLevelStartTime")]
    public int ActivityLevelStartTime;

    [CloudSyncFlag(CloudKey = "ActivityPhoneFareProgress")]
    public int ActivityPhoneFareProgress;

    [CloudSyncFlag(CloudKey = "LukyDrawWithGoldCount")]
    public int LukyDrawWithGoldCount;


    /// <summary>
    /// The default contains "User", so IsDefaultName counts it as a default name.
    /// </summary>
    [CloudSyncFlag(CloudKey = "displayName", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
    public string DisplayName = "Anonymous User";


    public int[] RiddleIsOpening;
    public int[] RiddleOpenCountDown;
    public int[] RiddleAskFriendCount;
   

    public string RiddleAskedHelpFriends;
    




    //其他数据
    public int StageFTUEFinished;

    public int ContinuousLoginCount;
    /// <summary>
    /// Holds a day of the year (1 to 366), because CheckEveryDayFlag compares it with
    /// ServerTime.DayOfYear.
    /// </summary>
    public int LastLoginDay;
    public int LoginCountToday;
    public int LastLoginToServerDay;
    public int LoginToServerCountToday;

    public int CurStageNum;

    /// <summary>
    /// Remaining sentiment actions. SaveSentimentRecord spends one per call, and both sentiment
    /// methods refuse once it reaches 0.
    /// </summary>
    public int SentimentChance = 3;

    public long LastWatchChallengeVideoTick;
    public long LastWatchGiftTick;
    public long LastWatchFreeCoinsVideoTick;
    public long LastWatchHeartVideoTick;
    public int LastOpenChallengeUIDay;
    public int LastClickChallengeStartDay;

    public int TotalStep;

    public void ChangeHardScore(HardScores reason)
    {

        // Reasons from LosePayScore through DailyPayReward, in enum order, are ignored once more
        // than 12 stages are available.
        if (StageAvailableCount > 12 && reason >= HardScores.LosePayScore && reason <= HardScores.DailyPayReward)
        {
            return;
        }

        try
        {
            float val = 0f;
            // The first time a reason occurs it adds the configured val; every later time it adds
            // valWhenRepeat.
            if (HardScoresCountArray[(int)reason] != 0)
            {
                val = CapsConfig.Instance.HardScoresMap[reason].valWhenRepeat;
            }
            else
            {
                val = CapsConfig.Instance.HardScoresMap[reason].val;
            }
            HardScore += val;
            // The count is incremented and saved even when the increment is 0.
            HardScoresCountArray[(int)reason]++;
            DB.SetIntArray("HardScoresCountArray", HardScoresCountArray);

            if (val != 0)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("HardScore:" + reason.ToString(), val);
                }

                // The clamp to 0..100 comes after the analytics event, which reports the raw
                // increment: a score of 95 plus 10 logs 10 and stores 100.
                if (HardScore > 100f)
                {
                    HardScore = 100;
                }

                if (HardScore < 0)
                {
                    HardScore = 0;
                }
                DB.SetFloat("HardScore", HardScore);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("hard score reason = " + reason + "  " + ex.ToString());
        }
    }


    /// <summary>
    /// More than 100 available stages always yields Normal. Otherwise the order of tests matters: a
    /// score below the EasyScore value is Easy, and a score of 30 or more is Master before the Hard
    /// threshold is tested, so a score of 35 is Master whatever that threshold is.
    /// </summary>
    public HardLevel GetHardLevel()
    {
        if(Current.StageAvailableCount> 100)
        {
            return HardLevel.Normal;
        }

        if (Current.HardScore < CapsConfig.Instance.HardScoresMap[HardScores.EasyScore].val)
        {
            return HardLevel.Easy;
        }else if(Current.HardScore >= 30f)
        {
            return HardLevel.Master;
        }else if(Current.HardScore >= CapsConfig.Instance.HardScoresMap[HardScores.HardScore].val)
        {
            return HardLevel.Hard;
        }

        return HardLevel.Normal;
    }
  
    /// <summary>
    /// Thresholds are tested from lowest to highest, and the first one the score is below decides
    /// the level. A score at or above PayTrendScore is Payer.
    /// </summary>
    public PayLevel GetPayLevel()
    {
        if (Current.PayScore < CapsConfig.Instance.PayScoresMap[PayScores.MiserScore].val)
        {
            return PayLevel.Miser;
        }
        else if (Current.PayScore < CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val)
        {
            return PayLevel.Normal;
        }
        else if (Current.PayScore < CapsConfig.Instance.PayScoresMap[PayScores.PayTrendScore].val)
        {
            return PayLevel.PayTrender;
        }

        return PayLevel.Payer;
    }

    public void ChangePayScore(PayScores reason, int payScore = 0)
    {
        try
        {
            float val = 0f;
            if (payScore== 0)
            {
                if (PayScoresCountArray[(int)reason] != 0)
                {
                    val = CapsConfig.Instance.PayScoresMap[reason].valWhenRepeat;
                }
                else
                {
                    val = CapsConfig.Instance.PayScoresMap[reason].val;
                }
            }else
            {
                // A nonzero payScore replaces the configured value even on repeats:
                // ChangePayScore(r, 5) adds 5 and still increments the count for r.
                val = payScore;
            }
            PayScore+= val;
            PayScoresCountArray[(int)reason]++;
            DB.SetIntArray("PayScoresCountArray", PayScoresCountArray);

            if (val != 0)
            {
                if(GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("PayScore:" + reason.ToString(), val);
                }

                // Only the lower bound is enforced; unlike HardScore, there is no cap at 100.
                if (PayScore < 0)
                {
                    PayScore = 0;
                }
                DB.SetFloat("PayScore", PayScore);
            }

        }
        catch (Exception ex)
        {
            Debug.LogError(ex.ToString());
        }


    }







    /// <summary>
    /// Puts the VIP fields back to their no-VIP values (0, 0 and -1) and saves each one.
    /// </summary>
    public void EndVIP()
    {
        VipStartDay = 0;
        DB.SetInt("VipStartDay", VipStartDay);
        VipRewardedDay = 0;
        DB.SetInt("VipRewardedDay", VipRewardedDay);
        VipGetRewardDay = -1;
        DB.SetInt("VipGetRewardDay", VipGetRewardDay);
    }

    public void StartVIP()
    {
        // Packs today's server date as yy*10000 + MM*100 + dd. RestartVIP and GetVipDays unpack it
        // with /10000, %10000/100 and %100, adding 2000 to the year.
        VipStartDay = GlobalVars.ServerTime.Year % 100 * 10000 + GlobalVars.ServerTime.Month * 100 + GlobalVars.ServerTime.Day;
        DB.SetInt("VipStartDay", VipStartDay);


        VipRewardedDay = 0;
        DB.SetInt("VipRewardedDay", VipRewardedDay);

        VipGetRewardDay = -1;
        DB.SetInt("VipGetRewardDay", VipGetRewardDay);
    }


    /// <summary>
    /// Moves VipStartDay to the most recent monthly anniversary of the original start before the
    /// current server time. That makes GetVipDays count from the current month of the subscription.
    /// </summary>
    public void RestartVIP()
    {
        int year = VipStartDay / 10000;
        int month = (VipStartDay % 10000) / 100;
        int day = VipStartDay % 100;


        DateTime dateTimeVipStart = new DateTime(2000 + year, month, day);
        // Steps forward a month at a time until the date is no longer earlier than ServerTime,
        // then steps back one month. For a start two and a half months ago, the loop adds three
        // months and the step back leaves half a month ago. AddMonths shortens days such as 31 to
        // the month's length, and later steps keep the shorter day.
        while (dateTimeVipStart < GlobalVars.ServerTime)
        {
            dateTimeVipStart = dateTimeVipStart.AddMonths(1);

        }
        //将游戏中显示VIP提前最后显示的时间
        dateTimeVipStart = dateTimeVipStart.AddMonths(-1);
        VipStartDay = dateTimeVipStart.Year % 100 * 10000 + dateTimeVipStart.Month * 100 + dateTimeVipStart.Day;
        DB.SetInt("VipStartDay", VipStartDay);

    }

    /// <summary>
    /// Returns -1 when no VIP is active and -2 when more than 30 days have passed since
    /// VipStartDay. Otherwise it returns the whole days elapsed, 0 to 30, since TimeSpan.Days
    /// truncates.
    /// </summary>
    public int GetVipDays()
    {
        if (VipStartDay == 0)
        {
            return -1;
        }

        int year = VipStartDay / 10000;
        int month = (VipStartDay % 10000) / 100;
        int day = VipStartDay % 100;


        DateTime dateTimeVipStart = new DateTime(2000 + year, month, day);
        TimeSpan timespan = GlobalVars.ServerTime - dateTimeVipStart;
        if (timespan.Days > 30)
        {
            return -2;
        }
        return timespan.Days;
    }



    /// <summary>
    /// A null name, or any name containing "User" (the default "Anonymous User" or generated "User"
    /// plus id names), counts as default.
    /// </summary>
    public bool IsDefaultName()
    {
        if (DisplayName == null)
        {
            return true;
        }
        return DisplayName.Contains("User");
    }

    /// <summary>
    /// A successful social login means no rename is needed, whatever the name is.
    /// </summary>
    public bool NeedChangeName()
    {
        if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.Success)
        {
            return false;
        }

        return IsDefaultName();
    }


    /// <summary>
    /// "User0" is upgraded to "User" plus the stored short id when one exists. An empty or null
    /// name becomes "User0" and is returned as such on this call. Neither change is saved to DB
    /// here.
    /// </summary>
    public string GetDisplayName()
    {
        if (DisplayName == "User0" && DB.HasKey("UserShortId"))
        {
            DisplayName = "User" + DB.GetString("UserShortId");
        }

        if (string.IsNullOrEmpty(DisplayName))
        {
            DisplayName = "User0";
        }
        return DisplayName;
    }

    public bool CanSentiment(string otherUserAccount)
    {
        if (SentimentChance == 0)
        {
            return false;
        }

        string str = DB.GetString("HasSetSentiment");
        // Accounts are kept as one comma-separated string, and empty entries are dropped. An empty
        // list allows any account; otherwise an account already listed is refused.
        string[] strs = str.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        if (strs.Length < 1)
        {
            return true;
        }

        if (strs.Contains(otherUserAccount))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true only the first time a flag is checked on a day when LastLoginDay equals today's
    /// day of the year, and records the flag then. On any other day it returns false without
    /// recording. This method never removes flags from the stored list.
    /// </summary>
    public bool CheckEveryDayFlag(string flag)
    {
        List<string> flags = DB.GetStringArray("EveryDayFlag").ToList();
        
        if (LastLoginDay == GlobalVars.ServerTime.DayOfYear)
        {
            if (flags.Contains(flag))
            {
                return false;
            }else
            {
                flags.Add(flag);
                DB.SetStringArray("EveryDayFlag", flags.ToArray());
                return true;
            }
        }else
        {
            return false;
        }

        
    }

    /// <summary>
    /// Works on yesterday's packed date, taken from local time in offline mode and from server time
    /// otherwise. A claim made yesterday continues the streak with DailyRewardedDay + 1. An older
    /// claim, or -1 for none, rounds up to the next multiple of 7. A claim today or later returns
    /// false with the current index. Any exception returns false with the index at 1.
    /// </summary>
    public bool CanGetDailyReward(out int rewardIndex)
    {
        bool canGet = false;
        rewardIndex = 1;
        try
        {
            DateTime yestoday;

            if (GameEnviroment.Instance.OffLineMode)
            {
                yestoday = GlobalVars.TimeNow.AddDays(-1);
            }
            else
            {

                yestoday = GlobalVars.ServerTime.AddDays(-1);
            }

            int day = yestoday.Year % 100 * 10000 + yestoday.Month * 100 + yestoday.Day;


            if (DailyGetRewardDay == day)
            {
                rewardIndex = DailyRewardedDay + 1;
                canGet = true;
            }
            else if (day > DailyGetRewardDay)
            {
                // The rounding jumps a full week on exact multiples: 10 becomes 10 + (7 - 3) = 14,
                // 7 becomes 14, and 0 becomes 7.
                rewardIndex = DailyRewardedDay + (7 - DailyRewardedDay % 7);
                canGet = true;
            }
            else
            {
                rewardIndex = DailyRewardedDay;
                canGet = false;
            }
        }catch(Exception)
        {

        }

        return canGet;

    }
    
    public bool SaveSentimentRecord(string otherUserAccount)
    {
        if (SentimentChance == 0)
        {
            return false;
        }

        // The chance is spent and saved before the duplicate check, so a repeated account still
        // uses up a chance while returning false.
        SentimentChance--;
        DB.SetInt("SentimentChance", SentimentChance);

        string str = DB.GetString("HasSetSentiment");
        string[] strs = str.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        if (strs.Length < 1)
        {
            DB.SetString("HasSetSentiment", otherUserAccount);
            return true;
        }

        if (strs.Contains(otherUserAccount))
        {
            return false;
        }

        // A new account is appended after a comma; the first one is stored on its own so the
        // string never starts with a comma.
        str += "," + otherUserAccount;
        DB.SetString("HasSetSentiment", str);
        return true;
    }

    /// <summary>
    /// Deserializes the saved statistics JSON, or creates an empty object when the string is null
    /// or empty. A FinishedStage of 0 is replaced with FinishedStageCount in both cases. The ticker
    /// times the work for the log line.
    /// </summary>
    public void InitStatisticsData(string statistics)
    {
        Timer.StartTicker();
        if (!string.IsNullOrEmpty(statistics))
        {
            GameStatistics = JsonConvert.DeserializeObject<StatisticsData>(statistics);
            if (GameStatistics.FinishedStage == 0)
            {
                GameStatistics.FinishedStage = LocalUser.Current.FinishedStageCount;
            }
        }
        else
        {
            GameStatistics = new StatisticsData();
            GameStatistics.FinishedStage = LocalUser.Current.FinishedStageCount;
        }

        Timer.LogTick("DeserializeObject GameStatistics");
    }

    /// <summary>
    /// StageStars is always summed, but RiddleStars is added only when present. The result replaces
    /// TotalStar in memory and is not saved here.
    /// </summary>
    public void SumStars()
    {
        TotalStar = TypeExtend.Sum(this.StageStars);
        if (this.RiddleStars != null)
        {
            TotalStar += TypeExtend.Sum(this.RiddleStars);
        }
    }
}
