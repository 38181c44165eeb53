/*
 * Keeps the achievements keyed by id, built from a JSON object whose keys are those ids. User
 * values from a separate JSON object are applied to matching achievements. Action tokens are sent
 * on to the named achievement and its threshold. Save writes the catalogue both to the data cache
 * and to a streaming-assets file.
 */
using System.Collections.Generic;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Tools.Extensions;
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame.Shop.Model;
using AlreNor.Tools.Unity;
using AlreNor.Services.UI.Model;

namespace AlreNor.Services.MetaGame.Achievements.Model {
	public class AchievementsCatalogue: JSONBasedClass {
		public const string FILE_PATH = "achievements.json";
		private const string CACHE_KEY = "ACHIEVEMENTS";
		public readonly Dictionary<string, Achievement> Achievements;

		public AchievementsCatalogue() : base() {
			Achievements = new Dictionary<string, Achievement>();
			IsComplete = false;
		}

		public AchievementsCatalogue(JSONObject json) : this() {
			Init(json);
		}

		/// <summary>
		/// Starts false and becomes true only when Init receives non-null JSON. GetAll keeps
		/// re-fetching while it is false.
		/// </summary>
		public bool IsComplete { get; private set; }

		public override void Init(JSONObject json) {
			if (json == null) return;
			Achievements.Clear();

			foreach(string id in json.Keys) {
				if (json[id] == null || json[id].AsObject == null) continue;
				JSONObject achievementJSON = json[id].AsObject;
				// The key is copied into the entry, so each Achievement gets its id even when the
				// entry does not contain one.
				achievementJSON["id"] = id;
				Achievements[id] = new Achievement(achievementJSON);
			}

			IsComplete = true;
		}

		public void UpdateWithUserValues(JSONObject json) {
			if (json == null) return;
			foreach(string id in json.Keys) {
				// Skips ids that are not in the catalogue and entries whose AsString is not null.
				// The remaining values are applied as absolute values, not increments, and the
				// thresholds they cross are discarded here.
				if (!Achievements.ContainsKey(id) || json[id].AsString != null) continue;
				Achievements[id].SendUserValueAndCheckReward(json[id].AsInt, false);
			}
		}

		public void RegisterActionToken(string achievementId, string actionId, string actionToken, int thresholdIndex) {
			if (!Achievements.ContainsKey(achievementId)) {
				UnityEngine.Debug.Log("Achievement not found with id : " + achievementId);
				return;
			}

			Achievements[achievementId].RegisterActionToken(actionId, actionToken, thresholdIndex);
		}

		public override JSONObject ToJSON() {
			JSONObject json = new JSONObject();
			foreach(var achievement in Achievements.Values) {
				json[achievement.Id] = achievement.ToJSON();
			}
			return json;
		}

		/// <summary>
		/// Caches under ACHIEVEMENTS, the same key GetAll uses for the player route, and then
		/// writes the ToJSON output to achievements.json.
		/// </summary>
		public void Save() {
			DataCache.CacheOne(CACHE_KEY, this, -1, TIME_UNIT.Milliseconds, false);
			StreamingAssets.SaveObject(FILE_PATH, ToJSON());
		} 

	}
}
