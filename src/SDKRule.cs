using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The server's rule for one ad platform (openRule): ServerFlag "&lt;platform&gt;_open" 0 closes it; per ad type
/// "&lt;platform&gt;_&lt;type&gt;_maxPopCount" caps the shows a day (0 = no cap), "..._popSpace" the seconds between two.
/// </summary>
public class SDKRule
{
    readonly TelviDor.AdPlatform m_platform;
    readonly bool m_openRule;
    readonly Dictionary<TelviDor.AdType, int> m_popCount = new Dictionary<TelviDor.AdType, int>();
    readonly Dictionary<TelviDor.AdType, DateTime> m_popTime = new Dictionary<TelviDor.AdType, DateTime>();
    int m_day;

    public SDKRule(TelviDor.AdPlatform platform, bool openRule)
    {
        m_platform = platform;
        m_openRule = openRule;
    }

    public AdsRuleState ConditionMatch(TelviDor.AdType type)
    {
        if (!m_openRule)
            return AdsRuleState.Success;
        if (ServerFlag.Instance.GetStringFlag(m_platform + "_open") == "0")
            return AdsRuleState.Closed;
        string key = m_platform + "_" + type;
        int max = ServerFlag.Instance.GetIntFlag(key + "_maxPopCount");
        if (max > 0 && GetPopCount(type) >= max)
            return AdsRuleState.OverPopCount;
        DateTime last;
        if (m_popTime.TryGetValue(type, out last) && (DateTime.Now - last).TotalSeconds < ServerFlag.Instance.GetIntFlag(key + "_popSpace"))
            return AdsRuleState.InPopSpace;
        return AdsRuleState.Success;
    }

    /// <summary>One more ad of the type was shown: one fewer left today.</summary>
    public void ReducePopCount(TelviDor.AdType type)
    {
        m_popCount[type] = GetPopCount(type) + 1;
    }

    public void SetPopTime(TelviDor.AdType type)
    {
        m_popTime[type] = DateTime.Now;
    }

    int GetPopCount(TelviDor.AdType type)
    {
        if (m_day != DateTime.Now.DayOfYear)
        {
            m_day = DateTime.Now.DayOfYear;
            m_popCount.Clear();
        }
        int count;
        m_popCount.TryGetValue(type, out count);
        return count;
    }

    public void Dump()
    {
        foreach (var pair in m_popCount)
            Debug.Log("SDKRule " + m_platform + " " + pair.Key + " shown " + pair.Value + " today");
    }
}
