/// <summary>
/// Skin names as the challenge map names them.
/// </summary>
public static class Enum_Skin
{
    public const SkinName Candy = SkinName.CandyWorld;
}
