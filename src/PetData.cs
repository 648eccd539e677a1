using System.Collections.Generic;

/// <summary>
/// One pet's settings, a row of PetData.txt (read by PetManager).
/// </summary>
public class PetData
{
    public PetEnum id;
    public string name;
    /// <summary>Pet points to level up from each level.</summary>
    public List<int> exps;
    public List<int> golds;
    public PetType type;
    public int rarity;
    public int openStage;
    public PetUnlock unlock;
    public int needPowerPoint;
    public TBlockColor collectColor;
    public int canUseInChallenge;
    public int weight;
}
