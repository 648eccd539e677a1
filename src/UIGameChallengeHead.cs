/*
 * Runs the head panel of a challenge stage, showing the round, animated score, live rank,
 * remaining moves, up to four collect targets in a bottle that swings, and up to three pet slots
 * with charge bars. OnShow lays out the targets and pets from GlobalVars.CurStageData and
 * PetManager, then schedules ShowEffectPlayOver once the slide-in tween ends, which caches
 * on-screen target positions and optionally flies the target counters in. Game code pushes changes
 * in through OnChangeStep, OnChangeProgress, SetChallengeScore, PlayCollectAnim and the pet
 * methods. OnUpdate moves the shown score toward its target and steps the bottle's spring motion
 * each frame. Reset re-arms the intro animation and zeroes the score state between rounds.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/**
 * 关卡挑战中主界面UI
 * 显示回合、分数、剩余步数、挑战排名、收集目标和宠物。
 * */
public class UIGameChallengeHead : UIWindow
{
    /// <summary>
    /// Parent of the target icons; OnUpdate rotates it about Z to make the bottle swing.
    /// </summary>
    GameObject m_collectBoard = null;


    /// <summary>
    /// Target icon per collect slot; the slots line up with CollectCount and CollectColors indices
    /// 0 to 3.
    /// </summary>
    public UISprite[] m_collectSprite = new UISprite[4];

    public NumberDrawer[] m_collectNum = new NumberDrawer[4];

    /// <summary>
    /// Bounce animation on each target icon, replayed by PlayCollectAnim while a target is still
    /// unfinished.
    /// </summary>
    Animation[] m_collectAnim = new Animation[4];

    Animation[] m_petCollectAnim = new Animation[3];
    /// <summary>
    /// Finished-state mark per target, shown by the PlayCollectAnim tween chain and hidden again by
    /// RefreshTarget while the target is unfinished.
    /// </summary>
    UISprite[] m_collectstateSprite = new UISprite[4];
    /// <summary>
    /// Amount collected so far per target; every remaining-count display is CollectCount minus this
    /// value.
    /// </summary>
    public int[] m_collectCountToShow = new int[4];

    /// <summary>
    /// Pet buttons, pet slot placeholders, charge bars and charge icons, all indexed by position in
    /// PetManager.Singleton.PetsUsedInChallenge.
    /// </summary>
    UIButton[] m_pets = new UIButton[3];
    UIButton[] m_petSlots = new UIButton[3];
    UISprite[] m_progress = new UISprite[3];
    UISprite[] m_petCollectImgs = new UISprite[3];

    public Vector3 m_movePos = Vector3.zero;
    TweenScale m_tipScale = null;
    public NumberDrawer m_moveStep = null;
    UILabel m_rankChange = null;
    UILabel m_roundLabel;

    NumberDrawer m_scoreDrawer = null;
    public bool IsPopTip = false;
    UIButton m_debugBtn;

    Animation m_stepChangeAnim, m_scoreChangeAnim;
    GameObject m_hurryStepParticle;

    #region 分数-- begin
    /// <summary>
    /// Score currently drawn versus score being moved toward; OnUpdate closes the gap between them
    /// each frame.
    /// </summary>
    private int m_currentScore = 0;
    private int m_targetScore = 0;
    #endregion

    #region 晃动效果--begin
    /// <summary>
    /// Bottle swing angle in degrees and its angular speed, stepped by the damped spring in
    /// OnUpdate.
    /// </summary>
    float m_bottleRotZ = 0.0f;
    float m_bottleRotSpeed = 0.0f;
    #endregion

    /// <summary>
    /// Move count from the previous OnChangeStep call, used to detect the exact drop from 6 to 5.
    /// </summary>
    private int m_lastStep = 0;
    
