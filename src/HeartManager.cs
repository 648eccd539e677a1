/*
 * Tracks hearts (lives) in static state persisted under the DB keys "HeartCount", "GetHeartTime"
 * and "FreeHeartEndTime". ReadHeart loads the count and the regeneration start time, and
 * RefreshHeart then adds one heart per elapsed interval up to MaxHeartCount. EnterStage spends a
 * heart unless a free-heart period or an activity grants unlimited play, and remembers it so
 * ExitStageRecoverHeart can refund it. A free-heart period is stored as an end time; IsFreeHeart
 * loads it lazily and deletes it once it has passed.
 */
using System;
using UnityEngine;
using System.Text;

public class HeartManager
{

    private static readonly int NewPlayerGiftId = 9;

    public static int HeartCount = 5;
    public static int MaxHeartCount = 5;

    public static DateTime GetHeartTime;

    public static int GetHeartInterval()
    {
        // The interval is in seconds and pets can shorten it, for example a config of 1800 and a
        // pet reduction of 300 give 1500.
        int intervalTime = CapsConfig.Instance.GetHeartInterval;
        if (PetManager.Singleton != null)
        {
            intervalTime -= PetManager.Singleton.GetReduceHeartInterval();
        }
        return intervalTime;
    }


    public static void AddHeart(int count)
    {
        if (GlobalVars.NoMoreHeartState)
        {
            GlobalVars.NoMoreHeartState = false;
        }
        // Adding hearts also clears the no-more-heart state, and the result is capped at
        // MaxHeartCount before it is saved.
        HeartCount += count;
        if (HeartCount > MaxHeartCount)
            HeartCount = MaxHeartCount;

        DB.SetInt("HeartCount", HeartCount);
    }

    #region 免费体力
    public static DateTime freeHeartEndTime;
    /// <summary>
    /// 开始体力无限时间
    /// </summary>
    /// <param name="lastMinute">持续时间（分钟）</param>
    /// <returns></returns>
    public static void StartFreeHeart(int lastMinute)
    {
        // Replaces any running period instead of extending it, unlike StartFreeHeart1, and refills
        // hearts.
        freeHeartEndTime = GlobalVars.TimeUtcNow.AddMinutes(lastMinute);
        HeartCount = MaxHeartCount;
        DB.SetString("FreeHeartEndTime", freeHeartEndTime.ToString());
    }

    public static void StartFreeHeart1(int lastHours)
    {
        // Extends a running period, or starts from now if the stored end has passed; for example
        // an end 1h away plus 2h becomes 3h from now.
        if (DB.HasKey("FreeHeartEndTime"))
        {
            freeHeartEndTime = DateTime.Parse(DB.GetString("FreeHeartEndTime"));
            if (freeHeartEndTime < GlobalVars.TimeUtcNow)
                freeHeartEndTime = GlobalVars.TimeUtcNow;
            freeHeartEndTime = freeHeartEndTime.AddHours(lastHours);
        }
        else
        {
            freeHeartEndTime = GlobalVars.TimeUtcNow.AddHours(lastHours);
        }
        HeartCount = MaxHeartCount;
        DB.SetString("FreeHeartEndTime", freeHeartEndTime.ToString());
    }

