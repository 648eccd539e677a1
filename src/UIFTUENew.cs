using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows steps of the first-time guide (FtueManager) one by one: a head, a text and a hand pointing at the step's
/// target; NextBtn goes on. After the last step (or EndFTUE) the steps are done and the end callback runs.
/// </summary>
public class UIFTUENew : UIWindow
{
    List<FtueItem> m_items = new List<FtueItem>();
    int m_index;
    Action m_onEnd;
    UILabel m_contentLabel;
    UISprite m_headImg;
    Transform m_pointer;

    public override void OnCreate()
    {
        base.OnCreate();
        m_contentLabel = GetChildComponent<UILabel>("ContentLabel");
        m_headImg = GetChildComponent<UISprite>("HeadImg");
        m_pointer = GetChildComponent<Transform>("Pointer");
        AddChildComponentMouseClick("NextBtn", () =>
        {
            m_index++;
            if (m_index < m_items.Count)
                ShowStep();
            else
                EndFTUE();
        });
    }

    public void LoadFtueData(List<FtueItem> items)
    {
        m_items = items;
        m_index = 0;
    }

    public void ShowFTUE(Action onEnd = null)
    {
        m_onEnd = onEnd;
        m_index = 0;
        if (m_items.Count == 0)
        {
            EndFTUE();
            return;
        }
        ShowStep();
        ShowWindow();
    }

    void ShowStep()
    {
        FtueItem item = m_items[m_index];
        m_contentLabel.text = item.Content;
        m_headImg.spriteName = item.Img;
        GameObject target = item.Target == string.Empty ? null : GameObject.Find(item.Target);
        m_pointer.gameObject.SetActive(target != null);
        if (target != null)
            m_pointer.position = target.transform.position;
    }

    /// <summary>Ends the guide: the loaded steps are done.</summary>
    public void EndFTUE()
    {
        FtueManager.Instance.FinishedItems(m_items);
        m_items = new List<FtueItem>();
        HideWindow(true);
        Action onEnd = m_onEnd;
        m_onEnd = null;
        if (onEnd != null)
            onEnd();
    }
}
