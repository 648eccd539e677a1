/*
 * Signs in with Facebook for SocialLoginManager and passes the login's outcome back to it through
 * ChangeSDKState.
 */
using System.Collections.Generic;
using Facebook.Unity;

/// <summary>
/// Facebook sign-in for SocialLoginManager.
/// </summary>
public class FBLoginAdapter : SocialLoginAdapter
{
    public override string GetSocialLoginID()
    {
        // The id is read from SocialLoginManager's MyInfo, not from Facebook, and is empty while
        // Facebook is not logged in.
        return IsAuthorizedValid() ? SocialLoginManager.Instance.MyInfo.Id : string.Empty;
    }

    public override bool IsAuthorizedValid()
    {
        return FB.IsLoggedIn;
    }

    public override void Authorize(int platform)
    {
        FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, result =>
        {
            // A cancel, any error text or a still-missing login fails the sign-in; otherwise the
            // next state is logging in to Kii.
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error) || !FB.IsLoggedIn)
                SocialLoginManager.Instance.ChangeSDKState(SocialLoginState.Failed);
            else
                SocialLoginManager.Instance.ChangeSDKState(SocialLoginState.LoginingToKii);
        });
    }

    public override void CancelAuthorize()
    {
        if (FB.IsLoggedIn)
            FB.LogOut();
    }
}