    /// <summary>
    /// True after Reset until ShowEffectPlayOver runs; while true, OnShow keeps the target counters
    /// hidden so they can fly in.
    /// </summary>
    private bool m_playTargetAnim;
    /// <summary>
    /// Score value last written to the score label, used to throttle label updates.
    /// </summary>
    private int m_lastChangeScore = 0;
    public override UIWindow.WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    /// <summary>
    /// Shows the new remaining count for one target, and either plays the finish sequence or
    /// replays the bounce. collectIndex must be 0 to 3.
    /// </summary>
    public void PlayCollectAnim(int collectIndex)
    {
        // Remaining = required minus collected, e.g. 20 required and 15 collected draws 5; at or
        // past the goal it draws zero or less before being hidden below.
        m_collectNum[collectIndex].SetNumberRapid(GlobalVars.CurStageData.CollectCount[collectIndex] - m_collectCountToShow[collectIndex]);
        if (GlobalVars.CurStageData.CollectCount[collectIndex] <= m_collectCountToShow[collectIndex])
        {
            // Copy of the index so the nested callbacks use a fixed value.
            var index = collectIndex;
            m_collectNum[index].SetEnable(false);
            m_collectSprite[index].transform.localScale = Vector3.one;
            // Two tweens run in a chain: the icon tween finishes and shows the icon, then the
            // state-mark tween runs and shows the finished mark.
            FlyEffectManager.Singleton.AddTweenerAnim("CollectFinishedTarget", m_collectSprite[index].transform, () =>
                {
                    m_collectSprite[index].gameObject.SetActive(true);
                    FlyEffectManager.Singleton.AddTweenerAnim("CollectFinished", m_collectstateSprite[index].transform, () =>
                    {
                        m_collectstateSprite[index].gameObject.SetActive(true);
                    });
                });
        }
        else
        {
            // Rewind before Play restarts the bounce from its first frame even if a previous
            // bounce is still running.
            m_collectAnim[collectIndex].Rewind();
            m_collectAnim[collectIndex].Play();
        }
    }

