using System;
using System.Collections.Generic;

namespace AlreNor.Services.DevTools.EventListener
{
    /// <summary>
    /// Typed values sent to subscribers; a new subscriber hears only values sent after it.
    /// </summary>
    public class Notification<T> : IDisposable
    {
        private readonly List<Action<T>> _listeners = new List<Action<T>>();

        /// <summary>
        /// Notifies every subscriber, even when the value is unchanged.
        /// </summary>
        public void SetValueAndForceNotify(T value)
        {
            foreach (Action<T> listener in _listeners.ToArray())
                listener(value);
        }

        /// <summary>
        /// Disposing the result ends the subscription.
        /// </summary>
        public IDisposable Subscribe(Action<T> onNext)
        {
            _listeners.Add(onNext);
            return new Subscription(() => _listeners.Remove(onNext));
        }

        /// <summary>
        /// Ends every subscription.
        /// </summary>
        public void Dispose()
        {
            _listeners.Clear();
        }

        private class Subscription : IDisposable
        {
            private readonly Action _dispose;

            public Subscription(Action dispose)
            {
                _dispose = dispose;
            }

            public void Dispose()
            {
                _dispose();
            }
        }
    }
}
