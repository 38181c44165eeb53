// Stand-in for the Facebook SDK's FB statics: sign-in and Graph answers from Facebook/graph.json, app events logged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod
    {
        GET
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get; private set; }

        /// <summary>The account, its friends and its access token (stubs/Facebook/graph.json, copied beside the assembly).</summary>
        private static JsonNode Graph()
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Facebook", "graph.json")));
        }

        /// <summary>
        /// Init here completes at once, calling onInitComplete before it returns and never calling
        /// onHideUnity; the Facebook SDK initializes asynchronously.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            Debug.Log("Facebook: Init");
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
            Debug.Log("Facebook: ActivateApp");
        }

        /// <summary>
        /// Always signs in with graph.json's token, with no dialog and never cancelled; in the SDK
        /// the player may cancel.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            JsonNode graph = Graph();
            Debug.Log("Facebook: LogInWithReadPermissions " + string.Join(",", permissions) + " as " + graph["me"]["id"]);
            IsLoggedIn = true;
            AccessToken token = new AccessToken((string)graph["access_token"]);
            callback?.Invoke(Answer(new JsonObject { ["access_token"] = token.TokenString }, token));
        }

        public static void LogOut()
        {
            Debug.Log("Facebook: LogOut");
            IsLoggedIn = false;
        }

        /// <summary>Answers "me" and "me/friends" (data array) with the fields asked ("id,name" when none are).</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData)
        {
            // No request is sent: the method and formData are not used, and only the two paths are
            // read from graph.json.
            Debug.Log("Facebook: API " + method + " " + query);
            string[] parts = query.Split('?');
            string path = parts[0].Trim('/');
            string fields = parts.Length > 1 ? parts[1].Split('&').Where(p => p.StartsWith("fields=")).Select(p => p.Substring(7)).FirstOrDefault() : null;
            string[] asked = (fields ?? "id,name").Split(',').Select(f => f.Trim()).ToArray();

            JsonNode graph = Graph();
            JsonObject answer;
            if (path == "me")
            {
                answer = Pick(graph["me"], asked);
            }
            else if (path == "me/friends")
            {
                answer = new JsonObject { ["data"] = new JsonArray(graph["friends"].AsArray().Select(f => (JsonNode)Pick(f, asked)).ToArray()) };
            }
            else
            {
                callback?.Invoke(new FacebookResult { Error = "Unknown path " + path, RawResult = "{}" });
                return;
            }
            callback?.Invoke(Answer(answer, null));
        }

        private static JsonObject Pick(JsonNode record, string[] fields)
        {
            JsonObject picked = new JsonObject();
            foreach (string field in fields)
            {
                if (record[field] != null)
                {
                    picked[field] = record[field].DeepClone();
                }
            }
            return picked;
        }

        private static FacebookResult Answer(JsonObject json, AccessToken token)
        {
            string raw = json.ToJsonString();
            return new FacebookResult
            {
                RawResult = raw,
                ResultDictionary = JsonSerializer.Deserialize<Dictionary<string, object>>(raw),
                AccessToken = token
            };
        }

        public static void LogAppEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters)
        {
            // Only logged here; the SDK sends the event.
            string values = parameters == null ? "" : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
            Debug.Log("Facebook: LogAppEvent " + logEvent + (valueToSum.HasValue ? " sum=" + valueToSum.Value : "") + " {" + values + "}");
        }
    }
}
