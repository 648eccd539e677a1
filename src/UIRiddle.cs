/*
 * Drives the top half of a riddle stage screen: three sub-level buttons with their stars, and a
 * row of reward boxes that are unlocked, opened on a countdown and then claimed. Refresh reads the
 * current stage's level state from RiddleManager and reshapes the table, the box widgets and
 * m_ftuePointer, and it ends with RefreshButtonState. Tapping the current box runs OnOpenBox,
 * which either plays a warning, pops the time-reduction window, opens the box or claims it.
 * Opening and claiming chain tween callbacks through OpenBoxFlyTimeingItem, _OnGetReward and
 * OnGetReward. The companion UIRiddleBottom window is shown and hidden with this one, supplies the
 * fly targets for rewards and holds the dark overlay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIRiddle : UIWindow
{
    /// <summary>
    /// The array sizes match the prefab: three sub-level buttons Stage1..Stage3, three WaittingBox
    /// slots and four EmptyBox markers. OnCreate and Refresh loop with the same literal counts.
    /// </summary>
    UIButton[] m_stageBtn = new UIButton[3];
    UISprite[] m_emptys = new UISprite[4];
    UIButton m_currentBox;
    UISprite[] m_waittings = new UISprite[3];
    Transform m_ftuePointer;
    UILabel m_totalStar;
    UILabel m_openCountDown;
    UISprite m_boxNo;
    Transform m_boxOpen;
    /// <summary>
    /// RefreshBoxState sets this only in the OPENING state; OnUpdate rewrites the countdown label
    /// only while it is true.
    /// </summary>
    bool m_isUpdateTime;
    UISprite m_dark;
    int m_progress;
    bool m_isClick;


    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override void OnCreate()
    {
        base.OnCreate();

        m_currentBox = GetChildComponent<UIButton>("BoxCurrent");
        m_totalStar = GetChildComponent<UILabel>("TotalStar");
        m_openCountDown = GetChildComponent<UILabel>("OpenCountDown");
        m_boxOpen = GetChildComponent<Transform>("BoxOpen");
        m_ftuePointer = GetChildComponent<Transform>("FTUEPointer");
        m_boxNo = GetChildComponent<UISprite>("BoxNo");
        m_dark = GetChildComponent<UISprite>("Dark");

        // Stage buttons start disabled, and RefreshButtonState later enables at most one of them.
        // All three share OnStageBtn, which tells them apart through UIButton.current.
        for (int i = 0; i < 3; ++i)
        {
            m_stageBtn[i] = GetChildComponent<UIButton>("Stage" + (i + 1));
            m_stageBtn[i].enabled = false;
            UIToolkits.AddChildComponentMouseClick(m_stageBtn[i].gameObject, OnStageBtn);
            m_waittings[i] = GetChildComponent<UISprite>("WaittingBox" + (i+1));
        }

        for (int i = 0; i < 4; ++i)
        {
            m_emptys[i] = GetChildComponent<UISprite>("EmptyBox" + (i + 1));
        }

        AddButtonClick("CancelBtn", () => { HideWindow(true); });
        AddButtonClick("BoxCurrent", OnOpenBox);
    }

    /// <summary>
    /// Last step of a claim, run after the empty-box tween. It re-enables the box, which has been
    /// disabled since OnOpenBox, deletes the stored pending-icon list for the stage so
    /// UIRiddleBottom stops drawing those slots as timing, and pops UIUnlockItem with the rewards
    /// from GetNextBoxRewards.
    /// </summary>
    void OnGetReward()
    {
        m_currentBox.isEnabled = true;
        DB.DeleteKey("RiddleWillGetItems" + RiddleManager.Singleton.CurStageNum);

        var uiUIUnlockItem = UIWindowManager.Singleton.CreateWindow<UIUnlockItem>();
        uiUIUnlockItem.SetRewards(RiddleManager.Singleton.GetNextBoxRewards());
        LoginState.Instance.PopUpSubWindow(uiUIUnlockItem);
    }

    void OnReduceTime()
    {
        UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>().ShowDark(true);
        LoginState.Instance.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIRiddleReduceTime>());
    }

    /// <summary>
    /// Handles a tap on the current box according to the level state. The box is disabled first so
    /// repeated taps cannot re-enter. The warning and OPENING branches re-enable it at once, while
    /// CAN_GET and CAN_OPEN leave it disabled until OnGetReward or the delayed step in
    /// OpenBoxFlyTimeingItem turns it back on.
    /// </summary>
    void OnOpenBox()
    {
        m_currentBox.isEnabled = false;
        var state = RiddleManager.Singleton.GetLevelState(RiddleManager.Singleton.CurStageNum);
        if (state == RiddleManager.LevelState.CAN_GET)
        {
            _OnGetReward();
        }
        else if (state == RiddleManager.LevelState.OPENING)
        {
            m_currentBox.isEnabled = true;
            OnReduceTime();
        }
        else if (state == RiddleManager.LevelState.LOCKED)
        {
            // The stage's RiddleProgress value picks the stage button whose NoPass child gets the
            // alert tween; RefreshButtonState enables this same button.
            var s = LocalUser.Current.RiddleProgress[RiddleManager.Singleton.CurStageNum - 1];
            var tf = UIToolkits.FindComponent<Transform>(m_stageBtn[s].transform, "NoPass");
            FlyEffectManager.Singleton.AddTweenerAnim("RiddleScaleAlert", tf, null);
            m_currentBox.isEnabled = true;
        }
        else if (state == RiddleManager.LevelState.CAN_NOT_OPEN)
        {
            // When there are not enough stars to open the box, the total-star label plays the
            // alert tween instead.
            FlyEffectManager.Singleton.AddTweenerAnim("RiddleScaleAlert", m_totalStar.transform, null);
            m_currentBox.isEnabled = true;
        }
        else if (state == RiddleManager.LevelState.CAN_OPEN)
        {
            // The state is read again after opening because it decides whether the rewards are
            // claimed at once (already CAN_GET) or wait behind a countdown. Refresh runs in
            // between so the table shows the new state before the fly effect starts.
            RiddleManager.Singleton.OpenCurrentBox();
            state = RiddleManager.Singleton.GetLevelState(RiddleManager.Singleton.CurStageNum);
            m_boxOpen.gameObject.SetActive(false);
            m_totalStar.gameObject.SetActive(false);
            m_openCountDown.gameObject.SetActive(false);
            Refresh();
            var items = new List<string>(DB.GetStringArray("RiddleWillGetItems"));

            if (state == RiddleManager.LevelState.CAN_GET)
            {
                OpenBoxFlyTimeingItem(state);
            }
            else
            {
                // The lambda captures the re-read state, so the delayed fly step follows the state
                // seen right after opening, not one read later.
                FlyEffectManager.Singleton.AddTweenerAnim("RiddleBoxOpen", m_openCountDown.transform,
                    () => { OpenBoxFlyTimeingItem(state); });
            }
        }
    }

    /// <summary>
    /// Flies each reward of the box being opened (box number progress + 1) from the current box's
    /// screen position to the matching entry of UIRiddleBottom.listToFly. That list holds the
    /// locked slots in order, so reward i lands on the i-th still-locked slot. Each reward's sprite
    /// name is added to the list that is saved under the stage-suffixed key, which
    /// UIRiddleBottom.Refresh reads to draw those slots as timing.
    /// </summary>
    void OpenBoxFlyTimeingItem(RiddleManager.LevelState state)
    {
        int _count = RiddleManager.Singleton.GetCurrentRewardProgress();
        List<string> items = new List<string>(DB.GetStringArray("RiddleWillGetItems"));
        Vector2 start = UIToolkits.GetUIObjectScreenPos(m_currentBox.transform, CurCamera);

        var _rewards = RiddleManager.Singleton.GetBoxRewards(_count + 1);
        float max = 0f;
        for (int i = 0; i < _rewards.Count; ++i)
        {
            float _time = 0f;
            string _img = string.Empty;
            Vector2 end = UIToolkits.GetUIObjectScreenPos(UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>().listToFly[i], CurCamera);
            // The sprite name depends on the reward type: items use their id as the sprite name,
            // while gold and pet points use fixed sprites.
            if(_rewards[i].Type == GameRewardType.Item)
            {
                _img =_rewards[i].ItemId.ToString();
            }
            if(_rewards[i].Type == GameRewardType.Gold)
            {
                _img = "BoxGold";
            }
            if(_rewards[i].Type ==GameRewardType.PetPoint)
            {
                _img = "BoxPetPoint";
            }

            _time = FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI, _img,
                "RiddleFlyRewards",
                start,
                end, 0f, 0f, null);

            // The follow-up waits for the slowest flight; for example, flights of 0.6 and 0.9
            // seconds give a 0.9 second delay.
            max = Mathf.Max(max, _time);

            items.Add(_img);
        }

        DB.SetStringArray("RiddleWillGetItems" + RiddleManager.Singleton.CurStageNum, items.ToArray());

        // After every flight has landed, CAN_GET goes on to claim. Any other state shows the
        // countdown and re-enables the box, so a later tap reaches OnReduceTime. The bottom strip
        // is refreshed in both cases so it picks up the new timing icons.
        Timer.AddDelayFunc(max, () =>
        {
            if (state == RiddleManager.LevelState.CAN_GET)
            {
                m_boxOpen.gameObject.SetActive(false);

                _OnGetReward();
            }
            else
            {
                m_openCountDown.gameObject.SetActive(true);
                m_currentBox.isEnabled = true;
            }
            UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>().Refresh();
        });
    }

    /// <summary>
    /// Claim animation. With progress p, another box follows the claimed one when the stage has at
    /// least p + 2 boxes; the current box then switches to sprite PuzzleBox(p + 2) and waiting slot
    /// p is hidden. Example: 4 boxes and p = 1 give 4 &gt;= 3, so the sprite becomes PuzzleBox3; 3
    /// boxes and p = 2 give 3 &gt;= 4, which is false, so the box is hidden. Both paths end with
    /// the EmptyBox p tween and then OnGetReward.
    /// </summary>
    void _OnGetReward()
    {
        int count = RiddleManager.Singleton.GetCurrentRewardProgress();
        var nextCount = count + 1;
        if (RiddleManager.Singleton.GetStageBoxCount(RiddleManager.Singleton.CurStageNum) >= nextCount + 1)
        {
            m_currentBox.normalSprite = "PuzzleBox" + (nextCount + 1);

            m_waittings[RiddleManager.Singleton.GetCurrentRewardProgress()].gameObject.SetActive(false);
            FlyEffectManager.Singleton.AddTweenerAnim("NewBoxDisplay", m_currentBox.transform,
                () =>
                {
                    FlyEffectManager.Singleton.AddTweenerAnim("DisplayRiddleEmptyBox",
                m_emptys[RiddleManager.Singleton.GetCurrentRewardProgress()].transform, () => { OnGetReward(); });
                });
        }
        else
        {
            m_currentBox.gameObject.SetActive(false);
            FlyEffectManager.Singleton.AddTweenerAnim("DisplayRiddleEmptyBox",
                m_emptys[RiddleManager.Singleton.GetCurrentRewardProgress()].transform, () => { OnGetReward(); });
        }
    }

    /// <summary>
    /// Places the pointer on the button at progress, even while UIFTUE is showing. It then marks
    /// every button below progress as passed, lights each button's stars from GetSubLevelStar and
    /// enables only the button at progress. Example: progress 1 shows Pass on Stage1 and enables
    /// only Stage2; progress 3 enables none.
    /// </summary>
    public void RefreshButtonState()
    {
        int progress = LocalUser.Current.RiddleProgress[RiddleManager.Singleton.CurStageNum - 1];
        if (progress >= 0 && progress < m_stageBtn.Length)
        {
            StageButtonGuild(m_stageBtn[progress], false);
        }

        int[] stars = new int[3];
        RiddleManager.Singleton.GetSubLevelStar(RiddleManager.Singleton.CurStageNum, out stars[0], out stars[1],
            out stars[2]);

        for (int i = 0; i < m_stageBtn.Length; ++i)
        {
            UIToolkits.FindComponent<UISprite>(m_stageBtn[i].transform, "Pass").gameObject.SetActive(progress > i);
            for (int j = 0; j < 3; ++j)
            {
                var star = UIToolkits.FindComponent<UISprite>(m_stageBtn[i].transform, "Star" + (j + 1));
                star.gameObject.SetActive(stars[i] > j);
            }
            m_stageBtn[i].enabled = false;
        }

        if (progress < 3)
            m_stageBtn[progress].enabled = true;
    }

   /// <summary>
   /// With ignoreFTUE left true, the pointer is not moved while UIFTUE is visible;
   /// RefreshButtonState passes false so it is placed regardless.
   /// </summary>
   void StageButtonGuild(UIButton button, bool ignoreFTUE = true)
    {
        if (ignoreFTUE && UIWindowManager.Singleton.IsVisible<UIFTUE>())
            return;
        m_ftuePointer.position = button.transform.position;
        m_ftuePointer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Rebuilds the window from the current level state. EMPTY shows the finished table with one
    /// EmptyBox per box in the stage, up to four. Every other state shows the box table and then
    /// runs RefreshBoxState. RefreshButtonState runs last, so when progress is 0 to 2 it moves the
    /// shared pointer onto a stage button even if RefreshBoxState had put it on the box.
    /// </summary>
    public void Refresh()
    {
        if (RiddleManager.Singleton == null)
        {
            Debug.LogError("RiddleManager.Singleton == null");
            return;
        }

        var state = RiddleManager.Singleton.GetLevelState(RiddleManager.Singleton.CurStageNum);

        if (state == RiddleManager.LevelState.EMPTY)
        {
            GetChildComponent<Transform>("Table").gameObject.SetActive(false);
            m_ftuePointer.gameObject.SetActive(false);
            GetChildComponent<Transform>("TableFinished").gameObject.SetActive(true);

            for (int i = 0; i < 4; ++i)
            {
                if (i < RiddleManager.Singleton.GetStageBoxCount(RiddleManager.Singleton.CurStageNum))
                {
                    GetChildComponent<Transform>("EmptyBox" + (i + 1)).gameObject.SetActive(true);
                }
                else
                {
                    GetChildComponent<Transform>("EmptyBox" + (i + 1)).gameObject.SetActive(false);
                }
            }
        }
        else
        {
            m_currentBox.gameObject.SetActive(true);
            // Box sprites are 1-based: progress 0 shows TxtBox1 and PuzzleBox1.
            m_boxNo.spriteName = "TxtBox" + (RiddleManager.Singleton.GetCurrentRewardProgress() + 1);
            GetChildComponent<Transform>("Table").gameObject.SetActive(true);
            GetChildComponent<Transform>("TableFinished").gameObject.SetActive(false);
            m_currentBox.normalSprite = "PuzzleBox" + (RiddleManager.Singleton.GetCurrentRewardProgress() + 1);
            m_totalStar.text = LocalUser.Current.TotalStar + "/" + RiddleManager.Singleton.GetTotalStar().ToString();
            m_ftuePointer.gameObject.SetActive(false);
            int boxCount = RiddleManager.Singleton.GetStageBoxCount(RiddleManager.Singleton.CurStageNum);

            // Waiting slot i stays visible while progress <= i, except that the third slot is
            // always hidden for a three-box stage. Example: progress 1 hides slot 0 and shows
            // slots 1 and 2.
            for (int i = 0; i < 3; ++i)
            {
                int _count = RiddleManager.Singleton.GetCurrentRewardProgress();
                if (i == 2 && boxCount == 3)
                {
                    m_waittings[i].gameObject.SetActive(false);
                }
                else
                {
                    m_waittings[i].gameObject.SetActive(_count <= i);
                }
            }

            // EmptyBox i marks box i as claimed: progress 2 shows EmptyBox1 and EmptyBox2.
            for (int i = 0; i < 4; ++i)
            {
                int _count = RiddleManager.Singleton.GetCurrentRewardProgress();
                m_emptys[i].gameObject.SetActive(_count > i);
            }

            RefreshBoxState();
        }

        RefreshButtonState();
    }

    /// <summary>
    /// Static helpers that toggle the UIRiddleBottom dark overlay from outside this window.
    /// </summary>
    public static void DarkScreen()
    {
        UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>().ShowDark(true);
    }

    public static void Back()
    {
        UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>().ShowDark(false);
    }

    /// <summary>
    /// Switches the app flow to the riddle screen and enables the box before Refresh. The blur is
    /// applied after a 0.01 second delay rather than inline. The bottom strip is shown here and
    /// hidden in OnHide, which keeps the two windows paired.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();

        MapController.Instance.ShowMapObj();
        GlobalVars.CurAppFlow = TAppFlow.RiddleScreen;

        m_currentBox.isEnabled = true;

        Refresh();

        Timer.AddDelayFunc(0.01f, () => { CameraEffectManager.Singleton.BlurGameArea(true, true, false); });

        UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>().ShowWindow();

        if (HudManager.Instance != null)
            HudManager.Instance.HideAllItem(false);

        UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>().ShowDark(false);

    }

    /// <summary>
    /// Undoes OnShow: clears the blur, hides the bottom strip, returns the flow to the map and
    /// refreshes the stages.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();
        CameraEffectManager.Singleton.BlurGameArea(false,false,false);
        UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>().HideWindow(true);
        GlobalVars.CurAppFlow = TAppFlow.Map;
        MapController.Instance.Show();
        HudManager.Instance.ShowMapItems();
        RiddleManager.Singleton.RefreshStages();
    }


    /// <summary>
    /// The sub-level number is the tapped button's index plus one. Test mode passes it at once and
    /// refreshes; otherwise UINoMoreHearts opens when no hearts are left, and UIStageInfo opens
    /// when there are.
    /// </summary>
    void OnStageBtn()
    {
        int index = Array.IndexOf(m_stageBtn, UIButton.current);
        RiddleManager.Singleton.EnterSubLevel(index + 1);

        if (RiddleManager.Singleton.IsTestMode())
        {
            int level = RiddleManager.Singleton.CurStageNum;
            // Stars are stored three per stage, so stage 2 with button index 0 reads
            // RiddleStars[3].
            int id = (level - 1) * 3 + index;

            RiddleManager.Singleton.PassCurrentSubLevel(LocalUser.Current.RiddleStars[id] + 10, 99999);
            Refresh();
        }
        else
        {
            if (HeartManager.HeartCount == 0)
            {
                UINoMoreHearts.ClickedStageNumber = -1;
                BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
            }
            else
            {
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
            }
        }
    }

    /// <summary>
    /// Shows all three box widgets, then hides some of them according to the state. CAN_OPEN and
    /// CAN_GET hide the countdown and the star total, with CAN_GET also hiding BoxOpen, and point
    /// at the box once all three sub-levels have stars. OPENING shows only the countdown and starts
    /// the ticking in OnUpdate. Any other state keeps the star total and hides the rest.
    /// </summary>
    void RefreshBoxState()
    {
        var st = RiddleManager.Singleton.GetLevelState(RiddleManager.Singleton.CurStageNum);

        m_openCountDown.gameObject.SetActive(true);
        m_totalStar.gameObject.SetActive(true);
        m_boxOpen.gameObject.SetActive(true);

        if (st == RiddleManager.LevelState.CAN_OPEN || st == RiddleManager.LevelState.CAN_GET)
        {
            int s1, s2, s3;
            RiddleManager.Singleton.GetSubLevelStar(RiddleManager.Singleton.CurStageNum, out s1, out s2, out s3);
            if (s1 > 0 && s2 > 0 && s3 > 0)
            {
                m_ftuePointer.position = m_currentBox.transform.Find("BoxImg").position;
                m_ftuePointer.gameObject.SetActive(true);
            }

            m_openCountDown.gameObject.SetActive(false);
            m_totalStar.gameObject.SetActive(false);
            if (st == RiddleManager.LevelState.CAN_GET)
            {
                m_boxOpen.gameObject.SetActive(false);
            }
            m_isUpdateTime = false;
        }
        else if (st == RiddleManager.LevelState.OPENING)
        {
            m_totalStar.gameObject.SetActive(false);
            m_boxOpen.gameObject.SetActive(false);
            m_isUpdateTime = true;
        }
        else
        {
            m_openCountDown.gameObject.SetActive(false);
            m_boxOpen.gameObject.SetActive(false);
            m_isUpdateTime = false;
        }
    }

    float m_lastUpdateTime;
    public override void OnUpdate()
    {
        base.OnUpdate();

        // The countdown text is rewritten from GetCountDownLeftTime only in the OPENING state,
        // which m_isUpdateTime tracks.
        if (m_isUpdateTime && (Timer.GetSysTimeSinceStartUp() - m_lastUpdateTime > 0.1f))
        {
            m_openCountDown.text = StringHelper.GetTimeCountDownString(RiddleManager.Singleton.GetCountDownLeftTime());
        }

        // Every frame, the dark overlay is shown whenever LoginState has a popup open.
        m_dark.gameObject.SetActive(LoginState.Instance.GetPopUpWindow() != null);
    }
}
