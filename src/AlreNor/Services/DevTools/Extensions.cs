using System;
using System.Collections;
using AlreNor.Tools.Unity;
using UnityEngine;
using UnityEngine.EventSystems;

namespace AlreNor.Services.DevTools
{
    public static class Extensions
    {
        public static void SetTimeScale(float timeScale)
        {
            Time.timeScale = timeScale;
        }

        /// <summary>
        /// Tweens from "from" to "to" over duration unscaled seconds (so it can tween the time scale
        /// itself), reporting each frame's eased value, then calls onComplete.
        /// </summary>
        public static void CountTo(float from, float to, float duration, Action<float> onUpdate, Action onComplete, Func<float, float> easing)
        {
            MainThreadExecutor.ExecuteCoroutine(Count(from, to, duration, onUpdate, onComplete, easing));
        }

        private static IEnumerator Count(float from, float to, float duration, Action<float> onUpdate, Action onComplete, Func<float, float> easing)
        {
            float start = Time.unscaledTime;
            float progress = 0f;
            while (progress < 1f)
            {
                progress = Math.Min(1f, (Time.unscaledTime - start) / duration);
                onUpdate(from + (to - from) * easing(progress));
                if (progress < 1f)
                    yield return null;
            }
            onComplete?.Invoke();
        }

        /// <summary>
        /// Whether the pointer (mouse or touch) is over a UI object.
        /// </summary>
        public static bool IsTouchOverUIObject(EventSystem eventSystem)
        {
            return eventSystem.IsPointerOverGameObject();
        }

        /// <summary>
        /// Sets a uniform local scale.
        /// </summary>
        public static void SetScale(this Transform transform, float scale)
        {
            transform.localScale = new Vector3(scale, scale, scale);
        }

        /// <summary>
        /// Moves to world height y, keeping x and z.
        /// </summary>
        public static void SetPositionY(this Transform transform, float y)
        {
            Vector3 position = transform.position;
            transform.position = new Vector3(position.x, y, position.z);
        }
    }
}
