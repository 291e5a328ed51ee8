// Stand-in for the Unity engine: Time, driven by PlayerLoop.Step (a fixed frame time).
namespace UnityEngine
{
    public static class Time
    {
        internal static double _time;
        private static double _unscaledTime;

        public static float timeScale { get; set; } = 1f;

        public static float deltaTime => PlayerLoop.FrameTime * timeScale;

        public static float unscaledDeltaTime => PlayerLoop.FrameTime;

        public static float time => (float)_time;

        public static float unscaledTime => (float)_unscaledTime;

        /// <summary>
        /// Unlike Unity, where this is wall-clock time that also moves within a frame, this is the
        /// sum of fixed frame times and changes only in Advance.
        /// </summary>
        public static float realtimeSinceStartup => (float)_unscaledTime;

        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            _time += deltaTime;
            _unscaledTime += unscaledDeltaTime;
            frameCount++;
        }

        internal static void Clear()
        {
            _time = 0;
            _unscaledTime = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
