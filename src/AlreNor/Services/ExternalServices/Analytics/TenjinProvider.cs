using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace AlreNor.Services.ExternalServices.Analytics
{
    /// <summary>
    /// A Unity component rather than a plain provider, because Tenjin is started in Awake and
    /// reconnected on resume. Its IAnalyticsProvider members do nothing.
    /// </summary>
    public class TenjinProvider : MonoBehaviour, IAnalyticsProvider
    {
        private static readonly string API_KEY = "YOUR_TENJIN_API_KEY";

        public BaseTenjin TenjinInstance;

        public bool IsReady
        {
            get { return true; }
        }

        /// <summary>
        /// Unity calls Awake at AddComponent, so TenjinInstance is set as soon as the component
        /// exists.
        /// </summary>
        private void Awake()
        {
            TenjinInstance = Tenjin.getInstance(API_KEY);

            List<string> opts = new List<string>
            {
                "ip_address",
                "advertising_id",
                "developer_device_id",
                "limit_ad_tracking",
                "referrer",
                "iad",
                "os_version",
                "build_id",
                "device",
                "platform",
                "os_version_release",
                "connection_type",
                "timezone",
            };

            TenjinInstance.OptInParams(opts);

            TenjinInstance.Connect();
        }

        void IAnalyticsProvider.Init()
        {
        }

        public void SendEvent(string key, Dictionary<string, object> parameters = null)
        {
        }

        /// <summary>
        /// pause == false means the app returned to the foreground; Connect is sent again on every
        /// resume.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (pause == false)
            {

                TenjinInstance = Tenjin.getInstance(API_KEY);

                TenjinInstance.Connect();
            }
        }
    }
}
