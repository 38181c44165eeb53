/*
 * Fetches an object, a list or a string-keyed map of JSON-based models through one promise chain.
 * Each public method hands Load a build function that turns a JSON node into its result and, when
 * filePath is given, a readFile fallback. Load tries the cache, then the request, then the
 * fallback, and caches whatever succeeds.
 */
using System;
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using RSG;

namespace AlreNor.Services.DevTools
{
    /// <summary>
    /// Loads JSON-based objects from, in order: the DataCache entry at cacheKey (unless
    /// forceReset), the backend (the result is response.Data[dataKey], or all of Data when dataKey
    /// is null), and, when the backend fails and filePath is given, that StreamingAssets file; the
    /// result is then cached under cacheKey.
    /// </summary>
    public static class DataLoader
    {
        /// <summary>
        /// Builds one T from the object node, and the fallback reads a StreamingAssets object.
        /// </summary>
        public static IPromise<T> GetOne<T>(string path, string dataKey = null, JSONObject data = null, string cacheKey = null,
            bool needSDKInitialized = true, string filePath = null, bool isAdmin = false, bool noCredentials = false,
            bool forceReset = false, bool useAppSlug = true, FormFile file = null) where T : JSONBasedClass, new()
        {
            return Load(path, dataKey, data, cacheKey, needSDKInitialized, isAdmin, noCredentials, forceReset, useAppSlug, file,
                node => node.AsObject.ConvertInto<T>(),
                filePath == null ? null : () => StreamingAssets.GetObject(filePath).Then(json => json.ConvertInto<T>()));
        }

        /// <summary>
        /// The file holds an array with one element per item.
        /// </summary>
        public static IPromise<List<T>> GetList<T>(string path, string dataKey = null, JSONObject data = null, string cacheKey = null,
            bool needSDKInitialized = true, string filePath = null, bool isAdmin = false, bool noCredentials = false,
            bool forceReset = false, bool useAppSlug = true, FormFile file = null) where T : JSONBasedClass, new()
        {
            return Load(path, dataKey, data, cacheKey, needSDKInitialized, isAdmin, noCredentials, forceReset, useAppSlug, file,
                node => node.AsArray.ConvertIntoList<T>(),
                filePath == null ? null : () => StreamingAssets.GetArray(filePath).Then(json => json.ConvertIntoList<T>()));
        }

        /// <summary>
        /// One item per key of the JSON object.
        /// </summary>
        public static IPromise<Dictionary<string, T>> GetMap<T>(string path, string dataKey = null, JSONObject data = null, string cacheKey = null,
            bool needSDKInitialized = true, string filePath = null, bool isAdmin = false, bool noCredentials = false,
            bool forceReset = false, bool useAppSlug = true, FormFile file = null) where T : JSONBasedClass, new()
        {
            return Load(path, dataKey, data, cacheKey, needSDKInitialized, isAdmin, noCredentials, forceReset, useAppSlug, file,
                node => node.AsObject.ConvertIntoDictionary<T>(),
                filePath == null ? null : () => StreamingAssets.GetObject(filePath).Then(json => json.ConvertIntoDictionary<T>()));
        }

        private static IPromise<R> Load<R>(string path, string dataKey, JSONObject data, string cacheKey, bool needSDKInitialized,
            bool isAdmin, bool noCredentials, bool forceReset, bool useAppSlug, FormFile file,
            Func<JSONNode, R> build, Func<IPromise<R>> readFile) where R : class
        {
            // forceReset skips only this read; the fresh result still overwrites the entry below.
            if (!forceReset && cacheKey != null)
            {
                // An entry still held as raw JSON from the cache file is rebuilt with the same
                // build function and kept, so later calls skip the rebuild.
                R cached = DataCache.Get(cacheKey, false, build);
                if (cached != null)
                    return Promise<R>.Resolved(cached);
            }

            // needSDKInitialized applies only to the plain request, while useAppSlug and
            // noCredentials apply only to the admin one.
            IPromise<APIResponse> request = isAdmin
                ? RequestHandler.PostAsAdmin(path, data, useAppSlug, noCredentials, file)
                : RequestHandler.Post(path, data, needSDKInitialized, file);

            // For example, dataKey "items" builds from response.Data["items"]. A failed request or
            // a throwing build reaches Catch, which reads the file or, with no filePath, passes
            // the error on.
            return request
                .Then(response => build(dataKey == null ? response.Data : response.Data[dataKey]))
                .Catch(error => readFile == null ? Promise<R>.Rejected(error) : readFile())
                .Then(result =>
                {
                    // Only a success reaches here, including a file fallback. It is cached with no
                    // expiry and a deferred save, so fallback data keeps being served until a call
                    // with forceReset.
                    if (cacheKey != null)
                        DataCache.Cache(cacheKey, result, -1, false);
                    return result;
                });
        }
    }
}
