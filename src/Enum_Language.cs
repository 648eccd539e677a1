/// <summary>
/// Language names as the challenge notice names them.
/// </summary>
public static class Enum_Language
{
    public const Language ChineseSimplified = Language.Chinese;
}
