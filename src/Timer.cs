using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// The game's clocks (advanced by BaseApplication each frame) and its delayed calls: after a time, or once a
/// condition holds; Update runs the ones that are due.
/// </summary>
public class Timer
{
    public static float s_currentTime;
    public static float s_deltaTime;
    public static float s_currentGameTime;
    public static float s_deltaGameTime;

    class DelayFunc
    {
        public float time;
        public Func<bool> condition;
        public Action func;
    }

    static List<DelayFunc> s_delayFuncs = new List<DelayFunc>();
    static Stopwatch s_ticker = new Stopwatch();

    public static void AddDelayFunc(float delay, Action func)
    {
        s_delayFuncs.Add(new DelayFunc { time = s_currentTime + delay, func = func });
    }

    /// <summary>Calls func at the first Update where condition returns true.</summary>
    public static void AddDelayFunc(Func<bool> condition, Action func)
    {
        s_delayFuncs.Add(new DelayFunc { condition = condition, func = func });
    }

    public static void Update()
    {
        for (int i = 0; i < s_delayFuncs.Count; )
        {
            DelayFunc f = s_delayFuncs[i];
            if (f.condition != null ? f.condition() : s_currentTime >= f.time)
            {
                s_delayFuncs.RemoveAt(i);
                if (f.func != null)
                    f.func();
            }
            else
            {
                i++;
            }
        }
    }

    public static float GetSysTimeSinceStartUp()
    {
        return UnityEngine.Time.realtimeSinceStartup;
    }

    public static void StartTicker()
    {
        s_ticker.Reset();
        s_ticker.Start();
    }

    /// <summary>Logs the time since StartTicker.</summary>
    public static void LogTick(string what)
    {
        UnityEngine.Debug.Log("[Timer] " + what + ": " + s_ticker.ElapsedMilliseconds + " ms");
    }
}
