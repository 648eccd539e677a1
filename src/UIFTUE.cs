using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A feature's guide read from its own file (e.g. FTUEMission: Img, text key and target name a row), shown step by
/// step (NextBtn, EndFTUEStep) or skipped (SkipBtn). Once ended it is done for good (DB "FtueDone" + file name).
/// </summary>
public class UIFTUE : UIWindow
{
    string m_name;
    List<string[]> m_steps = new List<string[]>();
    int m_index;
    UILabel m_contentLabel;
    UISprite m_headImg;
    Transform m_pointer;
    GameObject m_skipBtn;

    public override void OnCreate()
    {
        base.OnCreate();
        m_contentLabel = GetChildComponent<UILabel>("ContentLabel");
        m_headImg = GetChildComponent<UISprite>("HeadImg");
        m_pointer = GetChildComponent<Transform>("Pointer");
        m_skipBtn = GetChildComponent<UIButton>("SkipBtn").gameObject;
        AddChildComponentMouseClick("NextBtn", EndFTUEStep);
        AddChildComponentMouseClick("SkipBtn", EndFTUE);
    }

    /// <summary>Reads the guide file; false when there is none or it is done.</summary>
    public bool LoadFtueDataFile(string name)
    {
        m_name = name;
        m_steps = new List<string[]>();
        if (DB.GetInt("FtueDone" + name) == 1)
            return false;
        CapsConfig.LoadConfigFile(name, (values) => m_steps.Add(values));
        return m_steps.Count > 0;
    }

    /// <summary>Shows the loaded guide; false when there is nothing to show.</summary>
    public bool ShowFTUE()
    {
        if (m_steps.Count == 0)
            return false;
        m_index = 0;
        ShowStep();
        ShowWindow();
        m_skipBtn.SetActive(true);
        return true;
    }

    public void HideSkipBtn()
    {
        m_skipBtn.SetActive(false);
    }

    void ShowStep()
    {
        string[] step = m_steps[m_index];
        m_headImg.spriteName = step[0];
        m_contentLabel.text = Localization.Get(step[1]);
        GameObject target = step.Length > 2 ? GameObject.Find(step[2]) : null;
        m_pointer.gameObject.SetActive(target != null);
        if (target != null)
            m_pointer.position = target.transform.position;
    }

    /// <summary>The current step is over: the next one, or the end.</summary>
    public void EndFTUEStep()
    {
        m_index++;
        if (m_index < m_steps.Count)
            ShowStep();
        else
            EndFTUE();
    }

    void EndFTUE()
    {
        DB.SetInt("FtueDone" + m_name, 1);
        DB.Save();
        m_steps.Clear();
        GlobalVars.InMapFTUE = false;
        HideWindow(true);
    }
}
