/// <summary>
/// A pet the player owns: its level and, in a game, the power it has collected.
/// </summary>
public class PetObj
{
    public PetData petData;
    public int level;
    public int collectPower;
    public bool waitingToUseItem;
}
