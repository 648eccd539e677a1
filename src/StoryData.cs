/// <summary>
/// A line of story shown in UIStory: a head sprite and a text (AreaTips.txt, BlockerTips.txt).
/// </summary>
public class StoryData
{
    /// <summary>The blocker stage (or map area) the line belongs to.</summary>
    public int BlockStage;
    public string Img;
    public string Content;
}
