// Stand-in for UnityEngine.Application (Unity engine): a Linux player; Quit() asks the EngineLoop to stop.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string s_Persistent = Path.GetFullPath("userdata");
        /// <summary>
        /// The setter exists only in this stub; Unity's persistentDataPath is read-only.
        /// </summary>
        public static string persistentDataPath { get { return s_Persistent; } set { s_Persistent = Path.GetFullPath(value); } }
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isPlaying => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string identifier { get; set; } = "com.example.match3";
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static void Quit() { EngineLoop.QuitRequested = true; }
        /// <summary>
        /// Only logs the address, unlike Unity, which opens it in the system's handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
}
