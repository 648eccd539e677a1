/// <summary>
/// Language names as the stage info window names them.
/// </summary>
public static class LanguageSet
{
    public const Language zh_Hans = Language.Chinese;
}
