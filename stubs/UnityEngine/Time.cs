// Stand-in for UnityEngine.Time: the frame clock, advanced by the stand-in frame loop.
namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale { get; set; } = 1f;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float time { get; private set; }

        public static float unscaledTime { get; private set; }

        /// <summary>
        /// Equals unscaledTime, so it moves only with frames, unlike Unity, where it follows the
        /// real clock.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;

        public static int frameCount { get; private set; }

        internal static void Advance(float seconds)
        {
            unscaledDeltaTime = seconds;
            deltaTime = seconds * timeScale;
            unscaledTime += unscaledDeltaTime;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            frameCount = 0;
        }
    }
}
