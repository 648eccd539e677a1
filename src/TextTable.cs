/// <summary>
/// The table of the game's texts; created once at start (the texts themselves come from Localization).
/// </summary>
public class TextTable
{
    public static TextTable Singleton { get; private set; }

    public TextTable()
    {
        Singleton = this;
    }
}
