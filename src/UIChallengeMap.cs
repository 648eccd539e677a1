/*
 * Drives a five-stage challenge map window. OnCreate clones the Stage1 node into four more stages
 * placed at StageTag markers and caches each stage's Flag child. OnShow switches every stage
 * between its first-pass and repeat reward display from the user's pass record. Refresh sets
 * today's gold visibility and, at zero progress, hides flags and road dots and puts the head on
 * stage one. DisplayFlagAndRoad drops a flag in and then fades in the road dots; the last dot to
 * finish clears m_playRoadAim and sets m_moveTo, which OnUpdate uses to glide the head.
 * RefreshRank fills the rank hint from RankManager and the cloud rank list.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 插卡地图
/// </summary>
public class UIChallengeMap : UIWindow
{
    public UIChallengeMap() { }

    /// <summary>
    /// Set by Refresh after a stage ends with the normal lose reason. Cleared when
    /// DisplayFlagAndRoad's road animation ends or when the last stage's flag is shown. Exposed
    /// through IsPlayRoadAim.
    /// </summary>
    bool m_playRoadAim = false;
    public bool IsPlayRoadAim { get { return m_playRoadAim; } }
    SocialHeadTexture m_MapHead;
    /// <summary>
    /// Index i holds stage i+1. Every loop in this class runs over exactly these five entries.
    /// </summary>
    Transform[] m_stages = new Transform[5];
    Transform[] m_flags = new Transform[5];

    /// <summary>
    /// Target for the head glide in OnUpdate. While null the head is not moved. Refresh resets it
    /// to null.
    /// </summary>
    Transform m_moveTo;
    Transform m_challengeBoard;
    Transform m_mapTrans;

    UILabel m_rankHint;
    UILabel m_rank;

    public override void OnCreate()
    {
        m_challengeBoard = GetChildComponent<Transform>("ChallengeBoard");
        m_MapHead = GetChildComponent<SocialHeadTexture>("MapHead");
        m_mapTrans = GetChildComponent<Transform>("map");
        // Only Stage1 comes from the prefab, so index 0 must be filled before the loop clones it
        // into indices 1 to 4.
        m_stages[0] = GetChildComponent<Transform>("Stage1");
        for (int i = 0; i < 5; i++)
        {
            if (i!=0)
            {
                Transform tagTrans = GetChildComponent<Transform>("StageTag" + (i+1));
                GameObject go = (GameObject)GameObject.Instantiate(m_stages[0].gameObject);
                go.transform.parent = m_stages[0].transform.parent;
                go.transform.localPosition = tagTrans.localPosition;
                // Setting transform.parent keeps world scale, so local scale is reset to one after
                // reparenting.
                go.transform.localScale=Vector3.one;
                go.name="Stage"+(i+1);
                m_stages[i] = go.transform;
            }
            // For index 0 this is the Flag of the original Stage1 node.
            m_flags[i]=m_stages[i].transform.FindChild<Transform>("Flag");
        }

        m_rankHint = GetChildComponent<UILabel>("RankHint");
        m_rank = GetChildComponent<UILabel>("RankTxt");

        m_bodyMove = GetChildComponent<TweenPosition>("Body");
        // Shrinks the whole window on screens shorter than 1136 units. For example, a height of
        // 960 gives a scale of about 0.845, while taller screens keep scale 1.
        float v = BaseApplication.BaseSingleton.Height / 1136f;
        if (v < 1f)
        {
            mUIObject.transform.localScale = new Vector3(v, v, v);
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        for (int i = 0; i < 5; i++)
        {
            Transform pass = m_stages[i].Find("Pass");
            Transform firstPass = m_stages[i].Find("FirstPass");
            // A zero entry means stage i is not passed yet, so FirstPass shows the first-pass
            // reward. Otherwise Pass shows the repeat reward with sprite "Coin" plus the stage
            // number, for example Coin3 for index 2.
            if (LocalUser.Current.HasPassedChallenge[i] == 0)
            {
                pass.gameObject.SetActive(false);
                firstPass.gameObject.SetActive(true);
                UILabel goldNum = firstPass.FindChild<UILabel>("Gold/Num");
                goldNum.text = CapsConfig.ChallengeFirstReward[i].ToString();
            }
            else
            {
                pass.gameObject.SetActive(true);
                firstPass.gameObject.SetActive(false);
                UISprite goldImg = pass.FindChild<UISprite>("Gold/Img");
                UILabel goldNum = pass.FindChild<UILabel>("Gold/Num");
                goldImg.spriteName = "Coin" + (i + 1);
                goldNum.text = CapsConfig.ChallengeReward[i].ToString();
            }
        }
    }

    public override void OnUpdate()
    {
        if (m_moveTo != null)
        {
            // Slerp with t = deltaTime*5 covers a fraction of the remaining distance each frame,
            // so the head eases in and slows as it nears the stage.
            m_MapHead.transform.position = Vector3.Slerp(m_MapHead.transform.position, m_moveTo.position, Time.deltaTime * 5f);
        }
    }

    TweenPosition m_bodyMove;

    public void ShowChallengeStage()
    {
        m_challengeBoard.gameObject.SetActive(false);
        ShowWindow();
        // The Candy skin puts the map at local y 230; every other skin uses 180.
        if (GameEnviroment.Instance.CurSkin == Enum_Skin.Candy)
        {
            m_mapTrans.LocalPositionY(230);
        }
        else
        {
            m_mapTrans.LocalPositionY(180);
        }
    }

    public void ShowGameEnd()
    {
        m_challengeBoard.gameObject.SetActive(true);
        ShowWindow();
        // Unlike ShowChallengeStage, this plays the body slide after a 0.2 second delay and forces
        // y 180 whatever the skin.
        MoveMap(0.2f);
        m_mapTrans.LocalPositionY(180);
    }

    private void MoveMap(float delay)
    {
        // The target y is half the height above 1000. For example, a height of 1136 gives 68, and
        // heights under 1000 give a negative value.
        m_bodyMove.to = new Vector2(0, (BaseApplication.BaseSingleton.Height - 1000) / 2);
        m_bodyMove.delay = delay;
        m_bodyMove.direction = AnimationOrTween.Direction.Forward;
        // Rewinding before PlayForward makes the slide replay from its start on every call.
        m_bodyMove.ResetToBeginning();
        m_bodyMove.PlayForward();
    }

    //刷新挑战地图
    public void Refresh(bool playRoadAnim=true)
    {
        m_moveTo = null;
        for (int i = 0; i < 5; i++)
        {
            Transform goldTrans = m_stages[i].transform.Find("Pass/Gold");
            // The Pass gold is visible only while today's entry for this stage is zero.
            if (ChallengeManager.CanGetChallengeRewardLevelToday[i] == 0)
            {
                goldTrans.gameObject.SetActive(true);
            }
            else
            {
                goldTrans.gameObject.SetActive(false);
            }
            // At zero progress every flag is hidden, and so is every dot under Road1 to Road4.
            // Four roads link the five stages, hence i < 4.
            if (ChallengeManager.CurrChallengeProgress ==0)
            {
                m_flags[i].gameObject.SetActive(false);
                if (i<4)
                {
                    Transform roadPath = GetChildComponent<Transform>("Road" + (i + 1));

                    List<TweenAlpha> flagAlphas = new List<TweenAlpha>();
                    roadPath.FindComponents<TweenAlpha>(flagAlphas);
                    foreach (TweenAlpha flagAlpha in flagAlphas)
                    {
                        flagAlpha.gameObject.SetActive(false);
                    }
                }
            }
        }
        if (ChallengeManager.CurrChallengeProgress ==0)
        {
            m_MapHead.transform.localPosition = m_stages[0].transform.localPosition;
        }

        // Only a finished stage whose lose reason is Normal arms the road animation.
        if (GameLogic.Singleton.IsStageFinish() && GameLogic.Singleton.GetFailReason()==GameLogic.LoseReason.Normal)
        {
            m_playRoadAim = true;
        }

        m_MapHead.TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr(null));
    }

    public void DisplayFlagAndRoad(int levelIndex, bool getGold)
    {
        m_flags[levelIndex].gameObject.SetActive(true);
        TweenAlpha alpha = m_flags[levelIndex].GetComponent<TweenAlpha>();
        
        TweenPosition position = m_flags[levelIndex].GetComponent<TweenPosition>();
        // The flag starts 50 units above its current local position and tweens down while fading
        // in.
        position.from = new Vector3(position.transform.localPosition.x, position.transform.localPosition.y+50, 0);
        position.ResetToBeginning();
        position.PlayForward();

        alpha.ResetToBeginning();
        alpha.PlayForward();

        // Index 4 is the last stage and has no road after it, so showing its flag alone ends the
        // animation.
        if (levelIndex<4)
        {
            // EventDelegate.Set replaces any earlier handler. The handler also clears onFinished,
            // so the road is not replayed the next time the flag tween finishes.
            EventDelegate.Set(alpha.onFinished, delegate()
            {
                Transform roadPath = GetChildComponent<Transform>("Road" + (levelIndex + 1));
                roadPath.gameObject.SetActive(true);
                alpha.onFinished.Clear();
                List<TweenAlpha> flagAlphas = new List<TweenAlpha>();
                roadPath.FindComponents<TweenAlpha>(flagAlphas);
                for (int j = 0; j < flagAlphas.Count; j++)
                {
                    // The index is copied so each closure keeps its own value. Only the dot last
                    // in list order finishes the sequence.
                    int index = j;
                    flagAlphas[j].gameObject.SetActive(true);
                    flagAlphas[j].ResetToBeginning();
                    flagAlphas[j].PlayForward();
                    EventDelegate.Set(flagAlphas[j].onFinished, delegate()
                    {
                        if (index == flagAlphas.Count - 1)
                        {
                            m_playRoadAim = false;
                            // The check below 5 keeps the m_stages index in range; at progress 5
                            // the head is not moved.
                            if (ChallengeManager.CurrChallengeProgress < 5)
                            {
                                m_moveTo = m_stages[ChallengeManager.CurrChallengeProgress];
                            }
                            // When getGold is false and stages remain, UIChallengeStage is told
                            // the road animation ended.
                            if (!getGold)
                            {
                                if (ChallengeManager.CurrChallengeProgress < 5)
                                {
                                    UIWindowManager.Singleton.GetUIWindow<UIChallengeStage>().RoadAnimEnd();
                                }
                            }
                        }
                    });
                }
            });
        }
        else
        {
            m_playRoadAim = false;
        }
    }

    /// <summary>
    /// 获取金币位置对象
    /// </summary>
    public Transform GetGoldTrans(int index)
    {
        Transform passTrans =m_stages[index].Find("Pass");
        Transform firstPassTrans = m_stages[index].Find("FirstPass");

        // Whichever of Pass or FirstPass OnShow left active supplies the Gold node.
        if (passTrans.gameObject.activeSelf)
        {
            return passTrans.Find("Gold");
        }
        else
        {
            return firstPassTrans.Find("Gold");
        }
    }


    /// <summary>
    /// 刷新当前的排名
    /// </summary>
    public void RefreshRank()
    {
        int currentRank=RankManager.Singleton.MyRank;
        // A rank of 0 falls back to the player count, and to 1 if that count is also 0.
        if (currentRank==0)
        {
            currentRank = RankManager.Singleton.CurrChallengeUserCount;
            if (currentRank==0)
            {
                currentRank = 1;
            }
        }
        List<CloudChallenge> cloudChallenges = CloudStore.Instance.CurrLevelChallengeRankList;        
        // Example: rank 5 with 3 cloud entries gives 8, which is below 10, so ChallengeRank1 shows
        // 8. Rank 40 with 3 entries gives 43, so ChallengeRank2 shows a rise of 3. An empty list
        // with a rank of 10 or more shows no change and a blank label.
        int initLevelRank = currentRank + cloudChallenges.Count;
        if (initLevelRank < 10)
        {
            m_rankHint.text = Localization.Get("UIChallengeMapRank");
            m_rank.text = string.Format(Localization.Get("ChallengeRank1"), initLevelRank);
        }
        else if (initLevelRank != currentRank)
        {
            m_rankHint.text = Localization.Get("UIChallengeMapRankUp");
            m_rank.text = string.Format(Localization.Get("ChallengeRank2"), initLevelRank - currentRank);
        }
        else
        {
            m_rankHint.text = Localization.Get("UIChallengeMapRankNoChange");
            m_rank.text = string.Empty;
        }
    }
}
