/*
 * Picks and remembers an A/B test group per LiveOps key and returns that group's configuration. A
 * lazily created singleton loads the saved key-to-group map from DataCache. GetMyConfig takes the
 * group from the server when one is given, else reuses the saved one, else draws one at random. It
 * then reports the config to analytics and writes the whole map back to the cache.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.LiveOps;
using RSG;
using System.Collections.Generic;
using UnityEngine;


namespace AlreNor.Services.ExternalServices.Analytics
{

	public class ABTesting
	{
		const string CACHE_KEY_AB_GROUP = "ABTestGroup";
		private static ABTesting _instance;


		Dictionary<string, int> AbGroups;

		public ABTesting() {
			AbGroups = new Dictionary<string, int>();
			JSONObject groupsJSON = DataCache.GetJSONObject(CACHE_KEY_AB_GROUP, false);
			if (groupsJSON != null)
			{
				foreach (string groupKey in groupsJSON.Keys)
				{
					AbGroups.Add(groupKey, groupsJSON[groupKey].AsInt);
				}
			}
		}

		static ABTesting Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new ABTesting();
				}
				return _instance;
			}
		}

		public static IPromise<JSONObject> GetMyConfig(string key)
		{
			return LiveOps.GetJsonObject(key, null).Then(abConfig =>
			{
				if (abConfig == null)
				{
					return Promise<JSONObject>.Rejected(new System.Exception("No data for ab " + key));
				}

				int group;

				// A missing GROUP or -1 leaves the choice to the client, so a saved group takes
				// priority over a new draw.
				if (abConfig["GROUP"] != null && abConfig["GROUP"] != -1)
				{
					group = abConfig["GROUP"].AsInt;
					Instance.AbGroups[key] = group;
				}
				else if (!Instance.AbGroups.TryGetValue(key, out group))
				{
					// Integer Random.Range excludes its upper bound: with three CONFIGS it gives
					// 0, 1 or 2, and that choice is stored for later calls.
					group = Random.Range(0, abConfig["CONFIGS"].Count);
					Instance.AbGroups[key] = group;
				}

				// Rejects when CONFIGS is absent or has no entry at the chosen index, for example
				// a stored group beyond the current list.
				if (abConfig["CONFIGS"] == null || abConfig["CONFIGS"][group] == null)
				{
					return Promise<JSONObject>.Rejected(new System.Exception("No configuration found for group " + group));
				}

				JSONObject config = abConfig["CONFIGS"][group].AsObject;

				Dictionary<string, object> analyticsdic = new Dictionary<string, object>();

				foreach (string k in config.Keys)
				{
					analyticsdic.Add(k, config[k].AsObject);
				}
				JSONObject groupsJSON = new JSONObject();
				foreach (KeyValuePair<string, int> kvp in Instance.AbGroups)
				{
					groupsJSON.Add(kvp.Key, kvp.Value);
				}
				AnalyticsCenter.SendEvent("ABTEST_" + key, analyticsdic, AnalyticsCenter.PROVIDERS.ALL);
				DataCache.CacheJSONObject(CACHE_KEY_AB_GROUP, groupsJSON, -1L, TIME_UNIT.Milliseconds, true);

				return Promise<JSONObject>.Resolved(config);
			});
		}
	}
}
