/*
 * Holds a fixed set of event keys as static instances of a class that cannot be built elsewhere,
 * and converts each one implicitly to its string. This lets GameEvents pass them straight to
 * AnalyticsCenter.SendEvent. It also lets GameAnalyticsProvider compare incoming keys against them
 * with String.Equals.
 */
using System;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Tools.Unity;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public sealed class CommonEventName
    {
        private readonly String _eventName;
        public static CommonEventName StartGame = new CommonEventName("START_GAME");
        public static CommonEventName EndGame = new CommonEventName("END_GAME");
        public static CommonEventName ShowInterstitial = new CommonEventName("SHOW_INTERSTITIAL");
        public static CommonEventName ShowRewarded = new CommonEventName("SHOW_REWARDED");

        public static CommonEventName BuyProduct = new CommonEventName("BUY_PRODUCT");

        public static CommonEventName InAppTransactionLaunched = new CommonEventName("IAP_LAUNCHED");
        public static CommonEventName InAppTransactionSucceeded = new CommonEventName("IAP_SUCCEEDED");
        public static CommonEventName InAppTransactionFailed = new CommonEventName("IAP_FAILED");

        public static CommonEventName EarnedExperience = new CommonEventName("EARNED_EXPERIENCE");
        public static CommonEventName EarnedResources = new CommonEventName("EARNED_RESOURCES");
        public static CommonEventName SpentResources = new CommonEventName("SPENT_RESOURCES");

        private CommonEventName(string eventName)
        {
            _eventName = eventName;
        }

        /// <summary>
        /// Lets an instance stand wherever a string is expected; e must not be null.
        /// </summary>
        public static implicit operator string(CommonEventName e)
        {
            return e._eventName;
        }

    }
}
