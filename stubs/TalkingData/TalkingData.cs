// Stand-in for the TalkingData game analytics SDK (TalkingDataGA, TDGAAccount, AccountType, TDGAItem, TDGAMission,
// TDGAVirtualCurrency, namespace TDAnalyticsExchange): each call is logged as one Debug.Log line; nothing is sent.
using System;
using System.IO;
using UnityEngine;

public enum AccountType { ANONYMOUS = 0, REGISTERED = 1 }

public static class TalkingDataGA
{
    static string s_deviceId;

    public static void OnStart(string appId, string channelId)
    {
        Debug.Log("[TalkingData] OnStart " + appId + " " + channelId);
    }

    public static void OnEnd()
    {
        Debug.Log("[TalkingData] OnEnd");
    }

    // The SDK's id of this device: made once and kept in the data folder, so later starts give the same id.
    public static string GetDeviceId()
    {
        if (s_deviceId == null)
        {
            string path = Path.Combine(Application.persistentDataPath, "TalkingDataDeviceId.txt");
            s_deviceId = File.Exists(path) ? File.ReadAllText(path).Trim() : "";
            if (s_deviceId.Length == 0)
            {
                s_deviceId = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(path, s_deviceId);
            }
        }
        return s_deviceId;
    }
}

public class TDGAAccount
{
    readonly string m_accountId;

    TDGAAccount(string accountId) { m_accountId = accountId; }

    public static TDGAAccount SetAccount(string accountId)
    {
        Debug.Log("[TalkingData] SetAccount " + accountId);
        return new TDGAAccount(accountId);
    }

    public void SetAccountName(string accountName) { Debug.Log("[TalkingData] " + m_accountId + " SetAccountName " + accountName); }

    public void SetAccountType(AccountType type) { Debug.Log("[TalkingData] " + m_accountId + " SetAccountType " + type); }

    public void SetLevel(int level) { Debug.Log("[TalkingData] " + m_accountId + " SetLevel " + level); }

    public void SetGameServer(string gameServer) { Debug.Log("[TalkingData] " + m_accountId + " SetGameServer " + gameServer); }
}

public static class TDGAItem
{
    public static void OnPurchase(string item, int itemNumber, double priceInVirtualCurrency)
    {
        Debug.Log("[TalkingData] Item.OnPurchase " + item + " x" + itemNumber + " for " + priceInVirtualCurrency);
    }

    public static void OnUse(string item, int itemNumber)
    {
        Debug.Log("[TalkingData] Item.OnUse " + item + " x" + itemNumber);
    }
}

public static class TDGAMission
{
    public static void OnBegin(string missionId) { Debug.Log("[TalkingData] Mission.OnBegin " + missionId); }

    public static void OnCompleted(string missionId) { Debug.Log("[TalkingData] Mission.OnCompleted " + missionId); }

    public static void OnFailed(string missionId, string failedCause) { Debug.Log("[TalkingData] Mission.OnFailed " + missionId + " " + failedCause); }
}

public static class TDGAVirtualCurrency
{
    public static void OnChargeRequest(string orderId, string iapId, double currencyAmount, string currencyType, double virtualCurrencyAmount, string paymentType)
    {
        Debug.Log(string.Format("[TalkingData] OnChargeRequest {0} {1} {2} {3} {4} {5}", orderId, iapId, currencyAmount, currencyType, virtualCurrencyAmount, paymentType));
    }

    public static void OnChargeSuccess(string orderId) { Debug.Log("[TalkingData] OnChargeSuccess " + orderId); }

    public static void OnReward(double virtualCurrencyAmount, string reason) { Debug.Log("[TalkingData] OnReward " + virtualCurrencyAmount + " " + reason); }
}

namespace TDAnalyticsExchange
{
    // ActivityManager imports this namespace of the SDK and calls nothing in it; this type only makes it exist.
    public static class TDExchange { }
}
