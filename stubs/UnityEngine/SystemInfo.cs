// Stand-in for UnityEngine.SystemInfo (Unity engine): facts about the device this runs on.
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = Environment.MachineName.ToLowerInvariant() + "-0000";
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static int graphicsShaderLevel => 30;
    }
}
