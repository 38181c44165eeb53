/*
 * Routes analytics events from static calls to the registered providers. The first send or
 * transaction builds a lazily created single instance. Its constructor registers Unity, Facebook
 * and GameAnalytics providers by flag and calls Init on each. It also adds a separate Tenjin
 * component that is used only for transactions. SendEvent does not send at once: it schedules a
 * main-thread coroutine that waits for the instance and for every registered provider to report
 * ready, then gives each provider selected by the mask its own copy of the parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using UnityEngine.Analytics;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public class AnalyticsCenter
    {
        /// <summary>
        /// Created by Init on first use from SendTransaction or WaitForInstance; nothing sets it
        /// back to null.
        /// </summary>
        private static AnalyticsCenter _instance;
        /// <summary>
        /// Keyed by single provider flags. Only UNITY, FACEBOOK and GAME_ANALYTICS get entries, so
        /// mask bits for TENJIN, WEB_GL or ANSWERS select nothing here.
        /// </summary>
        private Dictionary<PROVIDERS, IAnalyticsProvider> _providers;
        /// <summary>
        /// Kept outside _providers, so SendEvent never reaches it; SendTransaction calls its Tenjin
        /// instance directly.
        /// </summary>
        TenjinProvider tenjinProvider;

        [Flags]
        public enum PROVIDERS
        {
            NONE = 0,
            /// <summary>
            /// 63 is the six flag bits below ORed together (1+2+4+8+16+32).
            /// </summary>
            ALL = 63,
            UNITY = 1 << 0,
            FACEBOOK = 1 << 1,
            TENJIN = 1 << 2,
            WEB_GL = 1 << 3,
            ANSWERS = 1 << 4,
            GAME_ANALYTICS = 1 << 5
        }
        public enum ADS_TYPE
        {
            Banner,
            Interstitial,
            Rewarded
        }

        private AnalyticsCenter()
        {
            DefineProviders();
        }

        private static void Init()
        {
            _instance = new AnalyticsCenter();
        }

        protected virtual void DefineProviders()
        {
            _providers = new Dictionary<PROVIDERS, IAnalyticsProvider>();

            _providers.Add(PROVIDERS.UNITY, new UnityAnalytics());
            _providers.Add(PROVIDERS.FACEBOOK, new FacebookAnalytics());

            // The Tenjin component needs a GameObject; DontDestroyOnLoad keeps it, and its pause
            // handler, across scene loads.
            GameObject go = new GameObject("Tenjin");
            tenjinProvider = go.AddComponent<TenjinProvider>();
            MonoBehaviour.DontDestroyOnLoad(go);
            _providers.Add(PROVIDERS.GAME_ANALYTICS, new GameAnalyticsProvider());

            // Init runs once per provider while the instance is being built, before any readiness
            // check in WaitForInstance.
            foreach (IAnalyticsProvider provider in _providers.Values)
            {
                provider.Init();
            }
        }

        public static void SendShowPage(string page)
        {
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                { "Page", page },
            };
            SendEvent("SHOW_PAGE", param, PROVIDERS.ALL);
        }

        /// <summary>
        /// Builds a PRINT_ADS event with Type and an optional Location, merges the caller's
        /// parameters through an Add extension overload, then sends with the given mask.
        /// </summary>
        public static void PrintAds(ADS_TYPE type, string location = null, Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL)
        {
            string key = "PRINT_ADS";
            Dictionary<string, object> param = new Dictionary<string, object>();

            switch (type)
            {
                case ADS_TYPE.Banner:
                    param.Add("Type", "Banner");
                    break;
                case ADS_TYPE.Interstitial:
                    param.Add("Type", "Interstitial");
                    break;
                case ADS_TYPE.Rewarded:
                    param.Add("Type", "Rewarded");
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }

            if (location != null)
            {
                param.Add("Location", location);
            }

            if (parameters != null)
            {
                param.Add(parameters, false);
            }

            SendEvent(key, param, providersMask);
        }

        public static void SendTransaction(string productId, string currencyCode, int quantity, double unitPrice,
            string transactionId = null,
            string receipt = null, string signature = null, PROVIDERS providersMask = PROVIDERS.ALL)
        {

            // Goes to Tenjin directly, whatever providersMask says. The mask only filters the IAP
            // event below. Before any event, the instance is built here.
            if (_instance == null)
            {
                Init();
            }
            // tenjinProvider is set in DefineProviders, and its Awake runs at AddComponent, so
            // after Init the Tenjin instance exists. Quantity, unitPrice, receipt and signature go
            // only to Tenjin; the IAP event below carries just ID and CurrencyCode.
            _instance.tenjinProvider.TenjinInstance.Transaction(productId, currencyCode, quantity, unitPrice, transactionId, receipt, signature);

            Dictionary<string, object> param = new Dictionary<string, object>
            {
                { "ID", productId },
                { "CurrencyCode", currencyCode },
            };
            SendEvent("IAP", param, providersMask);
        }

        public static void SendEvent(string key, float value, PROVIDERS providersMask = PROVIDERS.ALL)
        {
            
            // Counts passed as int also bind here and arrive boxed as float under "value", the
            // type that FacebookAnalytics and GameAnalyticsProvider unbox with (float) casts.
            SendEvent(key, new Dictionary<string, object>
            {
                {"value", value}
            }, providersMask);
        }

        public static void SendEvent(string key, Dictionary<string, object> parameters = null, PROVIDERS providersMask = PROVIDERS.ALL)
        {
            // Returns at once; the event is sent later from a coroutine, so callers get no result
            // or error, and events stay pending while any provider is not ready.
            MainThreadExecutor.ExecuteCoroutine(WaitForInstance(key, parameters, providersMask));
        }

        public static void SendGDPRPopupShowEvent()
        {
            // The mask leaves out only TENJIN, which has no entry in _providers, so every
            // registered provider receives this.
            SendEvent("GDPR popup:show", null, PROVIDERS.UNITY | PROVIDERS.FACEBOOK | PROVIDERS.WEB_GL | PROVIDERS.ANSWERS | PROVIDERS.GAME_ANALYTICS);
        }

        public static void SendGDPRStatusChangedEvent(Ads.GDPR.GDPRConsentType type)
        {

            // The consent type's name follows the colon, which FacebookAnalytics turns into a
            // "name" parameter under the tag "GDPR popup".
            SendEvent("GDPR popup:" + type, null, PROVIDERS.UNITY | PROVIDERS.FACEBOOK | PROVIDERS.WEB_GL | PROVIDERS.ANSWERS | PROVIDERS.GAME_ANALYTICS);
        }

        private static IEnumerator WaitForInstance(string key, Dictionary<string, object> parameters,
            PROVIDERS providersMask = PROVIDERS.ALL)
        {
            // Polls until the instance exists and all registered providers report IsReady,
            // checking every 0.05 seconds; readiness is the only way out, so it keeps waiting
            // while any provider stays unready.
            while (true)
            {
                if (_instance == null)
                {
                    // After building the instance, waits to the end of the frame and loops, so
                    // readiness is checked on a later pass.
                    Init();
                    yield return new WaitForEndOfFrame();
                    continue;
                }
                
                bool isReady = true;
                foreach (IAnalyticsProvider provider in _instance._providers.Values)
                {
                    if (provider.IsReady == false)
                    {
                        isReady = false;
                    }
                }

                if (isReady == true)
                {
                    break;
                }

                yield return new WaitForSeconds(.05f);
            }

            // A null parameter set becomes empty so each provider gets a dictionary to copy.
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }

            // Each selected provider gets its own copy: FacebookAnalytics edits it in place
            // (removes "value", adds "name").
            foreach (KeyValuePair<PROVIDERS, IAnalyticsProvider> provider in _instance._providers)
            {
                // Example: mask UNITY | FACEBOOK (3) skips GAME_ANALYTICS (32), since 3 & 32 is 0.
                if ((providersMask & provider.Key) == 0) continue;
                provider.Value.SendEvent(key, new Dictionary<string, object>(parameters));
            }
        }

    }
}
