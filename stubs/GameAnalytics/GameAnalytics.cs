// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK, GameAnalyticsSDK.Wrapper): each event is logged as one
// Debug.Log line; nothing is sent anywhere.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType { Source = 1, Sink = 2 }

    public enum GAProgressionStatus { Start = 1, Complete = 2, Fail = 3 }

    public static class GameAnalytics
    {
        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
            Debug.Log(string.Format("[GameAnalytics] BusinessEvent {0} {1} {2} {3} {4}", currency, amount, itemType, itemId, cartType));
        }

        /// <summary>
        /// The receipt and signature are ignored and not logged here, unlike the real SDK, which
        /// sends them with the event for validation.
        /// </summary>
        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            Debug.Log(string.Format("[GameAnalytics] BusinessEventGooglePlay {0} {1} {2} {3} {4}", currency, amount, itemType, itemId, cartType));
        }
    }
}

namespace GameAnalyticsSDK.Wrapper
{
    public static class GA_Wrapper
    {
        public static void AddDesignEvent(string eventName)
        {
            Debug.Log("[GameAnalytics] DesignEvent " + eventName);
        }

        public static void AddDesignEvent(string eventName, float eventValue)
        {
            Debug.Log("[GameAnalytics] DesignEvent " + eventName + " = " + eventValue);
        }

        public static void AddProgressionEvent(GAProgressionStatus status, string progression01, string progression02, string progression03)
        {
            Debug.Log(string.Format("[GameAnalytics] ProgressionEvent {0} {1} {2} {3}", status, progression01, progression02, progression03));
        }

        public static void AddResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Debug.Log(string.Format("[GameAnalytics] ResourceEvent {0} {1} {2} {3} {4}", flowType, currency, amount, itemType, itemId));
        }
    }
}
