/// <summary>
/// Readable text of an AdsRuleState, for the ad log.
/// </summary>
public static class AdsRuleStateHelper
{
    /// <summary>
    /// Maps each of the four named states to a short phrase for the ad log; any other value, such
    /// as a number cast to the enum, falls through to its ToString.
    /// </summary>
    public static string ExchangeDesc(AdsRuleState state)
    {
        switch (state)
        {
            case AdsRuleState.Success:
                return "can show";
            case AdsRuleState.Closed:
                return "closed by the server";
            case AdsRuleState.OverPopCount:
                return "shown as often as allowed today";
            case AdsRuleState.InPopSpace:
                return "shown too short a time ago";
        }
        // Reached only for values outside the four cases: (AdsRuleState)7 prints "7".
        return state.ToString();
    }
}
