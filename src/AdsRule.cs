using System;
using UnityEngine;

/// <summary>
/// The server's rule for one ad id (openRule), under its platform's SDKRule: ServerFlag "&lt;id&gt;_open" 0 closes it,
/// "&lt;id&gt;_maxPopCount" caps its shows a day (0 = no cap), "&lt;id&gt;_popSpace" the seconds between two. GetData reads
/// the id's other values ("&lt;id&gt;_&lt;key&gt;", e.g. the coins a video gives).
/// </summary>
public class AdsRule
{
    readonly SDKRule m_sdkRule;
    readonly TelviDor.AdType m_type;
    readonly string m_id;
    readonly bool m_openRule;
    int m_popCount;
    int m_day;
    DateTime m_popTime = DateTime.MinValue;

    public AdsRule(SDKRule sdkRule, TelviDor.AdType type, string id, bool openRule)
    {
        m_sdkRule = sdkRule;
        m_type = type;
        m_id = id;
        m_openRule = openRule;
    }

    public AdsRuleState ConditionMatch()
    {
        AdsRuleState state = m_sdkRule.ConditionMatch(m_type);
        if (state != AdsRuleState.Success || !m_openRule)
            return state;
        if (GetData<string>("open") == "0")
            return AdsRuleState.Closed;
        int max = GetData<int>("maxPopCount");
        if (max > 0 && GetPopCount() >= max)
            return AdsRuleState.OverPopCount;
        if ((DateTime.Now - m_popTime).TotalSeconds < GetData<int>("popSpace"))
            return AdsRuleState.InPopSpace;
        return AdsRuleState.Success;
    }

    public T GetData<T>(string key)
    {
        string value = ServerFlag.Instance.GetStringFlag(m_id + "_" + key);
        if (string.IsNullOrEmpty(value))
            return default(T);
        return (T)Convert.ChangeType(value, typeof(T));
    }

    /// <summary>The ad was shown once more: one fewer left today.</summary>
    public void ReducePopCount()
    {
        m_popCount = GetPopCount() + 1;
    }

    public void SetPopTime()
    {
        m_popTime = DateTime.Now;
    }

    int GetPopCount()
    {
        if (m_day != DateTime.Now.DayOfYear)
        {
            m_day = DateTime.Now.DayOfYear;
            m_popCount = 0;
        }
        return m_popCount;
    }

    public void Dump()
    {
        Debug.Log("AdsRule " + m_id + " shown " + GetPopCount() + " today");
    }
}
