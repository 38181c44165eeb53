/*
 * Passes every event key and parameter set unchanged to Unity Analytics CustomEvent and reports
 * ready while Unity Analytics is enabled; Init has nothing to do.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public class UnityAnalytics : IAnalyticsProvider
    {

        public bool IsReady
        {
            get { return UnityEngine.Analytics.Analytics.enabled; }
        }

        public void Init()
        {
        }

        public void SendEvent(string key, Dictionary<string, object> parameters = null)
        {
            UnityEngine.Analytics.Analytics.CustomEvent(key, parameters);
        }
    }
}
