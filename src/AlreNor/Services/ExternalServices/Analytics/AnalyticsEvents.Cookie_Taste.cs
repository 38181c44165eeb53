/*
 * Turns gameplay, shop, ad and menu actions into analytics events through
 * AnalyticsCenter.SendEvent, building event keys as a tag, a colon and a detail. Static state is
 * kept between calls. StartGame sets the start time of the current game, and EndGame reads it.
 * StartRewarded and CloseRewarded measure the length of the last rewarded ad. CloseMenu uses
 * per-menu open times. Stage progress (the last cleared stage, attempts toward the next one, and
 * replays per stage) is loaded from DataCache on the first EndGame and saved after each stage
 * game.
 */
using System.Collections.Generic;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Libs.JSON;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public static class GameEvents
    {
        /// <summary>
        /// -1 until a stage is completed or loaded from cache, so any stage number from 0 up counts
        /// as new progress at first.
        /// </summary>
        static int lastStageCleared = -1;
        private static string EVENTS_CACHEKEY = "EVENTS_CACHEKEY";

        private static float gameStarted;

        private static bool sawRewarded = false;

        private static float adsStarted;
        private static float adsDelta;

        /// <summary>
        /// Maps a menu name to the Time.unscaledTime of its last OpenMenu; entries are overwritten,
        /// never removed.
        /// </summary>
        private static Dictionary<string, float> startMenuTime = new Dictionary<string, float>();

        /// <summary>
        /// Games ended on stages above lastStageCleared since the last completion; reset to 0 when
        /// such a stage is completed.
        /// </summary>
        private static int numberOfAttempt;
        /// <summary>
        /// Maps a stage number to how often that already cleared stage was replayed. Null until
        /// Init, which also uses it as its once-only load guard.
        /// </summary>
        private static Dictionary<int, int> numberOfRetry;

        /// <summary>
        /// Starts the game clock and clears the ad time; only STAGE games send START_GAME, with the
        /// stage as progression01.
        /// </summary>
        public static void StartGame(GAME_TYPE gameType, int stage = -1, string skinName = null)
        {
            gameStarted = Time.unscaledTime;
            sawRewarded = false;
            adsDelta = 0;

            if (skinName != null)
            {
                AnalyticsCenter.SendEvent("play skin:" + skinName, null);
            }

            if (gameType == GAME_TYPE.STAGE)
            {

                AnalyticsCenter.SendEvent(CommonEventName.StartGame, new Dictionary<string, object>()
                {
                    {"progression01", stage}
                });
            }
        }

        public static void EndGame(GAME_TYPE gameType, COMPLETION_STATUS status, float score, bool isBestScore, string deathItem, int stage = -1, int completion = 1)
        {
            // Loads cached progress on the first call only; numberOfRetry is used below.
            Init();

            // unscaledTime keeps running when Time.timeScale is 0, as FbWraper sets it while the
            // game is hidden, so that time is included.
            var time = Time.unscaledTime - gameStarted;
            var scoreList = new Dictionary<string, object>
            {
                { "value", score}
            };


            if (gameType == GAME_TYPE.STAGE)
            {
                // status is "success" for every value other than FAIL; "score" here carries the
                // completion argument, not the score.
                AnalyticsCenter.SendEvent(CommonEventName.EndGame, new Dictionary<string, object>()
                {
                    {"progression01", stage},
                    {"status", status == COMPLETION_STATUS.FAIL ? "fail" : "success"},
                    {"score", completion}
                });

                AnalyticsCenter.SendEvent("stage score:" + stage, scoreList);

                if (isBestScore)
                {
                    AnalyticsCenter.SendEvent("stage bestscore:" + stage, scoreList);
                }

                // Example: with lastStageCleared 2, each game ended on stage 3 counts attempt 1,
                // 2, and so on. Completing stage 3 sends "stage reached:3", sets lastStageCleared
                // to 3 and resets attempts. Replaying stage 2 then counts "stage retry:2".
                if (lastStageCleared < stage)
                {
                    numberOfAttempt++;

                    AnalyticsCenter.SendEvent("stage attempt:" + stage, numberOfAttempt);

                    if (status == COMPLETION_STATUS.COMPLETE)
                    {
                        AnalyticsCenter.SendEvent("stage reached:" + stage);

                        lastStageCleared = stage;

                        numberOfAttempt = 0;
                    }
                }
                else
                {
                    if (!numberOfRetry.ContainsKey(stage))
                    {
                        numberOfRetry.Add(stage, 1);
                    }
                    else
                    {
                        numberOfRetry[stage]++;
                    }

                    AnalyticsCenter.SendEvent("stage retry:" + stage, numberOfRetry[stage]);
                }

                // Saved after every stage game, so the counts survive restarts.
                Save();

            }
            else
            {
                // Non-stage games use stage only as a suffix; with the default -1 the key is
                // "score:-1".
                AnalyticsCenter.SendEvent("score:" + stage, scoreList);

                if (isBestScore)
                {
                    AnalyticsCenter.SendEvent("bestscore:" + stage, scoreList);
                }
            }

            string timeEvent = gameType == GAME_TYPE.STAGE ? "stage " : "game ";
            timeEvent += "time";

            // Keys are "stage time:N" for stages and plain "game time" otherwise.
            AnalyticsCenter.SendEvent(timeEvent + (gameType == GAME_TYPE.STAGE ? ":" + stage : string.Empty), time);

            // Example: a 90 second stage with a 15 second rewarded ad sends 90 to "stage time:N"
            // and 75 to "stage time no ads:N"; adsDelta holds only the last ad closed, since
            // CloseRewarded assigns rather than adds.
            timeEvent += " no ads";

            // Subtracts the duration of the rewarded ad seen during this game, as measured by
            // StartRewarded and CloseRewarded.
            AnalyticsCenter.SendEvent(timeEvent + (gameType == GAME_TYPE.STAGE ? ":" + stage : string.Empty), (time - adsDelta));

            // Trim removes '(' from both ends only; deathItem must not be null.
            deathItem = deathItem.Trim('(');

            AnalyticsCenter.SendEvent("death item:" + deathItem);
        }

        public static void StarsCollected(int totalCount, int stageCount, int stage = -1)
        {
            // Both counts go through the float SendEvent overload, so they arrive as "value".
            AnalyticsCenter.SendEvent("stars", totalCount);
            AnalyticsCenter.SendEvent("stage stars:" + stage, stageCount);
        }

        /// <summary>
        /// The four keys and their types (string, float, string, string) are what
        /// GameAnalyticsProvider casts to build a resource event.
        /// </summary>
        public static void ResourcesEarned(string name, float amount, string itemType, string itemId)
        {
            AnalyticsCenter.SendEvent(CommonEventName.EarnedResources, new Dictionary<string, object>
            {
                {"name", name},
                {"amount", amount},
                {"itemType", itemType},
                {"itemId", itemId}
            });
        }

        public static void ResourcesSpent(string name, float amount, string itemType, string itemId)
        {
            AnalyticsCenter.SendEvent(CommonEventName.SpentResources, new Dictionary<string, object>
            {
                {"name", name},
                {"amount", amount},
                {"itemType", itemType},
                {"itemId", itemId}
            });
        }

        public static void StartRewarded()
        {
            adsStarted = Time.unscaledTime;
        }

        public static void CloseRewarded(string location)
        {
            // Overwrites any earlier ad duration; the next StartGame clears it again.
            adsDelta = Time.unscaledTime - adsStarted;

            AnalyticsCenter.SendEvent("rewarded seen:" + location);
        }

        public static void SeenInterstitial(string location)
        {
            AnalyticsCenter.SendEvent("interstitial seen:" + location);
        }

        public static void TryBuy(string item)
        {
            AnalyticsCenter.SendEvent("try buy:" + item);
        }

        public static void Bought(string item)
        {
            AnalyticsCenter.SendEvent("buy:" + item);
        }

        public static void FailBuy(string item, string failReason)
        {
            // The reason is appended with no separator, so "sword" and "Timeout" give "error
            // buy:swordTimeout".
            AnalyticsCenter.SendEvent("error buy:" + item + failReason);
        }

        public static void UnlockSkin(string skin)
        {
            AnalyticsCenter.SendEvent("unlock skin:" + skin);
        }

        public static void AchievementUnlocked(string achievement, int value)
        {
            // The value is appended with no separator, so "gold" and 3 give "achievement
            // unlocked:gold3".
            AnalyticsCenter.SendEvent("achievement unlocked:" + achievement + value);
        }

        public static void OpenMenu(string menu)
        {
            AnalyticsCenter.SendEvent("menu open:" + menu);

            if (startMenuTime.ContainsKey(menu))
            {
                startMenuTime[menu] = Time.unscaledTime;
            }
            else
            {
                startMenuTime.Add(menu, Time.unscaledTime);
            }
        }

        public static void CloseMenu(string menu)
        {
            // Needs an earlier OpenMenu for the same name, or the lookup throws
            // KeyNotFoundException; a second CloseMenu measures from the same open time.
            var delta = Time.unscaledTime - startMenuTime[menu];

            AnalyticsCenter.SendEvent("menu time:" + menu, delta);
        }

        private static void Init()
        {
            if (numberOfRetry != null) return;

            numberOfRetry = new Dictionary<int, int>();

            JSONObject retries = DataCache.GetJSONObject(EVENTS_CACHEKEY, false);

            // With nothing cached, counts stay empty and the other fields keep their defaults.
            if (retries == null) return;

            foreach (string key in retries.Keys)
            {
                int stage;
                // Only numeric keys are stage entries; "lastStageCleared" and "numberOfAttempt"
                // fail TryParse and are read separately below.
                if (int.TryParse(key, out stage))
                {
                    numberOfRetry.Add(stage, retries[key]);
                }
            }


            lastStageCleared = retries["lastStageCleared"];
            numberOfAttempt = retries["numberOfAttempt"];
        }

        private static void Save()
        {
            // Example: retries {2:1}, lastStageCleared 3 and 0 attempts are written as
            // {"2":1,"lastStageCleared":3,"numberOfAttempt":0}, the layout Init reads back.
            JSONObject retries = new JSONObject();

            foreach (KeyValuePair<int, int> kv in numberOfRetry)
            {
                retries.Add(kv.Key.ToString(), kv.Value);
            }

            retries.Add("lastStageCleared", lastStageCleared);
            retries.Add("numberOfAttempt", numberOfAttempt);


            DataCache.CacheJSONObject(EVENTS_CACHEKEY, retries, -1L, TIME_UNIT.Milliseconds, false);
        }
    }
}
