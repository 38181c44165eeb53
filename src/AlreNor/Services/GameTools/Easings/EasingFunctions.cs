using System;

namespace AlreNor.Services.GameTools.Easings
{
    /// <summary>
    /// Easing curves: each maps progress t in [0, 1] to 0 at t = 0 and 1 at t = 1.
    /// </summary>
    public static class EasingFunctions
    {
        public static float Linear(float t)
        {
            return t;
        }

        public static float SineEaseInOut(float t)
        {
            return 0.5f * (1f - MathF.Cos(t * MathF.PI));
        }

        public static float CircularEaseOut(float t)
        {
            return MathF.Sqrt((2f - t) * t);
        }

        /// <summary>
        /// Overshoots and oscillates around 1 before settling.
        /// </summary>
        public static float ElasticEaseOut(float t)
        {
            return MathF.Sin(-13f * MathF.PI / 2f * (t + 1f)) * MathF.Pow(2f, -10f * t) + 1f;
        }
    }
}
