/// <summary>
/// The table of the game's texts, made once at start; the texts themselves come from Localization.
/// </summary>
public class TextTable
{
}
