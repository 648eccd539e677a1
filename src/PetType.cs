/// <summary>
/// How a pet works: Action pets act in the challenge head, passive pets collect power from blocks of their color.
/// </summary>
public enum PetType
{
    Action,
    PetType_Passive,
}
