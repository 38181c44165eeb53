// Stand-in for UnityEngine's Time: advanced by StandIn.Step only.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static float unscaledTime { get; internal set; }

        /// <summary>The stepped unscaled time (no wall clock in the stand-in).</summary>
        public static float realtimeSinceStartup
        {
            get { return unscaledTime; }
        }

        public static int frameCount { get; internal set; }

        public static float timeScale { get; set; } = 1f;
    }
}
