using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using RSG;

namespace AlreNor.Services.DevTools.LiveOps
{
    /// <summary>
    /// Values the backend serves per key, changed there without a new build.
    /// </summary>
    public static class LiveOps
    {
        /// <summary>
        /// Resolves with the key's object value, or with defaultValue when the key holds none.
        /// </summary>
        public static IPromise<JSONObject> GetJsonObject(string key, JSONObject defaultValue = null)
        {
            return RequestHandler.Post("/liveops/get", new JSONObject { { "key", key } })
                .Then(response => response.Data["value"].IsObject ? response.Data["value"].AsObject : defaultValue);
        }
    }
}