    /// <summary>
    /// Finds every child widget by name once and wires the click handlers; each later method relies
    /// on these lookups having succeeded.
    /// </summary>
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("EditorBtn", OnEditStageClicked);
        // Tapping the bottle gives it a push of 10 degrees per second, which OnUpdate then damps.
        AddChildComponentMouseClick("Bottle", () => { AddBottleImpact(10.0f); });
        m_hurryStepParticle = UIToolkits.FindChild(mUIObject.transform, "Effect_HurryStep").gameObject;
        m_hurryStepParticle.SetActive(false);
        m_collectBoard = UIToolkits.FindChild(mUIObject.transform, "CollectBoard").gameObject;
        m_scoreDrawer = GetChildComponent<NumberDrawer>("ScoreNumber");
        m_moveStep = GetChildComponent<NumberDrawer>("MoveStep");
        m_stepChangeAnim = m_moveStep.GetComponent<Animation>();
        m_scoreChangeAnim = m_scoreDrawer.GetComponent<Animation>();
        m_rankChange = GetChildComponent<UILabel>("RankChange");
        m_roundLabel = GetChildComponent<UILabel>("RoundLabel");
        m_tipScale = GetChildComponent<TweenScale>("UITip");
        // Child names follow "Collect{i}", "Collect{i}Num" and "Collect{i}State" for i 0 to 3; pet
        // children use 1-based suffixes.
        for (int i = 0; i < 4; i++)
        {
            m_collectSprite[i] = GetChildComponent<UISprite>("Collect" + i);
            m_collectNum[i] = GetChildComponent<NumberDrawer>("Collect" + i + "Num");
            m_collectstateSprite[i] = GetChildComponent<UISprite>("Collect" + i + "State");
            m_collectAnim[i] = m_collectSprite[i].GetComponent<Animation>();
        }
        for (int i = 0; i < 3; i++)
        {
            this.m_pets[i] = GetChildComponent<UIButton>("PetImg" + (i + 1));
            m_petSlots[i] = GetChildComponent<UIButton>("PetSlot" + (i + 1));
            this.m_petCollectAnim[i] = GetChildComponent<Animation>("PetImg" + (i + 1));
            m_progress[i] = GetChildComponent<UISprite>("Progress" + (i + 1));
            m_petCollectImgs[i] = GetChildComponent<UISprite>("CollectImg" + (i + 1));
            m_progress[i].fillAmount = 0;
            // A C# for loop shares one variable across iterations, so each click closure needs its
            // own copy of the slot index.
            var tmpi = i;
            AddChildComponentMouseClick("PetImg" + (i + 1), () =>
            {
                Vector3 pos = Vector3.zero;
                string name, des;
                // Looks up the pet in this slot and its skill name; the tip shows the name and the
                // pet's current charge text.
                var id = PetManager.Singleton.PetsUsedInChallenge[tmpi];             
                PetManager.Singleton.GetPetSkillDescription(id, out name, out des);

                // Fixed tip positions per slot, with x set for the three pet columns; pet tips sit
                // 90 units lower than slot tips.
                if (tmpi == 0)
                {
                    pos = new Vector3(-53.2f, -263.2f, 0);
                }
                if (tmpi == 1)
                {
                    pos = new Vector3(27.6f, -263.2f, 0);
                }
                if (tmpi == 2)
                {
                    pos = new Vector3(106.35f, -263.2f, 0);
                }
                this.m_tipScale.gameObject.SetActive(true);
                m_tipScale.transform.localPosition = pos;
                this.m_tipScale.direction = AnimationOrTween.Direction.Forward;
                this.m_tipScale.ResetToBeginning();
                // Clearing onFinished drops the deactivate callback that HideTip installs; without
                // this, the opening tween would hide the tip as soon as it finished.
                this.m_tipScale.onFinished.Clear();
                this.m_tipScale.PlayForward();
                GetChildComponent<UILabel>("TipContent1").text = name;
                GetChildComponent<UILabel>("TipContent2").text = PetManager.Singleton.GetCurrentCollectPowerStr(tmpi);
                IsPopTip = true;
            });
            AddChildComponentMouseClick("PetSlot" + (i + 1), () =>
            {
                Vector3 pos = Vector3.zero;

                if (tmpi == 0)
                {
                    pos = new Vector3(-53.2f, -173.2f, 0);
                }
                if (tmpi == 1)
                {
                    pos = new Vector3(27.6f, -173.2f, 0);
                }
                if (tmpi == 2)
                {
                    pos = new Vector3(106.35f, -173.2f, 0);
                }
                this.m_tipScale.gameObject.SetActive(true);
                m_tipScale.transform.localPosition = pos;
                this.m_tipScale.direction = AnimationOrTween.Direction.Forward;
                this.m_tipScale.ResetToBeginning();
                this.m_tipScale.onFinished.Clear();
                this.m_tipScale.PlayForward();
                GetChildComponent<UILabel>("TipContent1").text = Localization.Get("UIPetSlot");
                GetChildComponent<UILabel>("TipContent2").text = Localization.Get("UIPetSlotIntro");
                IsPopTip = true;
            });
        }
        m_debugBtn = GetChildComponent<UIButton>("EditorBtn");
        // Tapping the tip itself closes it.
        AddChildComponentMouseClick("UITip", HideTip);
    }

    /// <summary>
    /// Runs after the show tween settles, driven by the delay set in OnShow, so the world positions
    /// read here are the final on-screen ones.
    /// </summary>
    public void ShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
        // Cached world positions of the move counter and of each target icon, read by other code
        // as fly-effect endpoints.
        m_movePos = m_moveStep.transform.position;
        for (int i = 0; i < 4; i++)
        {
            this.collectTargetPosition[i] = m_collectSprite[i].transform.position;

        }
        // Only targets with a positive required count are revealed; with the intro armed, each one
        // tweens in and is activated in the tween's callback.
        for (int i = 0; i < 4; i++)
        {
            if (GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                if(m_playTargetAnim)
                {
                    var index = i;
                    FlyEffectManager.Singleton.AddTweenerAnim("ShowCollectTarget", m_collectNum[i].transform, () =>
                    {
                        m_collectNum[index].transform.gameObject.SetActive(true);
                    });
                }
                else
                {
                    m_collectNum[i].gameObject.SetActive(true);
                }
            }
        }
        // The intro plays once per Reset; later shows reveal counters at once.
        m_playTargetAnim = false;
    }

    /// <summary>
    /// Plays the tip's scale tween backward and deactivates the tip when it finishes. It also runs
    /// from OnHide, so the tip never stays open across hides.
    /// </summary>
    public void HideTip()
    {
        m_tipScale.PlayReverse();
        EventDelegate.Set(m_tipScale.onFinished, () =>
        {
            this.m_tipScale.gameObject.SetActive(false);
        });
        IsPopTip = false;
    }

    public void SetRankTxt(string txt)
    {
        this.m_rankChange.text = txt;
    }

    public override void OnShow()
    {
        base.OnShow();
        TweenPosition tween = mUIObject.transform.GetComponent<TweenPosition>();
        // Waits for the slide-in tween plus 0.2 seconds before ShowEffectPlayOver reads positions.
        Timer.AddDelayFunc(tween.duration + 0.2f, ShowEffectPlayOver);
        // The move count is only reset to the stage limit when no extra moves have been granted,
        // so bonus moves survive a re-show.
        if (GameLogic.Singleton.m_extraStepAdded == 0)
        {
            OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
        }
        this.m_scoreDrawer.SetNumberRapid(GameLogic.Singleton.GetProgress());
        m_collectBoard.SetActive(true);
        // Round labels are 1-based: CurrChallengeProgress 0 shows as round 1.
        m_roundLabel.text = string.Format(Localization.Get("UIChallengeRound"), (ChallengeManager.CurrChallengeProgress + 1).ToString());
        int collectNum = 0;
        // Counts active targets and sets each icon from its color; counters stay hidden while the
        // intro animation is armed.
        for (int i = 0; i < 4; ++i)
        {
            m_collectNum[i].gameObject.SetActive(false);
            //没有该目标不显示
            if (GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                collectNum++;
                m_collectSprite[i].spriteName = GameUitil.CollectColorToIcon(GlobalVars.CurStageData.CollectColors[i], false);
                if (!m_playTargetAnim)
                {
                    m_collectNum[i].gameObject.SetActive(true);
                }
                else
                {
                    m_collectNum[i].gameObject.SetActive(false);
                }
            }

            else
            {
                m_collectNum[i].gameObject.SetActive(false);
            }
        }

        // Layouts are picked by target count and place indices 0 to n-1, so they fit stages whose
        // active targets fill the lowest slots; for example two targets place slots 0 and 1 side
        // by side at y -175.
        if (collectNum == 4)
        {
            m_collectNum[0].transform.localPosition = new Vector3(45f, -122f, 0);
            m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
            m_collectNum[1].transform.localPosition = new Vector3(113f, -126, 0);
            m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);
            m_collectNum[2].transform.localPosition = new Vector3(41f, -190f, 0);
            m_collectNum[2].SetNumberRapid(GlobalVars.CurStageData.CollectCount[2]);
            m_collectNum[3].transform.localPosition = new Vector3(107, -195f, 0);
            m_collectNum[3].SetNumberRapid(GlobalVars.CurStageData.CollectCount[3]);

            m_collectstateSprite[0].transform.localPosition = new Vector3(44f, -121f, 0);
            m_collectstateSprite[1].transform.localPosition = new Vector3(116, -128f, 0);
            m_collectstateSprite[2].transform.localPosition = new Vector3(40f, -191f, 0);
            m_collectstateSprite[3].transform.localPosition = new Vector3(106, -195f, 0);

        }

        if (collectNum == 3)
        {
            m_collectNum[0].transform.localPosition = new Vector3(40f, -180f, 0);
            m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
            m_collectNum[1].transform.localPosition = new Vector3(113f, -180f, 0);
            m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);
            m_collectNum[2].transform.localPosition = new Vector3(74f, -120f, 0);
            m_collectNum[2].SetNumberRapid(GlobalVars.CurStageData.CollectCount[2]);

            m_collectstateSprite[0].transform.localPosition = new Vector3(44f, -180f, 0);
            m_collectstateSprite[1].transform.localPosition = new Vector3(113, -180f, 0);
            m_collectstateSprite[2].transform.localPosition = new Vector3(79, -120f, 0);
        }
        else if (collectNum == 2)
        {
            m_collectNum[0].transform.localPosition = new Vector3(40f, -175, 0);
            m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);
            m_collectNum[1].transform.localPosition = new Vector3(118f, -175, 0);
            m_collectNum[1].SetNumberRapid(GlobalVars.CurStageData.CollectCount[1]);

            m_collectstateSprite[0].transform.localPosition = new Vector3(44f, -165, 0);
            m_collectstateSprite[1].transform.localPosition = new Vector3(119, -165, 0);
        }
        else if (collectNum == 1)
        {
            m_collectNum[0].transform.localPosition = new Vector3(75f, -170, 0);
            m_collectNum[0].SetNumberRapid(GlobalVars.CurStageData.CollectCount[0]);

            m_collectstateSprite[0].transform.localPosition = new Vector3(80, -165, 0);
        }
        // Each target's UI position is a fixed x offset plus half the screen width plus the
        // counter's local x, with a near-constant y; all four are set even for unused slots.
        GameLogic.Singleton.CollectTargetUIPos[0] = new Vector3(-59.63453f + BaseApplication.BaseSingleton.Width / 2 + m_collectNum[0].transform.localPosition.x, -37.005817f, 0);
        GameLogic.Singleton.CollectTargetUIPos[1] = new Vector3(-59.63453f + BaseApplication.BaseSingleton.Width / 2 + m_collectNum[1].transform.localPosition.x, -37.005917f, 0);
        GameLogic.Singleton.CollectTargetUIPos[2] = new Vector3(-59.63453f + BaseApplication.BaseSingleton.Width / 2 + m_collectNum[2].transform.localPosition.x, -37.005917f, 0);
        GameLogic.Singleton.CollectTargetUIPos[3] = new Vector3(-59.63453f + BaseApplication.BaseSingleton.Width / 2 + m_collectNum[3].transform.localPosition.x, -37.005917f, 0);
        RefreshTarget();
        if (GlobalVars.DeveloperMode)
        {
            this.m_debugBtn.gameObject.SetActive(true);
        }
        else
        {
            this.m_debugBtn.gameObject.SetActive(false);
        }

        #region 刷新Pet和Powers
        // Per pet slot: an empty slot shows the placeholder, the Joke pet shows no charge bar, and
        // the other pets get charge art from their collect color.
        for (int i = 0; i < PetManager.Singleton.PetsUsedInChallenge.Count; i++)
        {
            var petEnum = PetManager.Singleton.PetsUsedInChallenge[i];
            var petobj = PetManager.Singleton.GetPetObj(petEnum);
            if (petEnum == PetEnum.Pet_None)
            {
                this.m_pets[i].transform.parent.gameObject.SetActive(false);
                m_petSlots[i].gameObject.SetActive(true);
            }
            else
            {
                this.m_pets[i].transform.parent.gameObject.SetActive(true);
                m_petSlots[i].gameObject.SetActive(false);
                if (petEnum == PetEnum.Pet_Joke)
                {
                    m_petCollectImgs[i].gameObject.SetActive(false);
                    m_progress[i].gameObject.SetActive(false);
                    this.m_pets[i].normalSprite = "Block" + (int)petEnum;
                    // The Joke pet stays enabled only while the 1-based round number is at most
                    // the pet's level; for example, level 2 enables it in rounds 1 and 2.
                    if (ChallengeManager.CurrChallengeProgress + 1 <= petobj.level)
                    {
                        m_pets[i].isEnabled = true;
                    }
                    else
                    {
                        m_pets[i].isEnabled = false;
                    }
                }
                else 
                {
                    m_petCollectImgs[i].gameObject.SetActive(true);
                    m_progress[i].gameObject.SetActive(true);
                    this.m_pets[i].normalSprite = "Block" + (int)petEnum;
                    m_petCollectImgs[i].spriteName = "GamePetCollect" + petobj.petData.collectColor.ToInt();
                    m_progress[i].spriteName = "ChargeBar" + petobj.petData.collectColor.ToInt();
                    // Action-type pets hide their charge icon and bar even though their sprite
                    // names were just set.
                    if (petobj.petData.type == PetType.Action)
                    {
                        m_petCollectImgs[i].gameObject.SetActive(false);
                        m_progress[i].gameObject.SetActive(false);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Empties every pet charge bar.
    /// </summary>
    public void ClearPetProgress()
    {
        foreach (var p in m_progress)
        {
            p.fillAmount = 0;
        }
    }

    /// <summary>
    /// When the pet for this color is fully charged and not already waiting, shows the item it
    /// grants popping out, then flies the item to its button on the bottom bar.
    /// </summary>
    public void FlyItemAnim(TBlockColor color)
    {
        var pet = PetManager.Singleton.GetInGamePetByColor(color);

        var ind = PetManager.Singleton.PetsUsedInChallenge.IndexOf(pet.petData.id);
        // Setting waitingToUseItem blocks repeat triggers while the same charge is pending; the
        // pet must be in PetsUsedInChallenge, or IndexOf returns -1 and the array access throws.
        if (pet.collectPower >= PetManager.Singleton.GetNeedPower(pet) && !pet.waitingToUseItem)
        {
            pet.waitingToUseItem = true;
            var item = PetManager.Singleton.GetItemByPet(pet.petData.id);
            ParticleSystem ps = m_pets[ind].transform.parent.GetComponentInChildren<ParticleSystem>();

            ps.Play(true);
            TweenScale itemscale = UIToolkits.FindComponent<TweenScale>(m_pets[ind].transform.parent, "GetItem");
            TweenPosition itempos = UIToolkits.FindComponent<TweenPosition>(m_pets[ind].transform.parent, "GetItem");
            UISprite sprite = UIToolkits.FindComponent<UISprite>(m_pets[ind].transform.parent, "GetItem");
            sprite.spriteName = item.ToString();
            itemscale.gameObject.SetActive(true);
            itemscale.direction = AnimationOrTween.Direction.Forward;
            itemscale.ResetToBeginning();
            itemscale.onFinished.Clear();
            itemscale.PlayForward();
            itempos.direction = AnimationOrTween.Direction.Forward;
            itempos.ResetToBeginning();
            itempos.onFinished.Clear();
            itempos.PlayForward();
            FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UIBoardSpriteOnUI, string.Empty,
            new Vector3(-2048, 2048, 0), new Vector3(-2048, 2048, 0),
            0.5f, 0, null);
            // After one second the pop-out has finished; the flight starts from the pop-out's
            // screen position, and the bottom bar's buttons refresh one second later, when the
            // flight ends.
            Timer.AddDelayFunc(1.0f, () =>
            {
                Vector3 from = (Vector3)UIToolkits.GetUIObjectScreenPos(itempos.transform, CurCamera);
                UIGameBottom bottom = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
                Vector3 to = (Vector3)UIToolkits.GetUIObjectScreenPos(bottom.GetItemTransByItem(item), bottom.CurCamera);
                FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UIBoardSpriteOnUI, item.ToString(),
                    from, to,
                    1.0f, 0, null);
                Timer.AddDelayFunc(1.0f, () =>
                {
                    UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().UpdateItemButtons();
                });
                // The pop-out is hidden as soon as the flying copy takes over.
                itempos.gameObject.SetActive(false);
                itemscale.gameObject.SetActive(false);
            });
        }
    }

    /// <summary>
    /// Only runs in challenge flow and only if the Joke pet is equipped; shows its add-step badge,
    /// flies it to the move counter, then grants the moves.
    /// </summary>
    public void PlayAddPetJokeStepAnim()
    {
        if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge)
        {
            return;
        }
        if (PetManager.Singleton.PetsUsedInChallenge.Contains(PetEnum.Pet_Joke))
        {
            var ind = PetManager.Singleton.PetsUsedInChallenge.IndexOf(PetEnum.Pet_Joke);
            ParticleSystem ps = UIToolkits.FindComponent<ParticleSystem>(m_pets[ind].transform.parent, "AddSpecialEffect");

            ps.Play(true);
            TweenScale itemscale = UIToolkits.FindComponent<TweenScale>(m_pets[ind].transform.parent, "GetItem");
            TweenPosition itempos = UIToolkits.FindComponent<TweenPosition>(m_pets[ind].transform.parent, "GetItem");
            UISprite sprite = UIToolkits.FindComponent<UISprite>(m_pets[ind].transform.parent, "GetItem");
            sprite.spriteName = "JokeAddStep";
            sprite.MakePixelPerfect();
            itemscale.gameObject.SetActive(true);
            itemscale.direction = AnimationOrTween.Direction.Forward;
            itemscale.ResetToBeginning();
            itemscale.onFinished.Clear();
            itemscale.PlayForward();
            itempos.direction = AnimationOrTween.Direction.Forward;
            itempos.ResetToBeginning();
            itempos.onFinished.Clear();
            itempos.PlayForward();

            // Timing: one second of pop-out, one second of flight, then two moves are added, and
            // 0.1 seconds later the counter redraws from StepLimit.
            Timer.AddDelayFunc(1.0f, () =>
            {
                Vector3 from = (Vector3)UIToolkits.GetUIObjectScreenPos(itempos.transform, CurCamera);
                UIGameBottom bottom = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
                Vector3 to = (Vector3)UIToolkits.GetUIObjectScreenPos(m_moveStep.transform, bottom.CurCamera);
                FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UIBoardSpriteOnUI, "JokeAddStep",
                    from, to,
                    1.0f, 0, null);
                Timer.AddDelayFunc(1.0f, () =>
                {
                    GameLogic.Singleton.AddStep(2);
                    Timer.AddDelayFunc(0.1f, () =>
                    {
                        OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
                    });
                });
                itempos.gameObject.SetActive(false);
                itemscale.gameObject.SetActive(false);
            });
        }
    }

    /// <summary>
    /// Sets the charge bar for the pet of this color to collectPower divided by needed power,
    /// capped at 1.
    /// </summary>
    public void RefreshPetCollectPorgress(TBlockColor color)
    {
        var pet = PetManager.Singleton.GetInGamePetByColor(color);

        var ind = PetManager.Singleton.PetsUsedInChallenge.IndexOf(pet.petData.id);

        // Float division, e.g. 3 of 4 gives 0.75; 6 of 4 gives 1.5, which the next line caps to a
        // full bar.
        var proc = (float)pet.collectPower / PetManager.Singleton.GetNeedPower(pet);
        proc = proc > 1 ? 1 : proc;
        m_progress[ind].fillAmount = proc;
    }

    /// <summary>
    /// Restarts the collect animation on the pet that matches this color.
    /// </summary>
    public void PlayPetPowerCollectAnim(TBlockColor color)
    {
        var pet = PetManager.Singleton.GetInGamePetByColor(color);

        var ind = PetManager.Singleton.PetsUsedInChallenge.IndexOf(pet.petData.id);
        m_petCollectAnim[ind].Rewind();
        m_petCollectAnim[ind].Play();
    }

    /// <summary>
    /// Returns the pet button's transform for the given color, usable as a fly-effect target.
    /// </summary>
    public Transform GetPetCollectImgTrans(TBlockColor color)
    {
        var pet = PetManager.Singleton.GetInGamePetByColor(color);
        var ind = PetManager.Singleton.PetsUsedInChallenge.IndexOf(pet.petData.id);
        return this.m_pets[ind].transform;
    }

    public void SetIcePingPong(float alpha)
    {
    }

    /// <summary>
    /// 刷新主界面收集物的显示
    /// </summary>
    public void RefreshTarget()
    {
        // 收集元素NGUI Lable的显示内容和是否隐藏，通过本方法来刷新。
        for (int i = 0; i < 4; ++i)
        {
            // Targets with no requirement have their finished mark hidden and are skipped.
            if (GlobalVars.CurStageData.CollectCount[i] <= 0)
            {
                m_collectstateSprite[i].gameObject.SetActive(false);
                continue;
            }
            // Unfinished targets redraw their remaining count and hide the finished mark; finished
            // ones are left as PlayCollectAnim set them.
            if (m_collectCountToShow[i] < GlobalVars.CurStageData.CollectCount[i])
            {
                m_collectNum[i].SetNumberRapid(GlobalVars.CurStageData.CollectCount[i] - m_collectCountToShow[i]);
                m_collectstateSprite[i].gameObject.SetActive(false);
            }
        }
    }

    
    /// <summary>
    /// Opens the stage editor and turns on edit mode; the button is only visible in developer mode.
    /// </summary>
    private void OnEditStageClicked()
    {
        UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().ShowWindow();
        GlobalVars.EditStageMode = true;
    }

    /// <summary>
    /// Sets an absolute score target; OnUpdate then animates the label toward it.
    /// </summary>
    public void SetChallengeScore(int score)
    {
        m_targetScore = score;
        m_scoreChangeAnim.Play();
    }

    /// <summary>
    /// Adds a score delta to the target and recomputes the live rank when the challenge has users.
    /// </summary>
    public void OnChangeProgress(int progress)
    {
        m_targetScore = progress + m_targetScore;
        m_scoreChangeAnim.Play();

        if (RankManager.Singleton.CurrChallengeUserCount > 0)
        {
        
            // myindex counts rank entries whose score does not exceed the target plus (round + 1)
            // times 10000000; e.g. 10 entries with 3 above gives 7.
            var myindex = CloudStore.Instance.CurrLevelChallengeRankList.Count - CloudStore.Instance.CurrLevelChallengeRankList.Count(p => p.ChallengeScore > m_targetScore + (ChallengeManager.CurrChallengeProgress + 1) * 10000000);
            // Rank = stored challenge rank minus myindex, e.g. 12 minus 7 shows 5.
            ChallengeManager.SavedCurrChallengeRank = (ChallengeManager.CurrChallengeRank - myindex);
            this.m_rankChange.text = ChallengeManager.SavedCurrChallengeRank.ToString();
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        HideTip();
    }

    /// <summary>
    /// Redraws the move count, toggles the hurry effect, and shows the bottom-bar tip once when the
    /// count drops from 6 to 5.
    /// </summary>
    public void OnChangeStep(int curStep)
    {
        m_moveStep.SetNumberRapid(curStep);
        m_stepChangeAnim.Play();
        // The hurry effect runs only for 1 to 5 moves during normal play; zero moves or any other
        // game flow turns it off.
        if (curStep <= 5 && curStep > 0 && GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_Playing)
        {
            if (!m_hurryStepParticle.activeSelf)
            {
                m_hurryStepParticle.SetActive(true);
            }
        }
        else
        {
            if (m_hurryStepParticle.activeSelf)
            {
                m_hurryStepParticle.SetActive(false);
            }
        }
        // Requires the previous value to be exactly 6, so jumps such as 7 to 5, or moves added
        // back later, do not show the tip again; the flow must also come before the SugarCrushAnim
        // state in enum order.
        if(curStep <= 5 && GameLogic.Singleton.GetGameFlow().ToInt() < TGameFlow.EGameState_SugarCrushAnim.ToInt() && m_lastStep == 6 && curStep == 5)
        {
            var gamebot = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
            gamebot.ShowTip();
        }
        m_lastStep = curStep;
    }

    /// <summary>
    /// Pushes the bottle, only with the default skin. A speed above 0.1 gains the impact; any other
    /// speed, including rest, loses it.
    /// </summary>
    public void AddBottleImpact(float impact)
    {
        if (GameEnviroment.Instance.CurSkin == Skins.Default)
        {
            if (m_bottleRotSpeed > 0.1f)
            {
                m_bottleRotSpeed += impact;
            }
            else
            {
                m_bottleRotSpeed -= impact;
            }
            // Caps speed at 40 either way, e.g. 35 plus 10 becomes 40.
            if (Mathf.Abs(m_bottleRotSpeed) > 40.0f)
            {
                m_bottleRotSpeed = Mathf.Sign(m_bottleRotSpeed) * 40.0f;
            }
        }
    }

    /// <summary>
    /// Moves the shown score toward its target, then steps the bottle spring one frame.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();
        int curTemp = m_currentScore;
        // Lerp with factor deltaTime*5 closes about 8% of the gap per frame at 60 fps, e.g. 0 to
        // 1000 shows 80 first.
        m_currentScore = (int)Mathf.Lerp(m_currentScore, m_targetScore, Time.deltaTime * 5);
        // Casting to int can stall near the end, e.g. 990.8 truncates back to 990; when nothing
        // moves, the score snaps to the target.
        if (m_currentScore == curTemp) m_currentScore = m_targetScore;
        // The label only updates after a rise of 50 or more since its last value, or on reaching
        // the target; a falling score therefore updates only when the target is reached.
        if (curTemp != m_currentScore && (m_currentScore - m_lastChangeScore >= 50 || m_currentScore == m_targetScore))
        {
            this.m_scoreDrawer.SetNumberRapid(m_currentScore);
            m_lastChangeScore = m_currentScore;
        }
        // The rotation is applied before integrating, so the board shows the previous frame's
        // angle.
        m_collectBoard.transform.rotation = Quaternion.Euler(0, 0, m_bottleRotZ);
        m_bottleRotZ += m_bottleRotSpeed * Time.deltaTime;
        float k = 20.0f;
        // Spring force with stiffness 20 pulls the angle back toward zero.
        m_bottleRotSpeed -= k * m_bottleRotZ * Time.deltaTime;
        // Damping keeps 1 - 1.5*deltaTime of the speed each frame, about 97.5% at 60 fps.
        m_bottleRotSpeed = m_bottleRotSpeed * (1 - Time.deltaTime * 1.5f);
        // A small positive speed near rest is set to zero once the angle is within 0.2 degrees.
        if (m_bottleRotSpeed > 0.01f && Mathf.Abs(m_bottleRotSpeed) < 0.1 && Mathf.Abs(m_bottleRotZ) < 0.2)
        {
            m_bottleRotSpeed = 0;
        }
    }

    /// <summary>
    /// World positions of the four target icons, filled by ShowEffectPlayOver.
    /// </summary>
    public Vector3[] collectTargetPosition = new Vector3[4];

    /// <summary>
    /// Prepares for a new round: arms the target intro, clears step tracking so the 6-to-5 tip can
    /// fire again, and zeroes the score animation.
    /// </summary>
    public void Reset()
    {
        m_playTargetAnim = true;
        m_lastStep = 0;
        m_lastChangeScore = 0;
        m_currentScore = 0;
        m_targetScore = 0;
    }
}
