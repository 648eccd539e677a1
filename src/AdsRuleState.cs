/// <summary>
/// Whether an ad's rule (AdsRule, SDKRule) lets it show now, or why not.
/// </summary>
public enum AdsRuleState
{
    Success,
    Closed,
    OverPopCount,
    InPopSpace,
}
