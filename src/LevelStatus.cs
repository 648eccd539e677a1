/// <summary>
/// Stage results as the challenge code names them: none is a game not lost (no TGameFailReason).
/// </summary>
public static class LevelStatus
{
    public const TGameFailReason none = TGameFailReason.None;
}
