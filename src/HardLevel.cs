/// <summary>
/// How hard the game plays for the player, from LocalUser.HardScore.
/// </summary>
public enum HardLevel
{
    Easy,
    Normal,
    Hard,
    Master,
}
