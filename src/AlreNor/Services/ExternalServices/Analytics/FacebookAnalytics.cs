/*
 * Forwards events to the Facebook SDK and reports ready only once FB is initialized, which
 * FbWraper starts from Init.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using AlreNor.Tools.Facebook;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public class FacebookAnalytics : IAnalyticsProvider
    {

        public bool IsReady
        {
            get { return FB.IsInitialized; }
        }

        public void Init()
        {
            FbWraper.Init();
        }

        public void SendEvent(string key, Dictionary<string, object> parameters = null)
        {
            bool doCheck = false;
            float? sum = null;

            // Example: "stage score:3" with value 12 logs event "stage score" with valueToSum 12
            // and parameter name "3"; further colon parts become key2, key3.
            string[] data = key.Split(':');

            string tag = data[0];

            if (parameters == null)
            {
                doCheck = true;
                parameters = new Dictionary<string, object>();
            }

            if (data.Length > 1)
            {
                for (int i = 1; i < data.Length; ++i)
                {
                    string keyname = "key" + i;

                    if (i == 1) keyname = "name";

                    parameters[keyname] = data[i];
                }
            }


            if (parameters.ContainsKey("value"))
            {
                // Needs a boxed float, which AnalyticsCenter's float SendEvent overload supplies;
                // "value" is removed so it is not also logged as a parameter.
                sum = (float)parameters["value"];
                parameters.Remove("value");
            }
            else
            {
                doCheck = true;
            }

            // With no parameters given or no "value", the event is logged without a sum.
            if (doCheck)
            {
                FB.LogAppEvent(tag, null, parameters);
            }
            else
            {
                FB.LogAppEvent(tag, sum, parameters);
            }
        }
    }
}
