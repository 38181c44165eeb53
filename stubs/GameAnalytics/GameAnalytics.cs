// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): each call writes one log line.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus
    {
        Start,
        Complete,
        Fail
    }

    public enum GAResourceFlowType
    {
        Source,
        Sink
    }

    public class GameAnalytics : MonoBehaviour
    {
        /// <summary>
        /// Every call here only writes a log line; the GameAnalytics SDK sends its events to the
        /// GameAnalytics servers.
        /// </summary>
        public static void Initialize()
        {
            Debug.Log("GameAnalytics: Initialize");
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
        {
            Debug.Log("GameAnalytics: Progression " + progressionStatus + " " + progression01 + " " + progression02);
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03, int score)
        {
            Debug.Log("GameAnalytics: Progression " + progressionStatus + " " + progression01 + " " + progression02 + " " + progression03 + " score " + score);
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Debug.Log("GameAnalytics: Resource " + flowType + " " + currency + " " + amount + " " + itemType + " " + itemId);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Debug.Log("GameAnalytics: Design " + eventName + " " + eventValue);
        }
    }
}
