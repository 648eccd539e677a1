/// <summary>
/// Small helpers for the game's UI.
/// </summary>
public class GameUitil
{
    /// <summary>The sprite of a color to collect: named after the color as the board's blocks are ("Red"), "RedBig" for the big icon.</summary>
    public static string CollectColorToIcon(TBlockColor color, bool big)
    {
        return big ? color + "Big" : color.ToString();
    }
}
