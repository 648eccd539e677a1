/// <summary>
/// Makes the server rules of TelviDor's ad platforms and ad ids.
/// </summary>
public static class RuleFactory
{
    public static SDKRule CreateSDKRule(TelviDor.AdPlatform sdk, string appId, bool openRule)
    {
        return new SDKRule(sdk, openRule);
    }

    public static AdsRule CreateADSRule(SDKRule sdkRule, TelviDor.AdPlatform sdk, TelviDor.AdType type, string id, bool openRule)
    {
        return new AdsRule(sdkRule, type, id, openRule);
    }
}
