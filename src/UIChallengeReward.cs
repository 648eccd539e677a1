/*
 * Shows the daily challenge rank reward popup. OnShow parses the user's challenge day; if parsing
 * fails, it resets the user's challenge fields and closes after two seconds. When the day differs
 * from the last one loaded, it shows loading and asks RankManager to load, which calls
 * OnLoadRankFinished. That callback shows the world percentile, the reward amounts from
 * ChallengeManager and the rank list. Confirm requests the reward from CloudStore, and
 * OnGetRewardSuccess grants the amounts stored by the load, records scores and analytics, and
 * closes after two seconds. OnUpdate keeps the player's own row within the clip area.
 */
using UnityEngine;
using System;

//插卡奖励界面
public class UIChallengeReward : UIWindow
{
    public UIChallengeReward() { }

    Transform m_myRankItem;
    Transform m_clipPanel;
    /// <summary>
    /// -1 is never a DayOfYear value (1 to 366), so the first show always loads.
    /// </summary>
    int m_lastLoadedDay = -1;
    int m_loadingDay = -1;
    UIButton m_confirmBtn;
    public override void OnCreate()
    {
        base.OnCreate();
        m_confirmBtn = GetChildComponent<UIButton>("ConfirmBtn");
        AddChildComponentMouseClick("ConfirmBtn", delegate()
        {
            // Disabled while the request is pending to stop repeat requests. OnShow enables it
            // again.
            m_confirmBtn.isEnabled = false;
            CloudStore.Instance.GetChallengeReward(OnGetRewardSuccess, delegate()
            {
                // On failure the popup is simply closed.
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            });
        });

        GameObject rankItem = GetChildComponent<Transform>("RankItem1").gameObject;
        // Makes 19 clones, RankItem2 to RankItem20, for 20 rows in all, each with the first row's
        // scale and position.
        for (int i = 2; i <= 20; i++)
        {
            GameObject go = (GameObject)GameObject.Instantiate(rankItem);
            go.transform.parent = rankItem.transform.parent;
            go.transform.localScale = rankItem.transform.localScale;
            go.transform.localPosition = rankItem.transform.localPosition;
            go.name = "RankItem" + i;
        }

        m_myRankItem = GetChildComponent<Transform>("RankItemMySelf");
        m_clipPanel = GetChildComponent<Transform>("ClipPanel");
    }

    /// <summary>
    /// These reward fields start at zero. OnLoadRankFinished fills them through out parameters, and
    /// OnGetRewardSuccess grants them.
    /// </summary>
    int goldReward;
    int nextRank;
    int reputationReward;
    int nextGold;
    int nextRaputation;
    void OnGetRewardSuccess()
    {
        // Scores change only when more than 200 players took part. Ranks 1 to 20 get Challenge20
        // plus the Challenger pay score; ranks 21 to 100 get Challenge100.
        if (RankManager.Singleton.CurrChallengeUserCount>200)
        {
            if (RankManager.Singleton.MyRank <= 20)
            {
                LocalUser.Current.ChangeHardScore(HardScores.Challenge20);
                LocalUser.Current.ChangePayScore(PayScores.Challenger, 0);
            }
            else if (RankManager.Singleton.MyRank <= 100)
            {
                LocalUser.Current.ChangeHardScore(HardScores.Challenge100);
            }
        }

        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Pet:GetPetPointByChallenge", reputationReward);
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:GetChallengeRankCoins", goldReward);
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:GetChallengeRankReputation", reputationReward);
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", goldReward, "InChallenge", "RankRewardGold");
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", reputationReward, "InChallenge", "RankRewardCampPoint");
        }
        TDGAVirtualCurrency.OnReward(goldReward, "GetChallengeRankCoins");
        RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Idle;
        PaymentManager.CoinsEvent = "ChallengeReward";
        PaymentManager.GetInstance().AddCoins(goldReward, true);
        PetManager.Singleton.AddPetPoint(reputationReward);

        HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, GetChildComponent<UISprite>("GoldImg"), goldReward);
        HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, GetChildComponent<UISprite>("ReputationImg"), reputationReward);
        // Reputation is raised on the local user and written to the Reputation key in DB,
        // alongside the pet point grant above.
        LocalUser.Current.Reputation += reputationReward;
        DB.SetInt("Reputation", (LocalUser.Current.Reputation));

        Timer.AddDelayFunc(2, delegate()
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
        CloudStore.Instance.UploadMonthChallengeData(false);
    }

    public void OnLoadRankFinished()
    {
        // Example: rank 25 of 1000 gives 1 - 0.025 - 0.001 = 0.974, which format P1 shows as
        // 97.4%. A rank beyond the player count clamps to 0.
        double progress = 1 - (double)RankManager.Singleton.MyRank / (double)RankManager.Singleton.CurrChallengeUserCount - 0.001;
        if (progress<0)
        {
            progress = 0;
        }
        string txt =(progress).ToString("P1");
        if (GetChildComponent<UILabel>("WorldProgress") != null)
        {
            GetChildComponent<UILabel>("WorldProgress").text = string.Format(Localization.Get("UIChallengeWorldProgress"), txt);
        }
        //刷新排名及各种奖励
        ChallengeManager.GetChallengeReward(RankManager.Singleton.CurrChallengeUserCount, CloudLoginManager.Instance.CurrentUser.ChallengeRank, out goldReward, out reputationReward,
            out nextRank, out nextGold, out nextRaputation);
        GetChildComponent<NumberDrawer>("RankGold").SetNumberRapid(goldReward);
        GetChildComponent<NumberDrawer>("RankReputation").SetNumberRapid(reputationReward);

        UIChallengeList.DisplayList(RankManager.Singleton.GetRankList(), m_myRankItem, m_clipPanel);
        GetChildComponent<UILabel>("PlayerCount").text = (RankManager.Singleton.CurrChallengeUserCount).ToString();
        WindowHelper.LoadingData(this, false, null);
        // Recorded only after a load completes, so a failed or unfinished load is retried on the
        // next show.
        m_lastLoadedDay = m_loadingDay;
    }

    public override void OnShow()
    {
        base.OnShow();
        m_confirmBtn.isEnabled =true;
        // Underscores in the challenge day become dots for display and dashes for parsing below.
        GetChildComponent<UILabel>("TimeTxt").text = string.Format(Localization.Get("UIChallengeDay"), CloudLoginManager.Instance.CurrentUser.ChallengeDay.Replace("_", "."));

        DateTime challengeDay = DateTime.MinValue;
        try
        {
            challengeDay = Convert.ToDateTime(CloudLoginManager.Instance.CurrentUser.ChallengeDay.Replace("_", "-"));
            m_loadingDay = challengeDay.DayOfYear;
        }
        catch
        {
            // An unparsable day resets the challenge fields and sets the day to the server's
            // current challenge day. It then closes the popup without loading.
            CloudLoginManager.Instance.CurrentUser.ChallengeRank = 0;
            CloudLoginManager.Instance.CurrentUser.ChallengeReputation = 0;
            CloudLoginManager.Instance.CurrentUser.ChallengeLevel = -1;
            CloudLoginManager.Instance.CurrentUser.ChallengeScore = 0;
            CloudLoginManager.Instance.CurrentUser.ChallengeDay = GlobalVars.ServerTime.ToChallengeDay();
            Timer.AddDelayFunc(2, delegate()
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            });
            return;
        }

        // Rank data is reloaded only when the challenge day changed since the last completed load.
        if (m_lastLoadedDay != m_loadingDay)
        {
            WindowHelper.LoadingData(this, true, delegate() { 
                UIMessageBox.Show(Localization.Get("ChallengeNetError"), true, delegate() { BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false); }, "UIMessageTitle");
            });
            RankManager.Singleton.InitChallengeData(OnLoadRankFinished, false);
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        int num = RankManager.Singleton.MyRank;
        if (RankManager.Singleton.MyRank > 20)
        {
            num = 16;
        }
        // The row sits at y = 185 - (rank-1)*52 plus the clip panel's scroll offset, and ranks
        // above 20 use slot 16. For example, rank 3 with offset 0 gives 81. The result is clamped
        // to the range -179 to 190.
        float pos = 185 - (num - 1) * 52 + m_clipPanel.localPosition.y;
        float myPosition=pos;

        if (pos>190)
        {
            myPosition = 190;
        }
        if (pos<-179)
        {
            myPosition = -179;
        }
        m_myRankItem.LocalPositionY(myPosition);
    }
}
