// Stands in for UnityEngine's Screen and Cursor, UnityEngine.Profiling.Profiler and the UnityEngine.Assertions namespace.
namespace UnityEngine
{
    public enum CursorLockMode { None, Locked, Confined }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed here, while Unity gives the size of the current window or screen.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static int maxUsedMemory { get; set; }
        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert { }
}
