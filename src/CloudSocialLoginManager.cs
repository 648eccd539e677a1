using System;

/// <summary>
/// Brings the player's cloud data in after a social sign-in: public data, friends and messages of the account.
/// </summary>
public static class CloudSocialLoginManager
{
    /// <summary>Reloads the account's shared data; callback runs when it ends, loaded or not.</summary>
    public static void ImportSocialDatas(Action callback)
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
        {
            callback();
            return;
        }
        CloudStore.Instance.RefreshPublicData(CloudLoginManager.Instance.CurrentUser, callback, callback);
    }
}
