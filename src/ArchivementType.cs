/// <summary>
/// The achievement list tab an achievement shows in (column 7 of Archivement.txt).
/// </summary>
public enum ArchivementType
{
    Normal,
    Challenge,
}
