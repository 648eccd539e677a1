/// <summary>
/// Language names as the store names them.
/// </summary>
public static class SupportLanguageEnum
{
    public const Language SLE_French = Language.French;
}
