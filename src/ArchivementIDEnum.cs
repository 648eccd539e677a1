/// <summary>
/// Achievement ids (column 2 of Archivement.txt). Only the ids the code names are listed; the others are numbers.
/// </summary>
public enum ArchivementIDEnum
{
    StartChallengeCount = 13,
    PassChallengeCount = 14,
    SentimentCount = 15,
    PetTotalLevelUp = 16,
}
