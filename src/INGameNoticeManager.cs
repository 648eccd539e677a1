/*
 * Queues in-game popups (finished achievements, a mission notice and a text notice) and shows at
 * most one per Update call through a UIInGameNotice window, which a timed callback hides later.
 * Update does nothing while that window is visible, so each popup waits until the previous one is
 * hidden. Achievements come first but only while the app flow is Map, then the mission flag, then
 * the notice. The first instance constructed becomes the static Instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class InGameNoticeManager
{
    public static InGameNoticeManager Instance;
    /// <summary>
    /// Achievements wait here until the app flow is Map. They leave in order, one each time the
    /// window is free.
    /// </summary>
    Queue<ArchivementData> m_finishedArchivement = new Queue<ArchivementData>();
    UIInGameNotice m_inGameNoticeUI;
    bool m_needPopMission = false;
    bool m_needPopNotice=false;
    string m_popNoticeString;
    float m_noticeDisplayTime;
    public InGameNoticeManager()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }
    public void Update()
    {
        if (m_inGameNoticeUI!=null && m_inGameNoticeUI.Visible)
        {
            return;
        }
        if (m_finishedArchivement.Count > 0&&GlobalVars.CurAppFlow== TAppFlow.Map)
        {
            if (m_inGameNoticeUI == null)
            {
                // The window is fetched on first use and kept for later popups.
                m_inGameNoticeUI = UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
            }
            ArchivementData achivementData = m_finishedArchivement.Dequeue();
            // Entries not in the CanGetReward state are dropped without being shown, and Update
            // still returns, so nothing else appears on this call.
            if (achivementData.state == ArchivementState.CanGetReward)
            {
                m_inGameNoticeUI.PopArchivement(achivementData);
                Timer.AddDelayFunc(1.5f, () =>
                {
                    m_inGameNoticeUI.HideWindow(true);
                });
            }

            return;
        }
        else if (m_needPopMission)
        {
            if (m_inGameNoticeUI == null)
            {
                m_inGameNoticeUI = UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
            }
            m_inGameNoticeUI.PopMission();
            Timer.AddDelayFunc(3f, () =>
            {
                m_inGameNoticeUI.HideWindow(true);
            });
            m_needPopMission = false;
            return;
        }
        else if(m_needPopNotice)
        {
            if (m_inGameNoticeUI == null)
            {
                m_inGameNoticeUI = UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
            }
            // The plain notice is used when a popup window is open or the flow is neither Map nor
            // RiddleScreen; otherwise the map variant is shown.
            if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() != null
                || (GlobalVars.CurAppFlow != TAppFlow.Map && GlobalVars.CurAppFlow != TAppFlow.RiddleScreen))
            {
                m_inGameNoticeUI.PopNotice(m_popNoticeString);
            }
            else
            {
                m_inGameNoticeUI.PopNoticeInMap(m_popNoticeString);
            }
            Timer.AddDelayFunc(m_noticeDisplayTime, () =>
            {
                m_inGameNoticeUI.HideWindow(true);
            });
            m_needPopNotice = false;
            return;
        }
        
    }
    public void AddAchivement(ArchivementData data)
    {
        m_finishedArchivement.Enqueue(data);
    }
    public void AddMission()
    {
        m_needPopMission = true;
    }
    /// <summary>
    /// Only one notice can be pending. A second call before Update shows the first replaces both
    /// the text and the display time.
    /// </summary>
    public void AddNotice(string str,float displayTime=1.5f)
    {
        m_noticeDisplayTime = displayTime;
        m_needPopNotice = true;
        m_popNoticeString = str;
    }
}
