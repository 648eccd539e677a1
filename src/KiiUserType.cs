/// <summary>
/// Kind of cloud account, kept in the user's "UserType" attribute.
/// </summary>
public enum KiiUserType
{
    NewAnonymousUser,
    NameChangedUser,
    SocialUser,
}
