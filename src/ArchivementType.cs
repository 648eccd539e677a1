/// <summary>
/// The kind of an achievement (column 7 of Archivement.txt: 0 normal, 1 challenge).
/// </summary>
public enum ArchivementType
{
}
