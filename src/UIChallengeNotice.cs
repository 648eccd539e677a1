/*
 * Shows a notice popup for the challenge event. OnCreate wires the OK button, which closes the
 * popup, opens the challenge list and records an analytics event and a starter step, plus a Close
 * button, and clones Rank1 into three rank rows at RankTag markers. OnShow fills each row's
 * reputation reward and sums the coin rewards over all stages, using repeat or first-pass amounts
 * by whether stage one is passed. It also picks the Chinese or English gold sprite. On close, a
 * BackWindow set by the caller is popped up again and then cleared.
 */
using UnityEngine;

//插卡特殊活动,公告界面
public class UIChallengeNotice : UIWindow
{
    public UIChallengeNotice() { }

    /// <summary>
    /// Used once. OnCloseWindow pops this window up and then sets it to null.
    /// </summary>
    public UIWindow BackWindow { get; set; }

    UILabel m_rewardType;
    UILabel m_reward;

    UISprite m_goldChinese;
    UISprite m_goldEnglise;
    public override void OnCreate()
    {
        base.OnCreate();
        m_rewardType = GetChildComponent<UILabel>("RewardType");
        m_reward = GetChildComponent<UILabel>("RewardTxt");
        m_goldChinese = GetChildComponent<UISprite>("GoldChinese");
        m_goldEnglise = GetChildComponent<UISprite>("GoldEnglise");
        AddChildComponentMouseClick("OKBtn", delegate()
        {
            LoginState.Instance.ClosePopUpWindow(true,false);
            LoginState.Instance.PopChallengeListUI();
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:ChallengeNoticeClick");
            }
            GlobalVars.InvokeStarterStep(StarterStep.ClickNoticeBtn);
        });
        AddChildComponentMouseClick("CloseBtn", delegate()
        {
            LoginState.Instance.ClosePopUpWindow(true,false);
        });

        // m_ranks is allocated at its declaration, so it already exists when OnCreate fills it.
        m_ranks[0] = GetChildComponent<Transform>("Rank1");
        for (int i = 0; i < 3; i++)
        {
            if (i!=0)
            {
                Transform RankTag = GetChildComponent<Transform>("RankTag" + (i + 1));
                GameObject go = (GameObject)GameObject.Instantiate(m_ranks[0].gameObject);
                // Each clone goes under the marker's parent and takes the marker's local position,
                // so it sits on the marker. Scale is reset because reparenting keeps world scale.
                go.transform.parent = RankTag.transform.parent;
                go.transform.localPosition = RankTag.transform.localPosition;
                go.transform.localScale = Vector3.one;
                m_ranks[i] = go.transform;
            }
        }
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        if (BackWindow!=null)
        {
            LoginState.Instance.PopUpWindow(BackWindow);
        }
        BackWindow = null;
    }

    Transform[] m_ranks = new Transform[3];
    public override void OnShow()
    {
        base.OnShow();
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:ShowChallengeNotice");
        }
        GlobalVars.InvokeStarterStep(StarterStep.ShowChallengeNotice);
        RefreshRankReward();
        // Only stage index 0 decides: a value of 1 shows repeat rewards, and any other value shows
        // first-pass rewards.
        if (LocalUser.Current.HasPassedChallenge[0] == 1)
        {
            SetReward();
        }
        else
        {
            SetFirstPassReward();
        }

        if (GameEnviroment.Instance.CurLanguage==Enum_Language.ChineseSimplified)
        {
            m_goldChinese.gameObject.SetActive(true);
            m_goldEnglise.gameObject.SetActive(false);
        }
        else
        {
            m_goldChinese.gameObject.SetActive(false);
            m_goldEnglise.gameObject.SetActive(true);
        }
    }

    //刷新排名奖励信息
    void RefreshRankReward()
    {
        for (int i = 0; i < 3; i++)
        {
            UILabel rewardTxt = m_ranks[i].FindChild<UILabel>("RankRewardTxt");
            // Row i shows the reputation entry i with an "x" prefix.
            rewardTxt.text = "x" + CapsConfig.ChallengeReputation[i];
        }
    }

    void SetFirstPassReward()
    {
        m_rewardType.text = Localization.Get("UIChallengeNoticeFirstPassReward");

        int rewardNum = 0;
        // Sums every stage's amount. For example, entries 10, 20, 30, 40 and 50 give 150, which is
        // formatted into ChallengePassReward.
        for (int i = 0; i < CapsConfig.ChallengeFirstReward.Length;i++ )
        {
            rewardNum += CapsConfig.ChallengeFirstReward[i];
        }
        m_reward.text = string.Format(Localization.Get("ChallengePassReward"), rewardNum);
    }

    void SetReward()
    {
        m_rewardType.text = Localization.Get("UIChallengeNoticePassReward");
        int rewardNum = 0;
        for (int i = 0; i < CapsConfig.ChallengeReward.Length; i++)
        {
            rewardNum += CapsConfig.ChallengeReward[i];
        }
        m_reward.text = string.Format(Localization.Get("ChallengePassReward"), rewardNum);
    }
}
