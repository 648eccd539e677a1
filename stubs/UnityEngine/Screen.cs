// Stand-in for UnityEngine.Screen and SleepTimeout (Unity engine): a portrait phone screen of 640x1136 unless set.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 640;
        public static int height { get; private set; } = 1136;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; }
    }

    public static class SleepTimeout
    {
        public const int SystemSetting = -2;
    }
}
