/*
 * Drives the result panel shown between stages of a five-stage timed challenge run, on top of the
 * challenge map window. Refresh decides win or loss from GameLogic and then does different work
 * for each. On a win it advances progress, asks the server for the player's rank, and chains timed
 * score count-ups, an optional pet bonus and a daily coin reward. On a loss it shows the
 * end-of-run reward or best score. OnUpdate runs the challenge countdown, polls for the rank
 * reply, and unlocks the continue button once the reply arrives or five seconds pass. m_QuitBlock
 * keeps the back action idle while that sequence is pending.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UIChallengeStage : UIWindow
{
    private bool m_bWin;
    private UILabel m_curPosLabel;
    private UILabel m_CountDown;
    private UILabel m_CountDownShadow;
    /// <summary>
    /// Shows how many places the player climbed. It is only displayed by ShowRankChangeInfo after a
    /// win.
    /// </summary>
    private UILabel m_rankChangeInfo;
    private NumberDrawer m_totalScore;
    private NumberDrawer m_currGoldNum;
    private Transform m_goldLevelReward;
    /// <summary>
    /// Filled by ChallengeManager.GetChallengeReward through out parameters in
    /// ShowEndChallengeRewardInfo.
    /// </summary>
    private int m_gold, m_nextGold;
    private int m_reputation, m_nextRank, m_nextReputation;
    private TweenScale m_continueBtn;
    private TweenScale m_goldEffect;
    private TweenScale m_changEffect1;
    private Animation m_timeaim;
    /// <summary>
    /// While true, OnBack does nothing. Refresh sets it on a win, and it is cleared again when rank
    /// data arrives, after the five-second wait, or on a loss.
    /// </summary>
    private bool m_QuitBlock;
    /// <summary>
    /// Player count passed to the reward lookup. It is one higher than the server count while
    /// MyRank is 0.
    /// </summary>
    private int m_userCount;
    /// <summary>
    /// Time the rank request was sent. Zero means no request is pending, so OnUpdate's five-second
    /// fallback fires only once.
    /// </summary>
    private float m_startGetRankTime;
    /// <summary>
    /// Latches the countdown-expired handling in OnUpdate so it runs once per showing. OnShow
    /// resets it.
    /// </summary>
    private bool m_IsChallengeTimeOut = false;
    private Transform m_endRewardTrans;
    private Transform m_noRewardTrans;
    private TweenScale m_petScale;
    private UIButton m_wahtPet;
    /// <summary>
    /// Run score at the end of the previous stage. The count-up animation starts from this value.
    /// </summary>
    private int m_lastLevelTotalScore = 0;
    /// <summary>
    /// Set by the server callback, which may arrive on another frame. OnUpdate consumes it once the
    /// map's road animation has stopped.
    /// </summary>
    private bool m_hasGetRankDataFromServer;

    private UIChallengeMap m_map;

    float holdingBannerYMoveOffSet = 0;

    public override void OnCreate()
    {
        base.OnCreate();
        m_continueBtn = GetChildComponent<TweenScale>("ConfirmBtn");
        m_CountDown = GetChildComponent<UILabel>("TimeTxt");
        m_CountDownShadow = GetChildComponent<UILabel>("TimeTxtShadow");
        m_curPosLabel = GetChildComponent<UILabel>("CurPosLabel");
        m_totalScore = GetChildComponent<NumberDrawer>("TotalScore");
        m_goldLevelReward = GetChildComponent<Transform>("GoldLevelReward");
        m_goldEffect = GetChildComponent<TweenScale>("GoldLevelReward");
        m_rankChangeInfo = GetChildComponent<UILabel>("RankChangeInfo");
        m_changEffect1 = GetChildComponent<TweenScale>("RankChangeInfo");
        m_timeaim = GetChildComponent<Animation>("TimeTxt");
        m_endRewardTrans = GetChildComponent<Transform>("RewardTrans");
        m_noRewardTrans = GetChildComponent<Transform>("NoRewardTrans");
        m_currGoldNum = GetChildComponent<NumberDrawer>("CurrGoldNum");
        m_petScale = GetChildComponent<TweenScale>("PetTrans");
        m_wahtPet = GetChildComponent<UIButton>("WhatBtn1");

        // Shrinks the whole window to fit a 1136-high layout into the screen height left after the
        // banner. For example, 960 pixels of height gives a scale of 960/1136 ≈ 0.845. Larger
        // screens keep scale 1.
        float mainMenuUIScale = (BaseApplication.BaseSingleton.Height - GameEnviroment.Instance.HoldingBannerHeightReduce) / 1136f;
        if(mainMenuUIScale < 1)
        {
            mUIObject.transform.localScale = new Vector3(mainMenuUIScale, mainMenuUIScale, mainMenuUIScale);
        }

        if(GameEnviroment.Instance.HoldingBannerHeightReduce > 0)
        {
            holdingBannerYMoveOffSet = GameEnviroment.Instance.HoldingBannerHeightReduce / 2;
        }

        // Replays the pet bonus panel from its start. The onFinished list is cleared first so the
        // bonus chain set in Refresh does not run again.
        AddChildComponentMouseClick("WhatBtn1", delegate
        {
            m_petScale.gameObject.SetActive(true);
            m_petScale.direction = AnimationOrTween.Direction.Forward;
            m_petScale.ResetToBeginning();
            m_petScale.onFinished.Clear();

            m_petScale.PlayForward();
        });
        AddChildComponentMouseClick("CancelBtn", OnBack);
        // After a win before stage 5, continues straight into the next stage. The next level's
        // rank list is requested, the current game is cleared, and the new stage is loaded before
        // the start dialog initialises play. After a loss, or after stage 5, it leaves the
        // challenge.
        AddChildComponentMouseClick("ConfirmBtn", delegate
        {
            if (m_bWin)
            {
                if (ChallengeManager.CurrChallengeProgress == 5)
                {
                    QuitChallenge(true);
                }
                else
                {
                    CloudStore.Instance.GetChallengeLevelScoreRankList(ChallengeManager.CurrChallengeProgress + 1, ChallengeManager.CurrChallengeScore, true);
                    UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().SetRankTxt(ChallengeManager.CurrChallengeRank.ToString());
                    GameLogic.Singleton.ClearGame();
                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(false, false);
                    GlobalVars.CurStageNum = ChallengeManager.GetChallengStage(false);

                    GlobalVars.CurStageData = StageData.CreateStageData();
                    GlobalVars.CurStageData.LoadStageData(GlobalVars.CurStageNum, false);

                    UIWindowManager.Singleton.GetUIWindow<UIDialog>().TriggerDialog(GlobalVars.CurStageNum, DialogTriggerPos.StageStart, delegate
                    {
                        GlobalVars.UsingItem = PurchasedItem.None;
                        GameLogic.Singleton.Init(-1);
                        GameLogic.Singleton.PlayStartEffect();
                    });
                }
            }
            else
            {
                QuitChallenge(true);
            }
        });

        m_map = UIWindowManager.Singleton.GetUIWindow<UIChallengeMap>();
    }

    /// <summary>
    /// Pays the coin reward for stage slot index at most once per day. The per-day flag array is
    /// checked and then set to 1. The reward table depends on whether this is the first pass. The
    /// map marker is always redrawn, with true passed only when coins were paid.
    /// </summary>
    void GetGoldReward(int index, bool isFirstPass)
    {
        var goldReward = isFirstPass ? CapsConfig.ChallengeFirstReward : CapsConfig.ChallengeReward;

        if (ChallengeManager.CanGetChallengeRewardLevelToday[index] == 0)
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:GetChallengeFreeCoins", goldReward[index]);
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", goldReward[index], "InChallenge", "StageReward");
            }

            TDGAVirtualCurrency.OnReward(goldReward[index], "GetChallengeFreeCoins");

            int oldGold = LocalUser.Current.Coins;
            int goldnum = goldReward[index];

            if (PetManager.Singleton.PetsUsedInChallenge.Contains(PetEnum.Pet_Anole5))
            {
                // The Anole5 pet adds 20% of the base per pet level, truncated. For example, 100
                // coins at level 2 gives 100 + (int)(100 × 2 × 0.2) = 140.
                goldnum = goldnum + (int)(goldnum * PetManager.Singleton.MyPets[PetEnum.Pet_Anole5].level * 0.2f);
            }

            PaymentManager.CoinsEvent = "ChallengePassStage";
            PaymentManager.GetInstance().AddCoins(goldnum, true);

            ChallengeManager.CanGetChallengeRewardLevelToday[index] = 1;

            Transform goldTrans = m_map.GetGoldTrans(index);
            goldTrans.gameObject.SetActive(false);

            Vector2 posB = UIToolkits.GetUIObjectScreenPos(GetChildComponent<Transform>("CurrentGold"), CurCamera);
            Vector2 posA = UIToolkits.GetUIObjectScreenPos(goldTrans, CurCamera);

            FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UIBoardSpriteOnUI, "IconCoin", posA, posB, 1.0f, 0, null);

            // The one-second delay lets the flying coin land before the counter rolls from the old
            // balance and the flags are saved.
            Timer.AddDelayFunc(1, delegate
            {
                m_currGoldNum.SetSpaceNumber(oldGold, LocalUser.Current.Coins, 0.1f);
                DB.SetIntArray("CanGetChallengeRewardLevelToday", ChallengeManager.CanGetChallengeRewardLevelToday);

                // On the final stage the per-stage reward popup is skipped.
                if (ChallengeManager.CurrChallengeProgress < 5)
                {
                    m_goldLevelReward.gameObject.SetActive(true);
                    m_goldEffect.ResetToBeginning();
                    m_goldEffect.PlayForward();
                    m_goldLevelReward.FindComponent<NumberDrawer>("GoldLevelRewardNum").SetNumberRapid(goldnum);
                }

                m_map.DisplayFlagAndRoad(index, true);
            });
        }
        else
        {
            m_map.DisplayFlagAndRoad(index, false);
        }
    }


    /// <summary>
    /// Back/cancel handler, also called when the countdown expires. A loss, or a finished final
    /// stage, quits at once. Mid-run after a win, it asks for confirmation instead, passing whether
    /// time is still left.
    /// </summary>
    public void OnBack()
    {
        if (!m_QuitBlock)
        {
            bool firstConditionMet = !m_bWin || ChallengeManager.CurrChallengeProgress == 5;

            if (firstConditionMet)
            {
                QuitChallenge(true);
            }
            else
            {
                GameState.Instance.PopUpQuitGameUI(!m_IsChallengeTimeOut);
            }
        }
    }

    /// <summary>
    /// Leaves the challenge: notifies RankManager, closes the popup and clears the game. With
    /// poplist set it returns to the map and reopens the challenge list. Otherwise it returns to
    /// the map behind a loading screen.
    /// </summary>
    void QuitChallenge(bool poplist = true)
    {
        RankManager.Singleton.QuitChallenge(true);
        GameState.Instance.ClosePopUpWindow(true, false);
       
        GameLogic.Singleton.ClearGame();
        if (poplist)
        {
            GameState.Instance.BackToMap();
            LoginState.Instance.PopChallengeListUI();
        }
        else
        {
            UILoading.ShowLoading(delegate
            {
                GameState.Instance.BackToMap();

                UILoading.HideLoading(null);
            }, 0f, null);
        }
    }

    public override void OnShow()
    {
        m_map.ShowChallengeStage();
        m_IsChallengeTimeOut = false;

        // For one skin, a companion window showing other runners is shown here and hidden in
        // OnHide.
        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            UIWindowManager.Singleton.GetUIWindow<UIPassOthers>().ShowWindow();
        }

        base.OnShow();

        string pos = string.Empty;
        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            pos = "tournament";
        }

        // Shows an interstitial ad unless ads were bought off. That skin uses the "tournament"
        // placement, and every other skin uses an empty one.
        if (!GlobalVars.Ads.HasBuyRemoveAds && GlobalVars.Ads.ShowInsertAD(true, pos))
        {
            if (GameEnviroment.Instance.EnableGA)
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:ShowGameAD in chanllenge");
        }
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
    }

    public override void OnHide()
    {
        base.OnHide();

        m_map.HideWindow(true);
        m_petScale.PlayReverse();

        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            UIWindowManager.Singleton.GetUIWindow<UIPassOthers>().HideWindow(true);
        }
    }

    /// <summary>
    /// Toggles the local spinner and the shared window loading state together.
    /// </summary>
    void ShowLoading(bool bShow)
    {
        LoadingAnim loading = GetChildComponent<LoadingAnim>("Loading");
        if (bShow)
        {
            loading.gameObject.SetActive(true);
        }
        else
        {
            loading.gameObject.SetActive(false);
        }
        WindowHelper.LoadingData(this, bShow, null);
    }

    /// <summary>
    /// Rebuilds the panel from the game's end state. It is called after each stage, before OnUpdate
    /// starts polling for rank data.
    /// </summary>
    public void Refresh()
    {
        m_map.Refresh(true);

        m_wahtPet.gameObject.SetActive(false);

        m_currGoldNum.SetNumberRapid(LocalUser.Current.Coins);

        m_continueBtn.gameObject.SetActive(false);

        // A MyRank of 0 adds one to the reward lookup's user count.
        if (RankManager.Singleton.MyRank == 0)
        {
            m_userCount = RankManager.Singleton.CurrChallengeUserCount + 1;
        }
        else
        {
            m_userCount = RankManager.Singleton.CurrChallengeUserCount;
        }


        m_rankChangeInfo.gameObject.SetActive(false);
        m_goldLevelReward.gameObject.SetActive(false);
        GetChildComponent<UILabel>("LeftProgressInfo").gameObject.SetActive(false);
        // Progress 0 means a fresh run, so the carried score, rank and panels from any earlier run
        // are reset.
        if (ChallengeManager.CurrChallengeProgress == 0)
        {
            m_lastLevelTotalScore = 0;

            m_QuitBlock = false;
            m_goldEffect.gameObject.SetActive(false);
            GetChildComponent<Transform>("RewardTrans").gameObject.SetActive(false);
            GetChildComponent<Transform>("NoRewardTrans").gameObject.SetActive(false);
            GetChildComponent<Transform>("RankChangeInfo").gameObject.SetActive(false);
            GetChildComponent<Transform>("LeftProgressInfo").gameObject.SetActive(false);

            ChallengeManager.CurrChallengeRank = 0;
            ChallengeManager.CurrChallengeRankChange = 0;
        }

        if (GameLogic.Singleton.IsStageFinish() && GameLogic.Singleton.GetFailReason() == LevelStatus.none)
        {
            // HasPassedChallenge is indexed by the stage just played, since progress has not yet
            // been incremented here. The first clear is saved locally and uploaded.
            bool isFirstPass = LocalUser.Current.HasPassedChallenge[ChallengeManager.CurrChallengeProgress] == 0;

            if (isFirstPass)
            {
                LocalUser.Current.HasPassedChallenge[ChallengeManager.CurrChallengeProgress] = 1;
                DB.SetIntArray("HasPassedChallenge", LocalUser.Current.HasPassedChallenge);

                var syncWindow = UIWindowManager.Singleton.GetUIWindow<UICloudConnect>();
                CloudLoginManager.Instance.UploadUserData(syncWindow.SyncFailed, syncWindow.SyncEnd);
            }

            m_bWin = true;

            int oldScore = m_lastLevelTotalScore;

            // Zeroing CurStageNum makes the progress increment happen once per finished stage. A
            // second Refresh for the same stage skips it.
            if (GlobalVars.CurStageNum > 0)
            {
                GlobalVars.CurStageNum = 0;
                ChallengeManager.CurrChallengeProgress++;
                m_lastLevelTotalScore = ChallengeManager.CurrChallengeScore;

                MissionManager.Instance.InvokeMissionOnce(MissionManager.MissionCase.FinishChallengeStage, ChallengeManager.CurrChallengeProgress, 0, 0);
                LocalUser.Current.GameStatistics.FinishedChallengeStage(ChallengeManager.CurrChallengeProgress);
            }

            ShowLoading(true);
            m_startGetRankTime = Timer.GetSysTimeSinceStartUp();
            // The callback only sets a flag. OnUpdate does the UI work once the reply is in and
            // the map animation is done.
            CloudStore.Instance.GetMyChallengeRankByScore(ChallengeManager.CurrChallengeProgress, ChallengeManager.CurrChallengeScore, () =>
            {
                m_hasGetRankDataFromServer = true;
            });

            if(ChallengeManager.CurrChallengeProgress == 5)
            {
                PetManager.Singleton.UnLoadPetsForGame();
                GetChildComponent<UILabel>("Title").text = Localization.Get("UIChallengeLevelFinishedInfo");
            }
            else
            {
                GetChildComponent<UILabel>("Title").text = string.Format(Localization.Get("UIChallengeLevelPassInfo"), ChallengeManager.CurrChallengeProgress);
            }
            

            m_QuitBlock = true;

            // After half a second the score counts up from the previous stage total. Its
            // completion handler runs either the pet bonus or the gold reward. Progress was
            // already incremented, so the reward slot is progress − 1.
            Timer.AddDelayFunc(0.5f, delegate
            {
                m_totalScore.OnNumberChangeFinished = delegate
                {
                    if (PetManager.Singleton.PetsUsedInChallenge.Contains(PetEnum.Pet_Pirate))
                    {
                        PetObj petobj = PetManager.Singleton.GetPetObj(PetEnum.Pet_Pirate);
                        // The Pirate pet bonus is 10% at level 1 plus 5% per further level. At
                        // level 3 that is 0.20, so a stage gain of 50000 adds 10000, and the label
                        // shows 20.
                        float percent = 0.10f + (petobj.level - 1) * 0.05f;
                        float addscore = (ChallengeManager.CurrChallengeScore - oldScore) * percent;

                        GetChildComponent<UILabel>("PetEffect").text = Math.Floor(percent * 100).ToString();

                        m_petScale.gameObject.SetActive(true);
                        m_petScale.direction = AnimationOrTween.Direction.Forward;
                        m_petScale.ResetToBeginning();
                        m_petScale.onFinished.Clear();

                        m_petScale.PlayForward();

                        // When the pet panel finishes tweening in, the count-up handler is
                        // replaced. Then the second count-up, from the pre-bonus to the boosted
                        // score, hides the pet and grants gold half a second later.
                        EventDelegate.Set(m_petScale.onFinished, delegate
                        {
                            m_totalScore.OnNumberChangeFinished = delegate
                            {

                                m_petScale.onFinished.Clear();
                                m_petScale.PlayReverse();

                                Timer.AddDelayFunc(0.5f, delegate
                                {
                                    m_petScale.gameObject.SetActive(false);
                                    m_wahtPet.gameObject.SetActive(true);
                                    GetGoldReward(ChallengeManager.CurrChallengeProgress - 1, isFirstPass);
                                });
                            };
                          
                            oldScore = ChallengeManager.CurrChallengeScore;

                            ChallengeManager.CurrChallengeScore = (int)(ChallengeManager.CurrChallengeScore + addscore);
                            m_totalScore.SetSpaceNumber(oldScore, ChallengeManager.CurrChallengeScore, 0.2f);
                        });
                    }
                    else
                    {
                        GetGoldReward(ChallengeManager.CurrChallengeProgress - 1, isFirstPass);
                    }
                };

                m_totalScore.SetSpaceNumber(oldScore, ChallengeManager.CurrChallengeScore, 0.1f);
            });

            GetChildComponent<UILabel>("BtTxt").text = Localization.Get("UIChallengeContinueBtn");
        }
        else
        {
            // On a loss the score is only set directly on the first stage. Later stages keep the
            // value already drawn.
            if (ChallengeManager.CurrChallengeProgress == 0)
            {
                m_totalScore.SetNumber(ChallengeManager.CurrChallengeScore, 0.1f);
            }
            ShowLoading(false);

            m_curPosLabel.text = ChallengeManager.SavedCurrChallengeRank.ToString();

            // Progress still counts cleared stages, so the failed stage is shown as progress + 1.
            GetChildComponent<UILabel>("Title").text = string.Format(Localization.Get("UIChallengeLevelFailInfo"), ChallengeManager.CurrChallengeProgress + 1);
            m_QuitBlock = false;
            m_continueBtn.gameObject.SetActive(true);
            m_continueBtn.ResetToBeginning();
            m_continueBtn.PlayForward();

            GetChildComponent<UILabel>("BtTxt").text = Localization.Get("QuitBtn");

            ShowEndChallengeRewardInfo(); 

            if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
            {
                UIWindowManager.Singleton.GetUIWindow<UIPassOthers>().ChangeRunState(RunState.FailedRunning);
            }

            m_bWin = false;
        }

        GameLogic.Singleton.ClearGame();
    }

    /// <summary>
    /// Chooses between the rank reward panel and the best-score panel. The reward shows only when
    /// this run reached at least the stored level and score and cleared at least one stage.
    /// </summary>
    void ShowEndChallengeRewardInfo()
    {
        ChallengeManager.GetChallengeReward(m_userCount, ChallengeManager.CurrChallengeRank, out m_gold, out m_reputation, out m_nextRank,out m_nextGold, out m_nextReputation);

        if (ChallengeManager.CurrChallengeProgress >= CloudLoginManager.Instance.CurrentUser.ChallengeLevel &&
            ChallengeManager.CurrChallengeScore >= CloudLoginManager.Instance.CurrentUser.ChallengeScore &&
            ChallengeManager.CurrChallengeProgress > 0)
        {
            m_noRewardTrans.gameObject.SetActive(false);
            m_endRewardTrans.gameObject.SetActive(true);
            m_endRewardTrans.FindComponent<UILabel>("RewardInfo").text = string.Format(Localization.Get("UIChallengeRankRewardInfo"), ChallengeManager.CurrChallengeRank);
            m_endRewardTrans.FindComponent<NumberDrawer>("RankGold").SetNumberRapid(m_gold);
            m_endRewardTrans.FindComponent<NumberDrawer>("RankReputation").SetNumberRapid(m_reputation);
            m_endRewardTrans.FindComponent<NumberDrawer>("RankPetPoint").SetNumberRapid(m_reputation);
        }
        else
        {
            m_noRewardTrans.gameObject.SetActive(true);
            m_endRewardTrans.gameObject.SetActive(false);

            // The stored best is shown when any stage was cleared or when it beats this run. A
            // first-stage loss below the stored best shows the current score.
            if (ChallengeManager.CurrChallengeProgress > 0 || CloudLoginManager.Instance.CurrentUser.ChallengeScore > ChallengeManager.CurrChallengeScore)
            {
                m_noRewardTrans.FindComponent<UILabel>("HighScore").text = string.Format(Localization.Get("ChallengeHighScore"), CloudLoginManager.Instance.CurrentUser.ChallengeScore);
            }
            else
            {
                m_noRewardTrans.FindComponent<UILabel>("HighScore").text = string.Format(Localization.Get("ChallengeHighScore"), ChallengeManager.CurrChallengeScore);
            }
        }
    }

    void ShowRankChangeInfo()
    {
        m_rankChangeInfo.gameObject.SetActive(false);

        // Only a win before the final stage with a positive rank gain shows the banner.
        if (ChallengeManager.CurrChallengeRankChange > 0 && ChallengeManager.CurrChallengeProgress < 5 && m_bWin)
        {
            m_changEffect1.ResetToBeginning();
            m_changEffect1.PlayForward();
            m_rankChangeInfo.gameObject.SetActive(true);
            m_rankChangeInfo.text = string.Format(Localization.Get("UIChallengeRankChange"), ChallengeManager.CurrChallengeRankChange, ChallengeManager.CurrChallengeRank);
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        long countDownSec = 0;
        bool hasDay = false;
        // countDownSec is the time left in the challenge period. Zero means it has ended.
        string s = StringHelper.GetTimeCountDownString(out countDownSec, out hasDay);
        if (countDownSec != 0)
        {
            m_CountDown.text = s;
            if (m_CountDownShadow != null)
            {
                m_CountDownShadow.text = s;
            }
            // The warning animation plays only when hasDay is set and fewer than 60 seconds
            // remain.
            if (hasDay && countDownSec < 300)
            {
                if (countDownSec < 60)
                {
                    m_timeaim.Play();
                }
            }
        }
        else
        {
            // On expiry, back handling runs once. A ranked player also gets the reward window two
            // seconds later. Returning skips the rank polling below.
            if (!m_IsChallengeTimeOut)
            {
                m_IsChallengeTimeOut = true;
                OnBack();
                if (RankManager.Singleton.MyRank > 0)
                {
                    Timer.AddDelayFunc(2, delegate 
                    {
                        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChallengeReward>());
                    });
                }
            }
            return;
        }

        float subTime = Timer.GetSysTimeSinceStartUp();

        // Fallback: if no rank reply arrives within five seconds of the request, the continue
        // button is shown and quitting is unblocked anyway.
        if (subTime - m_startGetRankTime > 5 && m_startGetRankTime > 0)
        {
            ShowLoading(false);
            m_startGetRankTime = 0;
            m_continueBtn.gameObject.SetActive(true);
            m_continueBtn.ResetToBeginning();
            m_continueBtn.PlayForward();
            m_QuitBlock = false;
        }

        if (m_hasGetRankDataFromServer)
        {
            // Waiting for the road animation keeps the rank text and banners from appearing
            // mid-animation.
            if (m_map.IsPlayRoadAim == false)
            {
                m_curPosLabel.text = ChallengeManager.CurrChallengeRank.ToString();
                m_hasGetRankDataFromServer = false;
                m_startGetRankTime = 0;
                ShowLoading(false);
                if (!m_continueBtn.gameObject.activeSelf)
                {
                    m_continueBtn.gameObject.SetActive(true);
                    m_continueBtn.ResetToBeginning();
                    m_continueBtn.PlayForward();
                }

                // After the final stage the end reward depends on the rank just received, so it is
                // computed here rather than in Refresh.
                if (ChallengeManager.CurrChallengeProgress == 5)
                {
                    ShowEndChallengeRewardInfo();
                }

                ShowRankChangeInfo();

                if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
                {
                    ShowOtherPlayerHeads();

                    // The first argument is the rank before this stage, which is the current rank
                    // plus the places gained.
                    UIWindowManager.Singleton.GetUIWindow<UIPassOthers>().SetMyPos(ChallengeManager.CurrChallengeRank + ChallengeManager.CurrChallengeRankChange, ChallengeManager.CurrChallengeRank);

                    UIWindowManager.Singleton.GetUIWindow<UIPassOthers>().ChangeRunState(RunState.Passing);
                }

                m_QuitBlock = false;
            }
        }
    }

    /// <summary>
    /// Fills the runners window with up to five nearby rivals from the current level's cloud rank
    /// list.
    /// </summary>
    public void ShowOtherPlayerHeads()
    {
        if (CloudStore.Instance == null || CloudStore.Instance.CurrLevelChallengeRankList == null)
        {
            Debug.LogError("CloudStore.Instance == null || CloudStore.Instance.CurrLevelChallengeRankList == null");
            return;
        }

        // Keeps users on the previous level, or with a combined score below progress × 10,000,000
        // plus the run score. For example, progress 2 with 350000 points gives a threshold of
        // 20,350,000.
        var aroundUsers = CloudStore.Instance.CurrLevelChallengeRankList.Where(
            p => p.ChallengeLevel == (ChallengeManager.CurrChallengeProgress - 1) || 
            p.ChallengeScore < ChallengeManager.CurrChallengeProgress * 10000000 + ChallengeManager.CurrChallengeScore).ToList();

        List<CloudChallenge> showUsers;

        // With more than five matches, users whose head URL contains "http" come first, lowest
        // score first. The rest are filled with other non-null URLs. Users with a null URL are
        // dropped only in this branch.
        if(aroundUsers.Count > 5)
        {
            showUsers = aroundUsers.Where(p => p.HeadUrl != null && p.HeadUrl.Contains("http")).OrderBy(p => p.ChallengeScore).Take(5).ToList();
            if(showUsers != null && showUsers.Count < 5)
            {
                List<CloudChallenge> list = aroundUsers.Where(p => p.HeadUrl != null && !p.HeadUrl.Contains("http")).OrderBy(p => p.ChallengeScore).Take(5 - showUsers.Count).ToList();        

                showUsers.AddRange(list);
            }
        }
        else
        {
            showUsers = aroundUsers;
        }

        if (showUsers != null)
        {
            for (int i = 0; i < showUsers.Count; ++i)
            {
                if (showUsers[i] == null)
                    continue;

                var many = UIWindowManager.Singleton.GetUIWindow<UIPassOthers>().AddCompetitor(showUsers[i].UserId);

                many.TryDisplayHead(showUsers[i].HeadUrl);
            }
        }
    }

    /// <summary>
    /// Called when the map's road animation ends. It replaces the gold reward popup with the
    /// remaining-stages text at the same position. For example, progress 3 shows 2. It does nothing
    /// while the window is hidden.
    /// </summary>
    public void RoadAnimEnd()
    {
        if (!Visible)
            return;

        var progressInfo = GetChildComponent<UILabel>("LeftProgressInfo");
        progressInfo.text = string.Format(Localization.Get("ChallengeLeftProgress"), 5 - ChallengeManager.CurrChallengeProgress);
        progressInfo.gameObject.SetActive(false);

        m_goldLevelReward.gameObject.SetActive(false);
        progressInfo.gameObject.SetActive(true);

        progressInfo.transform.localPosition = m_goldLevelReward.localPosition;
    }
}
