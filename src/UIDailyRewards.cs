/*
 * Shows a seven-day reward calendar as a popup and pays out the current day's reward. OnCreate
 * finds the seven day boards and the buttons, wires the clicks, and fills m_dailyRewards from the
 * "DailyRewards" text resource, where each data line holds a day number and a reward string.
 * OnShow and every claim call Refresh, which asks LocalUser.CanGetDailyReward for the claim state
 * and day, then redraws each board as claimed, current or upcoming. The OK button or a finished
 * gift ad calls GetDailyReward. It grants the first reward of the current day, doubled after the
 * ad, then saves the claim and redraws the boards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIDailyRewards : UIWindow
{
    /// <summary>
    /// One parsed data line: its day number and the rewards built from its reward string.
    /// </summary>
    private class RewardData
    {
        public int day;
        public GameRewards Rewards;
    }

    private UILabel m_okBtnLabel;
    private UIButton m_closeBtn;
    private UIButton m_okBtn;
    private UIButton m_doubleBtn;
    /// <summary>
    /// Slot i holds the entry whose day column is i+1; Refresh reads every slot, and GetDailyReward
    /// reads the current one.
    /// </summary>
    private RewardData[] m_dailyRewards = new RewardData[7];
    /// <summary>
    /// Board roots in day order, at the same indices as m_dailyRewards.
    /// </summary>
    private Transform[] m_dailyRewardsTrans = new Transform[7];

    /// <summary>
    /// Set to "dailyReward" only for the JellyJam skin and stays empty otherwise; passed to both
    /// gift ad calls.
    /// </summary>
    private string videoId = string.Empty;

    public override void OnCreate()
    {
        base.OnCreate();

        for (int i = 0; i < 7; i++)
        {
            // Loop index 0..6 maps to the children Day1Board..Day7Board.
            m_dailyRewardsTrans[i] = GetChildComponent<Transform>("Day" + (i + 1).ToString() + "Board");
        }

        m_okBtnLabel = GetChildComponent<UILabel>("OKText");
        m_okBtn = GetChildComponent<UIButton>("OKBtn");
        m_closeBtn = GetChildComponent<UIButton>("CloseBtn");
        m_doubleBtn = GetChildComponent<UIButton>("WatchVideo");
        AddChildComponentMouseClick("OKBtn", () =>
        {
            GetDailyReward();
        });
        AddChildComponentMouseClick("WatchVideo", () =>
        {
            // The ad's completion callback claims with isDouble set, so the reward is multiplied
            // by 2.
            GlobalVars.Ads.ShowGiftAd(() => { GetDailyReward(true); }, videoId);
        });

        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });

        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            videoId = "dailyReward";
        }

        var dailyRewardStrs = ResourceManager.Singleton.LoadTextFile("DailyRewards");
        // When the resource is empty nothing is parsed and every slot stays null.
        if (dailyRewardStrs != string.Empty)
        {
            using (System.IO.StringReader reader = new System.IO.StringReader(dailyRewardStrs))
            {
                var line = reader.ReadLine();
                while (line != null)
                {
                    // Lines starting with "//" are comments in the resource and are skipped.
                    if (line.StartsWith("//"))
                    {
                        line = reader.ReadLine();
                        continue;
                    }
                    if (String.IsNullOrEmpty(line))
                    {
                        line = reader.ReadLine();
                        continue;
                    }
                    // Columns are split on tabs and spaces, with empty pieces dropped, so any run
                    // of whitespace separates them. A line "3<tab>R" stores the rewards of R in
                    // slot 2.
                    var words = line.Split(new []{"\t", " "}, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length > 0)
                    {
                        RewardData rewardData = new RewardData();
                        // Convert.ToInt32 throws on a non-numeric first column. A day outside 1..7
                        // throws when stored at day - 1.
                        int day = System.Convert.ToInt32(words[0]);
                        rewardData.day = day;
                        // A line with only one column throws here, since words[1] is read without
                        // a length check.
                        rewardData.Rewards = CapsConfig.TranslateStrToRewards(words[1]);

                        m_dailyRewards[day - 1] = rewardData;
                    }
                    line = reader.ReadLine();
                }
            }
        }
    }

    /// <summary>
    /// Claims today's reward once the device has network access. With isDouble true every granted
    /// amount is doubled.
    /// </summary>
    private void GetDailyReward(bool isDouble = false)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // Without network a notice shows for 1.5 seconds and nothing is claimed; the buttons
            // stay enabled.
            InGameNoticeManager.Instance.AddNotice(Localization.Get("NoticeNeedInternet"), 1.5f);
            return;
        }
        int rewardedDay = 0;
        var success = LocalUser.Current.CanGetDailyReward(out rewardedDay);
        // The day count wraps into the seven boards: rewardedDay 9 gives index 2, the third board.
        int index = rewardedDay % 7;
        if (success)
        {
            // On a wrap back to the first board, after at least one play day, the user's hard
            // score is set to the LightUser level.
            if (index == 0 && GlobalVars.PlayDays > 0)
            {
                LocalUser.Current.ChangeHardScore(HardScores.LightUser);
            }

            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("DailyRewards:Day" + index);
            }

            // Both buttons are disabled so the reward can't be claimed twice while the effect
            // plays; OnShow enables them again.
            m_okBtn.isEnabled = false;
            m_closeBtn.isEnabled = false;
            Transform board = m_dailyRewardsTrans[index];
            // Only the first reward item of the day's entry is granted.
            GameRewards.RewardValue rewardValue = m_dailyRewards[index].Rewards.Items[0];
            int multiple = isDouble ? 2 : 1;
            // Items are added at once; the popup closes in FlyItemEnd when the fly animation ends.
            if (rewardValue.Type == GameRewardType.Item)
            {
                GameUserItemManager.ItemEvent = "Daily";
                GameUserItemManager.Instance.AddItem(rewardValue.ItemId, rewardValue.Value * multiple, rewardValue.TimeLimit);
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, rewardValue.ItemId.ToString().Replace("_", string.Empty), rewardValue.Value * multiple, "DailyRewards", "Day" + rewardedDay);
                }

                HudManager.Instance.PlayFlyItem(rewardValue.ItemId, board, rewardValue.Value * multiple, FlyItemEnd);
            }
            else if (rewardValue.Type == GameRewardType.Gold)
            {
                HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, board, rewardValue.Value * multiple);
                // Gold is credited 0.6 seconds after the fly effect starts. The window then closes
                // from inside the delayed call.
                Timer.AddDelayFunc(0.6f, () =>
                {
                    PaymentManager.CoinsEvent = "Daily";
                    PaymentManager.GetInstance().AddCoins(rewardValue.Value * multiple, true);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins",  rewardValue.Value * multiple, "DailyRewards", "Day" + rewardedDay);
                    }
                    // This call receives the undoubled Value, unlike the coin and analytics calls
                    // above.
                    TDGAVirtualCurrency.OnReward(rewardValue.Value, "DailyRewards");
                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                });
            }
            else if (rewardValue.Type == GameRewardType.PetPoint)
            {
                // Pet points follow the same path as gold: fly effect, a 0.6 second delay, then
                // credit and close.
                HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, board, rewardValue.Value * multiple);
                Timer.AddDelayFunc(0.6f, () =>
                {
                    PetManager.Singleton.AddPetPoint(rewardValue.Value * multiple);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "PetPoint", rewardValue.Value * multiple, "DailyRewards", "Day" + rewardedDay);
                    }
                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                });
            }

            // The claim date is packed as a two-digit year * 10000 + month * 100 + day, a
            // YYMMDD-shaped number taken from server time.
            LocalUser.Current.DailyGetRewardDay = (GlobalVars.ServerTime.Year % 100) * 10000 + GlobalVars.ServerTime.Month * 100 + GlobalVars.ServerTime.Day;
            LocalUser.Current.DailyRewardedDay = rewardedDay;
            // Both values are saved locally before the upload, so the claim survives a failed
            // upload.
            DB.SetInt("DailyRewardedDay", LocalUser.Current.DailyRewardedDay);
            DB.SetInt("DailyGetRewardDay", LocalUser.Current.DailyGetRewardDay);
            CloudLoginManager.Instance.UploadUserData(null, null);
            // Reads the claim state again so the boards and button text match the new state.
            Refresh();
            UIGift.analyticsPosition = "DailyReward";
            UIGift.PopGitBag(-1, true, true, true);
        }
        else
        {
            // With nothing to claim, the OK button only closes the popup.
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        }
    }

    /// <summary>
    /// Sets the alpha of every UIWidget found under trans; claimed boards use 0.5 to appear dimmed.
    /// </summary>
    private void SetRewardsAlpha(Transform trans, float alpha)
    {
        List<UIWidget> lst = new List<UIWidget>();
        UIToolkits.FindComponents<UIWidget>(trans, lst);
        foreach (var widgets in lst)
        {
            widgets.alpha = alpha;
        }
    }

    private void Refresh()
    {
        int rewardedDay = 0;
        var success = LocalUser.Current.CanGetDailyReward(out rewardedDay);
        // Uses the same wrap as GetDailyReward, so the highlighted board is the one a claim would
        // pay.
        int index = rewardedDay % 7;
        for (int i = 0; i < 7; i++)
        {
            // Each board shows the first reward item of its day.
            UIMission.RefreshReward(m_dailyRewardsTrans[i], m_dailyRewards[i].Rewards.Items[0]);
            UILabel lblDayTxt = UIToolkits.FindComponent<UILabel>(m_dailyRewardsTrans[i], "DayTxt");
            UILabel lblDayPassedTxt = UIToolkits.FindComponent<UILabel>(m_dailyRewardsTrans[i], "DayTxtPassed");
            // The localized format receives the one-based day number. The "passed" label copies
            // the same text, so only visibility differs between the two labels.
            lblDayTxt.text = String.Format(Localization.Get("TextSignDay"), (i + 1));
            lblDayPassedTxt.text = lblDayTxt.text;
            UISprite spriteSelected = UIToolkits.FindComponent<UISprite>(m_dailyRewardsTrans[i], "Selected");
            Transform trsRewardBoard = UIToolkits.FindComponent<Transform>(m_dailyRewardsTrans[i], "RewardBoard");
            // Boards before the current day are drawn as claimed: checked, dimmed, passed label.
            if (i < index)
            {
                UISprite spriteChecked = UIToolkits.FindComponent<UISprite>(m_dailyRewardsTrans[i], "Checked");
                spriteChecked.gameObject.SetActive(true);
                SetRewardsAlpha(trsRewardBoard, 0.5f);
                spriteSelected.gameObject.SetActive(false);
                lblDayTxt.gameObject.SetActive(false);
                lblDayPassedTxt.gameObject.SetActive(true);
            }
            else if (i == index)
            {
                // A claimable current day is drawn selected at full opacity. After today's claim
                // it is drawn like the earlier claimed boards.
                if (success)
                {
                    UISprite spriteChecked = UIToolkits.FindComponent<UISprite>(m_dailyRewardsTrans[i], "Checked");
                    spriteChecked.gameObject.SetActive(false);
                    SetRewardsAlpha(trsRewardBoard, 1f);
                    spriteSelected.gameObject.SetActive(true);
                    lblDayTxt.gameObject.SetActive(false);
                    lblDayPassedTxt.gameObject.SetActive(true);
                }
                else
                {
                    UISprite spriteChecked = UIToolkits.FindComponent<UISprite>(m_dailyRewardsTrans[i], "Checked");
                    spriteChecked.gameObject.SetActive(true);
                    SetRewardsAlpha(trsRewardBoard, 0.5f);
                    spriteSelected.gameObject.SetActive(false);
                    lblDayTxt.gameObject.SetActive(false);
                    lblDayPassedTxt.gameObject.SetActive(true);
                }
            }
            else if (i > index)
            {
                UISprite spriteChecked = UIToolkits.FindComponent<UISprite>(m_dailyRewardsTrans[i], "Checked");
                spriteChecked.gameObject.SetActive(false);
                SetRewardsAlpha(trsRewardBoard, 1f);
                spriteSelected.gameObject.SetActive(false);
                lblDayTxt.gameObject.SetActive(true);
                lblDayPassedTxt.gameObject.SetActive(false);
            }
        }

        if (success)
        {
            m_okBtnLabel.text = Localization.Get("UIBtnSign");

            if ((GameEnviroment.Instance.CurSkin == SkinName.JellyJam) && m_doubleBtn != null)
            {
                // The double button is enabled only while a gift ad for videoId is available.
                m_doubleBtn.isEnabled = GlobalVars.Ads.IsGiftAdAvailable(videoId);
            }
        }
        else
        {
            m_okBtnLabel.text = Localization.Get("UIBtnOK");

            if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
            {
                // When nothing can be claimed on JellyJam, the OK button moves to x = 0 and the
                // video button is hidden.
                m_okBtn.transform.LocalPositionX(0);

                if (m_doubleBtn != null)
                {
                    m_doubleBtn.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Redraws the calendar, then enables the buttons that a previous claim disabled.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();

        Refresh();
        m_okBtn.isEnabled = true;
        m_closeBtn.isEnabled = true;
    }

    /// <summary>
    /// End callback of the item fly animation; it closes the popup through LoginState.
    /// </summary>
    private void FlyItemEnd()
    {
        LoginState.Instance.ClosePopUpWindow(true, false);
    }
}
