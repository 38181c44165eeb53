// Stand-in for UnityEngine.Analytics' Analytics (each event writes one Debug.Log line).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static bool enabled = true;

        /// <summary>
        /// Returns void here, unlike Unity's version, which returns an AnalyticsResult.
        /// </summary>
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string data = eventData == null ? "" : string.Join(", ", eventData.Select(pair => pair.Key + "=" + pair.Value));
            Debug.Log("Analytics.CustomEvent " + customEventName + " {" + data + "}");
        }
    }
}
