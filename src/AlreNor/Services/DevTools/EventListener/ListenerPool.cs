using System;
using System.Collections.Generic;
using AlreNor.Tools.Extensions;
using UnityEngine;

namespace AlreNor.Services.DevTools.EventListener
{
    public class ListenerPool
    {
        private readonly Dictionary<string, IDisposable> _notifications = new Dictionary<string, IDisposable>();

        /// <summary>
        /// Gets the named notification, made on first use.
        /// </summary>
        public Notification<T> GetNotification<T>(string name)
        {
            if (!_notifications.TryGetValue(name, out IDisposable notification))
            {
                notification = new Notification<T>();
                _notifications.Add(name, notification);
            }
            return (Notification<T>)notification;
        }

        public void SetValueAndForceNotify<T>(string name, T value)
        {
            GetNotification<T>(name).SetValueAndForceNotify(value);
        }

        /// <summary>
        /// Calls onNext on each notification until owner is destroyed. Notifications carry no
        /// errors, so onError is never called.
        /// </summary>
        public void SubscribeUntilDestroy<T>(string name, GameObject owner, Action<T> onNext, Action<Exception> onError)
        {
            GetNotification<T>(name).Subscribe(onNext).TakeUntilDestroy(owner.transform);
        }

        internal void Dispose()
        {
            foreach (IDisposable notification in _notifications.Values)
                notification.Dispose();
        }
    }
}
