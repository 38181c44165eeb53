using AlreNor.Services.DevTools.Cache;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.MetaGame.Rating
{
    /// <summary>
    /// Asks the player to rate the app. Once rated or declined it never shows again; after "Later"
    /// it lets the set number of requests pass first.
    /// </summary>
    public static class RatingPopUp
    {
        private const string CACHE_KEY = "RATING_STATE";

        private static int _remindAfter;
        private static int _toSkip;

        /// <summary>
        /// remindAfter: how many ShowRatePopUp calls are skipped after a "Later".
        /// </summary>
        public static void Init(int remindAfter)
        {
            _remindAfter = remindAfter;
        }

        /// <summary>
        /// Resolves with RATED, REMIND or DECLINED when a button is pressed; rejects when the popup
        /// is not shown.
        /// </summary>
        public static IPromise<MESSAGE_STATE> ShowRatePopUp(string title, string message)
        {
            int state = DataCache.GetValue(CACHE_KEY, (int)MESSAGE_STATE.OK, false);
            if (state == (int)MESSAGE_STATE.RATED || state == (int)MESSAGE_STATE.DECLINED)
            {
                return Promise<MESSAGE_STATE>.Rejected(new System.Exception("The player already answered the rate popup"));
            }

            if (_toSkip > 0)
            {
                _toSkip--;
                return Promise<MESSAGE_STATE>.Rejected(new System.Exception("The rate popup waits after a remind"));
            }

            var promise = new Promise<MESSAGE_STATE>();
            var popup = new GameObject("RatePopUp");
            AddChild(popup, "Title").AddComponent<Text>().text = title;
            AddChild(popup, "Message").AddComponent<Text>().text = message;
            AddButton(popup, "Rate", MESSAGE_STATE.RATED, promise);
            AddButton(popup, "Later", MESSAGE_STATE.REMIND, promise);
            AddButton(popup, "No", MESSAGE_STATE.DECLINED, promise);
            return promise;
        }

        private static GameObject AddChild(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child;
        }

        private static void AddButton(GameObject popup, string name, MESSAGE_STATE answer, Promise<MESSAGE_STATE> promise)
        {
            AddChild(popup, name).AddComponent<Button>().onClick.AddListener(() =>
            {
                Object.Destroy(popup);
                if (answer == MESSAGE_STATE.RATED)
                {
                    GamingCloud.ApplicationController.GetSelectedApplication()
                        .Then(application => UnityEngine.Application.OpenURL("market://details?id=" + application.AndroidAppId));
                }

                if (answer == MESSAGE_STATE.REMIND)
                {
                    _toSkip = _remindAfter;
                }
                else
                {
                    DataCache.CacheValue(CACHE_KEY, (int)answer, -1, TIME_UNIT.Milliseconds, true);
                }

                promise.Resolve(answer);
            });
        }
    }
}
