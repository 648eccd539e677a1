/*
 * Drives the timed-stage window: three stage boxes with closed and opened sprites and stage
 * labels, four reward slots, a fading dark overlay and a how-to-play panel with a typing NPC hint.
 * OnShow resets the boxes and picks the box, if any, whose reward is due. OnShowEffectPlayOver
 * then runs PlayBoxAnim, which animates every box and, for the due box, opens it and calls
 * ShowRewardsInfo to fly the rewards into their slots. onCollectRewards hands the slots to
 * TimeStageManager and fades out. m_currentIndex and m_collectReward carry the chosen box and
 * collect mode between these steps, and OnHide resets them.
 */
using UnityEngine;

public class UITimeStage : UIWindow
{
    UISprite m_npc;
    UISprite[] m_boxClosed = new UISprite[3];
    UISprite[] m_boxOpened = new UISprite[3];
    UILabel[] m_stageLbl = new UILabel[3];
    Transform[] m_stageInfo = new Transform[3];
    UISprite[] m_stageState = new UISprite[3];
    UILabel m_timelbl;
    UILabel m_howtoplay;
    Transform m_timeBg;
    Transform m_mask;

    /// <summary>
    /// Reward slots, filled from the first, so only the first Items.Count slots of a stage are
    /// used.
    /// </summary>
    Transform[] m_rewardItems = new Transform[4];

    /// <summary>
    /// Set by PlayBoxAnim and cleared by OnHide; OnUpdate ticks the countdown label only while it
    /// is true.
    /// </summary>
    bool m_openCountDown;

    UIButton m_changeToRank;
    UIButton m_btnHowToPlay;
    UIButton m_btnCollect;
    UIButton m_btnCloseDark;

    TweenAlpha m_alpha;

    /// <summary>
    /// Index (0 to 2) of the box whose rewards are shown, or -1 when none has been chosen since the
    /// last OnHide.
    /// </summary>
    int m_currentIndex = -1;
    /// <summary>
    /// True while the window is in collect mode for m_currentIndex: the alert shows the pass
    /// message, the close button is hidden and the collect button is revealed.
    /// </summary>
    bool m_collectReward = false;

