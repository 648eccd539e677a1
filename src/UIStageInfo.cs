using System;
using System.Linq;
using UnityEngine;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;

public class UIStageInfo : UIWindow
{
    private UILabel[] m_itemNumLabels = new UILabel[3];
    private UISprite[] m_horns = new UISprite[3];
    private UIButton[] m_itemButtons = new UIButton[3];
    private PurchasedItem[] m_items = new PurchasedItem[3];
    private UISprite[] m_itemState = new UISprite[3];
    private UIButton m_playBtn;
    private Transform m_starFlashTrans;
    private bool m_hasClickPlay;
    private UIWindow m_popBottom;
    private string videoId = string.Empty;
    private UIButton m_adBtn;
    private Transform m_giftTips;
    private UILabel m_giftCountDown;
    private UISprite m_titleImg;
    private Transform m_riddleUI;
    private float m_lastWatchAdTime;
    private Transform m_targetBoard;

    private Transform[] m_collectTarget = new Transform[4];
    private ShowSimpleUIEffect m_stageInfoEffect;
    private int m_adInterval;
    private int m_collectcount;
    private int m_starCount;

    public override void OnCreate()
    {
        base.OnCreate();
        m_playBtn = GetChildComponent<UIButton>("PlayBtn");
        m_starFlashTrans = GetChildComponent<Transform>("StarFlash");
        m_targetBoard = GetChildComponent<Transform>("TargetBoard");

        m_stageInfoEffect = GetChildComponent<ShowSimpleUIEffect>("StageBoard");
        m_titleImg = GetChildComponent<UISprite>("WindowTitle");
        m_giftTips = GetChildComponent<Transform>("GiftTips");
        m_giftCountDown = GetChildComponent<UILabel>("GiftCountDown");

        for (int i = 0; i < 3; i++)
        {
            m_itemNumLabels[i] = GetChildComponent<UILabel>("Item" + (i + 1) + "Cost");
            m_itemButtons[i] = GetChildComponent<UIButton>("Item" + (i + 1) + "Btn");
            m_itemState[i] = GetChildComponent<UISprite>("State" + (i + 1));
            AddChildComponentMouseClick("Item" + (i + 1) + "Btn", OnUseItem);
            m_horns[i] = GetChildComponent<UISprite>("Horn" + (i + 1));
        }
        for (int i = 0; i < 4; i++)
        {
            m_collectTarget[i] = GetChildComponent<Transform>("TargetItem" + (i + 1));
            m_collectTarget[i].transform.gameObject.SetActive(false);
        }

        AddChildComponentMouseClick("CloseBtn", delegate
            {
                if (m_hasClickPlay) return;
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
                for (int i = 0; i < 3; i++) GlobalVars.StartStageItem[i] = PurchasedItem.None;
            });
        AddChildComponentMouseClick("PlayBtn", OnPlayClicked);
        m_adBtn = GetChildComponent<UIButton>("AdBtn");
        AddChildComponentMouseClick("AdBtn", AdBtnClicked);

#if !B_ONLY_GAME
        UIWindowManager.Singleton.CreateWindow<UIRankBottom>();
        UIWindowManager.Singleton.CreateWindow<UIGiftGuide>();
#endif
        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            videoId = "freeItem";
        }

    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_giftCountDown.gameObject.activeSelf)
        {
            var t = m_adInterval - (System.DateTime.Now.Ticks - LocalUser.Current.LastWatchGiftTick) / TimeSpan.TicksPerSecond;
            if (t == -1)
            {
                RefreshGiftAD();
                return;
            }
            m_giftCountDown.text = string.Format("{0:D2}:{1:D2}", t / 60, t%60);
        }
    }
    void AdBtnClicked()
    {
        LocalUser.Current.LastWatchGiftTick = System.DateTime.Now.Ticks;
        DB.SetLong("LastWatchGiftTickL", LocalUser.Current.LastWatchGiftTick);
        GlobalVars.Ads.ShowGiftAd(() =>
            {
                int itemIndex = UnityEngine.Random.Range(0, 3);
                if (GlobalVars.CurStageNum < CapsConfig.GameItems[(int)m_items[itemIndex]].UnLockStage + 1)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        if (GlobalVars.CurStageNum < CapsConfig.GameItems[(int)m_items[itemIndex]].UnLockStage + 1)
                        {
                            itemIndex = i;
                            break;
                        }
                    }
                }
                UIMessageBox.Show(string.Format(Localization.Get("TxtGetFreeItemByAD"),
                             Localization.Get("ItemName" + (int)m_items[itemIndex])), true, () =>
                                 {
                                     if (GameEnviroment.Instance.EnableGA)
                                         GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:Watch GiftVideo");

                                     GlobalVars.FreeStartStageItem = m_items[itemIndex];
                                     GlobalVars.StartStageItem[itemIndex] = PurchasedItem.None;
                                     RefrushItems(itemIndex);
                                     LocalUser.Current.ChangePayScore(PayScores.WatchGiftVideo);
                                 }, "UIMessageTitle");
            }, videoId);
    }
    
    public void OnUseItem()
    {
        if (m_hasClickPlay) return;

        int i = Array.IndexOf<UIButton>(m_itemButtons, UIButton.current);
        if (CapsConfig.GameItems[(int)m_items[i]].UnLockStage > LocalUser.Current.StageAvailableCount && !GlobalVars.DeveloperMode) return;
        if (GlobalVars.FreeStartStageItem != PurchasedItem.None && m_items[i] == GlobalVars.FreeStartStageItem) return;
        if (GlobalVars.StartStageItem[i] == PurchasedItem.None)
        {
            GlobalVars.StartStageItem[i] = m_items[i];
        }
        else
        {
            GlobalVars.StartStageItem[i] = PurchasedItem.None;
        }
        RefrushItems(i);
        var c = GameUserItemManager.Instance.GetItemCount(m_items[i]);
        if (c == 0)
        {
            GlobalVars.UsingItem = m_items[i];
            PaymentManager.GetInstance().CartType = "UIPreGame";
            PaymentManager.CoinsEvent = "PreGame";
            GameUserItemManager.ItemEvent = "PreGame";
            BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
        }
    }
    private void RefrushItems(int i)
    {
        if (GlobalVars.FreeStartStageItem != PurchasedItem.None && GlobalVars.FreeStartStageItem == m_items[i])
        {
            m_itemNumLabels[i].gameObject.SetActive(false);
            m_itemState[i].spriteName = "CheckSelectFree";
            m_itemState[i].MakePixelPerfect();
            return;
        }
        var c = GameUserItemManager.Instance.GetItemCount(m_items[i]);
        m_itemNumLabels[i].text = c.ToString();
        if (CapsConfig.GameItems[(int)m_items[i]].UnLockStage < LocalUser.Current.StageAvailableCount || GlobalVars.DeveloperMode)
        {
            m_itemButtons[i].enabled = true;
            m_itemButtons[i].normalSprite = m_items[i].ToString();
        }
        else
        {
            m_itemButtons[i].normalSprite = "ItemPreGame_Locked";
            m_itemButtons[i].enabled = false;
        }
        m_itemState[i].gameObject.SetActive(true);
        m_itemNumLabels[i].gameObject.SetActive(true);
        m_itemNumLabels[i].text = "+";
        if (c > 0)
        {
            m_itemNumLabels[i].text = c.ToString();
            if (GlobalVars.StartStageItem[i] == PurchasedItem.None)
            {
                m_itemNumLabels[i].gameObject.SetActive(true);
                m_itemState[i].spriteName = "CheckBg";
            }
            else
            {
                m_itemNumLabels[i].gameObject.SetActive(false);
                m_itemState[i].spriteName = "CheckSelect";
            }
            m_itemState[i].MakePixelPerfect();
        }
        else
        {
            m_itemState[i].spriteName = "CheckBg";
            m_itemState[i].MakePixelPerfect();
        }
    }
    public void RefreshFriendsRank()
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess) return;
        if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle) return;
        UIRankBottom bottom = m_popBottom as UIRankBottom;
        if (bottom != null) bottom.RefreshFriendsRank();

    }
    public void ShowEffect()
    {
        this.mUIObject.gameObject.SetActive(true);
    }
    public void HideEffect()
    {
        this.mUIObject.gameObject.SetActive(false);
    }
    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
    }
    public override void OnShowEffectPlayOver(string effectName)
    {
        base.OnShowEffectPlayOver(effectName);
        if (effectName == "StageBoard")
        {
            for (int i = 0; i < m_collectcount; i++)
            {
                int index = i;
                FlyEffectManager.Singleton.AddTweenerAnim("UICollectTarget", m_collectTarget[i], () =>
                {
                    m_collectTarget[index].gameObject.SetActive(true);
                });
            }
            if (m_starCount > 0)
            {
                for (int i = 0; i < 3; i++)
                {
                    UISprite star = GetChildComponent<UISprite>("Star" + (i + 1));

                    if (m_starCount > i)
                    {
                        FlyEffectManager.Singleton.AddTweenerAnim("StageInfoStar1", star.transform, i * 0.15f, () =>
                        {
                            star.gameObject.SetActive(true);
                            if (m_starCount >= 3)
                            {
                                m_starFlashTrans.gameObject.SetActive(true);
                            }
                        });
                    }
                }
            }
        }
    }

    public void ChangeBottom(UIWindow window)
    {
        m_popBottom.HideWindow(() =>
            {
                window.ShowWindow();
            });
        m_popBottom = window;
    }

    void SetUpBottomUI()
    {
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.OffLine)
        {
            if (GlobalVars.CurAppFlow != TAppFlow.RiddleScreen && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
            {
                if (LocalUser.Current.StageAvailableCount <= 12)
                {
                    if (GameEnviroment.Instance.OpenGiftGuide && GlobalVars.CurStageNum <= 12 && DB.HasKey("GuideRewardLevel"))
                    {
                        m_popBottom = UIWindowManager.Singleton.GetUIWindow<UIGiftGuide>();
                    }
                    else
                    {
                        m_popBottom = null;
                    }
                }
                else if (LocalUser.Current.StageAvailableCount > 30)
                {
                    if (TimeStageManager.Instance.Active)
                    {
                        m_popBottom = UIWindowManager.Singleton.GetUIWindow<UITimeStage>();
                    }
                    else
                    {
                        m_popBottom = null;
                    }
                }
                else
                {
                    m_popBottom = null;
                }
            }
        }
        else
        {
            if (GlobalVars.CurAppFlow != TAppFlow.RiddleScreen && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
            {
                if (LocalUser.Current.StageAvailableCount <= 12)
                {
                    if (GameEnviroment.Instance.OpenGiftGuide && GlobalVars.CurStageNum <= 12 && !DB.HasKey("JumpGiftGuide"))
                    {
                        m_popBottom = UIWindowManager.Singleton.GetUIWindow<UIGiftGuide>();
                    }
                    else
                    {
                        m_popBottom = UIWindowManager.Singleton.GetUIWindow<UIRankBottom>();
                    }
                }
                else if (LocalUser.Current.StageAvailableCount > 29 && TimeStageManager.Instance.Active)
                {
                    m_popBottom = UIWindowManager.Singleton.GetUIWindow<UITimeStage>();
                }
                else
                {
                    m_popBottom = UIWindowManager.Singleton.GetUIWindow<UIRankBottom>();
                }
            }
            else
            {
                m_popBottom = null;
            }

        }
    }
    public override void OnShow()
    {
        base.OnShow();
        SetUpBottomUI();
        GlobalVars.Ads.HideBanner();

        if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            GlobalVars.CurStageData = StageData.CreateStageData();
            GlobalVars.CurStageData.LoadCurrentRiddleStage();
        }
        else if (GlobalVars.CurStageData == null || GlobalVars.CurStageData.LoadedStageNum != GlobalVars.CurStageNum)
        {
            GlobalVars.CurStageData = StageData.CreateStageData();
            GlobalVars.CurStageData.LoadCurrentStage();
        }
        RefreshGiftAD();
        if (LocalUser.Current.StageAvailableCount == 2)
        {
            GlobalVars.InvokeStarterStep(StarterStep.Stage2Clicked);
        }

#if !B_ONLY_GAME
        m_hasClickPlay = false;

        if (GlobalVars.CurStageData != null)
        {
            UILabel stageInfoLabel = GetChildComponent<UILabel>("StageLabel");
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                stageInfoLabel.text = Localization.Get("RiddleLevel" + RiddleManager.Singleton.CurSubLevel);

            }
            else
            {
                if (GameEnviroment.Instance.CurLanguage == LanguageSet.zh_Hans)
                {
                    stageInfoLabel.text = string.Format(Localization.Get("UILevel"), StringHelper.GetChineseNumber(GlobalVars.CurStageNum));
                }
                else
                {
                    stageInfoLabel.text = string.Format(Localization.Get("UILevel"), GlobalVars.CurStageNum);
                }
            }
        }


        m_playBtn.pixelSnap = true;

        if (GlobalVars.CurAppFlow != TAppFlow.RiddleScreen && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle && CapsConfig.HardStages.Count(p => p.StageNum == GlobalVars.CurStageNum) > 0)
        {
            GetChildComponent<Transform>("StarBoard").gameObject.SetActive(false);
            GetChildComponent<Transform>("StarBoard1").gameObject.SetActive(true);
            m_titleImg.spriteName = "title-difficult";
            m_playBtn.normalSprite = "btn-play-devil";
            SetRiddleVisible(false);
        }
        else
        {
            GetChildComponent<Transform>("StarBoard").gameObject.SetActive(true);
            GetChildComponent<Transform>("StarBoard1").gameObject.SetActive(false);
            m_titleImg.spriteName = "BoardTitleLevel";
            m_playBtn.normalSprite = "BtnPlay";
            if(GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                SetRiddleVisible(true);
            else
                SetRiddleVisible(false);
        }
        if (GameEnviroment.Instance.CurSkin != SkinName.DessertCrush) m_titleImg.MakePixelPerfect();

        m_starFlashTrans.gameObject.SetActive(false);
        m_starCount = 0;

        if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            m_starCount = LocalUser.Current.RiddleStars[RiddleManager.Singleton.GetCurrentRiddleId() - 1];
        }
        else
        {
            m_starCount = LocalUser.Current.StageStars[GlobalVars.CurStageNum - 1];
        }

        for (int i = 0; i < 3; i++)
        {
            UISprite star = GetChildComponent<UISprite>("Star" + (i + 1));

            if (m_starCount > i)
            {
                star.gameObject.SetActive(true);
                star.enabled = true;
                m_horns[i].gameObject.SetActive(false);
            }
            else
            {
                star.enabled = false;
                m_horns[i].gameObject.SetActive(true);
            }
        }

        if (GlobalVars.CurStageData != null)
        {
            UISprite icon = GetChildComponent<UISprite>("Item1Icon");
            m_items[0] = PurchasedItem.ItemPreGame_PlusStep;
            m_items[1] = PurchasedItem.ItemPreGame_AddEatColor;
            m_items[2] = PurchasedItem.ItemPreGame_AddBomb;
            icon.spriteName = m_items[0].ToString();
            for (int i = 0; i < 3; i++)
            {
                RefrushItems(i);
            }

            m_collectcount = 0;
            for (int i = 0; i < GlobalVars.CurStageData.CollectCount.Length; i++)
            {
                m_collectTarget[i].transform.gameObject.SetActive(false);
                if (GlobalVars.CurStageData.CollectCount[i] != 0)
                {
                    m_collectcount++;
                    UISprite spr = m_collectTarget[i].GetComponent<UISprite>();
                    spr.spriteName = GameUitil.CollectColorToIcon(GlobalVars.CurStageData.CollectColors[i], false);
                }
            }
            if (m_collectcount == 1)
            {
                m_collectTarget[0].localPosition = new Vector3(0, 0);
            }
            if (m_collectcount == 2)
            {
                m_collectTarget[0].localPosition = new Vector3(-35, 0);
                m_collectTarget[1].localPosition = new Vector3(35, 0);
            }
            if (m_collectcount == 3)
            {
                m_collectTarget[0].localPosition = new Vector3(-70, 0);
                m_collectTarget[1].localPosition = new Vector3(0, 0);
                m_collectTarget[2].localPosition = new Vector3(70, 0);
            }
            if (m_collectcount == 4)
            {
                m_collectTarget[0].localPosition = new Vector3(-100, 0);
                m_collectTarget[1].localPosition = new Vector3(-35, 0);
                m_collectTarget[2].localPosition = new Vector3(35, 0);
                m_collectTarget[3].localPosition = new Vector3(100, 0);
            }
        }
        if (m_popBottom != null) m_popBottom.ShowWindow();
