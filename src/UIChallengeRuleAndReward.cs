/*
 * Shows a challenge window that switches between a rules panel and a reward table of eleven rank
 * brackets. OnCreate wires the cancel and toggle buttons, and OnShow always reopens on the reward
 * view. ShowReward builds the row transforms on its first call, caches them in m_list and reuses
 * them afterwards. Each row is filled from ChallengeManager.GetChallengeReward for its rank
 * threshold in m_Reward, and the row holding the player's own rank is highlighted.
 */
using System.Collections.Generic;
using UnityEngine;


public class UIChallengeRuleAndReward : UIWindow
{
    //rewards by rank
    int[] m_Reward = new int[] { 1,2,3,4,5,10,20,50,100,200,99999 };
    /// <summary>
    /// Cached row transforms; index i lines up with m_Reward[i].
    /// </summary>
    private List<Transform> m_list = new List<Transform>();
    /// <summary>
    /// True while the reward panel is showing; the toggle button flips it.
    /// </summary>
    private bool m_bShowRewards = true;
    

    public UIChallengeRuleAndReward()
    {

    }
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("CancelBtn", delegate ()
        {
            this.HideWindow(true);
        });
        AddChildComponentMouseClick("ChangeBtn", delegate()
        {
            m_bShowRewards = !m_bShowRewards;
            // The label is set to the TournamentRule text while rewards show and to the RewardRule
            // text while rules show.
            if (m_bShowRewards)
            {
                GetChildComponent<UILabel>("ChangeBtnLabel").text = Localization.Get("TxtTournamentRule");
            }
            else
            {
                GetChildComponent<UILabel>("ChangeBtnLabel").text = Localization.Get("TxtRewardRule");
            }
            if (m_bShowRewards)
            {
                ShowReward();
            }
            else
            {
                ShowRule();
            }
            
        });
    }
	
    public void ShowRule()
    {
        this.GetChildComponent<Transform>("rule").gameObject.SetActive(true);
        this.GetChildComponent<Transform>("reward").gameObject.SetActive(false);
        GetChildComponent<UILabel>("Title").text = Localization.Get("UIChallengeRule");
    }
    public override void OnShow()
    {
        base.OnShow();
        // Resetting here keeps the flag in step with the panel that ShowReward activates.
        m_bShowRewards = true;
        ShowReward();
    }

    public void ShowReward()
    {
        // Any ">" characters in the localized title are stripped.
        GetChildComponent<UILabel>("Title").text = Localization.Get("UIChallengeAllReward").Replace(">", string.Empty);

        this.GetChildComponent<Transform>("rule").gameObject.SetActive(false);
        this.GetChildComponent<Transform>("reward").gameObject.SetActive(true);
        var gold = 0;
        var nextGold = 0;
        var reputation = 0;
        var nextRank = 0;
        var nextReputation = 0;
        var flag = false;
        // The count of 11 must match the length of m_Reward and the bracket labels below.
        for (var i = 0; i < 11; i++)
        {
            Transform typeIt;
            string bgName = string.Empty;
            // Even rows get the dark background and odd rows an empty sprite name, giving
            // alternating stripes.
            if (i % 2 == 0)
            {
                bgName = "bg-wt-ranklist_dark";
            }
            else
            {
                bgName = string.Empty;
            }
            // Rows are created only while the cache is short, so reopening the window adds no
            // extra clones.
            if (m_list.Count <= i)
            {
                // Later rows are clones of item1 under the same parent, placed at y = -20 - 32*i;
                // for example, i=3 gives -116.
                if (i > 0)
                {
                    typeIt = GetChildComponent<Transform>("item1");
                    var go = UnityEngine.Object.Instantiate(typeIt);
                    go.parent = typeIt.parent;
                    go.localPosition = typeIt.localPosition;
                    go.localScale = typeIt.localScale;
                    go.LocalPositionY(-20 - 32 * i);
                    typeIt = go;
                }
                else
                {
                    typeIt = GetChildComponent<Transform>("item" + (i + 1));
                    typeIt.LocalPositionY(-20 - 32 * i);
                }

                m_list.Add(typeIt);
            }
            else
            {
                typeIt = m_list[i];
            }
            // Only gold and reputation are used here; the next* outputs are discarded.
            ChallengeManager.GetChallengeReward(RankManager.Singleton.CurrChallengeUserCount,m_Reward[i],
                out gold, out reputation, out nextRank, out nextGold, out nextReputation);
            
            UIToolkits.FindComponent<UILabel>(typeIt,"GoldTxt").text = gold.ToString();
            UIToolkits.FindComponent<UILabel>(typeIt,"ReputationTxt").text = reputation.ToString();
            UIToolkits.FindComponent<UILabel>(typeIt,"PetPointTxt").text = reputation.ToString();
            UIToolkits.FindComponent<UISprite>(typeIt, "bg").spriteName = bgName;
            // Only the first row whose threshold is at least MyRank is highlighted. With MyRank 7,
            // rows 0 to 4 (thresholds 1 to 5) fail and row 5 (threshold 10) matches. A MyRank of 0
            // or less matches no row.
            if (!flag)
            {
                if (RankManager.Singleton.MyRank <= m_Reward[i] && RankManager.Singleton.MyRank > 0)
                {
                    flag = true;
                    UIToolkits.FindComponent<UISprite>(typeIt, "select").gameObject.SetActive(true);
                }
            }
            else
            {
                UIToolkits.FindComponent<UISprite>(typeIt, "select").gameObject.SetActive(false);
            }
            UILabel code = UIToolkits.FindComponent<UILabel>(typeIt, "code");
            
            // These labels are hardcoded and must stay in step with the m_Reward thresholds.
            if (i < 5)
            {
                code.text = "No." + (i+1);
            }
            else if (i == 5)
            {
                code.text = "No.6~10";
            }
            else if (i == 6)
            {
                code.text = "No.11~20";
            }
            else if (i == 7)
            {
                code.text = "No.21~50";
            }
            else if (i == 8)
            {
                code.text = "No.51~100";
            }
            else if (i == 9)
            {
                code.text = "No.101~200";
            }
            else if (i == 10)
            {
                code.text = "No.>200";
            }
        }
    }

}
