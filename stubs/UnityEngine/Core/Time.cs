// Stands in for UnityEngine.Time: 1/60 s of game time a frame, as fast as the loop runs.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float m_timeScale = 1f;

        public static float fixedDeltaTime { get; set; } = 1f / 60f;
        /// <summary>
        /// Unity measures each frame's real duration, but here every frame counts as exactly 1/60
        /// s, however long it actually took.
        /// </summary>
        public static float unscaledDeltaTime => 1f / 60f;
        public static float deltaTime => unscaledDeltaTime * m_timeScale;
        public static float timeScale { get => m_timeScale; set => m_timeScale = value < 0 ? 0 : value; }
        public static int frameCount { get; private set; }
        public static double timeAsDouble { get; private set; }
        public static float time => (float)timeAsDouble;
        public static double unscaledTimeAsDouble { get; private set; }
        public static float unscaledTime => (float)unscaledTimeAsDouble;
        public static double realtimeSinceStartupAsDouble => clock.Elapsed.TotalSeconds;
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void BeginFrame()
        {
            if (frameCount > 0)
            {
                timeAsDouble += deltaTime;
                unscaledTimeAsDouble += unscaledDeltaTime;
            }
            frameCount++;
        }
    }
}
