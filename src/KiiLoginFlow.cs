/// <summary>
/// Step of the cloud login that runs (or failed) last; RetryAutoLogin starts again from it.
/// </summary>
public enum KiiLoginFlow
{
    None,
    TryLoginAccount,
    TryLoginWithToken,
    TryRegisterUser,
    TryGetShareData,
    EndLogin,
}
