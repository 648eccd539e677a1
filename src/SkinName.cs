/// <summary>
/// The game's skins (GameEnviroment.CurSkin): each is a build of the game with its own look and products.
/// </summary>
public enum SkinName
{
    Default,
    Cookie,
    CookieCrush,
    CookieBlast,
    CandyWorld,
    CandyMania,
    DessertCrush,
    FairySaga,
    FarmCrush,
    FishCrush,
    JellyCrush,
    JellyJam,
    JewelMania,
}
