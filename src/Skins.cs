/// <summary>
/// Skin names as the challenge head names them.
/// </summary>
public static class Skins
{
    public const SkinName Default = SkinName.Default;
}
