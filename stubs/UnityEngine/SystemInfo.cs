// Stand-in for UnityEngine.SystemInfo (Unity engine): facts about the device this runs on.
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = Environment.MachineName.ToLowerInvariant() + "-0000";
        public static string deviceModel => "Linux PC";
        public static string deviceName => Environment.MachineName;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static int graphicsShaderLevel => 30;
        public static int graphicsMemorySize => 512;
        public static int processorCount => Environment.ProcessorCount;
    }
}
