/// <summary>
/// A reward shown on the map at a stage (LevelRewards.txt, read by MapController).
/// </summary>
public class LevelRewards
{
    public string spriteName;
    public string describe;
    public GameRewards rewards;
}
