using System;
using System.Collections;
using System.Collections.Generic;
using AlreNor.Tools.Unity;
using UnityEngine;

namespace AlreNor.Services.DevTools
{
    /// <summary>
    /// Delays and actions run in order as one coroutine on the MainThreadExecutor, so a sequence
    /// outlives the object that made it.
    /// </summary>
    public class Sequence
    {
        private readonly List<IEnumerator> _steps = new List<IEnumerator>();

        public static Sequence Create()
        {
            return new Sequence();
        }

        /// <summary>
        /// Waits in scaled time.
        /// </summary>
        public Sequence AddDelay(float seconds)
        {
            return Add(Delay(seconds));
        }

        /// <summary>
        /// Waits in unscaled time, which the time scale does not stretch.
        /// </summary>
        public Sequence AddRealTimeDelay(float seconds)
        {
            return Add(RealTimeDelay(seconds));
        }

        public Sequence AddFrameDelay(int frames)
        {
            return Add(FrameDelay(frames));
        }

        public Sequence AddAction(Action action)
        {
            return Add(Call(action));
        }

        /// <summary>
        /// Starts after delay scaled seconds; with no delay, the steps up to the first wait run at once.
        /// </summary>
        public void Run(float delay = 0)
        {
            MainThreadExecutor.ExecuteCoroutine(Play(delay));
        }

        private Sequence Add(IEnumerator step)
        {
            _steps.Add(step);
            return this;
        }

        private IEnumerator Play(float delay)
        {
            if (delay > 0)
                yield return new WaitForSeconds(delay);

            foreach (IEnumerator step in _steps)
            {
                while (step.MoveNext())
                    yield return step.Current;
            }
        }

        private static IEnumerator Delay(float seconds)
        {
            yield return new WaitForSeconds(seconds);
        }

        private static IEnumerator RealTimeDelay(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end)
                yield return null;
        }

        private static IEnumerator FrameDelay(int frames)
        {
            for (int i = 0; i < frames; i++)
                yield return null;
        }

        private static IEnumerator Call(Action action)
        {
            action();
            yield break;
        }
    }
}
