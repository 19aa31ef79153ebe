// Stands in for UnityEngine.Application (log events, Quit, paths, platform facts).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { LinuxPlayer = 13 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>
        /// Warnings and plain logs start with no stack trace here, while Unity's player starts
        /// every log type at ScriptOnly.
        /// </summary>
        static readonly StackTraceLogType[] traceTypes =
            { StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.None, StackTraceLogType.None, StackTraceLogType.ScriptOnly };

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
        internal static bool StackTraceFor(LogType type) => traceTypes[(int)type] != StackTraceLogType.None;
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) => traceTypes[(int)logType] = stackTraceType;

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            PlayerLoopRunner.ExitCode = exitCode;
            PlayerLoopRunner.QuitRequested = true;
        }
        /// <summary>
        /// This only logs the link; Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string version => "1.0";
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath
        {
            get
            {
                string home = Environment.GetEnvironmentVariable("HOME") ?? Path.GetTempPath();
                string p = Path.Combine(home, ".config", "unity3d", "Piper", "Piper");
                Directory.CreateDirectory(p);
                return p;
            }
        }
    }
}
