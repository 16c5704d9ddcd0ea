// Stand-in for UnityEngine.Debug (Unity engine, not rebuilt here): one line a message on standard
// output, prefixed by its level.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object gate = new object();

        static void Write(string level, object message)
        {
            lock (gate)
            {
                Console.Out.WriteLine(level + ": " + (message ?? "Null"));
                Console.Out.Flush();
            }
        }

        public static void Log(object message) => Write("Log", message);
        /// <summary>
        /// The context object is ignored here, unlike Unity, which uses it to highlight that object
        /// when the console entry is selected.
        /// </summary>
        public static void Log(object message, Object context) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogWarning(object message, Object context) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogError(object message, Object context) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);
        public static void LogFormat(string format, params object[] args) => Write("Log", string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write("Warning", string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write("Error", string.Format(format, args));
    }
}
