/// <summary>
/// What a block of the board is: None (no block), the six plain colours that match in lines (a stage uses the first
/// ColorCount of them), and the other collectable kinds that stage targets can name. The value indexes the
/// per-colour counters of the statistics, achievements and pets (1 = the first colour).
/// </summary>
public enum TBlockColor
{
    None = 0,
    NONE = 0,
    Red,
    Yellow,
    Blue,
    Green,
    Purple,
    Orange,
    Biju_Hidden1,
    Biju_Hidden6 = Biju_Hidden1 + 5,
    Nut1,
    Nut2,
    Special_V,
    Special_DoubleBomb,
}
