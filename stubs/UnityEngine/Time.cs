// Stand-in for UnityEngine.Time (Unity engine): game time, advanced by EngineLoop.Frame(), never wall time.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_Unscaled, s_FixedTime;
        internal static float s_DeltaTime;
        internal static int s_FrameCount;
        static float s_TimeScale = 1f;

        public static float time => (float)s_Time;
        public static float deltaTime => s_DeltaTime;
        public static float realtimeSinceStartup => (float)s_Unscaled;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = value < 0f ? 0f : value; } }
        public static int frameCount => s_FrameCount;
    }
}
