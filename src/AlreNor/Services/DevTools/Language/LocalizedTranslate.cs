/*
 * Keeps one process-wide table from flattened keys to per-language translations and answers
 * lookups from it. Construction first posts to the backend route and reads the local file only if
 * that load yields false. Both loads run asynchronously, so early lookups may find the table
 * empty. GetLocalized needs Init to have run, and when the last backend load failed it starts
 * another one without waiting for it.
 */
using System;
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Unity;
using RSG;
using UnityEngine;
using AlreNor.Tools.NET;
using AlreNor.Services.DevTools.Request;

namespace AlreNor.Services.DevTools.Language
{
    public class LocalizedTranslate
    {
        private static LocalizedTranslate _instance;
        private readonly Dictionary<string, WordTranslation> _translates;
        private bool _backfailed;
        private readonly string _routeToBack;

        private LocalizedTranslate(string route, string path)
        {
            _routeToBack = route;
            _translates = new Dictionary<string, WordTranslation>();
            LoadBack(route).Then(res =>
            {
                if (!res)
                    LoadLocalFile(path);
            }).Catch(Debug.LogError);
        }

        /// <summary>
        /// With no instance and both arguments null, nothing is created. Once an instance exists,
        /// later calls return it and ignore their arguments.
        /// </summary>
        public static LocalizedTranslate Init(string route, string path = null)
        {
            if (_instance == null && route == null && path == null)
                return null;
            return _instance ?? (_instance = new LocalizedTranslate(route, path));
        }

        public static string GetLocalized(string key, string language = null)
        {
            if (_instance == null)
                throw new Exception("LocalizedTranslate not initialized.");

            if (language == null)
                language = LanguageConverter.GetSystemLanguageFormated();

            if (_instance._backfailed)
                _instance.LoadBack(_instance._routeToBack);

            WordTranslation translation;
            // A missing key comes back unchanged, so "menu_play" with no entry returns
            // "menu_play".
            return _instance._translates.TryGetValue(key, out translation) ? translation.TryGetTranslation(language) : key;
        }

        public static bool IsInitialized()
        {
            return _instance != null;
        }

        private void LoadLocalFile(string path)
        {
            StreamingAssets.GetFile(path).Then(content =>
            {
                var node = JSONNode.Parse(content);
                if (node == null)
                    throw new Exception("Invalid Content.");
                FillDictionary(node.AsObject);
            }).Catch(Debug.LogError);
        }

        private IPromise<bool> LoadBack(string route)
        {
            if (route == null)
                return Promise<bool>.Resolved(false);

            return WebRequest.PostRequest(route, null).Then(jsnode =>
            {
                var response = new APIResponse(jsnode.AsObject);
                _backfailed = false;
                // The table is cleared first so a reload replaces it; otherwise Add in
                // FillDictionary would throw on keys already present.
                _translates.Clear();
                FillDictionary(response.Data);
                return true;
            }).Catch(error =>
            {
                _backfailed = true;
                return false;
            });
        }

        /// <summary>
        /// Nested objects become joined keys: {"menu":{"play":{"en":"Play"}}} yields "menu_play"
        /// mapped to {en: Play}. A node counts as a branch when its first child is an object.
        /// </summary>
        private void FillDictionary(JSONObject js, string upperKey = null)
        {
            foreach (var key in js.Keys)
            {
                var node = js[key].AsObject;
                var rightKey = (string.IsNullOrEmpty(upperKey) ? string.Empty : upperKey+"_")+key;
                if (node[0].IsObject)
                {
                    FillDictionary(node,rightKey);
                    continue;
                }

                _translates.Add(rightKey, new WordTranslation(node));
            }
        }
    }
}