    /// <summary>
    /// Caches whether freeHeartEndTime came from the DB; the start methods leave it unset, so the
    /// next IsFreeHeart call re-reads the stored value.
    /// </summary>
    static bool isFreeHeartEndTimeLoaded = false;
    /// <returns>true 在体力无限时间内</returns>
    public static bool IsFreeHeart()
    {
        if (!isFreeHeartEndTimeLoaded)
        {
            if (DB.HasKey("FreeHeartEndTime"))
            {
                freeHeartEndTime = DateTime.Parse(DB.GetString("FreeHeartEndTime"));
                isFreeHeartEndTimeLoaded = true;
            }
        }

        if (isFreeHeartEndTimeLoaded)
        {
            // Once the end time is reached, the stored key is removed and the state is reset, so
            // later calls report false without parsing.
            if (GlobalVars.TimeUtcNow.CompareTo(freeHeartEndTime) >= 0)
            {
                DB.DeleteKey("FreeHeartEndTime");
                freeHeartEndTime = DateTime.MinValue;
                isFreeHeartEndTimeLoaded = false;
            }
            else
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 免费体力剩余时间
    /// </summary>
    /// <returns></returns>
    public static string GetFreeHeartRestTimeStr()
    {
        TimeSpan ts = freeHeartEndTime - GlobalVars.TimeUtcNow;
        // Only hours, minutes and seconds are shown, so days are dropped: 26 hours left displays
        // as "02:00:00".
        string timeStr = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
        return timeStr;
    }

    #endregion
    public static void RefreshHeart()
    {
        // At full hearts nothing regenerates and GetHeartTime stays put; UseHeart restarts the
        // clock when a heart is spent from full.
        if (HeartCount >= MaxHeartCount)
        {
            return;
        }
        TimeSpan dif = GlobalVars.TimeUtcNow - GetHeartTime;
        int getHeartInterval = GetHeartInterval();
        if (dif.TotalSeconds > getHeartInterval)
        {
            // For example an interval of 1500 and 4000 seconds elapsed give 2 hearts, and
            // GetHeartTime moves on by 3000 so the remaining 1000 seconds count toward the next
            // heart; exactly one interval adds nothing because the check is strict.
            int addHeart = (int)dif.TotalSeconds / getHeartInterval;
            AddHeart(addHeart);
            if(GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Heart", addHeart, "Func", "RecoverHeart");            
            }            
            GetHeartTime = GetHeartTime.AddSeconds(addHeart * getHeartInterval);
            DB.SetString("GetHeartTime",Convert.ToString(GetHeartTime));
        }
    }

    public static void ReadHeart()
    {
        if (DB.HasKey("HeartCount"))
        {
            HeartCount = DB.GetInt("HeartCount");
            // Stored counts are clamped to the range 0 to MaxHeartCount.
            if (HeartCount > MaxHeartCount)
                HeartCount = MaxHeartCount;
            else if (HeartCount < 0)
                HeartCount = 0;

            var read = DB.GetString("GetHeartTime");
            // A missing regeneration time, like an unparsable one below, restarts the clock from
            // now and saves it.
            if (read == string.Empty)
            {
                GetHeartTime = GlobalVars.TimeUtcNow;
                DB.SetString("GetHeartTime", Convert.ToString(GetHeartTime));
            }
            else
            {
                try
                {
                    GetHeartTime = Convert.ToDateTime(read);
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.ToString());
                    GetHeartTime = GlobalVars.TimeUtcNow;
                    DB.SetString("GetHeartTime", Convert.ToString(GetHeartTime));
                }
            }
        }
        else
        {
            // No saved count means a fresh player with full hearts; nothing is written to the DB
            // here.
            HeartCount = MaxHeartCount;
            GetHeartTime = GlobalVars.TimeUtcNow;
        }
        RefreshHeart();
    }

    public static void UseHeart()
    {
        if ( GameEnviroment.Instance.EnableGA)
        {
            if(GlobalVars.CurAppFlow ==TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Heart", 1, "InRiddle", "PlayRiddle");                 
            }
            else
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Heart", 1, "InGame", "PlaySingleGame");                                 
            }
        }       
        // Spending from full starts the regeneration clock now; a stored time later than now is
        // reported to analytics before it is overwritten.
        if (HeartCount == MaxHeartCount)
        {
            if (GetHeartTime > GlobalVars.TimeUtcNow)
            {
                if(GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Cheated To Get Heart");            
                }
            }
            GetHeartTime = GlobalVars.TimeUtcNow;
            DB.SetString("GetHeartTime", Convert.ToString(GetHeartTime));
        }

        HeartCount--;
        DB.SetInt("HeartCount", HeartCount);
        LocalUser.Current.GameStatistics.TotalUseHeart++;
    }

    public static bool CanUseHeart()
    {
        return HeartCount > 0;
    }

    public static string HeartEvent;

    public static void EnterStage()
    {
        // Resets the flag on each entry, so at most one heart per stage entry can be refunded
        // later.
        isRedueceHeartTemporary = false;
        if (!IsFreeHeart())
        {
            if (ActivityManager.Singleton == null || !ActivityManager.Singleton.IsNoLimitHeartAvailable())
            {
                isRedueceHeartTemporary = true;
                HeartEvent = "EnterGame";
                UseHeart();
            }
        }
    }

    static bool isRedueceHeartTemporary = false;
    public static void ExitStageRecoverHeart()
    {
        // Refunds only when EnterStage actually spent a heart, and clears the flag so a second
        // call adds nothing.
        if (isRedueceHeartTemporary)
        {
            isRedueceHeartTemporary = false;
            AddHeart(1);
        }
    }

}
