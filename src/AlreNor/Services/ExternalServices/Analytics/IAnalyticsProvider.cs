/*
 * Analytics backend contract that initialises, reports whether it is ready, and sends named events
 * with an optional dictionary of parameters.
 */
using System.Collections.Generic;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public interface IAnalyticsProvider
    {
        bool IsReady { get; }
        void Init();
        void SendEvent(string key, Dictionary<string, object> parameters = null);
    }
}
