/*
 * Maps event keys onto GameAnalytics calls. START_GAME and END_GAME become progression events, and
 * EARNED_RESOURCES and SPENT_RESOURCES become resource events. IAP_SUCCEEDED is dropped, and every
 * other key becomes a design event. It always reports ready; Init creates the GameAnalytics
 * component on a new GameObject and initializes the SDK.
 */
using System;
using System.Collections.Generic;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Analytics;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public class GameAnalyticsProvider : IAnalyticsProvider
    {
        public bool IsReady
        {
            get { return true; }
        }
        
        public void Init()
        {
            GameObject gameAnalytics= new GameObject("GameAnalytics");
            gameAnalytics.AddComponent<GameAnalytics>();
            GameAnalytics.Initialize ();
        }

        public void SendEvent(string key, Dictionary<string, object> parameters)
        {
            if (String.Equals(key, CommonEventName.StartGame))
            {
                // progression01 must be present or the lookup throws; GameEvents sends the stage
                // number, converted here to text.
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, parameters["progression01"].ToString(), parameters.ContainsKey("progression02") ? parameters["progression02"].ToString() : null);
            }
            else if (String.Equals(key, CommonEventName.EndGame))
            {
                string status = (string) parameters["status"];
                // Any status other than "fail" counts as Complete; score defaults to 0 when
                // absent.
                GameAnalytics.NewProgressionEvent(status.Equals("fail") ? GAProgressionStatus.Fail : GAProgressionStatus.Complete, parameters["progression01"].ToString(), parameters.ContainsKey("progression02") ? parameters["progression02"].ToString() : null, null, parameters.ContainsKey("score") ? Convert.ToInt32(parameters["score"]) : 0);
            }
            else if (String.Equals(key, CommonEventName.InAppTransactionSucceeded))
            {
            }
            else if (String.Equals(key, CommonEventName.EarnedResources) || String.Equals(key, CommonEventName.SpentResources))
            {
                GameAnalytics.NewResourceEvent(
                    String.Equals(key, CommonEventName.EarnedResources) 
                        ? GAResourceFlowType.Source 
                        : GAResourceFlowType.Sink, 
                    (string)parameters["name"], 
                    (float)parameters["amount"],
                    (string)parameters["itemType"], 
                    (string)parameters["itemId"]);
            }
            else
            {
                // Example: "stage score:3" with value 12 becomes a design event of that key and
                // 12; keys without "value", such as "buy:sword", get 1.
                GameAnalytics.NewDesignEvent(key, parameters.ContainsKey("value") ? (float)parameters["value"] : 1);
            }

        }
    }
}
