/*
 * Keeps a registry of named save modules in local cache and syncs them with the server. AddModule
 * registers a module and restores it from cache at once. The global getters and setters all go
 * through the module stored under "default". Pull asks the server for every registered key, resets
 * and fills each matching module, caches all modules, and then waits for every module's
 * CustomInit. Push caches before it posts, so local storage is written even when the request
 * fails.
 */
using System;
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;

namespace AlreNor.Services.CustomUserData {
    public static class UserDataSaver {
        private static readonly string PullRoute = "/custom_user_data/get";
        private static readonly string PushRoute = "/custom_user_data/send";

        private static readonly string KEY_CACHE = "USER_DATA";

        /// <summary>
        /// Keyed by container id; each key is also the name sent to the server and the suffix of
        /// its cache key.
        /// </summary>
        private static Dictionary<string, DataSave> modules = new Dictionary<string, DataSave>();

        public static Dictionary<string, DataSave> Modules {
            get { return modules; }
            set { modules = value; }
        }

        /// <summary>
        /// If the key already exists, the existing module is returned and nothing is restored
        /// again. The cast is direct, so asking for a different type under an existing key throws
        /// InvalidCastException.
        /// </summary>
        public static T AddModule<T>(string key) where T : DataSave, new() {
            if (modules.ContainsKey(key)) return (T) modules[key];
            
            // Create Module and add it
            var module = new T();
            modules.Add(key, module);
            
            // Restoring from Cache
            RestoreFromCache(key);
            
            return (T) modules[key];
        }

        /// <summary>
        /// Returns null when the key was never added. Unlike AddModule, it creates nothing and
        /// reads no cache.
        /// </summary>
        public static T GetModule<T>(string key) where T : DataSave {
            DataSave module;
            if (modules.TryGetValue(key, out module)) return (T) module;
            return null;
        }

        #region For Local & Server Storage

        private static readonly string GLOBAL_KEY = "default";

        /// <summary>
        /// The global module is created and restored from cache the first time any global getter,
        /// setter or delete is called.
        /// </summary>
        private static GlobalSave GetGlobalSave() {
            return AddModule<GlobalSave>(GLOBAL_KEY);
        }

        public static bool GlobalDataHasKey(string key) {
            return GetGlobalSave().HasKey(key);
        }

        public static void DeleteGlobalData(string key) {
            GetGlobalSave().DeleteKey(key);
        }

        public static void DeleteGlobalData() {
            GetGlobalSave().Reset();
        }

        #region SETTERS

        private static void SetNode(string key, JSONNode value) {
            GetGlobalSave().Set(key, value);
        }

        public static void SetString(string key, string value) {
            SetNode(key, value);
        }

        public static void SetInt(string key, int value) {
            SetNode(key, value);
        }

        public static void SetFloat(string key, float value) {
            SetNode(key, value);
        }

        #endregion

        #region GETTERS

        /// <summary>
        /// The public getters rely on the JSON library's implicit conversions between JSONNode and
        /// string, int and float, both for the default and for the result.
        /// </summary>
        private static JSONNode GetNode(string key, JSONNode defaultValue) {
            return GetGlobalSave().Get(key, defaultValue);
        }

        public static string GetString(string key, string defaultValue = null) {
            return GetNode(key, defaultValue);
        }

        public static int GetInt(string key, int defaultValue = 0) {
            return GetNode(key, defaultValue);
        }

        public static float GetFloat(string key, float defaultValue = 0f) {
            return GetNode(key, defaultValue);
        }
        #endregion

        #endregion

        #region Connect with the server

