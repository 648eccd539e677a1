/// <summary>
/// A social platform's sign-in as SocialLoginManager drives it. This base signs in nowhere: the player is never
/// authorized; platform adapters (FBLoginAdapter) override it.
/// </summary>
public class SocialLoginAdapter
{
    /// <summary>The player's id on the platform ("" when not signed in).</summary>
    public virtual string GetSocialLoginID()
    {
        return string.Empty;
    }

    public virtual bool IsAuthorizedValid()
    {
        return false;
    }

    /// <summary>Starts the sign-in; it ends with SocialLoginManager.ChangeSDKState(LoginingToKii or Failed).</summary>
    public virtual void Authorize(int platform)
    {
    }

    public virtual void CancelAuthorize()
    {
    }

    public virtual void SaveAuthorizeState()
    {
    }

    public virtual void RefreshHead()
    {
    }
}
