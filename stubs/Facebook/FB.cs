// Stand-in for the Facebook Unity SDK (Facebook.Unity.FB): initialised, never logged in (a login answers cancelled on
// the next frame); app events are logged as one Debug.Log line each and nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    public interface ILoginResult
    {
        bool Cancelled { get; }
        string Error { get; }
    }

    public static class FB
    {
        class CancelledLogin : ILoginResult
        {
            public bool Cancelled { get { return true; } }
            public string Error { get { return null; } }
        }

        public static bool IsInitialized { get { return true; } }

        public static bool IsLoggedIn { get { return false; } }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Debug.Log("[Facebook] login: cancelled (no Facebook here)");
            if (callback != null) EngineLoop.Post(() => callback(new CancelledLogin()));
        }

        public static void LogOut() { }

        public static void LogPurchase(float logPurchase, string currency)
        {
            Debug.Log("[Facebook] LogPurchase " + logPurchase + " " + currency);
        }
    }
}
