// Stands in for UnityEngine.Debug, LogType and StackTraceLogType: logs to stdout/stderr and Application's log events.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum StackTraceLogType { None, ScriptOnly, Full }

    public static class Debug
    {
        static readonly object gate = new object();

        internal static void Write(LogType type, string message, string stackTrace, string printed = null)
        {
            lock (gate)
            {
                bool err = type == LogType.Error || type == LogType.Assert || type == LogType.Exception;
                var w = err ? Console.Error : Console.Out;
                w.WriteLine(printed ?? (stackTrace.Length == 0 ? message : message + "\n" + stackTrace));
                w.Flush();
            }
            Application.Raise(message, stackTrace, type);
        }

        static void Log(LogType type, object message)
        {
            string trace = Application.StackTraceFor(type) ? new StackTrace(2, true).ToString() : "";
            Write(type, message?.ToString() ?? "Null", trace);
        }

        public static void Log(object message) => Log(LogType.Log, message);
        /// <summary>
        /// The context is ignored here and in the other context overloads, unlike Unity, which
        /// links the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) => Log(LogType.Log, message);
        public static void LogWarning(object message) => Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Log(LogType.Warning, message);
        public static void LogError(object message) => Log(LogType.Error, message);
        public static void LogError(object message, Object context) => Log(LogType.Error, message);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
            => Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "", exception.ToString());

        public static void Assert(bool condition) { if (!condition) Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Log(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) Log(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Log(LogType.Assert, message); }

        /// <summary>
        /// Neither draw call does anything here, unlike Unity, which draws the line in the Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }
}