        /// <summary>
        /// Only modules registered before this call are requested, because their keys are read
        /// here. Modules added later are left out of this sync.
        /// </summary>
        public static IPromise<bool> Pull() {
            var param = new JSONObject();
            var containerIds = new JSONArray();
            foreach (var key in modules.Keys) {
                containerIds.Add(key);
            }

            param.Add("containers_id", containerIds);

            return RequestHandler.Post(PullRoute, param)
                .Then(response => {
                    var jsonResponse = response.Data;
                    // If there is no data, reject.
                    if (!jsonResponse.Has("custom_user_data"))
                        return Promise<bool>.Rejected(new Exception("No Custom User Data"));

                    // There is data, so we set data
                    Init(jsonResponse["custom_user_data"].AsObject);

                    // And we prepare the list of promise for all custom Init functions
                    List<IPromise<bool>> promises = new List<IPromise<bool>>();
                    // CustomInit runs on every registered module, including ones the server sent
                    // no data for. The result is true only once all of them resolve.
                    foreach (var module in modules.Values) {
                        promises.Add(module.CustomInit());
                    }

                    // Wait for all of them
                    return Promise<bool>.All(promises).Then(results => true);
                });
        }

        public static IPromise<APIResponse> Push() {
            Cache();
            
            var param = new JSONObject();
            // Holds every registered module, not only the changed ones.
            param.Add("custom_user_data", ToJSON());

            return RequestHandler.Post(PushRoute, param);
        }

        public static IPromise<APIResponse> Push(string key) {
            return Push(new[] {key});
        }

        /// <summary>
        /// Keys that are not registered are skipped both when caching and when building the
        /// payload, so an unknown key sends an empty entry list.
        /// </summary>
        public static IPromise<APIResponse> Push(string[] keys) {
            Cache(keys);
            
            var param = new JSONObject();
            param.Add("custom_user_data", ToJSON(keys));

            return RequestHandler.Post(PushRoute, param);
        }
        #endregion

        public static void Reset(string key) {
            DataSave module;
            if (modules.TryGetValue(key, out module)) {
                module.Reset();
            }
        }
        
        #region Cache Functions

        /// <summary>
        /// For the key "iap" this gives "USER_DATA_iap".
        /// </summary>
        public static string GetCacheKey(string key) {
            return KEY_CACHE + "_" + key;
        }

        public static void Cache() {
            // Cache all modules
            foreach (var kvp in modules) {
                kvp.Value.Cache(GetCacheKey(kvp.Key));
            }
        }

        /// <summary>
        /// This is a linear search by equality. The module is cached under the key of the first
        /// entry that matches it.
        /// </summary>
        public static void Cache(DataSave module) {
            if (!modules.ContainsValue(module)) return;

            // Find the right module to cache only this module
            foreach (var kvp in modules) {
                if (!kvp.Value.Equals(module)) continue;
                kvp.Value.Cache(GetCacheKey(kvp.Key));
                break;
            }
        }

        public static void Cache(string key) {
            if (!modules.ContainsKey(key)) return;
            modules[key].Cache(GetCacheKey(key));
        }

        public static void Cache(string[] keys) {
            foreach (var key in keys) {
                Cache(key);
            }
        }

        public static void RestoreFromCache(bool forceReset = false) {
            // Restore all modules from the cache
            foreach (var key in modules.Keys) {
                RestoreFromCache(key, forceReset);
            }
        }

        public static void RestoreFromCache(string key, bool forceReset = false) {
            // Restore the specific module from the cache
            if (modules.ContainsKey(key))
                modules[key].Restore(GetCacheKey(key), forceReset);
        }

        #endregion

        #region Json Helpers

        /// <summary>
        /// Server keys with no registered module are ignored. Each matching module is reset before
        /// Init so that fields missing from the server data do not keep old values. Afterwards
        /// every module is cached, not only the ones that were updated.
        /// </summary>
        private static void Init(JSONObject json) {
            foreach (var key in json.Keys) {
                if (!modules.ContainsKey(key)) continue;
                modules[key].Reset();
                modules[key].Init(json[key].AsObject);
            }
            
            // Cache Everything
            Cache();
        }

        private static JSONObject ToJSON() {
            var json = new JSONObject();

            foreach (var kvp in modules) {
                json.Add(kvp.Key, kvp.Value.ToJSON());
            }

            return json;
        }

        private static JSONObject ToJSON(string[] keys) {
            var json = new JSONObject();

            foreach (var key in keys) {
                if (!modules.ContainsKey(key)) continue;
                json.Add(key, modules[key].ToJSON());
            }

            return json;
        }
        #endregion
    }
}
