/// <summary>
/// A window's states: Hide, then PlayingShowEffect, Show, PlayingHideEffect.
/// </summary>
public enum UIWindowStateEnum
{
    Hide,
    PlayingShowEffect,
    Show,
    PlayingHideEffect,
}
