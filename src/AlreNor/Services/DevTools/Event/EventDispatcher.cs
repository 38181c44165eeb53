/*
 * Keeps one multicast delegate per event name, and each trigger calls its listeners in the order
 * they were added.
 */
using System;
using System.Collections.Generic;

namespace AlreNor.Services.DevTools.Event
{
    /// <summary>
    /// Named events with an untyped payload.
    /// </summary>
    public static class EventDispatcher
    {
        private static Dictionary<string, Action<object>> _listeners = new Dictionary<string, Action<object>>();

        public static void AddListener(string eventName, Action<object> listener)
        {
            // A missing name leaves listeners null, and null + listener is just listener, so the
            // first add needs no special case.
            _listeners.TryGetValue(eventName, out Action<object> listeners);
            _listeners[eventName] = listeners + listener;
        }

        public static void Trigger(string eventName, object payload)
        {
            if (_listeners.TryGetValue(eventName, out Action<object> listeners))
                listeners(payload);
        }
    }
}
