/*
 * Fills the week's challenge ranking by reusing row objects. The template Item itself is the first
 * row, and each later row is a copy of it. OnShow hides every row and clears the player's rank, so
 * the list stays empty until RefreshData runs.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The week's challenge ranking (CloudStore.ChallengeWeekList, best first) and the player's rank in it.
/// </summary>
public class UIWeekRankList : UIWindow
{
    Transform m_item;
    /// <summary>
    /// Rows only ever get added, so later refreshes reuse them instead of copying again.
    /// </summary>
    readonly List<Transform> m_items = new List<Transform>();

    public override void OnCreate()
    {
        base.OnCreate();
        m_item = GetChildComponent<Transform>("Item");
        AddChildComponentMouseClick("CloseBtn", () => LoginState.Instance.ClosePopUpWindow());
    }

    public override void OnShow()
    {
        base.OnShow();
        foreach (Transform item in m_items)
            item.gameObject.SetActive(false);
        GetChildComponent<UILabel>("MyRank").text = string.Empty;
    }

    public void RefreshData()
    {
        List<CloudChallenge> list = CloudStore.Instance.ChallengeWeekList;
        for (int i = 0; i < list.Count; i++)
        {
            if (m_items.Count <= i)
            {
                // Row 0 is the template itself, and each new copy sits 100 lower; row 2, for
                // example, lands at the template's y minus 200.
                Transform copy = i == 0 ? m_item : UIToolkits.Instantiate(m_item.gameObject).transform;
                copy.LocalPositionY(m_item.localPosition.y - 100 * i);
                m_items.Add(copy);
            }
            Transform item = m_items[i];
            item.gameObject.SetActive(true);
            item.FindComponent<UILabel>("Rank").text = (i + 1).ToString();
            item.FindComponent<UILabel>("Name").text = list[i].ChallengeName;
            item.FindComponent<UILabel>("Level").text = list[i].ChallengeLevel.ToString();
            item.FindComponent<UILabel>("Score").text = list[i].ChallengeScore.ToString();
            item.FindComponent<SocialHeadTexture>("Head").TryDisplayHead(list[i].HeadUrl);
        }
        // Rows left from a longer list are hidden; with 5 rows and 3 entries, rows 3 and 4 are
        // hidden.
        for (int i = list.Count; i < m_items.Count; i++)
            m_items[i].gameObject.SetActive(false);
        int myRank = CloudStore.Instance.ChallengeWeekRank;
        // A rank of 0 or below shows the NotRanked text.
        GetChildComponent<UILabel>("MyRank").text = myRank > 0 ? myRank.ToString() : Localization.Get("NotRanked");
    }
}
