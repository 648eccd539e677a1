// Stand-in for UnityEngine.Debug (Unity engine): the console log, one line on stdout per message.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object s_Lock = new object();
        static void Write(string kind, object message)
        {
            string s = message == null ? "Null" : message.ToString();
            // Line breaks become spaces and no stack trace is added, unlike Unity's console, which
            // keeps both.
            lock (s_Lock) Console.Out.WriteLine("[" + kind + "] " + s.Replace("\r", "").Replace('\n', ' '));
        }
        public static void Log(object message) => Write("log", message);
        public static void LogWarning(object message) => Write("warning", message);
        public static void LogError(object message) => Write("error", message);
        public static void LogException(Exception e) => LogException(e, null);
        public static void LogException(Exception e, Object context)
        {
            string at = e.StackTrace == null ? "" : " " + e.StackTrace.TrimStart().Split('\n')[0].Trim();
            Write("error", e.GetType().Name + ": " + e.Message + at);
        }
    }
}
