/*
 * Update runs a phase machine (Idle, Swap, SwapBack, Eat, Fall) that advances only while the board
 * is still: FixedUpdate moves every block toward its cell and sets m_moving, and Update waits
 * until it is false. A player swap or an item use pushes a Snapshot onto m_history, so CtrlZ can
 * restore the board, steps, score and collect counts from before it. EatBlocks, Fall and
 * EatMatches loop until no line is left, and then Settle decides whether to continue, win, fail or
 * reshuffle. Init must run before PlayStartEffect, which sets m_started and lets Update act.
 * IsChallenge picks UIGameChallengeHead or UIGameHead for every head update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The match-3 play of one stage. The board (m_blockArea) holds blocks of PlayingStageData.ColorCount colours as
/// objects Block_x_y under the game area. The player drags a block onto a neighbour: the swap stays when it makes a
/// line of three or more of one colour (a step is spent), else it goes back. Lines are eaten (score, collect
/// targets), the blocks above fall and new ones drop in, again until no line is left; a board without a move is
/// reshuffled. Reaching the targets turns the steps left into score, then the stage is won; running out of steps
/// (or a time bomb going off) ends it with a fail reason and the UIGameEnd offer of more steps.
/// All randomness comes from one MyRandom seeded in Init, so a seed replays a stage.
/// </summary>
public class GameLogic
{
    public static class LoseReason
    {
        /// <summary>
        /// Normal is the same value as None, the fail reason a game still in play has.
        /// </summary>
        public const TGameFailReason Normal = TGameFailReason.None;
    }

    /// <summary>
    /// Spacing between cell centres in the game area's local units; GameBlock sizes its sprite to
    /// BLOCKWIDTH - 4 = 72, which leaves a gap between blocks.
    /// </summary>
    public const float BLOCKWIDTH = 76f;
    /// <summary>
    /// Local units per second, scaled by CapsConfig GameSpeed: at speed 1 a block crosses one cell
    /// of 76 in about 0.095 s.
    /// </summary>
    const float BlockSpeed = 800f;
    /// <summary>
    /// Seconds that eaten blocks stay dimmed before Fall destroys them.
    /// </summary>
    const float EatTime = 0.25f;
    /// <summary>
    /// Seconds between two steps turned into bonus score once the targets are reached.
    /// </summary>
    const float SugarCrushStepTime = 0.15f;
    /// <summary>
    /// Seconds of idle play, scaled by game speed, before the help point shows a possible move.
    /// </summary>
    const float HelpTime = 5f;
    /// <summary>
    /// Score per eaten block, multiplied by the combo count: the third line pass of one move gives
    /// 180 per block.
    /// </summary>
    const int BlockScore = 60;
    const int StepBonusScore = 300;

    /// <summary>
    /// Idle waits for input or drives the sugar crush; Swap checks the player's swap once it has
    /// landed; SwapBack returns to Idle after a refused swap has moved back; Eat counts down
    /// EatTime; Fall looks for new lines once the blocks have landed.
    /// </summary>
    enum Phase { Idle, Swap, SwapBack, Eat, Fall }

    /// <summary>
    /// One undo point. colors and bombs are indexed x * Height + y (column by column); bombs holds
    /// the steps left on a time bomb and -1 where there is none; collect is a copy of
    /// PlayingStageData.CollectCount.
    /// </summary>
    class Snapshot
    {
        public TBlockColor[] colors;
        public int[] bombs;
        public int[] collect;
        public int steps, progress;
    }

    /// <summary>
    /// Set by the constructor, so the most recently constructed instance is the one in use.
    /// </summary>
    public static GameLogic Singleton;
    /// <summary>
    /// Local position of cell (0,0)'s centre, set in Init so the board is centred on the game area;
    /// static so GetXPos and GetYPos also work from GameBlock.
    /// </summary>
    static float s_startX, s_startY;

    /// <summary>
    /// A play copy whose StepLimit and CollectCount change during the game, while
    /// GlobalVars.CurStageData keeps the stage's targets; Collect and IsTargetReached compare the
    /// two.
    /// </summary>
    public StageData PlayingStageData;
    /// <summary>
    /// Null outside a game; FixedUpdate, Update and PlayAutoResortEffect check it before touching
    /// the board.
    /// </summary>
    public GameArea m_blockArea;
    public int AddStepCount;
    /// <summary>
    /// Steps given by a pre-game item in this game: 3 or 0.
    /// </summary>
    public int m_extraStepAdded;
    public Vector3[] CollectTargetUIPos = new Vector3[4];
    /// <summary>
    /// Cell of the last block eaten by the latest EatBlocks call.
    /// </summary>
    public Position LastGetProgressPos;

    /// <summary>
    /// Parent of every block and of the help point; GameEndTweenUp moves it.
    /// </summary>
    GameObject m_gameArea;
    GameObject m_helpPoint;
    /// <summary>
    /// Blocks already off the grid that still show dimmed until Fall, CtrlZ or ClearGame destroys
    /// them.
    /// </summary>
    List<GameBlock> m_eating = new List<GameBlock>();
    /// <summary>
    /// One snapshot is pushed for each player move or item use; a swap that moves back pops its own
    /// snapshot.
    /// </summary>
    Stack<Snapshot> m_history = new Stack<Snapshot>();
    MyRandom m_random;
    TGameFlow m_gameFlow = TGameFlow.EGameState_Playing;
    TGameFailReason m_failReason = TGameFailReason.None;
    Phase m_phase;
    /// <summary>
    /// m_started is set by PlayStartEffect; m_moving is true while any block is away from its cell
    /// and it holds Update back; m_forceExchange marks a swap made with the Exchange item;
    /// m_uiHidden records that HideUI ran.
    /// </summary>
    bool m_started, m_paused, m_moving, m_forceExchange, m_uiHidden;
    /// <summary>
    /// m_timer is the countdown shared by the Eat phase and the sugar crush; m_idleTime drives the
    /// help point.
    /// </summary>
    float m_timer, m_idleTime;
    /// <summary>
    /// m_progress is the score; m_combo counts the line passes of the current move.
    /// </summary>
    int m_progress, m_combo;
    /// <summary>
    /// m_first is the selected cell, m_second its swap partner, and m_pressPos the cell under the
    /// current press; UnAvailablePos means none.
    /// </summary>
    Position m_first = Position.UnAvailablePos, m_second, m_pressPos = Position.UnAvailablePos;
    /// <summary>
    /// Callback given to SelectSecondExchangeBlock; Settle runs it once, when the move is over.
    /// </summary>
    Action m_exchangeDone;

    public GameLogic()
    {
        Singleton = this;
    }

    public static float GetXPos(Position pos)
    {
        // With Width 9, s_startX is -304, so x = 0 gives -304 and x = 8 gives 304. GameBlock
        // negates GetYPos, so row 0 is at the top and y grows downward on screen.
        return s_startX + pos.x * BLOCKWIDTH;
    }

    public static float GetYPos(Position pos)
    {
        return s_startY + pos.y * BLOCKWIDTH;
    }

    bool IsChallenge
    {
        get { return GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge; }
    }

    /// <summary>Sets up GlobalVars.CurStageData for play; a seed of -1 takes a new one from GlobalVars.Seed.</summary>
    public void Init(int seed = -1)
    {
        // Destroys any previous board's objects and history before a new one is built.
        ClearGame();
        PlayingStageData = GlobalVars.CurStageData.CopyForPlay();
        // A seed of 0 or more replays a stage; otherwise a new seed is drawn from GlobalVars.Seed.
        m_random = new MyRandom(seed >= 0 ? seed : GlobalVars.Seed.Next(0, int.MaxValue));
        m_gameArea = Match3Application.Singleton.LoadGameArea();
        int w = PlayingStageData.Width, h = PlayingStageData.Height;
        // Centres the board: with Width 9, (9 - 1) * 76 / 2 = 304, so the columns span -304 to
        // 304.
        s_startX = -(w - 1) * BLOCKWIDTH / 2;
        s_startY = -(h - 1) * BLOCKWIDTH / 2;
        m_blockArea = new GameArea(w, h);
        // Blocks are created with no colour; FillNoMatch colours them afterwards.
        for (int x = 0; x < w; x++)
        {
            for (int y = 0; y < h; y++)
            {
                GameBlock b = new GameBlock(m_gameArea.transform, TBlockColor.None);
                b.SetCell(new Position(x, y), true);
                m_blockArea.SetBlock(new Position(x, y), b);
            }
        }
        FillNoMatch();
        // Each bomb's cell is drawn from m_random, so the same seed places the bombs on the same
        // cells.
        for (int i = 0; i < PlayingStageData.TimeBombCount; i++)
        {
            GameBlock b = Block(new Position(m_random.Next(0, w), m_random.Next(0, h)));
            b.m_isTimeBomb = true;
            b.m_timeBombStep = PlayingStageData.TimeBombStep;
        }
        // Needed because colours and bomb flags were set after each block's constructor had
        // already refreshed its sprite.
        ForEachBlock(b => b.Refresh());
        m_helpPoint = new GameObject("HelpPoint");
        m_helpPoint.transform.parent = m_gameArea.transform;
        m_helpPoint.AddComponent<UISprite>().spriteName = "HelpPoint";
        m_helpPoint.SetActive(false);

        m_gameFlow = TGameFlow.EGameState_Playing;
        m_failReason = TGameFailReason.None;
        m_paused = false;
        m_progress = 0;
        AddStepCount = 0;
        // Reset before UseStartItems, which may set it to 3.
        m_extraStepAdded = 0;
        UseStartItems();
        // The head's displayed collect counts start at zero.
        int[] shown = CollectShown();
        for (int i = 0; i < 4; i++)
        {
            shown[i] = 0;
        }
        if (IsChallenge)
        {
            // The challenge score carries over between challenge stages and is cleared only at the
            // first one (progress 0).
            if (ChallengeManager.CurrChallengeProgress == 0)
            {
                ChallengeManager.CurrChallengeScore = 0;
            }
            UIGameChallengeHead head = UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>();
            head.Reset();
            head.SetChallengeScore(ChallengeManager.CurrChallengeScore);
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().Reset();
        }
        if (ArchivementManager.Instance != null)
        {
            ArchivementManager.Instance.ClearStageRecord();
        }
    }

    /// <summary>The pre-game items chosen in UIStageInfo: +3 steps is shown by the head's PlayAddStepAnim.</summary>
    void UseStartItems()
    {
        foreach (PurchasedItem item in GlobalVars.StartStageItem)
        {
            // Only an item that UseItem reports as used gives steps.
            if (item == PurchasedItem.ItemPreGame_PlusStep && GameUserItemManager.Instance.UseItem(item, 1))
            {
                m_extraStepAdded = 3;
            }
        }
        if (GlobalVars.FreeStartStageItem == PurchasedItem.ItemPreGame_PlusStep)
        {
            // The value is assigned, not added, so a bought and a free +3 steps item together
            // still give 3.
            m_extraStepAdded = 3;
        }
        // Changes only StepLimit; the head shows it later, through PlayAddStepAnim.
        AddStep(m_extraStepAdded);
        GlobalVars.FreeStartStageItem = PurchasedItem.None;
        // Clears the chosen items so the next stage does not use them again.
        for (int i = 0; i < GlobalVars.StartStageItem.Length; i++)
        {
            GlobalVars.StartStageItem[i] = PurchasedItem.None;
        }
    }

    /// <summary>Shows the board, the game's head and bottom bars and the in-game main menu, and lets the player move.</summary>
    public void PlayStartEffect()
    {
        m_gameArea.SetActive(true);
        ShowUI();
        HudManager.Instance.JustShowMainMenu();
        PlayMusic();
        // Until this point Update returns at once, so no input is taken before the start effect.
        m_started = true;
        m_idleTime = 0;
    }

    public void PlayMusic()
    {
        if (GlobalVars.UseMusic)
        {
            AudioController.PlayMusic(IsChallenge ? "ChallengeMusic" : "GameMusic");
        }
    }

    /// <summary>Moves the blocks toward their cells.</summary>
    public void FixedUpdate()
    {
        if (m_blockArea == null || m_paused)
        {
            return;
        }
        // Distance per tick: with deltaTime 0.02 and speed 1 this is 16 units.
        float step = BlockSpeed * Time.deltaTime * CapsConfig.Instance.GameSpeed;
        bool moving = false;
        // The |= still calls Move on every block after the first one that is moving, so all blocks
        // advance in each tick.
        ForEachBlock(b => moving |= b.Move(step));
        m_moving = moving;
    }

    public void Update()
    {
        // Phases advance only on a still board, so each step of a move waits until the previous
        // animation has landed.
        if (m_blockArea == null || m_paused || !m_started || m_moving)
        {
            return;
        }
        float dt = Time.deltaTime * CapsConfig.Instance.GameSpeed;
        // The timer runs down in every phase but is read only in Eat and during the sugar crush.
        m_timer -= dt;
        switch (m_phase)
        {
            case Phase.Idle:
                // The sugar crush runs in the Idle phase, one step each time the timer expires.
                if (m_gameFlow == TGameFlow.EGameState_SugarCrushAnim && m_timer <= 0)
                {
                    SugarCrushStep();
                }
                else if (m_gameFlow == TGameFlow.EGameState_Playing)
                {
                    HandleTouch();
                    UpdateHelpPoint(dt);
                }
                break;
            case Phase.Swap:
                // The swapped blocks have landed, because m_moving is false here.
                OnSwapEnd();
                break;
            case Phase.SwapBack:
                m_phase = Phase.Idle;
                break;
            case Phase.Eat:
                if (m_timer <= 0)
                {
                    Fall();
                }
                break;
            case Phase.Fall:
                // After blocks fall, any new lines are eaten (a cascade); only a board with no
                // line settles.
                if (!EatMatches())
                {
                    Settle();
                }
                break;
        }
    }

    #region input
    /// <summary>Press on a block and release on another to swap them (only a neighbour swaps); with an item chosen a press picks its target.</summary>
    void HandleTouch()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Vector2 c = TouchCell();
            // Rounding picks the nearest cell: 2.4 gives 2 and 2.6 gives 3, and -0.4 gives 0, so a
            // touch just outside the edge still counts as the edge cell.
            Position p = new Position(Mathf.RoundToInt(c.x), Mathf.RoundToInt(c.y));
            if (!m_blockArea.IsInside(p))
            {
                return;
            }
            UIGameBottom bottom = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
            // While an item is chosen, the press selects that item's target and no swap starts.
            if (bottom.IsItemShown)
            {
                bottom.SelectTarget(p);
                return;
            }
            ClearHelpPoint();
            m_pressPos = p;
        }
        else if (m_pressPos.IsAvailable() && Input.GetMouseButtonUp(0))
        {
            Vector2 c = TouchCell();
            Position to = new Position(Mathf.RoundToInt(c.x), Mathf.RoundToInt(c.y));
            if (!to.Equals(m_pressPos) && m_blockArea.IsInside(to))
            {
                SelectFirstExchangeBlock(m_pressPos);
                SelectSecondExchangeBlock(to, null);
            }
            m_pressPos = Position.UnAvailablePos;
        }
    }

    /// <summary>The touch in board cells (fractional): the game camera's world point in the game area's space.</summary>
    Vector2 TouchCell()
    {
        Vector3 world = GlobalVars.cameraGame.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
        Vector3 local = m_gameArea.transform.InverseTransformPoint(world);
        // This inverts GetXPos and -GetYPos: a local x of s_startX + 2.5 * 76 gives 2.5.
        return new Vector2((local.x - s_startX) / BLOCKWIDTH, (-local.y - s_startY) / BLOCKWIDTH);
    }

    void UpdateHelpPoint(float dt)
    {
        // Grows only while Idle and playing; ClearHelpPoint and Settle reset it.
        m_idleTime += dt;
        Position a, b;
        // After HelpTime has passed, FindMove is tried in each frame until the point is shown; the
        // point marks only cell a of the move.
        if (m_idleTime > HelpTime && !m_helpPoint.activeSelf && FindMove(out a, out b))
        {
            m_helpPoint.transform.localPosition = new Vector3(GetXPos(a), -GetYPos(a), 0);
            m_helpPoint.SetActive(true);
        }
    }

    public void ClearHelpPoint()
    {
        m_idleTime = 0;
        if (m_helpPoint != null)
        {
            m_helpPoint.SetActive(false);
        }
    }
    #endregion

    #region moves
    public bool IsMoveAble()
    {
        // A move needs a live, started, unpaused, still board in the Idle phase with the game
        // still being played.
        return m_blockArea != null && m_started && !m_paused && !m_moving && m_phase == Phase.Idle
               && m_gameFlow == TGameFlow.EGameState_Playing;
    }

    public void SelectFirstExchangeBlock(Position pos)
    {
        if (!IsMoveAble() || m_blockArea.GetBlock(pos) == null)
        {
            return;
        }
        // Clears any earlier selection before taking the new one.
        CancelExchangeBlock();
        m_first = pos;
        Block(pos).SetSelected(true);
    }

    /// <summary>Swaps the first block with this neighbour; with the Exchange item any two blocks swap and stay.</summary>
    public void SelectSecondExchangeBlock(Position pos, Action onDone)
    {
        if (!m_first.IsAvailable() || !IsMoveAble() || m_blockArea.GetBlock(pos) == null)
        {
            return;
        }
        // The Exchange item lets any two blocks swap and keeps the swap with no line and no step
        // spent.
        m_forceExchange = GlobalVars.UsingItem == PurchasedItem.ItemInGame_Exchange;
        // Manhattan distance: (3,4) to (4,4) is 1 and swaps; the diagonal (3,4) to (4,5) is 2 and
        // is cancelled.
        if (!m_forceExchange && Math.Abs(pos.x - m_first.x) + Math.Abs(pos.y - m_first.y) != 1)
        {
            CancelExchangeBlock();
            return;
        }
        // Saved before the swap so CtrlZ restores the board from before the move; OnSwapEnd pops
        // it again if the swap moves back.
        SaveHistory();
        Block(m_first).SetSelected(false);
        m_second = pos;
        m_exchangeDone = onDone;
        // So the first line pass of this move scores BlockScore times 1.
        m_combo = 0;
        ClearHelpPoint();
        Swap(m_first, m_second);
        // Update calls OnSwapEnd once the swapped blocks have landed.
        m_phase = Phase.Swap;
    }

    public void CancelExchangeBlock()
    {
        // Only in Idle, because OnSwapEnd still reads m_first during the Swap phase.
        if (m_first.IsAvailable() && m_phase == Phase.Idle)
        {
            GameBlock b = Block(m_first);
            if (b != null)
            {
                b.SetSelected(false);
            }
            m_first = Position.UnAvailablePos;
        }
    }

    void OnSwapEnd()
    {
        Position first = m_first;
        m_first = Position.UnAvailablePos;
        // Either cell can complete a line, so both are checked.
        if (!m_forceExchange && !IsMatchAt(first) && !IsMatchAt(m_second))
        {
            Swap(first, m_second);
            m_history.Pop();
            m_phase = Phase.SwapBack;
            return;
        }
        // In the Fall phase the next Update eats the new lines; an Exchange swap that made no line
        // finds none and settles.
        m_phase = Phase.Fall;
        if (!m_forceExchange)
        {
            SpendStep();
        }
    }

    void SpendStep()
    {
        // Each spent step also counts each time bomb down by one; a bomb already at 0 stays there.
        PlayingStageData.StepLimit--;
        HeadChangeStep();
        ForEachBlock(b =>
        {
            if (b.m_isTimeBomb && b.m_timeBombStep > 0)
            {
                b.m_timeBombStep--;
                b.Refresh();
            }
        });
    }

    void Swap(Position a, Position b)
    {
        // Swaps the grid cells and sends both objects gliding (not rapid) to their new cells,
        // which FixedUpdate animates.
        LogicBlock t = m_blockArea.GetBlock(a);
        m_blockArea.SetBlock(a, m_blockArea.GetBlock(b));
        m_blockArea.SetBlock(b, t);
        GameBlock ga = Block(a), gb = Block(b);
        if (ga != null) ga.SetCell(a, false);
        if (gb != null) gb.SetCell(b, false);
    }
    #endregion

    #region matches, falling, end of a move
    int Run(Position p, int dx, int dy)
    {
        // Counts blocks of p's colour beyond p in one direction, not counting p. GetColor gives
        // None outside the board, so a None cell at p would never end the loop; IsMatchAt rules
        // that out first.
        TBlockColor c = m_blockArea.GetColor(p.x, p.y);
        int n = 0;
        for (int x = p.x + dx, y = p.y + dy; m_blockArea.GetColor(x, y) == c; x += dx, y += dy)
        {
            n++;
        }
        return n;
    }

    /// <summary>Whether the block at pos is part of a line of three or more of its colour.</summary>
    bool IsMatchAt(Position pos)
    {
        if (m_blockArea.GetColor(pos.x, pos.y) == TBlockColor.None)
        {
            return false;
        }
        // A line needs two more of the colour in one axis: with one colour at x = 2, 3 and 4, pos
        // x = 3 counts 1 to the right and 1 to the left, which makes 2.
        return Run(pos, 1, 0) + Run(pos, -1, 0) >= 2 || Run(pos, 0, 1) + Run(pos, 0, -1) >= 2;
    }

    List<Position> FindMatches()
    {
        // Lists each cell that is part of a line once, even where a row line and a column line
        // cross.
        List<Position> list = new List<Position>();
        for (int x = 0; x < m_blockArea.Width; x++)
        {
            for (int y = 0; y < m_blockArea.Height; y++)
            {
                if (IsMatchAt(new Position(x, y)))
                {
                    list.Add(new Position(x, y));
                }
            }
        }
        return list;
    }

    /// <summary>A swap of neighbours that would make a line (the help point shows a).</summary>
    bool FindMove(out Position a, out Position b)
    {
        // Walks column by column; d = 0 tries the block below (x, y + 1) and d = 1 the block to
        // the right (x + 1, y).
        for (int x = 0; x < m_blockArea.Width; x++)
        {
            for (int y = 0; y < m_blockArea.Height; y++)
            {
                a = new Position(x, y);
                for (int d = 0; d < 2; d++)
                {
                    b = new Position(x + d, y + 1 - d);
                    if (!m_blockArea.IsInside(b))
                    {
                        continue;
                    }
                    // Tries the swap on colours only and swaps them back, so no object moves; both
                    // cells must hold blocks, which is the case on a settled or freshly filled
                    // board.
                    SwapColors(a, b);
                    bool ok = IsMatchAt(a) || IsMatchAt(b);
                    SwapColors(a, b);
                    if (ok)
                    {
                        return true;
                    }
                }
            }
        }
        a = b = Position.UnAvailablePos;
        return false;
    }

    void SwapColors(Position a, Position b)
    {
        LogicBlock la = m_blockArea.GetBlock(a), lb = m_blockArea.GetBlock(b);
        TBlockColor c = la.color;
        la.color = lb.color;
        lb.color = c;
    }

    bool HasMove()
    {
        Position a, b;
        return FindMove(out a, out b);
    }

    bool EatMatches()
    {
        List<Position> matched = FindMatches();
        if (matched.Count == 0)
        {
            return false;
        }
        // Each cascade pass raises the combo, and with it the per-block score, and is recorded as
        // the best combo in the statistics.
        m_combo++;
        LocalUser.Current.GameStatistics.MaxCombo = Math.Max(LocalUser.Current.GameStatistics.MaxCombo, m_combo);
        EatBlocks(matched, BlockScore * m_combo);
        return true;
    }

    /// <summary>Takes the blocks off the board (they fade for EatTime), scores them and counts them for the targets.</summary>
    void EatBlocks(List<Position> list, int score)
    {
        // Count of eaten blocks per colour, passed to Collect once for each colour.
        Dictionary<TBlockColor, int> eaten = new Dictionary<TBlockColor, int>();
        int total = 0;
        foreach (Position p in list)
        {
            GameBlock b = Block(p);
            // The cell becomes null so Fall fills it, while the object stays in m_eating and
            // fades.
            m_blockArea.SetBlock(p, null);
            b.SetDim(true);
            m_eating.Add(b);
            // A pet may change each block's score.
            total += PetManager.Singleton != null ? PetManager.Singleton.AddPetScore(b.color, score) : score;
            int n;
            eaten.TryGetValue(b.color, out n);
            eaten[b.color] = n + 1;
            LastGetProgressPos = p;
        }
        m_timer = EatTime;
        m_phase = Phase.Eat;
        m_progress += total;
        HeadChangeProgress(total);
        foreach (KeyValuePair<TBlockColor, int> kv in eaten)
        {
            Collect(kv.Key, kv.Value);
        }
    }

    void Collect(TBlockColor color, int count)
    {
        int[] shown = CollectShown();
        for (int i = 0; i < 4; i++)
        {
            // need is what a slot still lacks: with a target of 20, 18 collected and 5 eaten, 2
            // are added and the slot reaches 20. Each slot of this colour is counted on its own.
            int need = GlobalVars.CurStageData.CollectCount[i] - PlayingStageData.CollectCount[i];
            if (PlayingStageData.CollectColors[i] == color && need > 0)
            {
                PlayingStageData.CollectCount[i] += Math.Min(need, count);
                shown[i] = PlayingStageData.CollectCount[i];
                if (IsChallenge)
                {
                    UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().PlayCollectAnim(i);
                }
                else
                {
                    UIWindowManager.Singleton.GetUIWindow<UIGameHead>().PlayCollectAnim(i);
                }
            }
        }
        if (ArchivementManager.Instance != null)
        {
            ArchivementManager.Instance.AddEatBlock(color, count);
        }
        // In a challenge the eaten colour also fills the pet's power bar, and a full bar flies an
        // item to the head.
        if (IsChallenge && PetManager.Singleton.NeedCollectPower(color))
        {
            UIGameChallengeHead head = UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>();
            bool gotItem = PetManager.Singleton.CollectPowerInGame(color, count);
            head.RefreshPetCollectPorgress(color);
            head.PlayPetPowerCollectAnim(color);
            if (gotItem)
            {
                head.FlyItemAnim(color);
            }
        }
    }

    /// <summary>The eaten blocks go; the blocks above fall into the gaps and new ones drop in from above the board.</summary>
    void Fall()
    {
        foreach (GameBlock b in m_eating)
        {
            b.Destroy();
        }
        m_eating.Clear();
        for (int x = 0; x < m_blockArea.Width; x++)
        {
            int empty = 0;
            // Scans from the bottom row (Height - 1) upward, counting gaps and dropping each block
            // by that many cells: in a column of 5 with cells 4 and 2 empty, cell 3 moves to 4 and
            // cells 1 and 0 move to 3 and 2.
            for (int y = m_blockArea.Height - 1; y >= 0; y--)
            {
                GameBlock b = Block(new Position(x, y));
                if (b == null)
                {
                    empty++;
                }
                else if (empty > 0)
                {
                    m_blockArea.SetBlock(new Position(x, y), null);
                    m_blockArea.SetBlock(new Position(x, y + empty), b);
                    b.SetCell(new Position(x, y + empty), false);
                }
            }
            // Fills the top empty cells with new blocks.
            for (int y = 0; y < empty; y++)
            {
                GameBlock b = new GameBlock(m_gameArea.transform, RandomColor());
                // Placed at once empty rows above the board, then sent to its cell, so new blocks
                // slide in from above in the same order.
                b.SetCell(new Position(x, y - empty), true);
                b.SetCell(new Position(x, y), false);
                m_blockArea.SetBlock(new Position(x, y), b);
            }
        }
        // Once the blocks have landed, Update looks for the lines the fall made.
        m_phase = Phase.Fall;
    }

    /// <summary>The board is still and has no line: finish the item's use, then see whether the game goes on.</summary>
    void Settle()
    {
        m_phase = Phase.Idle;
        m_combo = 0;
        m_idleTime = 0;
        // Cleared before the call so the callback runs once, even if it starts another move.
        if (m_exchangeDone != null)
        {
            Action done = m_exchangeDone;
            m_exchangeDone = null;
            done();
        }
        // A flow already in the sugar crush or ended takes no more end checks.
        if (m_gameFlow != TGameFlow.EGameState_Playing)
        {
            return;
        }
        bool bombed = false;
        ForEachBlock(b => bombed |= b.m_isTimeBomb && b.m_timeBombStep <= 0);
        // Checked first, so reaching the target with the last step wins even though no steps are
        // left, and even if a bomb went off.
        if (IsTargetReached())
        {
            m_gameFlow = TGameFlow.EGameState_SugarCrushAnim;
            m_timer = SugarCrushStepTime;
        }
        else if (bombed)
        {
            // A bomb that goes off on the last step gives the combined reason.
            EndWithFailure(PlayingStageData.StepLimit <= 0 ? TGameFailReason.StepLimitAndTimeBombIsBombed : TGameFailReason.TimeBombIsBombed);
        }
        else if (PlayingStageData.StepLimit <= 0)
        {
            EndWithFailure(TGameFailReason.StepLimit);
        }
        else if (!HasMove())
        {
            // A board with no possible move is reshuffled.
            PlayAutoResortEffect();
        }
    }

    /// <summary>Every collect target reached; a stage without collect targets needs the first star's score.</summary>
    bool IsTargetReached()
    {
        bool hasCollect = false;
        for (int i = 0; i < 4; i++)
        {
            // Targets with a count of 0 are not targets.
            if (GlobalVars.CurStageData.CollectCount[i] > 0)
            {
                hasCollect = true;
                if (PlayingStageData.CollectCount[i] < GlobalVars.CurStageData.CollectCount[i])
                {
                    return false;
                }
            }
        }
        // A stage with collect targets is won only when all of them are reached; one without them
        // needs the first star's score.
        return hasCollect || m_progress >= PlayingStageData.StarScore[0];
    }

    /// <summary>The game stops and UIGameEnd offers more steps (or bomb time); giving up calls PlayEndGameAnim(false).</summary>
    void EndWithFailure(TGameFailReason reason)
    {
        m_failReason = reason;
        m_gameFlow = TGameFlow.EGameState_End;
        GameState.Instance.PopUpGameEndUI();
    }

    /// <summary>After the target: each step left gives bonus score, then the stage is won.</summary>
    void SugarCrushStep()
    {
        // One step is turned into bonus per call, and Update calls again after SugarCrushStepTime:
        // 4 steps left give +1200 over 4 calls, and the fifth call wins.
        if (PlayingStageData.StepLimit > 0)
        {
            PlayingStageData.StepLimit--;
            m_progress += StepBonusScore;
            m_timer = SugarCrushStepTime;
            HeadChangeStep();
            HeadChangeProgress(StepBonusScore);
        }
        else
        {
            OnStageWin();
        }
    }

    void OnStageWin()
    {
        PlayEndGameAnim(true);
        int star = 1;
        // StarScore[1] and [2] raise the stars: with [1000, 3000, 5000] and a score of 3500 the
        // result is 2 stars.
        while (star < 3 && m_progress >= PlayingStageData.StarScore[star])
        {
            star++;
        }
        if (IsChallenge)
        {
            // A challenge stage adds its score to the run and returns without hearts or stage
            // records.
            ChallengeManager.CurrChallengeScore += m_progress;
            GameState.Instance.PopUpChallengeStageUI(true);
            return;
        }
        HeartManager.ExitStageRecoverHeart();
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            RiddleManager.Singleton.PassCurrentSubLevel(star, m_progress);
        }
        else
        {
            RecordStageWin(star);
        }
        Timer.AddDelayFunc(1f, GlobalVars.GotoMap);
    }

    /// <summary>Saves the stars and score of a won map stage and opens the next one (the map moves the head there).</summary>
    void RecordStageWin(int star)
    {
        LocalUser u = LocalUser.Current;
        int n = GlobalVars.CurStageNum;
        // Keeps the best stars and score; n - 1 because stage numbers start at 1.
        u.StageStars[n - 1] = Math.Max(u.StageStars[n - 1], star);
        u.StageScores[n - 1] = Math.Max(u.StageScores[n - 1], m_progress);
        DB.SetIntArray("StageStars", u.StageStars);
        DB.SetIntArray("StageScores", u.StageScores);
        u.SumStars();
        // Only the first win of a stage moves progress forward.
        if (u.FinishedStageCount < n)
        {
            u.FinishedStageCount = n;
            DB.SetInt("FinishedStageCount", n);
            // The next stage opens only if this was the latest open one, is not the last stage,
            // and is not a blocker level.
            if (u.StageAvailableCount == n && n < CapsConfig.TotalStageCount && !MapController.IsBlockerLevel(n))
            {
                u.StageAvailableCount = n + 1;
                DB.SetInt("StageAvailableCount", n + 1);
            }
            if (MapController.Instance.IsAreaFirstStage())
            {
                GlobalVars.NeedPlayArearTip = 1;
                DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
            }
            u.NeedMoveHeadToNextStage = 1;
            DB.SetInt("NeedMoveHeadToNextStage", 1);
        }
        if (ArchivementManager.Instance != null)
        {
            ArchivementManager.Instance.RefreshArchivement();
        }
    }
    #endregion

    #region items and other callers
    /// <summary>Reshuffles the blocks (they move to their new cells) until there is no line and there is a move.</summary>
    public void PlayAutoResortEffect()
    {
        if (m_blockArea == null)
        {
            return;
        }
        List<GameBlock> blocks = new List<GameBlock>();
        // Expects a full board, since null cells are skipped.
        ForEachBlock(b => blocks.Add(b));
        for (int tries = 0; ; tries++)
        {
            // Swaps each position with one drawn by m_random, so a seed gives the same reshuffle.
            for (int i = blocks.Count - 1; i > 0; i--)
            {
                int j = m_random.Next(0, i + 1);
                GameBlock t = blocks[i];
                blocks[i] = blocks[j];
                blocks[j] = t;
            }
            for (int i = 0; i < blocks.Count; i++)
            {
                // i maps to (i / Height, i % Height), column by column, as in Snapshot.
                m_blockArea.SetBlock(new Position(i / m_blockArea.Height, i % m_blockArea.Height), blocks[i]);
            }
            // After 50 tries the board is recoloured: FillNoMatch leaves no line and a move, so
            // the check below passes and the loop ends.
            if (tries >= 50)
            {
                FillNoMatch();
            }
            if (FindMatches().Count == 0 && HasMove())
            {
                break;
            }
        }
        for (int i = 0; i < blocks.Count; i++)
        {
            // Moves each object (not rapid) to the cell the shuffle gave it.
            blocks[i].SetCell(new Position(i / m_blockArea.Height, i % m_blockArea.Height), false);
            blocks[i].Refresh();
        }
        // The Fall phase finds no line and settles, so the end checks run again.
        m_phase = Phase.Fall;
    }

    public bool CanHammerEat(Position pos)
    {
        return IsMoveAble() && m_blockArea.GetBlock(pos) != null;
    }

    public void HammerEat(Position pos)
    {
        if (!CanHammerEat(pos))
        {
            return;
        }
        // Items are undoable too; combo 1 scores the eaten block at BlockScore, and cascades that
        // follow continue from 1, so the next pass is times 2.
        SaveHistory();
        m_combo = 1;
        EatBlocks(new List<Position> { pos }, BlockScore);
    }

    public void ItemEatAColor(TBlockColor color)
    {
        List<Position> list = new List<Position>();
        for (int x = 0; x < m_blockArea.Width; x++)
        {
            for (int y = 0; y < m_blockArea.Height; y++)
            {
                if (m_blockArea.GetColor(x, y) == color)
                {
                    list.Add(new Position(x, y));
                }
            }
        }
        // No blocks of the colour, or a board that cannot move, uses nothing.
        if (list.Count == 0 || !IsMoveAble())
        {
            return;
        }
        SaveHistory();
        m_combo = 1;
        EatBlocks(list, BlockScore);
    }

    /// <summary>The back layer (jelly, ice) of a cell; the plain stages have none.</summary>
    public Transform GetBackTrans(Position pos)
    {
        // Always null here, so callers must expect no back layer.
        return null;
    }

    public void AddStep(int step)
    {
        // Changes only StepLimit; PlayAddStepAnim shows it.
        PlayingStageData.StepLimit += step;
    }

    /// <summary>Shows the steps added (by an item or a purchase) on the head's step counter.</summary>
    public void PlayAddStepAnim()
    {
        HeadChangeStep();
    }

    public void AddTimeBombCountDownStep(int step)
    {
        // Also reaches bombs that already went off (step 0), which then count down again.
        ForEachBlock(b =>
        {
            if (b.m_isTimeBomb)
            {
                b.m_timeBombStep += step;
                b.Refresh();
            }
        });
    }

    /// <summary>The bombs that went off grow and show it; returns how long that takes.</summary>
    public float PlayTimeBombBombedAnimation()
    {
        ForEachBlock(b =>
        {
            if (b.m_isTimeBomb && b.m_timeBombStep <= 0)
            {
                b.m_blockTransform.localScale = new Vector3(1.5f, 1.5f, 1f);
                b.Refresh();
            }
        });
        // A fixed second, which callers can wait on.
        return 1f;
    }

    public int GetProgress()
    {
        return m_progress;
    }

    public bool IsStageFinish()
    {
        // True only at End, not during the sugar crush.
        return m_gameFlow == TGameFlow.EGameState_End;
    }

    public TGameFlow GetGameFlow()
    {
        return m_gameFlow;
    }

    public void SetGameFlow(TGameFlow flow)
    {
        // No other state changes with it.
        m_gameFlow = flow;
    }

    public TGameFailReason GetFailReason()
    {
        return m_failReason;
    }

    public void SetGameFailReason(TGameFailReason reason)
    {
        m_failReason = reason;
    }

    public void PauseGame()
    {
        // Stops both FixedUpdate and Update, so m_timer and the moving blocks freeze.
        m_paused = true;
    }

    /// <summary>Goes on after a window; the bars hidden by HideUI come back while the game is still played.</summary>
    public void ResumeGame(bool force = false)
    {
        m_paused = false;
        if (m_uiHidden && m_gameFlow == TGameFlow.EGameState_Playing)
        {
            ShowUI();
        }
    }

    /// <summary>The game is over: the board dims and the statistics count a win or a loss (giving up after running out of steps is NoStep; a game quit by the player then offers UIRetry).</summary>
    public void PlayEndGameAnim(bool win)
    {
        m_gameFlow = TGameFlow.EGameState_End;
        // Hides the bars, the help point and any selection.
        HideUI();
        StatisticsData.StageStatistics stats = LocalUser.Current.GameStatistics.GetStageStatistics();
        stats.EndPlay();
        if (win)
        {
            stats.WinCount++;
        }
        else
        {
            stats.FaileCount++;
            // A plain or out-of-steps failure is recorded as NoStep; other reasons are kept.
            if (m_failReason == TGameFailReason.None || m_failReason == TGameFailReason.StepLimit)
            {
                m_failReason = TGameFailReason.NoStep;
            }
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                RiddleManager.Singleton.StatisticsGameFailed(m_failReason);
            }
            if (m_failReason == TGameFailReason.QuitBySelf)
            {
                // quit by the player (GameState.QuitGame): after the failed banner, as UIGameEnd's give-up does
                Timer.AddDelayFunc(1.3f, () => GameState.Instance.PopUpRetryUI(true));
            }
        }
        // Dims every block still on the board.
        ForEachBlock(b => b.SetDim(true));
    }

    /// <summary>The board moves up while UIGameEnd shows its tall offer board, and back down.</summary>
    public void GameEndTweenUp(bool up)
    {
        // Moves the board 150 units up, or back to 0.
        m_gameArea.transform.localPosition = new Vector3(0, up ? 150f : 0f, 0);
    }

    /// <summary>Hides the game's head and bottom bars, the help point and a chosen block (at the end, or under a shop window).</summary>
    public void HideUI()
    {
        ClearHelpPoint();
        // A selection or press that was left over must not come back when the UI returns.
        CancelExchangeBlock();
        m_pressPos = Position.UnAvailablePos;
        if (IsChallenge)
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().HideWindow(true);
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().HideWindow(true);
        }
        UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().HideWindow(true);
        m_uiHidden = true;
    }

    /// <summary>Shows the bars; the head stays away while the bottom bar is choosing an item's target (it hid the head).</summary>
    void ShowUI()
    {
        UIGameBottom bottom = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
        // While the bottom bar is choosing an item's target the head stays hidden, but the bottom
        // bar itself is shown.
        if (!bottom.IsItemShown && IsChallenge)
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().ShowWindow();
        }
        else if (!bottom.IsItemShown)
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().ShowWindow();
        }
        bottom.ShowWindow();
        m_uiHidden = false;
    }

    /// <summary>Undoes the last move or item: the board, steps, score and targets as they were before it.</summary>
    public void CtrlZ()
    {
        if (m_history.Count == 0)
        {
            return;
        }
        Snapshot s = m_history.Pop();
        // Blocks still fading are destroyed; their cells are null, so a new object is made for
        // them below.
        foreach (GameBlock b in m_eating)
        {
            b.Destroy();
        }
        m_eating.Clear();
        for (int x = 0; x < m_blockArea.Width; x++)
        {
            for (int y = 0; y < m_blockArea.Height; y++)
            {
                Position p = new Position(x, y);
                GameBlock b = Block(p) ?? new GameBlock(m_gameArea.transform, TBlockColor.None);
                // The same index as in SaveHistory.
                int i = x * m_blockArea.Height + y;
                b.color = s.colors[i];
                // -1 marks a cell without a time bomb.
                b.m_isTimeBomb = s.bombs[i] >= 0;
                b.m_timeBombStep = Math.Max(0, s.bombs[i]);
                // Placed at once, with no glide.
                b.SetCell(p, true);
                b.SetSelected(false);
                b.SetDim(false);
                b.Refresh();
                m_blockArea.SetBlock(p, b);
            }
        }
        // Passes the change to the head (negative when undoing a scoring move) before the stored
        // score is restored.
        HeadChangeProgress(s.progress - m_progress);
        m_progress = s.progress;
        PlayingStageData.StepLimit = s.steps;
        HeadChangeStep();
        int[] shown = CollectShown();
        for (int i = 0; i < 4; i++)
        {
            // Restores both the play counts and the head's shown counts.
            shown[i] = PlayingStageData.CollectCount[i] = s.collect[i];
        }
        if (IsChallenge)
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().RefreshTarget();
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().RefreshTarget();
        }
        m_phase = Phase.Idle;
        m_first = Position.UnAvailablePos;
        m_exchangeDone = null;
        // Back to playing, so undoing the move that ended the game resumes it.
        m_gameFlow = TGameFlow.EGameState_Playing;
        m_failReason = TGameFailReason.None;
    }

    /// <summary>Takes the board away (the game's result stays readable for the windows after it).</summary>
    public void ClearGame()
    {
        if (m_blockArea != null)
        {
            ForEachBlock(b => b.Destroy());
        }
        foreach (GameBlock b in m_eating)
        {
            b.Destroy();
        }
        m_eating.Clear();
        if (m_helpPoint != null)
        {
            UnityEngine.Object.Destroy(m_helpPoint);
        }
        // A null board stops Update and FixedUpdate until Init builds a new one.
        m_blockArea = null;
        m_history.Clear();
        m_started = false;
        m_moving = false;
        m_phase = Phase.Idle;
        m_first = m_pressPos = Position.UnAvailablePos;
        m_exchangeDone = null;
    }
    #endregion

    #region helpers
    GameBlock Block(Position pos)
    {
        // Every block on this board is a GameBlock, so the cast holds.
        return (GameBlock)m_blockArea.GetBlock(pos);
    }

    /// <summary>
    /// Skips empty cells, such as eaten blocks waiting for Fall.
    /// </summary>
    void ForEachBlock(Action<GameBlock> action)
    {
        for (int x = 0; x < m_blockArea.Width; x++)
        {
            for (int y = 0; y < m_blockArea.Height; y++)
            {
                GameBlock b = Block(new Position(x, y));
                if (b != null)
                {
                    action(b);
                }
            }
        }
    }

    TBlockColor RandomColor()
    {
        // Drawn from m_random, so the seed decides the colour of every new block.
        return (TBlockColor)m_random.Next(1, PlayingStageData.ColorCount + 1);
    }

    /// <summary>New colours for every block, row by row, with no line of three, until the board has a move.</summary>
    void FillNoMatch()
    {
        // Repeated until HasMove finds a move, so the board never starts without one.
        do
        {
            for (int y = 0; y < m_blockArea.Height; y++)
            {
                for (int x = 0; x < m_blockArea.Width; x++)
                {
                    TBlockColor c;
                    // A colour is drawn again while it would finish a line with the two cells to
                    // its left or the two above; cells later in the order are checked when their
                    // own turn comes.
                    do
                    {
                        c = RandomColor();
                    } while ((x >= 2 && m_blockArea.GetColor(x - 1, y) == c && m_blockArea.GetColor(x - 2, y) == c)
                             || (y >= 2 && m_blockArea.GetColor(x, y - 1) == c && m_blockArea.GetColor(x, y - 2) == c));
                    m_blockArea.GetBlock(new Position(x, y)).color = c;
                }
            }
        } while (!HasMove());
    }

    void SaveHistory()
    {
        int n = m_blockArea.Width * m_blockArea.Height;
        Snapshot s = new Snapshot { colors = new TBlockColor[n], bombs = new int[n], collect = (int[])PlayingStageData.CollectCount.Clone(),
                                    steps = PlayingStageData.StepLimit, progress = m_progress };
        for (int i = 0; i < n; i++)
        {
            LogicBlock b = m_blockArea.GetBlock(new Position(i / m_blockArea.Height, i % m_blockArea.Height));
            s.colors[i] = b.color;
            // -1 marks a cell without a bomb; otherwise the steps left are stored.
            s.bombs[i] = b.m_isTimeBomb ? b.m_timeBombStep : -1;
        }
        m_history.Push(s);
    }

    int[] CollectShown()
    {
        // The head window owns this array and it is written in place.
        return IsChallenge ? UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().m_collectCountToShow
                           : UIWindowManager.Singleton.GetUIWindow<UIGameHead>().m_collectCountToShow;
    }

    void HeadChangeStep()
    {
        if (IsChallenge)
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().OnChangeStep(PlayingStageData.StepLimit);
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().OnChangeStep(PlayingStageData.StepLimit);
        }
    }

    void HeadChangeProgress(int change)
    {
        if (IsChallenge)
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().OnChangeProgress(change);
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().OnChangeProgress(change);
        }
    }
    #endregion
}