    public override void OnCreate()
    {
        base.OnCreate();

        m_howtoplay = this.GetChildComponent<UILabel>("HowToPlayTips");
        m_mask = this.GetChildComponent<Transform>("Mask");
        m_npc = this.GetChildComponent<UISprite>("Npc");

        // Child names count from 1 (Box1, Stage1) while the arrays count from 0; every BoxN gets
        // the same click handler, which recovers its index from the button name.
        for (int i = 0; i < 3; ++i)
        {
            Transform stage = this.GetChildComponent<Transform>("Stage" + (i + 1));

            m_boxClosed[i] = this.GetChildComponent<UISprite>("Box" + (i + 1));
            m_boxOpened[i] = this.GetChildComponent<UISprite>("Box" + (i + 1) + "_1");
            m_stageLbl[i] = stage.FindChild<UILabel>("StageInfo/StageNum");
            m_stageInfo[i] = stage.FindChild<Transform>("StageInfo");
            m_stageState[i] = stage.FindChild<UISprite>("State");

            AddChildComponentMouseClick("Box" + (i + 1), onBoxClick);
        }

        m_timeBg = this.GetChildComponent<Transform>("TimeImg");
        m_timelbl = this.GetChildComponent<UILabel>("Time");
        m_changeToRank = this.GetChildComponent<UIButton>("BtnRankBottom");
        m_btnHowToPlay = this.GetChildComponent<UIButton>("BtnHowToPlay");

        m_btnCollect = this.GetChildComponent<UIButton>("BtCollect");

        m_alpha = this.GetChildComponent<TweenAlpha>("Dark");

        for (int i = 0; i < 4; i++)
        {
            m_rewardItems[i] = this.GetChildComponent<Transform>("Reward" + (i + 1));
        }

        AddChildComponentMouseClick("BtnRankBottom", () =>
            {
                UIWindowManager.Singleton.GetUIWindow<UIStageInfo>().ChangeBottom(UIWindowManager.Singleton.GetUIWindow<UIRankBottom>());
            });

        // Clearing onFinished first drops the handler the forward fade set, so the reverse fade
        // does not run it again when it ends.
        AddChildComponentMouseClick("BtnClose", () =>
            {
                m_alpha.onFinished.Clear();
                m_alpha.PlayReverse();
                m_mask.gameObject.SetActive(false);

            });
        m_btnCloseDark = this.GetChildComponent<UIButton>("BtnClose");

        AddChildComponentMouseClick("BtCollect", onCollectRewards);

        // Swaps the reward panel for the how-to-play panel and fades the overlay in. It then shows
        // the close button and plays the NPC tween, and only when that ends types out the
        // localized hint.
        AddChildComponentMouseClick("BtnHowToPlay", () =>
            {
                this.GetChildComponent<Transform>("Main").gameObject.SetActive(false);
                this.GetChildComponent<Transform>("HowToPlay").gameObject.SetActive(true);
                m_mask.gameObject.SetActive(true);
                m_howtoplay.gameObject.SetActive(false);

                m_alpha.gameObject.SetActive(true);
                m_alpha.onFinished.Clear();
                m_alpha.direction = AnimationOrTween.Direction.Forward;
                m_alpha.ResetToBeginning();
                m_alpha.PlayForward();

                m_npc.gameObject.SetActive(false);

                EventDelegate.Set(m_alpha.onFinished, () =>
                    {
                        m_btnCloseDark.gameObject.SetActive(true);
                        FlyEffectManager.Singleton.AddTweenerAnim("TimeStageNpc", m_npc.transform, () =>
                            {

                                m_howtoplay.gameObject.SetActive(true);
                                m_howtoplay.text = Localization.Get("UITimeStageHowToPlay");


                                TypewriterEffect effect = m_howtoplay.GetComponent<TypewriterEffect>();
                                effect.ResetToBeginning();
                            });
                    });
            });
    }
    /// <summary>
    /// Collects only for the next box in order that is already finished: with RewardIndex 0 and
    /// FinishedStageIndex 2, only m_currentIndex 1 passes, and box 2 waits until box 1 is
    /// collected.
    /// </summary>
    void onCollectRewards()
    {

        if (TimeStageManager.Instance.FinishedStageIndex >= m_currentIndex && m_currentIndex == TimeStageManager.Instance.RewardIndex + 1)
        {
            // Disabled before the call so a second press cannot start another collection while
            // this one runs; ShowRewardsInfo enables it again.
            m_btnCollect.isEnabled = false;
            TimeStageManager.Instance.CollectRewards(m_rewardItems, () =>
                {
                    HudManager.Instance.HideAllExtendBtn();
                    HudManager.Instance.HideAllItem(false);
                    // Clearing the reward-display handler before the reverse fade keeps that
                    // fade's end from rerunning the reward flight.
                    m_alpha.onFinished.Clear();
                    m_alpha.PlayReverse();
                    m_mask.gameObject.SetActive(false);
                    m_collectReward = false;
                    // When StageClear is set, closing the time stage and switching the bottom to
                    // UIRankBottom wait until the fade-out has finished.
                    if (TimeStageManager.Instance.StageClear)
                    {
                        EventDelegate.Set(m_alpha.onFinished, () =>
                            {
                                TimeStageManager.Instance.CloseTimeStage();
                                UIWindowManager.Singleton.GetUIWindow<UIStageInfo>().ChangeBottom(UIWindowManager.Singleton.GetUIWindow<UIRankBottom>());
                            });
                    }
                    // Refreshes the map entry of the stage whose reward was just collected.
                    MapController.Instance.RefreshStage(TimeStageManager.Instance.TargetStages[m_currentIndex].Stage);
                });
        }
    }
    void onBoxClick()
    {
        // The clicked button's name gives the index: Box3 becomes 3 - 1 = 2.
        m_currentIndex = UIButton.current.name.Replace("Box", string.Empty).ToInt() - 1;
        ShowRewardsInfo();
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("TimeStage:StageClick");
        }
    }

    public bool ShowingReward
    {
        get { return m_collectReward; }
    }

    /// <summary>
    /// Resets the panel (slots and alert hidden, collect button hidden but enabled) and fades the
    /// overlay in. The real work runs in the fade's onFinished handler, so rewards appear only
    /// after the fade completes.
    /// </summary>
    void ShowRewardsInfo()
    {
        Transform mainPanel = this.GetChildComponent<Transform>("Main");
        mainPanel.gameObject.SetActive(true);
        Transform rewards = mainPanel.Find("RewardBoards");
        this.GetChildComponent<Transform>("HowToPlay").gameObject.SetActive(false);
        m_howtoplay.gameObject.SetActive(false);

        m_btnCollect.gameObject.SetActive(false);
        m_btnCollect.isEnabled = true;
        m_mask.gameObject.SetActive(true);
        UILabel lblalert = this.GetChildComponent<UILabel>("lblAlert");
        lblalert.gameObject.SetActive(false);
        for (int i = 0; i < 4; i++)
        {
            m_rewardItems[i].gameObject.SetActive(false);
        }

        m_alpha.gameObject.SetActive(true);
        m_alpha.direction = AnimationOrTween.Direction.Forward;
        m_alpha.ResetToBeginning();
        m_alpha.PlayForward();

        m_alpha.onFinished.Clear();
        EventDelegate.Set(m_alpha.onFinished, () =>
            {
                var curstage = TimeStageManager.Instance.TargetStages[m_currentIndex];

                // Shifts the board horizontally by how many slots are used: 4 rewards at -125, 3
                // at -80, 2 at -40, otherwise 0.
                if (curstage.Rewards.Items.Count == 4)
                {
                    rewards.LocalPositionX(-125);
                }
                else if (curstage.Rewards.Items.Count == 3)
                {
                    rewards.LocalPositionX(-80);
                }
                else if (curstage.Rewards.Items.Count == 2)
                {
                    rewards.LocalPositionX(-40);
                }
                else
                {
                    rewards.LocalPositionX(0 );
                }
                // Collect mode shows the pass message and otherwise the not-passed one, both
                // formatted with the stage number.
                if (!m_collectReward)
                {
                    lblalert.text = string.Format(Localization.Get("UITimeStageNoPass"), curstage.Stage);
                }
                else
                {
                    lblalert.text = string.Format(Localization.Get("UITimeStagePass"), curstage.Stage);
                }
                TypewriterEffect txtEffect = lblalert.GetComponent<TypewriterEffect>();

                // Every reward flies from the closed box's screen position to its own slot's
                // screen position.
                Vector2 boxPos = UIToolkits.GetUIObjectScreenPos(m_boxClosed[m_currentIndex].transform, CurCamera);
                float maxtime = 0;
                for (int i = 0; i < 4; i++)
                {
                    // tmp gives each callback its own copy of the index; callbacks capturing i
                    // would all see 4 once the loop ends.
                    int tmp = i;
                    if (i < curstage.Rewards.Items.Count)
                    {
                        UIMission.RefreshReward(m_rewardItems[i], curstage.Rewards.Items[i]);

                        Vector2 destPos = UIToolkits.GetUIObjectScreenPos(m_rewardItems[i], CurCamera);
                        // Gold and pet points use fixed box sprites and items use the item id's
                        // name. The infinite heart item adds an underscore and its time limit to
                        // that name, and any other reward type keeps an empty name.
                        string sprite = string.Empty;
                        if (curstage.Rewards.Items[i].Type == GameRewardType.Gold)
                        {
                            sprite = "BoxGold";
                        }
                        else if (curstage.Rewards.Items[i].Type == GameRewardType.Item)
                        {
                            if (curstage.Rewards.Items[i].ItemId != PurchasedItem.Item_InfiniteHeart)
                            {
                                sprite = curstage.Rewards.Items[i].ItemId.ToString();
                            }
                            else
                            {
                                sprite = curstage.Rewards.Items[i].ItemId.ToString() + "_" + curstage.Rewards.Items[i].TimeLimit.ToString();
                            }
                        }
                        else if (curstage.Rewards.Items[i].Type == GameRewardType.PetPoint)
                        {
                            sprite = "BoxPetPoint";
                        }
                        string animName = "TimeStageBoxRewardShow" + m_currentIndex;
                        // maxtime ends up holding the value returned for the last reward flown,
                        // which is then passed to the collect button's tween.
                        maxtime = FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI,
                            sprite,
                            animName,
                            boxPos,
                            destPos,
                            0,
                            0,
                            () =>
                            {
                                m_rewardItems[tmp].gameObject.SetActive(true);
                                // The first arrival shows the alert and restarts its typing; later
                                // arrivals find it active and leave it alone.
                                if (!lblalert.gameObject.activeSelf)
                                {
                                    lblalert.gameObject.SetActive(true);
                                    txtEffect.ResetToBeginning();
                                }
                            });
                    }
                }
                // In collect mode the close button stays hidden, so the panel is left through the
                // collect button.
                m_btnCloseDark.gameObject.SetActive(!m_collectReward);
                if (m_collectReward)
                {
                    HudManager.Instance.SetShowItem(true, false, false, true, false, false, false);
                    FlyEffectManager.Singleton.AddTweenerAnim("TimeBoxShowCollectBtn", m_btnCollect.transform, maxtime);
                }
            });
    }

    public override void OnShow()
    {
        base.OnShow();

        m_alpha.gameObject.SetActive(false);
        for (int i = 0; i < 3; i++)
        {
            // Picks the due box: finished and directly after the last collected one. With
            // RewardIndex -1 and FinishedStageIndex 0, box 0 is chosen and collect mode begins.
            if (!m_collectReward && TimeStageManager.Instance.FinishedStageIndex >= i && i == TimeStageManager.Instance.RewardIndex + 1)
            {
                m_currentIndex = i;
                m_collectReward = true;
                m_mask.gameObject.SetActive(true);
            }

            // Every box, label and state starts hidden here; PlayBoxAnim reveals them after the
            // show effect.
            m_boxClosed[i].gameObject.SetActive(false);
            m_boxOpened[i].gameObject.SetActive(false);
            m_boxClosed[i].transform.localScale = Vector3.one;

            m_stageLbl[i].text = TimeStageManager.Instance.TargetStages[i].Stage.ToString();
            m_stageInfo[i].gameObject.SetActive(false);
            m_stageState[i].gameObject.SetActive(false);
        }

        // On the first activation the timer background starts hidden so OnShowEffectPlayOver can
        // animate it in.
        if (TimeStageManager.Instance.FirstActivite)
        {
            m_timeBg.gameObject.SetActive(false);
        }
        else
        {
            m_timeBg.gameObject.SetActive(true);
        }

        // Kept disabled until PlayBoxAnim enables them.
        m_btnHowToPlay.isEnabled = false;
        m_changeToRank.isEnabled = false;
    }
    public override void OnShowEffectPlayOver(string effectName)
    {
        base.OnShowEffectPlayOver(effectName);
        // The flag is cleared at once, so the two chained timer tweens before PlayBoxAnim play
        // only on that first showing.
        if (TimeStageManager.Instance.FirstActivite)
        {
            TimeStageManager.Instance.FirstActivite = false;
            FlyEffectManager.Singleton.AddTweenerAnim("ShowTimeBoxTime", m_timeBg, () =>
                {
                    m_timeBg.gameObject.SetActive(true);
                    FlyEffectManager.Singleton.AddTweenerAnim("ShowBoxTimeScale", m_timeBg, () =>
                        {
                            PlayBoxAnim();
                        });
                });
        }
        else
        {
            PlayBoxAnim();
        }
    }
    void PlayBoxAnim()
    {
        m_openCountDown = true;

        // lastShown limits the open-and-show animation to the first uncollected box, which is
        // m_currentIndex in collect mode; later boxes get the closed-box animation.
        bool lastShown = false;
        // Boxes are staggered by i * 0.2. Example with RewardIndex 0 in collect mode: box 0 shows
        // opened, box 1 opens and then calls ShowRewardsInfo, and box 2 appears closed.
        for (int i = 0; i < 3; ++i)
        {
            int index = i;
            if (TimeStageManager.Instance.RewardIndex < i)
            {
                if (m_collectReward && !lastShown)
                {
                    FlyEffectManager.Singleton.AddTweenerAnim("TimeBoxFinished", m_boxOpened[i].transform, i * 0.2f, () =>
                        {
                            m_boxOpened[index].transform.gameObject.SetActive(true);
                            m_boxOpened[index].transform.localScale = Vector3.one;
                            ShowRewardsInfo();
                        });
                    m_stageState[i].gameObject.SetActive(false);
                    m_stageInfo[i].gameObject.SetActive(false);
                    FlyEffectManager.Singleton.AddTweenerAnim("TimeBoxFinished", m_stageState[i].transform, i * 0.2f);
                    lastShown = true;
                }
                else
                {
                    FlyEffectManager.Singleton.AddTweenerAnim("ShowTimeBox", m_boxClosed[i].transform, i * 0.2f, () =>
                        {
                            m_boxClosed[index].transform.gameObject.SetActive(true);
                            m_boxClosed[index].transform.localScale = Vector3.one;
                            TweenScale t = m_boxClosed[index].transform.gameObject.GetComponent<TweenScale>();
                            t.direction = AnimationOrTween.Direction.Forward;
                            t.ResetToBeginning();
                        });
                }
            }
            else
            {
                FlyEffectManager.Singleton.AddTweenerAnim("TimeBoxFinished", m_boxOpened[i].transform, i * 0.2f, () =>
                    {
                        m_boxOpened[index].transform.gameObject.SetActive(true);
                        m_boxOpened[index].transform.localScale = Vector3.one;
                    });
                m_stageState[i].gameObject.SetActive(false);
                m_stageInfo[i].gameObject.SetActive(false);
                FlyEffectManager.Singleton.AddTweenerAnim("TimeBoxFinished", m_stageState[i].transform, i * 0.2f);
            }
        }

        // Unless StageClear is set, a delay of 1.0 passes before the stage info of boxes from
        // CurrentIndex on fades in and the buttons are enabled. Otherwise the buttons are enabled
        // at once.
        if (!TimeStageManager.Instance.StageClear)
        {
            Timer.AddDelayFunc(1.0f, () =>
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        if (TimeStageManager.Instance.CurrentIndex <= i)
                        {
                            m_stageState[i].gameObject.SetActive(false);
                            m_stageInfo[i].gameObject.SetActive(true);
                            FlyEffectManager.Singleton.AddTweenerAnim("ShowTimeBoxStageAlpha", m_stageInfo[i].transform);
                        }
                    }
                    m_btnHowToPlay.isEnabled = true;
                    m_changeToRank.isEnabled = true;
                });
        }
        else
        {
            m_btnHowToPlay.isEnabled = true;
            m_changeToRank.isEnabled = true;
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // The countdown runs from GlobalVars.TimeNow to the manager's EndTime, and the label is
        // written only when the helper reports issecond.
        if (m_openCountDown)
        {
            long timeleft;
            bool issecond;
            string retstr = StringHelper.GetTimeCountDownString(GlobalVars.TimeNow, TimeStageManager.Instance.EndTime, out timeleft, out issecond);
            if (issecond)
            {
                m_timelbl.text = retstr;
            }
        }
    }

    public override void OnHide()
    {
        // The next OnShow then chooses the due box afresh, and the countdown stays idle until
        // PlayBoxAnim runs again.
        base.OnHide();
        m_openCountDown = false;
        m_collectReward = false;
        m_currentIndex = -1;
    }
}
