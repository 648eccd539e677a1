/*
 * Popup that pages through the three target stages of the timed event, showing one stage's rewards
 * at a time beside the event countdown. RefreshRewards sets m_currentIndex from a stage number.
 * The arrow handlers step that index and call RefreshRewards again with the neighbouring stage's
 * number. Stages up to RewardIndex show as collected, and the others offer the play button.
 */
using UnityEngine;

public class UITimeStageInfo : UIWindow
{
    Transform[] m_rewardItems = new Transform[4];

    UILabel m_timelbl;
    UILabel m_msg;
    UIButton m_playBtn;
    UIButton m_leftBtn;
    UIButton m_rightBtn;
    UIButton m_collectedBtn;

    /// <summary>
    /// Stays -1 until RefreshRewards is called; after that it is the position (0 to 2) of the shown
    /// stage in TargetStages.
    /// </summary>
    int m_currentIndex = -1;

    public override void OnCreate()
    {
        base.OnCreate();
        for (int i = 0; i < 4; i++)
        {
            m_rewardItems[i] = this.GetChildComponent<Transform>("Reward" + (i + 1));
        }
        m_timelbl = this.GetChildComponent<UILabel>("Time");
        m_playBtn = this.GetChildComponent<UIButton>("PlayBtn");
        m_collectedBtn = this.GetChildComponent<UIButton>("CollectedBtn");
        m_leftBtn = this.GetChildComponent<UIButton>("LeftBtn");
        m_rightBtn = this.GetChildComponent<UIButton>("RightBtn");
        m_msg = this.GetChildComponent<UILabel>("RewardInfo");

        AddButtonClick("PlayBtn", OnPlay);
        AddButtonClick("LeftBtn", OnLast);
        AddButtonClick("RightBtn", OnNext);
        AddButtonClick("CloseBtn", () =>
            {
                LoginState.Instance.ClosePopUpWindow();
            });
    }
    void OnPlay()
    {
        LoginState.Instance.ClosePopUpWindow();
    }

    void OnNext()
    {
        // Ignored until RefreshRewards has chosen a stage; the < 2 bound stops the index at the
        // last of the three stages.
        if (m_currentIndex == -1)
        {
            return;
        }
        if (m_currentIndex < 2)
        {
            m_currentIndex++;
            RefreshRewards(TimeStageManager.Instance.TargetStages[m_currentIndex].Stage);
        }
    }

    void OnLast()
    {
        if (m_currentIndex == -1)
        {
            return;
        }
        if (m_currentIndex > 0)
        {
            m_currentIndex--;
            RefreshRewards(TimeStageManager.Instance.TargetStages[m_currentIndex].Stage);
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("TimeStage:MapClick");
        }
    }

    public void RefreshRewards(int stageNum)
    {
        // Example: with target stages 12, 18 and 25, RefreshRewards(18) gives index 1 and enables
        // both arrows, while 25 gives 2 and disables the right arrow.
        m_currentIndex = TimeStageManager.Instance.TargetStages.FindIndex(p => p.Stage == stageNum);
        m_rightBtn.isEnabled = m_currentIndex < 2;
        m_leftBtn.isEnabled = m_currentIndex > 0;
        var currStage = TimeStageManager.Instance.TargetStages[m_currentIndex];
        Transform rewards = this.GetChildComponent<Transform>("RewardBoards");
        // Board offset by reward count: 4 at -125, 3 at -80, 2 at -40, otherwise 0.
        if (currStage.Rewards.Items.Count == 4)
        {
            rewards.LocalPositionX(-125);
        }
        else if (currStage.Rewards.Items.Count == 3)
        {
            rewards.LocalPositionX(-80);
        }
        else if (currStage.Rewards.Items.Count == 2)
        {
            rewards.LocalPositionX(-40);
        }
        else
        {
            rewards.LocalPositionX(0 );
        }

        // A stage counts as collected when its index is at or below RewardIndex. Each used slot
        // then swaps its count label for its State marker, and the message and play button give
        // way to a disabled collected button.
        bool showCollected = (m_currentIndex <= TimeStageManager.Instance.RewardIndex);
        for (int i = 0; i < 4; ++i)
        {
            int index = i;
            if (i < currStage.Rewards.Items.Count)
            {
                m_rewardItems[i].gameObject.SetActive(true);

                UIMission.RefreshReward(m_rewardItems[i], currStage.Rewards.Items[i]);

                if (showCollected)
                {
                    m_rewardItems[i].FindComponent<Transform>("CountLabel").gameObject.SetActive(false);
                    m_rewardItems[i].FindComponent<Transform>("State").gameObject.SetActive(true);
                }
                else
                {
                    m_rewardItems[i].FindComponent<Transform>("CountLabel").gameObject.SetActive(true);
                    m_rewardItems[i].FindComponent<Transform>("State").gameObject.SetActive(false);
                }
            }
            else
            {
                // Slots past the reward count are hidden.
                m_rewardItems[i].gameObject.SetActive(false);
            }
        }

        m_msg.text = string.Format(Localization.Get("UITimeStageNoPass"), currStage.Stage);
        m_msg.gameObject.SetActive(!showCollected);
        m_collectedBtn.gameObject.SetActive(showCollected);
        m_collectedBtn.isEnabled = false;
        m_playBtn.gameObject.SetActive(!showCollected);
    }
    public override void OnUpdate()
    {
        base.OnUpdate();
        long timeleft;
        bool issecond;



        // Runs on every update with no flag, and writes the label only when the helper reports
        // issecond.
        string retstr = StringHelper.GetTimeCountDownString(GlobalVars.TimeNow, TimeStageManager.Instance.EndTime, out timeleft, out issecond);
        if (issecond)
        {
            m_timelbl.text = retstr;
        }


    }
}
