using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.Money;
using AlreNor.Tools.NET;
using RSG;
using UnityEngine;

namespace AlreNor
{
    /// <summary>
    /// Holds one init promise shared by every caller.
    /// </summary>
    public static class SDK
    {
        private static IPromise<LoginResponse> _initPromise;

        /// <summary>
        /// Initializes the SDK.
        /// </summary>
        /// <param name="autoCreateAccount">If set to <c>true</c> and no account was provided, the SDK will create a new account.</param>
        /// <param name="isSDKInit">If set to <c>true</c>, this resolves immediately.</param>
        public static IPromise<LoginResponse> Init(bool autoCreateAccount = true, bool isSDKInit = false)
        {
            // An init already started without auto-creation resolves valid at once, without
            // waiting for it.
            if (isSDKInit || _initPromise != null && !autoCreateAccount)
            {
                return Promise<LoginResponse>.Resolved(LoginResponse.ValidResponse);
            }
            
            // Later calls reuse this promise, so init runs once; a rejection stays stored and is
            // returned again.
            if (_initPromise != null)
            {
                return _initPromise;
            }
            
            // Promise.All rejects on the first of these to fail.
            List<IPromise> listPromises = new List<IPromise>
            {
                ApplicationController.Init(!autoCreateAccount),
                MoneyController.Init()
            };

            if (!autoCreateAccount)
            {
                _initPromise = Promise.All(listPromises).Then(() =>
                {
                    return Promise<LoginResponse>.Resolved(LoginResponse.ValidResponse);
                });
            }
            else
            {
                _initPromise = Promise.All(listPromises)
                    .Then(() =>
                    {
                        return Account.ReloadMyself(allowCache: true);
                    })
                .Catch((error) => {
                    JSONObject json = new JSONObject();
                    json.Add("team", "faya");

                    return Account.CreateAnonymous(additionnalParameters: json)
                        .Then((LoginResponse data) =>
                        {
                            return Account.ReloadMyself(allowCache: true);
                        });
                })
                    .Then((selfUser) =>
                    {
                        return Promise<LoginResponse>.Resolved(LoginResponse.ValidResponse);
                    })
                .Catch((error) =>
                {
                    Debug.Log(error);
                    return Promise<LoginResponse>.Rejected(error);
                });
            }
            
            return _initPromise;
        }

        /// <summary>
        /// Pings the AlreNor servers.
        /// </summary>
		/// <returns>The server response in the promise.</returns>
        public static IPromise<JSONNode> Ping()
        {
            // The server comes from the workspace settings, so a LOCAL workspace pings this machine.
            return WorkspaceSettings.Get().Then(settings => WebRequest.PostRequest(settings.ProdServerURL, new JSONObject(), 5, null));
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public static void ClearCache()
        {
            DataCache.RemoveAll();
            Session.Instance.Save();
        }
    }
}
