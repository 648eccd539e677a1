/// <summary>
/// The game's languages (GameEnviroment.CurLanguage); the name is the Localization column. Chinese is 0.
/// </summary>
public enum Language
{
    Chinese,
    English,
    Thailand,
    French,
}
