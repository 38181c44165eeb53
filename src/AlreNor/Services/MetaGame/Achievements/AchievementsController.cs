using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.MetaGame.Shop.Model;
using AlreNor.Tools.Extensions;
using RSG;
using System;
using System.Collections.Generic;

namespace AlreNor.Services.MetaGame.Achievements
{
    /// <summary>
    /// Static entry point for achievement progress: every method resolves the catalogue through
    /// GetAll, so local state and the server request run side by side rather than in sequence.
    /// </summary>
    public static class AchievementsController
    {
        #region API CALLS

        public const string API_SET = "/achievements/send";
        public const string API_SET_MULTIPLE = "/achievements/send/multiple";
        public const string API_CLAIM = "/achievements/claim";

        #endregion

        /// <summary>
        /// this method gets the achievement data from the server
        /// </summary>
        /// <param name="forceReset">If true, the server returns a blank list of user values</param>
        /// <returns></returns>
        public static IPromise<AchievementsCatalogue> GetAll(bool forceReset = false)
        {
            // The first argument is always false here; only forceReset is passed through from
            // callers.
            return AchievementsSDK.GetAll(false, forceReset);
        }

        /// <summary>
        /// this method gets a single achievement infos
        /// </summary>
        /// <param name="forceReset">If true, the server returns a blank list of user values</param>
        /// <returns></returns>
        public static IPromise<Achievement> GetOne(string achievementId, bool forceReset = false)
        {
            return GetAll(forceReset).Then(achievementsCatalogue =>
            {
                // Indexes the catalogue dictionary by id, so the promise result depends on how
                // Achievements handles an unknown id.
                return achievementsCatalogue.Achievements[achievementId];
            });
        }

        /// <summary>
        /// This method sends the user achievement value to the server. If the user achievement value gets to a threshold,
        /// an action token will be generated for this threshold.
        /// </summary>
        /// <returns>true if a threshold is reached, false either</returns>
        public static IPromise<bool> SetUserValue(string achievementId, int userValue)
        {
            return SendUserValue(achievementId, userValue, false);
        }

        /// <summary>
        /// This method sends the user achievement value to the server. If the user achievement value gets to a threshold,
        /// an action token will be generated for this threshold.
        /// </summary>
        /// <returns>true if a threshold is reached, false either</returns>
        public static IPromise<bool> IncrementUserValue(string achievementId, int userValue)
        {
            return SendUserValue(achievementId, userValue, true);
        }
        
        /// <summary>
        /// The server request and the local update start together; the returned promise resolves
        /// with the local result once the server request is done too, and rejects with its error.
        /// </summary>
        private static IPromise<bool> SendUserValue(string achievementId, int userValue, bool isIncrement)
        {
            var data = new JSONObject()
            {
                { "key", achievementId },
                { "value", userValue },
                { "increment", isIncrement },
            };
            // Awaited at the end of the local path below, which passes on its rejection.
            IPromise sent = DataLoader.GetOne<JSONObjectClass>(API_SET, data: data).Then(result =>
            {
                //We take data from the server to check if other achievements have been unlocked and update them
                return GetAll().Then(achievementsCatalogue =>
                {
                    // Server values overwrite local ones, which lets other achievements unlocked
                    // server-side show up locally.
                    achievementsCatalogue.UpdateWithUserValues(result.Data["achievements"].AsObject);
                    var actionTokens = result.Data["action_tokens"].AsArray;
                    for (int i = 0; i < actionTokens.Count; i++)
                    {
                        JSONObject actionToken = actionTokens[i].AsObject;
                        
                        // Tokens are always registered under the achievement that was sent, even
                        // when they come from the server's response for others.
                        achievementsCatalogue.RegisterActionToken(achievementId, actionToken["action_id"].AsString, actionToken["action_token"].AsString, actionToken["data"].AsObject["threshold"].AsInt);
                    }
                });
            });
            // Local progress is applied right away without waiting for the server, so the reward
            // check uses only local thresholds.
            return GetOne(achievementId).Then(achievement =>
            {
                bool gotReward = achievement.SendUserValueAndCheckReward(userValue, isIncrement);
                return GetAll().Then(achievementsCatalogue =>
                {
                    // Saved after SendUserValueAndCheckReward so the new value and any generated
                    // token persist.
                    achievementsCatalogue.Save();
                    return sent.Then(() => Promise<bool>.Resolved(gotReward));
                });
            });
        }

