/*
 * Shows a vertical score track at the top of the game camera, with one cloned entry per ranked
 * player. When the player has no rank, it adds a local entry at score zero. Each entry is placed
 * by its score relative to the local player, so the player sits at Y zero. Init must run after
 * OnCreate and does its steps in order: InitRank builds the data and clones, InitRuler adds the
 * ruler marks (which need the min and max scores), then positions and draw depths are set.
 * OnChangeProgress raises the player's score, moves the player's entry up the array and redraws
 * the affected clones; Release destroys every clone and mark.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIGameHeadRank : UIWindow
{
    /// <summary>
    /// One tick mark on the track, with the score its vertical position is computed from.
    /// </summary>
    private struct Ruler
    {
        public Transform trans;
        public float score;
    }
    private Transform m_rankCrown;
    /// <summary>
    /// Copies of the rank list ordered from first place to last; the clone at m_rankItems[i] always
    /// renders entry i, so reordering this array moves players between clones.
    /// </summary>
    private CloudChallenge[] m_rankDatas;
    private UIPanel m_rankPanel;
    private UIPanel m_rankBottomPanel;
    private List<Transform> m_rankItems = new List<Transform>();
    private List<Ruler> m_rulers = new List<Ruler>();
    /// <summary>
    /// Zero-based index of the local player in both m_rankDatas and m_rankItems.
    /// </summary>
    private int m_myRankIndex;
    private int m_maxScore;
    private int m_minScore;

    /// <summary>
    /// Local Y units per score point; a score of 10000 sits 30 units above score zero.
    /// </summary>
    private readonly float SCORE_HEIGHT = 0.003f;
    /// <summary>
    /// Score spacing between ruler marks; a mark whose score is divisible by SCORE_RULER *
    /// BIG_RULER (100000) uses the big mark.
    /// </summary>
    private readonly float SCORE_RULER = 5000;
    private readonly int BIG_RULER = 20;
    private readonly float MY_RANK_SCALE = 1.2f;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override void OnCreate()
    {
        m_rankCrown = GetChildComponent<Transform>("RankCrown");
        m_rankPanel = GetChildComponent<UIPanel>("RankPanel");
        m_rankBottomPanel = GetChildComponent<UIPanel>("RankBottomPanel");
    }

    public void Init()
    {
        InitRank();
        InitRuler();
        var ranks = RankManager.Singleton.GetRankList();
        // The crown always shows entry 0, the leader; with no ranked players it is hidden but
        // still serves as the clone template.
        if (ranks.Count > 0)
        {
            RefreshItem(m_rankCrown, true, 0);
        }
        else
        {
            m_rankCrown.gameObject.SetActive(false);
        }
        RefreshItemOffset();
        InitItemDepth();
    }

    public void Release()
    {
        // Destroys the clones made by InitRank and InitRuler; the crown template itself is kept.
        for (var i = 0; i < m_rankItems.Count; ++i)
        {
            GameObject.DestroyObject(m_rankItems[i].gameObject);
        }
        for (var i = 0; i < m_rulers.Count; ++i)
        {
            GameObject.DestroyObject(m_rulers[i].trans.gameObject);
        }
        m_rankItems.Clear();
        m_rulers.Clear();
        m_rankDatas = null;
    }

    public void InitRank()
    {
        m_rankItems.Clear();
        var ranks = RankManager.Singleton.GetRankList();
        // MyRank is one-based, and zero means the player is unranked, which appends a local entry
        // scoring 0 after the listed players.
        m_myRankIndex = RankManager.Singleton.MyRank - 1;
        if (RankManager.Singleton.MyRank == 0)
        {
            m_rankDatas = new CloudChallenge[ranks.Count + 1];
            var myRank = new CloudChallenge();
            myRank.ChallengeScore = 0;
            myRank.HeadUrl = LocalUser.Current.LocalHead;
            myRank.ChallengeName = LocalUser.Current.GetDisplayName();
            m_rankDatas[ranks.Count] = myRank;
            m_myRankIndex = ranks.Count;
        }
        else
        {
            m_rankDatas = new CloudChallenge[ranks.Count];
        }
        for (var i = 0; i < ranks.Count; ++i)
        {
            var item = new CloudChallenge();
            // Scores are reduced modulo 10000000, so only the low seven digits are shown and used
            // for positioning.
            item.ChallengeScore = ranks[i].ChallengeScore % 10000000;
            item.ChallengeName = ranks[i].ChallengeName;
            item.HeadUrl = ranks[i].HeadUrl;
            m_rankDatas[i] = item;
        }
        for (var i = 0; i < m_rankDatas.Length; ++i)
        {
            // Each entry is a clone of the crown template, parented to the rank panel at scale one
            // until RefreshParent moves it to its proper panel.
            var trans = (UnityEngine.Object.Instantiate(m_rankCrown.gameObject) as GameObject).transform;
            trans.parent = m_rankPanel.transform;
            trans.localScale = Vector3.one;
            trans.localPosition = Vector3.zero;
            m_rankItems.Add(trans);
        }
        for (var i = 0; i < m_rankDatas.Length; ++i)
        {
            RefreshItem(m_rankItems[i], false, i);
        }
        // Starts above any score that can survive the modulo, so the first entry always replaces
        // it.
        m_minScore = 100000000;
        m_maxScore = 0;
        for (var i = 0; i < m_rankDatas.Length; ++i)
        {
            var score = m_rankDatas[i].ChallengeScore;
            if (score < m_minScore)
            {
                m_minScore = score;
            }
            if (score > m_maxScore)
            {
                m_maxScore = score;
            }
        }
    }

    private void InitRuler()
    {
        var bigRuler = m_rankPanel.transform.Find("Ruler/Big");
        var smallRuler = m_rankPanel.transform.Find("Ruler/Small");

        // Panel height converted to score points; a 600-unit view covers 200000 points.
        var viewHeight = (int)(m_rankPanel.GetViewSize().y / SCORE_HEIGHT);
        // SCORE_RULER converted to local units (15), used to round the range bounds to a step.
        var minRuler = (int)(SCORE_RULER * SCORE_HEIGHT);
        // The range reaches half a view beyond the lowest and highest entries, with an extra
        // 200000 points above the top.
        var minPos = m_minScore - viewHeight / 2;
        minPos = (minPos / minRuler) * minRuler - minRuler;
        var maxPos = m_maxScore + viewHeight / 2;
        maxPos = (maxPos / minRuler) * minRuler + minRuler + (int)(200000);

        for (var i = minPos; i <= maxPos; i += (int)SCORE_RULER)
        {
            GameObject obj;
            if (i % ((int)SCORE_RULER * BIG_RULER) == 0)
            {
                obj = GameObject.Instantiate(bigRuler.gameObject) as GameObject;
            }
            else
            {
                obj = GameObject.Instantiate(smallRuler.gameObject) as GameObject;
            }
            // Every mark is a clone placed at the template's position under the template's parent;
            // RefreshItemOffset later changes only its Y.
            obj.transform.parent = bigRuler.parent;
            obj.transform.localPosition = bigRuler.transform.localPosition;
            obj.transform.localScale = Vector3.one;
            obj.SetActive(true);
            var ruler = new Ruler();
            ruler.trans = obj.transform;
            ruler.score = i;
            m_rulers.Add(ruler);
        }
    }

    public void RefreshItem(Transform trans, bool isCrown, int index)
    {
        if (!isCrown)
        {
            RefreshParent(trans, index);
        }

        var rankNum = trans.FindChild<NumberDrawer>("RankNum");
        var scoreNum = trans.FindChild<NumberDrawer>("ScoreNum");
        var crown = trans.Find("Crown");
        var head = trans.FindChild<SocialHeadTexture>("SocialHead");
        var bg = trans.Find("MyRankBg");
        // The highlight follows the index, so after a swap the clone that was vacated loses it and
        // the player's new clone gains it.
        bg.gameObject.SetActive(index == m_myRankIndex);

        rankNum.gameObject.SetActive(!isCrown);
        crown.gameObject.SetActive(isCrown);
        // The crown hides the rank number but still shows entry 0's score and head.
        rankNum.SetNumberRapid(index + 1);
        scoreNum.SetNumberRapid(m_rankDatas[index].ChallengeScore);
        head.TryDisplayHead(m_rankDatas[index].HeadUrl);
    }

    private void RefreshParent(Transform trans, int index)
    {
        // Entries ranked above the player sit in the rank panel, and so does the player's own
        // entry, enlarged by MY_RANK_SCALE; entries below go to the bottom panel.
        if (index < m_myRankIndex)
        {
            // Scale is reassigned only when the parent actually changes.
            if (trans.parent != m_rankPanel.transform)
            {
                trans.parent = m_rankPanel.transform;
                trans.localScale = Vector3.one;
            }
        }
        else if (index == m_myRankIndex)
        {
            if (trans.parent != m_rankPanel.transform)
            {
                trans.parent = m_rankPanel.transform;
                trans.localScale = Vector3.one * MY_RANK_SCALE;
            }
        }
        else
        {
            if (trans.parent != m_rankBottomPanel.transform)
            {
                trans.parent = m_rankBottomPanel.transform;
                trans.localScale = Vector3.one;
            }
        }
    }

    private void RefreshItemOffset()
    {
        // Positions are relative to the player's score: with the player at 40000 and a rival at
        // 50000, the rival sits 30 units higher.
        var myOffset = GetOffset(m_myRankIndex);
        for (var i = 0; i < m_rankItems.Count; ++i)
        {
            var offset = GetOffset(i);
            m_rankItems[i].LocalPositionY(offset - myOffset);
            RefreshParent(m_rankItems[i], i);
            // Turning each clone off and on makes its widgets disable and re-enable under
            // whichever panel now holds it.
            m_rankItems[i].gameObject.SetActive(false);
            m_rankItems[i].gameObject.SetActive(true);
        }

        for (var i = 0; i < m_rulers.Count; ++i)
        {
            var offset = m_rulers[i].score * SCORE_HEIGHT;
            m_rulers[i].trans.LocalPositionY(offset - myOffset);
        }
    }

    private void InitItemDepth()
    {
        for (var i = 0; i < m_rankItems.Count; ++i)
        {
            InitItemComponentDepth(m_rankItems[i], i);
        }
    }

    /// <summary>
    /// Recurses through every descendant, packing the sprites and textures of entry index into
    /// depths index*10 to index*10+9 while keeping each widget's last digit; depth 2 on entry 3
    /// becomes 32.
    /// </summary>
    private void InitItemComponentDepth(Transform trans, int index)
    {
        for (var i = 0; i < trans.childCount; ++i)
        {
            InitItemComponentDepth(trans.GetChild(i), index);
        }
        UIWidget wight = trans.GetComponent<UISprite>();
        if (wight == null)
        {
            wight = trans.GetComponent<UITexture>();
        }
        if (wight != null)
        {
            var oldDepth = wight.depth % 10;
            var newDepth = index * 10 + oldDepth;
            if (newDepth != oldDepth)
            {
                wight.depth = index * 10 + oldDepth;
            }
        }
    }

    private float GetOffset(int index)
    {
        return m_rankDatas[index].ChallengeScore * SCORE_HEIGHT;
    }

    public void OnChangeProgress(int change)
    {
        // Only upward moves are handled: the entry swaps with the one above while its score is at
        // least that one's, so a tie goes to the player, and each swap redraws the clone just
        // vacated below.
        m_rankDatas[m_myRankIndex].ChallengeScore += change;
        while (m_myRankIndex > 0 && m_rankDatas[m_myRankIndex].ChallengeScore >= m_rankDatas[m_myRankIndex - 1].ChallengeScore)
        {
            var temp = m_rankDatas[m_myRankIndex];
            m_rankDatas[m_myRankIndex] = m_rankDatas[m_myRankIndex - 1];
            m_rankDatas[m_myRankIndex - 1] = temp;

            --m_myRankIndex;
            RefreshItem(m_rankItems[m_myRankIndex + 1], false, m_myRankIndex + 1);
        }
        // Redraws the player's new slot, plus the crown when the player has taken first place.
        RefreshItem(m_rankItems[m_myRankIndex], false, m_myRankIndex);
        if (m_myRankIndex == 0)
        {
            RefreshItem(m_rankCrown, true, 0);
        }
        RefreshItemOffset();
    }
}
