// Stand-in for Unity's Time on simulated frames of 1/60 s, for running the game headless on .NET.
namespace UnityEngine
{
    public static class Time
    {
        const float Frame = 1f / 60f;
        static double scaledTime;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime => Frame * timeScale;
        public static float unscaledDeltaTime => Frame;
        /// <summary>
        /// Unity defaults this to 0.02 s; here it is one simulated frame.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = Frame;
        public static int frameCount { get; private set; }
        public static float time => (float)scaledTime;
        public static double timeAsDouble => scaledTime;
        public static float unscaledTime => frameCount * Frame;
        /// <summary>
        /// This is frames times 1/60 s here, not the real clock that Unity reads.
        /// </summary>
        public static float realtimeSinceStartup => frameCount * Frame;

        internal static void Advance()
        {
            scaledTime += (double)Frame * timeScale;
            frameCount++;
        }

        internal static void ResetTime()
        {
            scaledTime = 0;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = Frame;
        }
    }
}
