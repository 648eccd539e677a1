using UnityEngine;

/// <summary>The match-3 play state (GameStateDefaultImpl): the board's area and the windows of a stage.</summary>
public abstract class GameState : State
{
    public static GameState Instance;

    public GameObject GameArea;

    protected bool m_bGameLogicStarted;

    /// <summary>Frames counted after entering the state before the game logic starts; -1 once started.</summary>
    protected int m_waitLoadingCount;

    public abstract void PopUpQuitGameUI(bool confirm = true);

    protected abstract void QuitChallenge(bool submitData = true);

    public abstract void QuitGame();

    public abstract void PopUpGameEndUI();

    public abstract void PopUpGameEndSpecialUI();

    public abstract void PopUpRetryUI(bool bShowReduceHeart);

    public abstract void PopUpChallengeStageUI(bool refresh = true);

    public abstract void PopUpGetItemUI();

    public abstract void PopUpStoreUI(UIStore.StoreTab tabindex = UIStore.StoreTab.COIN, bool popsub = true);

    public abstract void PopNoMoreHeart();

    public abstract void BackToMap();
}
