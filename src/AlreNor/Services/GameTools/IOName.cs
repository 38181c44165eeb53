/*
 * Keeps a static pool of candidate player names in _temporaryNames. The pool is filled from a JSON
 * array file read through StreamingAssets and from a server request that returns usernames, and
 * both sources append to the same list. GetRandomName draws from it, removing each name it
 * returns, and asks the server for more once fewer than 25 remain.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using RSG;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GameTools
{
    public static class IOName
    {
        /// <summary>
        /// Stays null until the first fill or draw; each method creates it on demand, so any of
        /// them may be called first.
        /// </summary>
        static List<string> _temporaryNames = null;

        public static void Init(string path)
        {
            // The chained promise is not returned, so callers cannot tell when the names arrive.
            // Content for which JSON.Parse returns null adds nothing.
            StreamingAssets.GetFile(path)
                .Then(content =>
                {
                    var json = JSON.Parse(content);
                    if (json == null)
                        return null;

                    var data = json.AsArray;
                    if (_temporaryNames == null)
                        _temporaryNames = new List<string>();
                    for (int i = 0; i < data.Count; i++)
                    {
                        _temporaryNames.Add(data[i].AsString);
                    }

                    return _temporaryNames;
                });
        }

        public static IPromise<List<string>> GetRandomUsernames(string exclude = null, string prefixExclude = null, int limit = 50)
        {
            // The body carries exclude, which falls back to an array holding "Bot" when no value
            // is given, an optional excludePrefix, and limit.
            JSONObject request = new JSONObject()
            {
                { "exclude", exclude ?? new JSONArray() { "Bot"} }
            };

            if (prefixExclude != null)
                request.Add("excludePrefix", prefixExclude);

            request.Add("limit", limit);

            return RequestHandler.Post("/public/user/get/usernames", request)
                .Then(js =>
                {
                    // Each returned name goes both to the caller's list and to the shared pool, so
                    // names fetched here can later come back from GetRandomName.
                    var usernames = js.Data["usernames"].AsArray;
                    List<string> result = new List<string>();
                    if (_temporaryNames == null)
                        _temporaryNames = new List<string>();
                    for (int i = 0; i < usernames.Count; i++)
                    {
                        var username = usernames[i].AsString;
                        result.Add(username);
                        _temporaryNames.Add(username);
                    }
                    return result;
                });
        }

        public static IPromise<string> GetRandomName()
        {
            if (_temporaryNames == null)
                _temporaryNames = new List<string>();
            if (_temporaryNames.Count < 25)
                GetRandomUsernames();
            // An empty pool yields the fixed name "Bot" instead of a rejection.
            if (_temporaryNames.Count == 0)
                return Promise<string>.Resolved("Bot");

            var result = _temporaryNames.GetRandomElement();
            // List.Remove drops only the first equal entry, so a name loaded from both sources can
            // be drawn twice.
            _temporaryNames.Remove(result);

            return Promise<string>.Resolved(result);
        }
    }
}
