// Stand-in for Unity's Time: the frame loop's step, scaled by timeScale; realtimeSinceStartup is a wall clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float scale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        internal static int frameCount { get; private set; }
        public static float timeScale { get { return scale; } set { scale = value < 0 ? 0 : value; } }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            // Unlike Unity, the step is not capped at a maximum delta time, so a long frame passes
            // through whole.
            deltaTime = dt * scale;
            time += deltaTime;
        }
        internal static void Reset() { scale = 1f; deltaTime = unscaledDeltaTime = time = 0f; frameCount = 0; }
    }
}
