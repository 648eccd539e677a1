  /*
   * Runs a twelve-segment lucky-draw wheel: OnCreate builds the fans from ActivityManager reward
   * data, and a spin is paid for with draw-chance tickets, coins or a rewarded video. Each paid
   * path calls StartDraw with a segment index. StartDraw precomputes a constant-speed phase
   * followed by an acceleration phase, and OnUpdate plays them frame by frame until the wheel
   * rests on that segment and ShowReward opens the reward panel. From there OnGet grants the
   * reward or OnSell turns it into gold, and their callbacks re-enable the controls. The 1x or 3x
   * multiplier scales costs, shown amounts and payouts, while counters stored through DB drive
   * free tickets, the video cooldown and when the 1x/3x buttons appear.
   */
  using UnityEngine;
using System.Collections.Generic;
using System;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;

public class UIActivityDraw : UIWindow
{
    private const string LuckyDrawWatchVideoTick = "LuckyDrawWatchVideoTickL";
    /// <summary>
    /// Cooldown between rewarded-video spins, in DateTime ticks: 10000 ticks per millisecond, times
    /// 1000 ms, times 3600 s gives one hour. It is added to the tick stored under
    /// LuckyDrawWatchVideoTick and compared with DateTime.Now.Ticks.
    /// </summary>
    private const long WatchVideoTime = 60L * 60 * 1000 * 10000;
    /// <summary>
    /// Ad placement id passed to the rewarded-video and availability calls; OnCreate sets it to
    /// "freeSpin" on the JellyJam skin, otherwise it stays empty.
    /// </summary>
    public static string freeSpin = string.Empty;

    private Transform m_wheel;
    private Transform m_rewardTrans;
    private UIButton m_getBtn;
    private UIButton m_sellBtn;
    private Animation m_bgAnim;
    private GameObject m_effectObj;
    private Transform m_drawTrans;
    private UILabel m_itemNum;
    private UIButton m_drawBtn;
    private UIButton m_cancleBtn;
    private UIButton m_watchVideoBtn;
    private NumberDrawer m_watchVideoNum;
    private UIButton m_draw1;
    private UIButton m_draw3;

    private Transform m_drawByItem;
    private Transform m_drawByCoin;

    private Transform m_sellTrans;
    private UILabel m_worth;
    private UILabel m_watchVideoHint;
    private UILabel m_drawCoin;

    /// <summary>
    /// Reward the last spin landed on; ShowReward sets it, and OnGet and OnSell read it.
    /// </summary>
    private ActivityManager.ActivityLuckyDrawReward m_randReward;
    private bool m_isRotating;
    /// <summary>
    /// Spin timing state filled by StartDraw and consumed by OnUpdate; times are seconds since the
    /// spin began, rotations are degrees of wheel turn.
    /// </summary>
    private float m_beginAccelerateTime;
    private float m_curTime;
    private float m_curSpeed;
    private float m_curRotate;
    private float m_accelerateRotate;
    private float m_endRotate;
    private float m_endTime;
    private int m_rewardIndex;
    /// <summary>
    /// Count labels of all twelve fans in fan order, so RefreshDrawCoin can rescale them by index.
    /// </summary>
    private List<UILabel> m_itemNums = new List<UILabel>();

    /// <summary>
    /// Spin multiplier, 1 or 3, chosen by OnDraw1/OnDraw3; it multiplies ticket and coin cost,
    /// displayed amounts and granted value.
    /// </summary>
    private int m_drawMultipleTime = 1;

    float startSpeed = 0.0f;
    float accelerateSpeed;
    /// <summary>
    /// Lifetime number of draws, stored under LukyDrawWithTotalCount; StartDraw reads it to pick
    /// the acceleration and adds the multiplier on each spin.
    /// </summary>
    int m_drawTotalCount;



