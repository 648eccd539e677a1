// Stand-in for UnityEngine.Debug (Unity engine): the console log, one line on stdout per message.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild => true;
        static readonly object s_Lock = new object();
        static void Write(string kind, object message)
        {
            string s = message == null ? "Null" : message.ToString();
            lock (s_Lock) Console.Out.WriteLine("[" + kind + "] " + s.Replace("\r", "").Replace('\n', ' '));
        }
        public static void Log(object message) => Write("log", message);
        public static void Log(object message, Object context) => Write("log", message);
        public static void LogFormat(string format, params object[] args) => Write("log", string.Format(format, args));
        public static void LogWarning(object message) => Write("warning", message);
        public static void LogWarning(object message, Object context) => Write("warning", message);
        public static void LogWarningFormat(string format, params object[] args) => Write("warning", string.Format(format, args));
        public static void LogError(object message) => Write("error", message);
        public static void LogError(object message, Object context) => Write("error", message);
        public static void LogErrorFormat(string format, params object[] args) => Write("error", string.Format(format, args));
        public static void LogException(Exception e) => LogException(e, null);
        public static void LogException(Exception e, Object context)
        {
            string at = e.StackTrace == null ? "" : " " + e.StackTrace.TrimStart().Split('\n')[0].Trim();
            Write("error", e.GetType().Name + ": " + e.Message + at);
        }
        public static void Assert(bool condition) { if (!condition) Write("error", "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write("error", message); }
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }
}