        /// <summary>
        /// This api endpoint is to be used only for testing purpose
        /// </summary>
        public static IPromise<bool> SetMultipleUserValues(JSONObject achievementsJson)
        {
            UnityEngine.Debug.LogWarning("This feature should not be used for the moment !");
            var data = new JSONObject
            {
                {"data", achievementsJson}
            };
            
            // Fire-and-forget post; the response is only logged and the returned value is computed
            // locally.
            RequestHandler.Post(API_SET_MULTIPLE, data).Then(result =>
            {
                UnityEngine.Debug.Log(result);
            });
            
            return GetAll().Then(catalogue =>
            {
                bool hasReward = false;
                // Keys missing from the catalogue are skipped instead of failing the whole batch.
                foreach (string key in achievementsJson.Keys)
                {
                    if (!catalogue.Achievements.TryGetValue(key, out Achievement achievement))
                    {
                        UnityEngine.Debug.Log("Achievement not found with key : "+key);
                        continue;
                    }
                    // The call comes first so every achievement is updated even once hasReward is
                    // already true.
                    hasReward = achievement.SendUserValueAndCheckReward(achievementsJson[key].AsInt, false) || hasReward;
                }
                
                catalogue.Save();
                return Promise<bool>.Resolved(hasReward);
            });
        }

        /// <summary>
        /// This method claim the reward for the first available action token of the achievement
        /// </summary>
        public static IPromise<AchievementReward> ClaimReward(string achievementId)
        {
            return GetOne(achievementId).Then(achievement =>
            {
                var data = new JSONObject();
                ShopProductRef prize = null;
                // Takes only the first threshold that holds both an action id and a token; later
                // tokens stay for later claims.
                foreach (var threshold in achievement.Thresholds)
                {
                    if(threshold.ActionId == null || threshold.ActionToken == null)
                        continue;
                    data.Add("action_id", threshold.ActionId);
                    data.Add("action_token", threshold.ActionToken);
                    // The token is cleared locally before the server answers, so a failed claim
                    // does not restore it.
                    threshold.ClearActionToken();
                    prize = threshold.Prize;
                    break;
                }
                
                // No threshold with a token means nothing to claim; the promise rejects instead of
                // calling the server.
                if (prize == null)
                {
                    UnityEngine.Debug.LogError("No reward available");
                    return Promise<AchievementReward>.Rejected(new Exception("No reward available"));
                }

                // Awaited only at the end: the returned reward is built from the local prize, and
                // the server reward updates account and inventory on the side; its rejection is
                // passed on.
                IPromise<AchievementReward> claimed = DataLoader.GetOne<AchievementReward>(API_CLAIM, data: data).Then(achievementReward =>
                {
                    //in case the user profile returned is different from the server user profile we check
                    Account.UpdateUserData(achievementReward.User);

                    //If the user gets a product he already have, the product quantity is incremented, else a new one is created
                    ShopController.UpdateProducts(achievementReward.Products);

                    return achievementReward;
                });

                //once it's done, a combine promise is resolved to add quantities of product and get user profile in case
                //the profile returned by the server would be different, and the achievement is updated and saved
                SelfUser user = null;
                // Filled by the promises below; read only after Promise.All resolves.
                ShopCatalogue shopCatalogue = null;
                var promises = new List<IPromise>
                {
                    Account.GetProfile().Then(profile => { user = profile; }),
                    ShopController.GetCatalogue().Then(catalogue => { shopCatalogue = catalogue; }),
                    GetAll().Then(catalogue => { catalogue.Save(); })
                };
                    
                return Promise.All(promises).Then(() =>
                {
                    // Adds a single unit of the prize taken from the threshold, not products from
                    // the server answer.
                    return shopCatalogue.AddProductQuantity(prize);
                }).Then(shopProduct =>
                {
                    return claimed.Then(granted => new AchievementReward(new List<ShopProduct> { shopProduct }, user));
                });
            });
        }

        /// <summary>
        /// This method sends the user achievement value to the server and check if any threshold is reached.
        /// If so, ther user is automatically offered one or more products in case the user value is high enough.
        /// </summary>
        public static IPromise<AchievementReward> SetUserValueAndClaim(string achievementId, int userValue)
        {
            return SendUserValueAndClaim(achievementId, userValue, false);
        }
        
        /// <summary>
        /// This method sends the user achievement value to the server and check if any threshold is reached.
        /// If so, ther user is automatically offered one or more products in case the user value is high enough.
        /// </summary>
        public static IPromise<AchievementReward> IncrementUserValueAndClaim(string achievementId, int userValue)
        {
            return SendUserValueAndClaim(achievementId, userValue, true);
        }