#endif
        RefreshFriendsRank();
    }
    void RefreshGiftAD()
    {
        m_adBtn.gameObject.SetActive(false);
        m_targetBoard.gameObject.SetActive(true);
        m_giftTips.gameObject.SetActive(false);
        if (LocalUser.Current.GetPayLevel() == PayLevel.PayTrender)
        {
            m_adInterval = 30 * 60;
        }
        else if (LocalUser.Current.GetPayLevel() == PayLevel.Payer)
        {
            m_adInterval = 60 * 60;
        }
        else if(LocalUser.Current.GetPayLevel() == PayLevel.Normal)
        {
            m_adInterval = 0;
        }
        else
        {
            m_adInterval = 3 * 60;
        }
        
        if (GlobalVars.CurAppFlow == TAppFlow.Map && GlobalVars.FreeStartStageItem == PurchasedItem.None)
        {
            if (GlobalVars.CurStageNum > 40 || GameEnviroment.Instance.TestAD || GameEnviroment.Instance.DisableRewardedVideoIntervalControll)
            {
                if (GlobalVars.Ads.IsGiftAdAvailable(videoId))
                {
                    if (GameEnviroment.Instance.DisableRewardedVideoIntervalControll)
                    {
                        this.m_adBtn.gameObject.SetActive(true);
                        m_targetBoard.gameObject.SetActive(false);
                    }
                    else if (LocalUser.Current.PayScore <= CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val)
                    {
                        if ((System.DateTime.Now.Ticks - LocalUser.Current.LastWatchGiftTick) / TimeSpan.TicksPerSecond > m_adInterval)
                        {
                            this.m_adBtn.gameObject.SetActive(true);
                            m_targetBoard.gameObject.SetActive(false);
                        }
                        else
                        {
                            m_giftTips.gameObject.SetActive(true);
                            this.m_adBtn.gameObject.SetActive(false);
                            m_targetBoard.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        if ((System.DateTime.Now.Ticks - LocalUser.Current.LastWatchGiftTick) / TimeSpan.TicksPerSecond > m_adInterval)
                        {
                            this.m_adBtn.gameObject.SetActive(true);
                            m_targetBoard.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game)
        {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                GameState.Instance.BackToMap();
            }
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle && !UIWindowManager.Singleton.IsVisible<UIRiddle>())
            {
                GameState.Instance.BackToMap();
            }
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        if (m_popBottom != null) m_popBottom.HideWindow(true);

        UIWindowManager.Singleton.GetUIWindow<UIMask>().HideWindow(true);
    }

    void OnPlayClicked()
    {
        if (m_hasClickPlay) return;
        m_hasClickPlay = true;
        if (GameEnviroment.Instance.EnableGA)
        {
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                GA_Wrapper.AddResourceEvent(GAResourceFlowType.Sink, "Heart", 1, "InRiddle", "PlayRiddle");
            }
            else
            {
                GA_Wrapper.AddResourceEvent(GAResourceFlowType.Sink, "Heart", 1, "InGame", "PlaySingleGame");
            }
            if (LocalUser.Current.StageAvailableCount > 29)
            {
                GA_Wrapper.AddDesignEvent("TimeStage:PlayStage" + GlobalVars.ABTest);
                if (TimeStageManager.Instance.Active)
                {
                    GA_Wrapper.AddDesignEvent("TimeStage:PlayStage2");
                }
            }
        }
        HeartManager.EnterStage();
        LocalUser.Current.GameStatistics.GetStageStatistics().StartPlay();

        UIWindowManager.Singleton.GetUIWindow<UIMask>().HideWindow(true);

        GlobalVars.UsingItem = PurchasedItem.None;

        if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Lobby)
        {
            EnableColliders(false);
            AudioController.StopMusic(1);
            HudManager.Instance.HideAllItem();
            UILoading.ShowLoading(() =>
            {
                BaseApplication.BaseSingleton.ChangeStateNextFrame((int)StateEnum.Game);
                CameraEffectManager.Singleton.EndBlurRapid();
                GlobalVars.EnterGame();
            });
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                UIWindowManager.Singleton.GetUIWindow<UIRiddle>().HideWindow(true);
                GlobalVars.CurAppFlow = TAppFlow.GameMode_Riddle;
            }
            else GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
        }
        else
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(false);
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                UIWindowManager.Singleton.GetUIWindow<UIDialog>().TriggerDialog(GlobalVars.CurStageNum, DialogTriggerPos.StageStart, () =>
                {
                    GameLogic.Singleton.Init(-1);
                    GameLogic.Singleton.PlayStartEffect();
                });
            }
            else if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                GameLogic.Singleton.Init(-1);
                GameLogic.Singleton.PlayStartEffect();
                UIWindowManager.Singleton.GetUIWindow<UIRiddle>().HideWindow(true);
            }
        }
    }

    void SetRiddleVisible(bool b)
    {
        if (b)
        {
            if (m_riddleUI == null)
            {
                GameObject prefb = Instantiate(Resources.Load("UIPerfab/UIStageInfoRiddle")) as GameObject;
                m_riddleUI = prefb.transform;
                m_riddleUI.parent = mUIObject.transform.Find("StageBoard");
                m_riddleUI.localPosition = Vector3.zero;
                m_riddleUI.localScale = Vector3.one;
            }
            m_riddleUI.gameObject.SetActive(true);
        }
        else
        {
            if (m_riddleUI != null)
            {
                m_riddleUI.gameObject.SetActive(false);
            }
        }

    }
}
