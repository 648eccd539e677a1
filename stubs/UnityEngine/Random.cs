// Stand-in for UnityEngine.Random (Unity engine): a seedable random source.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Rng = new System.Random();
        static int s_Seed;
        public static int seed { get { return s_Seed; } set { InitState(value); } }
        public static void InitState(int seed) { s_Seed = seed; s_Rng = new System.Random(seed); }
        public static float value => (float)s_Rng.NextDouble();
        public static int Range(int min, int max) => min >= max ? min : s_Rng.Next(min, max);
        public static float Range(float min, float max) => min + (float)s_Rng.NextDouble() * (max - min);
        public static Vector2 insideUnitCircle { get { float a = Range(0f, Mathf.PI * 2f), r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); } }
    }
}
