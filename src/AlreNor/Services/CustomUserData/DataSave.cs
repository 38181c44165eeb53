using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using RSG;

namespace AlreNor.Services.CustomUserData {
    /// <summary>
    /// A module of player data, cached locally as its JSON and synced by UserDataSaver.
    /// </summary>
    public abstract class DataSave : JSONBasedClass {

        public abstract void Reset();

        /// <summary>
        /// Runs after a Pull has filled the module.
        /// </summary>
        public virtual IPromise<bool> CustomInit() {
            return Promise<bool>.Resolved(true);
        }

        public void Cache(string cacheKey) {
            DataCache.CacheJSONObject(cacheKey, ToJSON(), -1L, TIME_UNIT.Milliseconds, false);
        }

        /// <summary>
        /// Resets the module, then fills it from the cache when the key holds data.
        /// </summary>
        public void Restore(string cacheKey, bool forceReset) {
            Reset();
            JSONObject json = DataCache.GetJSONObject(cacheKey, forceReset);
            if (json != null)
                Init(json);
        }
    }
}
