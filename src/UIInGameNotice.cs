using UnityEngine;

/// <summary>
/// The short notice at the top of the screen (InGameNoticeManager shows it and hides it after a while): an
/// achievement that can be claimed, a new mission, or a text (in the map's own style when on the map).
/// </summary>
public class UIInGameNotice : UIWindow
{
    UILabel m_noticeLabel;
    UISprite m_icon;
    GameObject m_mapBg;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_noticeLabel = GetChildComponent<UILabel>("NoticeLabel");
        m_icon = GetChildComponent<UISprite>("Icon");
        m_mapBg = GetChildComponent<Transform>("MapBg").gameObject;
    }

    public void PopArchivement(ArchivementData data)
    {
        Pop(string.Format(Localization.Get("NoticeArchivement"), Localization.Get("ArchivementName" + (int)data.id)), data.targetImg, false);
    }

    public void PopMission()
    {
        Pop(string.Format(Localization.Get("NoticeNewMission"), MissionManager.Instance.GetCurMissionTitle()), "IconMission", false);
    }

    public void PopNotice(string notice)
    {
        Pop(notice, null, false);
    }

    public void PopNoticeInMap(string notice)
    {
        Pop(notice, null, true);
    }

    void Pop(string text, string icon, bool inMap)
    {
        m_noticeLabel.text = text;
        m_icon.gameObject.SetActive(icon != null);
        if (icon != null)
            m_icon.spriteName = icon;
        m_mapBg.SetActive(inMap);
        ShowWindow();
    }
}
