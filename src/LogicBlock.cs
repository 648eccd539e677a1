/// <summary>
/// A block as the board logic sees it: its colour and, for a time bomb, the steps left before it goes off.
/// </summary>
public class LogicBlock
{
    public TBlockColor color;
    /// <summary>Steps left before this time bomb goes off; 0 for a block that is no bomb.</summary>
    public int m_timeBombStep;
    public bool m_isTimeBomb;
}
