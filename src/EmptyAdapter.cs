/// <summary>
/// The social sign-in of no platform (SocialLoginManager's adapter before one is chosen): never signed in.
/// </summary>
public class EmptyAdapter : SocialLoginAdapter
{
}