        private static IPromise<AchievementReward> SendUserValueAndClaim(string achievementId, int userValue, bool increment)
        {
            var data = new JSONObject
            {
                {"key", achievementId},
                {"value", userValue},
                {"increment", increment}
            };
            // Uses the claim variant of the set endpoint; as in SendUserValue this chain is awaited
            // at the end of the local path, which passes on its rejection.
            IPromise<AchievementReward> claimed = DataLoader.GetOne<JSONObjectClass>(API_SET + "/claim", data: data).Then(result =>
            {
                return GetAll().Then(achievementsCatalogue =>
                {
                    achievementsCatalogue.UpdateWithUserValues(result.Data["achievements"].AsObject);
                    List<ShopProduct> products = new List<ShopProduct>(result.Data["products"].AsArray.ConvertIntoList<ShopProduct>());
                    return Account.GetProfile().Then(selfUser =>
                    {
                        // An empty profile object means the server sent no profile, so the cached
                        // one from GetProfile is used instead.
                        SelfUser user = result.Data["profile"].Count != 0
                            ? result.Data["profile"].AsObject.ConvertInto<SelfUser>()
                            : selfUser;
                        
                        var achievementReward = new AchievementReward(products, user);

                        // The account is only overwritten when the server actually sent a profile.
                        if (result.Data["profile"].Count != 0)
                        {
                            //in case the user profile returned is different from the server user profile we check
                            Account.UpdateUserData(achievementReward.User);
                        }
                        
                        //Products are updated to the user inventory
                        ShopController.UpdateProducts(achievementReward.Products);

                        return achievementReward;
                    });
                });
            });
            return GetOne(achievementId).Then(achievement =>
            {
                // Collects every threshold the new value reaches, so one call can yield several
                // rewards.
                var waitingThresholdsRewards = achievement.SendUserValueAndGetThresholds(userValue, increment);
                return GetAll().Then(achievementsCatalogue =>
                {
                    // Saved before the empty check, so progress persists even when no reward is
                    // due.
                    achievementsCatalogue.Save();

                    if (waitingThresholdsRewards.Count == 0)
                        return Promise<AchievementReward>.Rejected(new Exception("No reward for this achievement"));

                    //If any threshold can be recovered, the action tokens are cleared and the product id of thresholds are registered.
                    List<ShopProductRef> prizes = new List<ShopProductRef>();
                    foreach (AchievementThreshold threshold in waitingThresholdsRewards)
                    {
                        // Each token is cleared before the prizes are granted; a later failure
                        // does not restore them.
                        threshold.ClearActionToken();
                        prizes.Add(threshold.Prize);
                        ExternalServices.Analytics.GameEvents.AchievementUnlocked(achievement.Name, threshold.Max);
                    }

                    // Same as the earlier check, since one prize is added per threshold.
                    if (prizes.Count == 0)
                        return Promise<AchievementReward>.Rejected(new Exception("No reward for this achievement"));
                    
                    //once the process above is done, a combine promise is resolved to add quantities of product then get user profile in case
                    //the profile returned by the server would be different, and the achievement is updated and saved
                    SelfUser user = null;
                    ShopCatalogue shopCatalogue = null;
                    var promises = new List<IPromise>
                    {
                        Account.GetProfile().Then(profile => { user = profile; }),
                        ShopController.GetCatalogue().Then(catalogue => { shopCatalogue = catalogue; }),
                        GetAll().Then(catalogue => { catalogue.Save(); })
                    };
                    
                    return Promise.All(promises).Then(() =>
                    {
                        // One AddProductQuantity per prize; Promise.All rejects if any of them
                        // fails.
                        List<IPromise<ShopProduct>> prizePromises = new List<IPromise<ShopProduct>>();
                        foreach (ShopProductRef prize in prizes)
                        {
                            prizePromises.Add(shopCatalogue.AddProductQuantity(prize));
                        }
                        
                        // The result keeps the order of prizes, i.e. the order of the thresholds
                        // returned.
                        return Promise<ShopProduct>.All(prizePromises);
                    }).Then(shopProducts =>
                    {
                        var products = new List<ShopProduct>(shopProducts);
                        var achievementReward = new AchievementReward(products, user);
                        return claimed.Then(granted => achievementReward);
                    });
                });
            });
        }
    }
}
