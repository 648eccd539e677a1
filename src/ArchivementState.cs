/// <summary>
/// An achievement's state; a later state wins when local and server data are merged (Math.Max).
/// </summary>
public enum ArchivementState
{
    Collecting,
    CanGetReward,
    Finished,
}
