/// <summary>
/// User kinds as the challenge code names them (CloudGameUser.UserType).
/// </summary>
public static class UserEnum
{
    /// <summary>A player who never signed in: an anonymous cloud user.</summary>
    public const KiiUserType Guest = KiiUserType.NewAnonymousUser;
}