    public override void OnCreate()
    {
        base.OnCreate();

        startSpeed = CustomConfig.LukyDrawStartSpeed;

        m_drawTotalCount = DB.GetInt("LukyDrawWithTotalCount");

        m_wheel = GetChildComponent<Transform>("Wheel");
        m_rewardTrans = GetChildComponent<Transform>("RewardTrans");
        m_getBtn = GetChildComponent<UIButton>("GetBtn");
        m_sellBtn = GetChildComponent<UIButton>("SellBtn");
        m_bgAnim = GetChildComponent<Animation>("BG");
        m_drawTrans = GetChildComponent<Transform>("DrawTrans");
        m_cancleBtn = GetChildComponent<UIButton>("CancelBtn");

        m_drawBtn = m_drawTrans.FindChild<UIButton>("DrawBtn");
        m_itemNum = m_drawTrans.FindChild<UILabel>("Item/ItemNum");
        m_watchVideoBtn = m_drawTrans.FindChild<UIButton>("Watch/WatchBtn");
        m_watchVideoNum = m_watchVideoBtn.transform.FindComponent<NumberDrawer>("LuckyDrawCount");

        // ByItem and ByCoin are alternate labels on the same DrawBtn, and RefreshDrawTrans shows
        // exactly one of them.
        m_drawByItem = m_drawBtn.transform.Find("ByItem");
        m_drawByCoin = m_drawBtn.transform.Find("ByCoin");

        m_sellTrans = m_rewardTrans.Find("Sell");
        m_worth = m_rewardTrans.FindChild<UILabel>("Sell/WorthGold");
        m_watchVideoHint = m_drawTrans.FindChild<UILabel>("Watch/WatchVideoHint");
        m_drawCoin = m_drawByCoin.FindChild<UILabel>("DrawCoin");

        m_draw1 = m_drawTrans.FindChild<UIButton>("Draw1Btn");
        m_draw3 = m_drawTrans.FindChild<UIButton>("Draw3Btn");

        AddChildComponentMouseClick("GetBtn", OnGet);
        AddChildComponentMouseClick("SellBtn", OnSell);
        AddChildComponentMouseClick("DrawBtn", OnDraw);
        AddChildComponentMouseClick("WatchBtn", OnWatchVideo);
        AddChildComponentMouseClick("Draw1Btn", OnDraw1);
        AddChildComponentMouseClick("Draw3Btn", OnDraw3);
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });

        List<ActivityManager.ActivityLuckyDrawReward> l_rewardDatas = ActivityManager.Singleton.GetLuckyDrawRewardData();

        Transform l_first = m_wheel.Find("Fan");
        // Twelve fans are laid out 30 degrees apart: the first reuses the template Fan object and
        // the rest are cloned under the same parent. Fan i sits at 180 + 30*i degrees, so fan 0 is
        // at 180 and fan 1 at 210. StartDraw's target angle relies on this spacing.
        for (int i = 0; i < 12; i++)
        {
            Transform l_trans = l_first;
            if (i != 0)
            {
                GameObject l_obj = GameObject.Instantiate(l_first.gameObject) as GameObject;
                l_obj.transform.parent = l_first.parent;
                l_obj.transform.localPosition = Vector3.zero;
                l_obj.transform.localScale = Vector3.one;
                l_trans = l_obj.transform;
            }

            l_trans.localRotation = Quaternion.Euler(new Vector3(0, 0, 180 + 30 * i));
            UISprite l_bg = l_trans.FindChild<UISprite>("BG");
            // Gold-board entries use the third sprite; the others alternate between two sprites by
            // index parity.
            if (l_rewardDatas[i].isGoldBoard)
            {
                l_bg.spriteName = "ActivityFan3";
            }
            else
            {
                l_bg.spriteName = i % 2 == 0 ? "ActivityFan1" : "ActivityFan2";
            }
            Transform l_itemTrans = l_trans.Find("Item");
            // Only fans with a matching reward entry show their item. The Count label is collected
            // for every fan, so m_itemNums keeps twelve entries.
            if (i < l_rewardDatas.Count)
            {

                l_itemTrans.gameObject.SetActive(true);
                RefreshItem(l_itemTrans, l_rewardDatas[i]);
            }
            else
            {
                l_itemTrans.gameObject.SetActive(false);
            }
            m_itemNums.Add(l_itemTrans.FindChild<UILabel>("Count"));
        }

        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            freeSpin = "freeSpin";
        }
    }


    /// <summary>
    /// Fills an item slot, either a wheel fan or the reward panel, from the first reward entry:
    /// icon and name come from RefreshIcon, the count label is hidden for Gift rewards, and the
    /// time-limit badge shows only when TimeLimit is above zero. The count is multiplied by the
    /// draw multiple, so 20 in 3x mode shows 60.
    /// </summary>
    private void RefreshItem(Transform trans, ActivityManager.ActivityLuckyDrawReward reward)
    {
        UISprite l_icon = trans.FindChild<UISprite>("Icon");
        UILabel l_iName = trans.FindChild<UILabel>("ItemName");
        RefreshIcon(l_icon, l_iName, reward);

        UILabel l_itemCount = trans.FindChild<UILabel>("Count");
        Transform l_limitTime = trans.Find("LimitTimeImg");

        if (reward.rewards != null && reward.rewards.Items.Count > 0)
        {
            (l_itemCount as UIWidget).gameObject.SetActive(reward.rewards.Items[0].Type != GameRewardType.Gift);
            (l_limitTime as Transform).gameObject.SetActive(reward.rewards.Items[0].TimeLimit > 0);
            l_itemCount.text = (reward.rewards.Items[0].Value * m_drawMultipleTime).ToString();
        }
        else
        {
            (l_itemCount as UIWidget).gameObject.SetActive(false);
            (l_limitTime as Transform).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Picks icon and optional name by the first reward's type: fixed sprites for Gold and
    /// PetPoint, and for Item the item id text as the sprite with an ItemName key built from its
    /// numeric value. Other types leave the icon unchanged.
    /// </summary>
    private void RefreshIcon(UISprite icon, UILabel name, ActivityManager.ActivityLuckyDrawReward reward)
    {
        GameRewards.RewardValue l_value = reward.rewards.Items[0];
        if (l_value.Type == GameRewardType.Gold)
        {
            icon.spriteName = "BoxGold";
            if (name != null)
            {
                name.text = Localization.Get("GoldStore");
            }
        }
        if (l_value.Type == GameRewardType.PetPoint)
        {
            icon.spriteName = "BoxPetPoint";
            if (name != null)
            {
                name.text = Localization.Get("PetPoint");
            }
        }
        if (l_value.Type == GameRewardType.Item)
        {
            icon.spriteName = l_value.ItemId.ToString();
            if (name != null)
            {
                name.text = Localization.Get("ItemName" + (int)l_value.ItemId);
            }
        }
    }

    /// <summary>
    /// Each opening hides the reward panel and resets to single-draw mode through OnDraw1. On the
    /// JellyJam skin it also requests an interstitial unless ads were removed.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        m_rewardTrans.gameObject.SetActive(false);
        ActivityManager.Singleton.CheckLuckyDrawActivityDate();
        RefreshDrawTrans();
        OnDraw1();
        RefreshDrawTimes();
        string insertId = string.Empty;
        if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            insertId = "spin";
            if (!GlobalVars.Ads.HasBuyRemoveAds)
            {
                GlobalVars.Ads.ShowInsertAD(true, insertId);
            }
        }
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
    }

    /// <summary>
    /// Prepares a spin that stops on segment rewardIndex and locks every draw control until a
    /// reward button's callback restores them.
    /// </summary>
    private void StartDraw(int rewardIndex)
    {
        // The acceleration value drops by 30 per past draw for the first five lifetime draws, then
        // by a flat 300. With 0 draws it is the configured value, with 5 it is 150 less, and from
        // 6 on it is 300 less.
        if (m_drawTotalCount <= 5)
        {
            accelerateSpeed = CustomConfig.LuckyDrawAccelerate - 30 * m_drawTotalCount;
        }
        else
        {
            accelerateSpeed = CustomConfig.LuckyDrawAccelerate - 300;
        }

        m_curTime = 0;
        m_curSpeed = startSpeed;
        m_curRotate = 0;
        m_isRotating = true;
        m_rewardIndex = rewardIndex;
        // Target angle is 720 + 30*rewardIndex degrees. With index 3 it is 810: fan 3 starts at
        // 270, and turning it by -810 leaves it at 180 modulo 360, where fan 0 sits at rest.
        m_endRotate = 1080 - (12 - m_rewardIndex) * 30;

        // The last phase lasts |startSpeed/accelerateSpeed| seconds and covers startSpeed*t +
        // accelerateSpeed*t²/2 degrees; the constant-speed phase covers the rest of m_endRotate.
        // For example, with startSpeed 600 and accelerateSpeed -300, t is 2 s and covers 600
        // degrees. For an 810-degree target the wheel turns 210 degrees at full speed, switches at
        // 0.35 s and ends at 2.35 s.
        float l_accelerateTime = Mathf.Abs(startSpeed / accelerateSpeed);
        float l_accelerateRotate = startSpeed * l_accelerateTime + accelerateSpeed * l_accelerateTime * l_accelerateTime / 2;
        m_accelerateRotate = m_endRotate - l_accelerateRotate;
        m_beginAccelerateTime = m_accelerateRotate / startSpeed;
        m_endTime = l_accelerateTime + m_beginAccelerateTime;

        // RefreshDrawTrans re-enables DrawBtn, so the button locks must come after it.
        RefreshDrawTrans();
        m_drawBtn.isEnabled = false;
        m_cancleBtn.isEnabled = false;
        m_draw1.isEnabled = false;
        m_draw3.isEnabled = false;
        m_watchVideoBtn.isEnabled = false;
        // Rewinds the light animation to its first frame before playing, so each spin starts it
        // from the beginning.
        m_bgAnim["lucklightrotate"].time = 0;
        m_bgAnim.Sample();
        m_bgAnim.Play("lucklightrotate");

        // Counts the spin at its start, so the next spin's acceleration already sees the new
        // total.
        m_drawTotalCount += m_drawMultipleTime;
        DB.SetInt("LukyDrawWithTotalCount", m_drawTotalCount);
    }

    /// <summary>
    /// Clearing the spin flag halts OnUpdate's rotation; a spin stopped this way does not reach
    /// ShowReward.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();
        m_isRotating = false;
        if (m_effectObj != null)
        {
            m_effectObj.gameObject.SetActive(false);
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_isRotating)
        {
            // Once elapsed time passes m_endTime the spin ends. The reward panel opens and the
            // angle snaps to m_endRotate, so the wheel rests exactly on the chosen fan whatever
            // size the last frame step was.
            if (m_curTime > m_endTime)
            {
                m_isRotating = false;
                ShowReward();
                m_curRotate = m_endRotate;
            }
            else
            {
                // In the final phase the angle is computed in closed form from the phase start,
                // using the time at the end of this frame, instead of being accumulated. This
                // keeps frame-time jitter from shifting where the wheel stops.
                if (m_curTime > m_beginAccelerateTime)
                {
                    float l_time = m_curTime + Time.deltaTime - m_beginAccelerateTime;
                    float l_mRotate = startSpeed * l_time + accelerateSpeed * l_time * l_time / 2;
                    m_curRotate = m_accelerateRotate + l_mRotate;
                }
                else if (m_curTime + Time.deltaTime > m_beginAccelerateTime)
                {
                    m_curRotate = m_accelerateRotate;
                }
                else
                {
                    m_curRotate += m_curSpeed * Time.deltaTime;
                }
            }
            m_curTime += Time.deltaTime;

            // The angle is applied negated, the sign that the fan layout and m_endRotate are
            // matched to.
            m_wheel.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -m_curRotate));
        }

        // While the video cooldown runs, the hint countdown is redrawn every frame.
        if (m_isRefreshWatchVideoHint)
        {
            RefreshWatchVideoHint();
        }
    }

    /// <summary>
    /// Opens the reward panel for the segment the wheel stopped on, reading the reward data by the
    /// same index.
    /// </summary>
    private void ShowReward()
    {
        m_rewardTrans.gameObject.SetActive(true);
        m_randReward = ActivityManager.Singleton.GetLuckyDrawRewardData()[m_rewardIndex];
        Transform l_itemTrans = m_rewardTrans.Find("Item");
        RefreshItem(l_itemTrans, m_randReward);
        m_bgAnim["lucklightcelebrate"].time = 0;
        m_bgAnim.Sample();
        m_bgAnim.Play("lucklightcelebrate");

        GameRewards.RewardValue l_rewardValue = m_randReward.rewards.Items[0];
        // The celebration effect plays for gold rewards above 30, or for other rewards whose sell
        // price is above 15.
        if ((l_rewardValue.Type == GameRewardType.Gold && l_rewardValue.Value > 30) || (l_rewardValue.Type != GameRewardType.Gold && m_randReward.sellPrice > 15))
        {
            RewardEffect();
            m_luckyDraw = true;
        }
        // Shown worth is sellPrice * 2 * multiplier; a sell price of 10 in 3x mode shows 60.
        m_worth.text = (m_randReward.sellPrice * 2 * m_drawMultipleTime).ToString();

        // Selling is offered only for rewards that are neither gold nor another draw ticket.
        if (l_rewardValue.Type == GameRewardType.Gold || l_rewardValue.ItemId == PurchasedItem.ItemDrawChance)
        {
            m_sellTrans.gameObject.SetActive(false);
            m_sellBtn.gameObject.SetActive(false);
        }
        else
        {
            m_sellTrans.gameObject.SetActive(true);
            m_sellBtn.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Loads and parents the celebration effect once. Later calls deactivate and reactivate the
    /// same object so it is enabled again.
    /// </summary>
    private void RewardEffect()
    {
        if (m_effectObj == null)
        {
            GameObject l_obj = Resources.Load("Effects/luckywheelcelebrate") as GameObject;
            m_effectObj = GameObject.Instantiate(l_obj) as GameObject;
            m_effectObj.transform.parent = mUIObject.transform;
            m_effectObj.transform.localScale = Vector3.one;
            m_effectObj.transform.localPosition = Vector3.zero;
            m_effectObj.gameObject.SetActive(true);
        }
        else
        {
            m_effectObj.gameObject.SetActive(false);
            m_effectObj.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Grants the landed reward scaled by the multiplier. Both reward buttons stay disabled until
    /// the fly-reward callback runs, which blocks a second grant while the animation plays.
    /// </summary>
    private void OnGet()
    {
        m_getBtn.isEnabled = false;
        m_sellBtn.isEnabled = false;

        GameRewards l_rewards = new GameRewards(m_randReward.rewards);
        GameRewards.RewardValue l_item = l_rewards.Items[0];
        // Only the first reward entry is multiplied.
        l_item.Value *= m_drawMultipleTime;
        if (l_item.Type == GameRewardType.Gold)
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("Gamb:GetCion", l_item.Value);
                GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "Coins", l_item.Value, "Gamb", "WinCoins");
            }
            TDGAVirtualCurrency.OnReward(l_item.Value, "GambWin");
        }
        else if (l_item.Type == GameRewardType.Item)
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, l_item.ItemId.ToString().Replace("_", string.Empty), l_item.Value, "Gamb", "Rewards");
            }
        }
        HudManager.Instance.PlayFlyRewards(l_rewards, m_rewardTrans.Find("Item/Icon"), () =>
        {
            m_getBtn.isEnabled = true;
            m_sellBtn.isEnabled = true;

            m_rewardTrans.gameObject.SetActive(false);

            RefreshDrawTrans();
            // An interstitial is tried only without remove-ads and when more than 30 has passed on
            // Timer.GetSysTimeSinceStartUp since the last attempt. The timestamp is updated
            // whether or not the ad actually showed.
            if (!GlobalVars.Ads.HasBuyRemoveAds && (Timer.GetSysTimeSinceStartUp() - m_lastShowFullScreenAdTime) > 30)
            {
                string insertId = string.Empty;
                if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
                {
                    insertId = "spinReward";
                }

                if (GlobalVars.Ads.ShowInsertAD(false, insertId))
                {
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddDesignEvent("Ads:GambPop");
                    }
                }
                m_lastShowFullScreenAdTime = Timer.GetSysTimeSinceStartUp();
            }

            m_luckyDraw = false;
            // The draw-mode buttons and Cancel return only here, after the reward is taken;
            // DrawBtn was re-enabled by RefreshDrawTrans above.
            m_cancleBtn.isEnabled = true;
            m_draw1.isEnabled = true;
            m_draw3.isEnabled = true;
            RefreshDrawTimes();
        }, 0.6f);
    }

    /// <summary>
    /// Replaces the reward with gold worth sellPrice times the multiplier and flies it to the HUD.
    /// The callback restores the same controls as OnGet but skips the ad step.
    /// </summary>
    private void OnSell()
    {
        m_getBtn.isEnabled = false;
        m_sellBtn.isEnabled = false;

        GameRewards l_rewards = new GameRewards();
        GameRewards.RewardValue l_value = new GameRewards.RewardValue();
        l_value.Type = GameRewardType.Gold;
        l_value.Value = m_randReward.sellPrice * m_drawMultipleTime;
        l_rewards.Items.Add(l_value);
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent("Gamb:SellItem", m_randReward.sellPrice);
            GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "Coins", m_randReward.sellPrice, "Gamb", "SellGambItem");
        }
        TDGAVirtualCurrency.OnReward(m_randReward.sellPrice, "GambSell");
        HudManager.Instance.PlayFlyRewards(l_rewards, m_rewardTrans.Find("Item/Icon"), () =>
        {
            m_getBtn.isEnabled = true;
            m_sellBtn.isEnabled = true;
            m_draw1.isEnabled = true;
            m_draw3.isEnabled = true;
            m_rewardTrans.gameObject.SetActive(false);
            RefreshDrawTrans();
            m_cancleBtn.isEnabled = true;
            RefreshDrawTimes();
        }, 0.6f);
    }

    /// <summary>
    /// Tickets are tried first: UseItem is asked for m_drawMultipleTime draw-chance items. If that
    /// fails, the draw is paid with coins at DrawCoin times the multiplier, and the coin store
    /// opens when coins fall short.
    /// </summary>
    private void OnDraw()
    {
        GameUserItemManager.ItemEvent = "Spin";
        if (GameUserItemManager.Instance.UseItem(PurchasedItem.ItemDrawChance, m_drawMultipleTime))
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                // For analytics, a ticket draw counts one free ticket while LuckyDrawItemFreeCount
                // is positive and logs the rest of a 3x draw as paid. The counter is only
                // decremented while analytics is enabled.
                int l_freeCount = DB.GetInt("LuckyDrawItemFreeCount");
                if (l_freeCount > 0)
                {
                    DB.SetInt("LuckyDrawItemFreeCount", l_freeCount - 1);
                    GA_Wrapper.AddDesignEvent("Gamb:StartWithFreeTicket", 1);
                    if (m_drawMultipleTime > 1)
                    {
                        GA_Wrapper.AddDesignEvent("Gamb:StartWithTicket", m_drawMultipleTime - 1);
                    }
                }
                else
                {
                    GA_Wrapper.AddDesignEvent("Gamb:StartWithTicket", m_drawMultipleTime);
                }
            }
            StartDraw(ActivityManager.Singleton.LuckyDrawRandCooky());

            // Ticket draws add to LukyDrawFreeTimes, which CheckEnterGame and RefreshDrawTimes add
            // to the coin-draw count.
            SaveFreeDrawCount();
        }
        else
        {
            if (PaymentManager.GetInstance().ConsumeCoins(CustomConfig.DrawCoin * m_drawMultipleTime))
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    // Coin-draw counts are logged on a thinning schedule: every draw below 10,
                    // each multiple of 10 below 100, each multiple of 100 below 1000, and each
                    // multiple of 1000 after that. A count of 250 logs nothing, while 300 does.
                    if (LocalUser.Current.LukyDrawWithGoldCount >= 1000)
                    {
                        if (LocalUser.Current.LukyDrawWithGoldCount % 1000 == 0)
                        {
                            GA_Wrapper.AddDesignEvent("Gamb:CoinStartCount:" + LocalUser.Current.LukyDrawWithGoldCount, m_drawMultipleTime);
                        }
                    }
                    else if (LocalUser.Current.LukyDrawWithGoldCount >= 100)
                    {
                        if (LocalUser.Current.LukyDrawWithGoldCount % 100 == 0)
                        {
                            GA_Wrapper.AddDesignEvent("Gamb:CoinStartCount:" + LocalUser.Current.LukyDrawWithGoldCount, m_drawMultipleTime);
                        }
                    }
                    else if (LocalUser.Current.LukyDrawWithGoldCount >= 10)
                    {
                        if (LocalUser.Current.LukyDrawWithGoldCount % 10 == 0)
                        {
                            GA_Wrapper.AddDesignEvent("Gamb:CoinStartCount:" + LocalUser.Current.LukyDrawWithGoldCount, m_drawMultipleTime);
                        }
                    }
                    else
                    {
                        GA_Wrapper.AddDesignEvent("Gamb:CoinStartCount:" + LocalUser.Current.LukyDrawWithGoldCount, m_drawMultipleTime);
                    }
                    if (m_drawMultipleTime == 1)
                    {
                        GA_Wrapper.AddDesignEvent("Gamb:CoinDraw1Start", m_drawMultipleTime);
                    }
                    else
                    {
                        GA_Wrapper.AddDesignEvent("Gamb:CoinDraw3Start", m_drawMultipleTime);
                    }
                    GA_Wrapper.AddResourceEvent(GAResourceFlowType.Sink, "Coins", CustomConfig.DrawCoin * m_drawMultipleTime, "Gamb", "Draw");
                }
                TDGAItem.OnPurchase("ItemDrawChance", m_drawMultipleTime, CustomConfig.DrawCoin * m_drawMultipleTime);
                TDGAItem.OnUse("ItemDrawChance", m_drawMultipleTime);
                // Early coin draws follow a fixed sequence: the coin-draw count indexes
                // LuckyDrawRandSec[0].sec for the segment, so the third coin draw uses sec[2].
                // Once the count reaches the sequence length, a random gold-mode segment is used.
                int[] l_sec = ActivityManager.Singleton.LuckyDrawRandSec[0].sec;
                if (LocalUser.Current.LukyDrawWithGoldCount < l_sec.Length)
                {
                    StartDraw(l_sec[LocalUser.Current.LukyDrawWithGoldCount]);
                }
                else
                {
                    StartDraw(ActivityManager.Singleton.LuckyDrawRandCookyGold());
                }
                // The coin-draw count advances by the multiplier, is saved to DB and then
                // uploaded.
                LocalUser.Current.LukyDrawWithGoldCount += m_drawMultipleTime;
                DB.SetInt("LukyDrawWithGoldCount", LocalUser.Current.LukyDrawWithGoldCount);
                CloudLoginManager.Instance.UploadUserData(null, null);
            }
            else
            {
                PaymentManager.GetInstance().CartType = "UIGamb";
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            }
        }
    }

    /// <summary>
    /// The spin runs from the ad's completion callback at a segment picked by LuckyDrawRandCooky.
    /// Outside JellyJam the current tick is stored, which starts the one-hour cooldown that
    /// CanWatchVideo checks.
    /// </summary>
    private void OnWatchVideo()
    {
        if (CanWatchVideo(freeSpin))
        {
            GlobalVars.Ads.ShowGiftAd(() =>
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("Ads:StartGambling");
                    GA_Wrapper.AddDesignEvent("Gamb:StartWithAds", 1);
                }
                if (GameEnviroment.Instance.CurSkin != SkinName.JellyJam)
                {
                    DB.SetLong(LuckyDrawWatchVideoTick, System.DateTime.Now.Ticks);
                }
                StartDraw(ActivityManager.Singleton.LuckyDrawRandCooky());

                SaveFreeDrawCount();
            }, freeSpin);
        }
    }

    /// <summary>
    /// A video spin is allowed when no timestamp is stored, when interval control is disabled, or
    /// when more than WatchVideoTime ticks have passed since the stored one. Even then the result
    /// depends on a gift ad being available for the id.
    /// </summary>
    public static bool CanWatchVideo(string id = "")
    {
        if (!DB.HasKey(LuckyDrawWatchVideoTick) || GameEnviroment.Instance.DisableRewardedVideoIntervalControll)
        {
            return GlobalVars.Ads.IsGiftAdAvailable(id);
        }
        long l_tick = DB.GetLong(LuckyDrawWatchVideoTick);
        if (System.DateTime.Now.Ticks > l_tick + WatchVideoTime)
        {
            return GlobalVars.Ads.IsGiftAdAvailable(id);
        }
        return false;
    }

    /// <summary>
    /// Runs on entering the game once the player has finished OpenLuckyDrawStage stages. At
    /// LoginCountToday 0, a player with fewer than 3 draws in total (coin plus free) and no tickets
    /// receives one ticket, counted in LuckyDrawItemFreeCount. At LoginCountToday 1 the window is
    /// queued to pop on the map when a video spin or a ticket is available.
    /// </summary>
    public static void CheckEnterGame()
    {
        if (LocalUser.Current.FinishedStageCount < CustomConfig.OpenLuckyDrawStage)
        {
            return;
        }
        if (LocalUser.Current.LoginCountToday == 0)
        {
            int l_fTimes = DB.GetInt("LukyDrawFreeTimes");
            if (LocalUser.Current.LukyDrawWithGoldCount + l_fTimes < 3)
            {
                int l_count = GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemDrawChance);
                if (l_count == 0)
                {
                    int l_freeCount = DB.GetInt("LuckyDrawItemFreeCount");
                    DB.SetInt("LuckyDrawItemFreeCount", l_freeCount + 1);
                    GameUserItemManager.ItemEvent = "Spin";
                    GameUserItemManager.Instance.AddItem(PurchasedItem.ItemDrawChance, 1, 0);
                }
            }
        }
        if (LocalUser.Current.LoginCountToday == 1)
        {
            if (CanWatchVideo(freeSpin) || GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemDrawChance) > 0)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("Gamb:Pop");
                }
                GlobalVars.InMapNeedPopWindowQueue.Enqueue(UIWindowManager.Singleton.GetUIWindow<UIActivityDraw>());
            }
        }
    }

    /// <summary>
    /// Rebuilds the draw panel from current state. The item label reads "x" plus the ticket count,
    /// and ByItem replaces ByCoin when the tickets cover the multiplier, matching OnDraw's
    /// tickets-first order.
    /// </summary>
    private void RefreshDrawTrans()
    {
        m_drawBtn.isEnabled = true;
        int l_itemCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemDrawChance);
        m_itemNum.text = "x" + l_itemCount;

        if (l_itemCount >= m_drawMultipleTime)
        {
            m_drawByCoin.gameObject.SetActive(false);
            m_drawByItem.gameObject.SetActive(true);
        }
        else
        {
            m_drawByCoin.gameObject.SetActive(true);
            m_drawByItem.gameObject.SetActive(false);
        }

        // The rotate light is rewound and stopped, so the idle panel shows its first frame.
        m_bgAnim["lucklightrotate"].time = 0;
        m_bgAnim.Sample();
        m_bgAnim.Stop();

        // While the cooldown runs, the countdown is drawn now and OnUpdate keeps refreshing it.
        if (CanWatchVideo(freeSpin))
        {
            m_watchVideoHint.text = Localization.Get("UIActivityDrawWatchVideo");
        }
        else
        {
            m_watchVideoHint.text = Localization.Get("UIActivityDrawWatchVideo");
            RefreshWatchVideoHint();
            m_isRefreshWatchVideoHint = true;
        }

        // The video button is enabled only in single-draw mode, and its count badge follows the
        // button's enabled state.
        if (m_drawMultipleTime == 1)
        {
            m_watchVideoBtn.isEnabled = CanWatchVideo(freeSpin);
        }
        else
        {
            m_watchVideoBtn.isEnabled = false;
        }
        m_watchVideoNum.gameObject.SetActive(m_watchVideoBtn.isEnabled);
    }

    /// <summary>
    /// Runs each frame while m_isRefreshWatchVideoHint is set. It shows the remaining time until
    /// the countdown reports done, then clears the flag and re-evaluates the video button.
    /// </summary>
    private void RefreshWatchVideoHint()
    {

        string l_timeStr = string.Empty;
        if (GetLuckyDrawWatchVideoCountDown(ref l_timeStr))
        {
            m_isRefreshWatchVideoHint = false;
            if (m_drawMultipleTime == 1)
            {
                m_watchVideoBtn.isEnabled = CanWatchVideo(freeSpin);
            }
            else
            {
                m_watchVideoBtn.isEnabled = false;
            }
            m_watchVideoNum.gameObject.SetActive(m_watchVideoBtn.isEnabled);
        }
        else
        {
            m_watchVideoHint.text = string.Format(Localization.Get("UIActivityDrawWatchVideoHint"), l_timeStr);
        }
    }

    /// <summary>
    /// Returns true when the video cooldown is over or was never started. timeStr gets the
    /// remaining time as minutes:seconds, dividing ticks by 10000 and then 1000 to get seconds;
    /// 15,000,000,000 remaining ticks is 1500 s, which formats as "25:00".
    /// </summary>
    public static bool GetLuckyDrawWatchVideoCountDown(ref string timeStr)
    {
        bool result = false;
        if (DB.HasKey(LuckyDrawWatchVideoTick))
        {
            long l_tick = DB.GetLong(LuckyDrawWatchVideoTick);
            long l_remainTime = l_tick + WatchVideoTime - System.DateTime.Now.Ticks;

            timeStr = string.Format("{0:D2}:{1:D2}", (l_remainTime / 1000 / 10000 / 60), ((l_remainTime / 1000 / 10000) % 60));

            if (l_remainTime <= 0)
            {
                result = true;
            }
        }
        else
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Set by RefreshDrawTrans while a cooldown is active; cleared by RefreshWatchVideoHint once it
    /// ends.
    /// </summary>
    private bool m_isRefreshWatchVideoHint;
    private bool m_luckyDraw;
    /// <summary>
    /// Timer.GetSysTimeSinceStartUp value at the last interstitial attempt after a reward was
    /// taken.
    /// </summary>
    private float m_lastShowFullScreenAdTime;

    /// <summary>
    /// Adds the multiplier to LukyDrawFreeTimes, the tally of ticket and video draws.
    /// </summary>
    private void SaveFreeDrawCount()
    {
        int l_times = DB.GetInt("LukyDrawFreeTimes");
        DB.SetInt("LukyDrawFreeTimes", l_times + m_drawMultipleTime);
    }

    /// <summary>
    /// Shows the coin price for the current multiplier and rescales every fan's count label; a
    /// reward of 50 reads 150 in 3x mode.
    /// </summary>
    private void RefreshDrawCoin()
    {
        m_drawCoin.text = (CustomConfig.DrawCoin * m_drawMultipleTime).ToString();
        List<ActivityManager.ActivityLuckyDrawReward> l_rewardDatas = ActivityManager.Singleton.GetLuckyDrawRewardData();

        for (int i = 0; i < 12; i++)
        {
            m_itemNums[i].text = (l_rewardDatas[i].rewards.Items[0].Value * m_drawMultipleTime).ToString();
        }
    }

    /// <summary>
    /// Switching mode refreshes both the prices and the draw panel, since the ticket-versus-coin
    /// choice and video availability depend on the multiplier.
    /// </summary>
    private void OnDraw1()
    {
        m_drawMultipleTime = 1;
        RefreshDrawCoin();
        RefreshDrawTrans();
    }

    private void OnDraw3()
    {
        m_drawMultipleTime = 3;
        RefreshDrawCoin();
        RefreshDrawTrans();
    }

    /// <summary>
    /// The 1x/3x selector appears only after more than 10 draws in total, coin draws plus free
    /// ones; at exactly 10 it stays hidden.
    /// </summary>
    private void RefreshDrawTimes()
    {
        int l_times = DB.GetInt("LukyDrawFreeTimes");
        int val = LocalUser.Current.LukyDrawWithGoldCount + l_times;
        if (val > 10)
        {
            m_draw1.gameObject.SetActive(true);
            m_draw3.gameObject.SetActive(true);
        }
        else
        {
            m_draw1.gameObject.SetActive(false);
            m_draw3.gameObject.SetActive(false);
        }
    }
}
