/*
 * Holds one achievement's text, the player's current value and an ordered list of thresholds, all
 * read from and written back to JSON. Init links each threshold back to this achievement so the
 * threshold can read UserValue to report its progress. Reporting a new value scans the thresholds
 * to find the ones the change crosses, and only then stores the value. Action tokens are passed on
 * to a threshold chosen by its index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Tools.Extensions;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.MetaGame.Achievements.Model{
	public class Achievement: JSONBasedClass {
		public string Id { get; private set; }
		public string Name { get; private set; }
		public string Description { get; private set; }
		public int UserValue { get; private set; }

		public List<AchievementThreshold> Thresholds { get; private set; }

		public Achievement() { }

		public Achievement(string id) {
			Init(null, id);
		}

		public Achievement(JSONObject json) {
			Init(json);
		}

		/// <summary>
		/// Writes an explicit id into the JSON, creating an empty object when none is given, so the
		/// one-argument Init reads it like any other field.
		/// </summary>
		public override void Init(JSONObject json, string id) {
			if (json == null) json = new JSONObject();
			if (id != null) json["id"] = id;
			Init(json);
		}

		/// <summary>
		/// Only keys present in the JSON overwrite fields, so partial JSON keeps earlier values,
		/// and Thresholds stays null when the key is absent.
		/// </summary>
		public override void Init(JSONObject json) {
			if (json == null) return;

			if (json["id"] != null) Id = json["id"].AsString;
			if (json["name"] != null) Name = json["name"].AsString;
			if (json["description"] != null) Description = json["description"].AsString;
			if (json["user_value"] != null) UserValue = json["user_value"].AsInt;

			if (!json.Has("thresholds")) return;
			Thresholds = json["thresholds"].AsArray.ConvertIntoList<AchievementThreshold>();
			foreach(var threshold in Thresholds) {
				threshold.Achievement = this;
			}
		}

		public override JSONObject ToJSON() {
			JSONObject json = new JSONObject{
				{"id", Id},
				{"name", Name},
				{"description", Description},
				{"user_value", UserValue},
				{"thresholds", Thresholds.ConvertIntoJSONArray()}
			};
			return json;
		}

		/// <summary>
		/// Returns the first threshold that still holds a token or is not yet reached. If every one
		/// is reached and holds no token, it returns the last. An empty list gives null.
		/// </summary>
		public AchievementThreshold GetNextThreshold() {
			foreach(var threshold in Thresholds) {
				if (threshold.ActionToken != null || UserValue < threshold.ThresholdValue)
					return threshold;
			}
			return Thresholds.Last();
		}

		public bool SendUserValueAndCheckReward(int achievementValue, bool isIncrement) {
			return SendUserValueAndGetThresholds(achievementValue, isIncrement).Count != 0;
		}

		public List<AchievementThreshold> SendUserValueAndGetThresholds(int achievementValue, bool isIncrement) {
			if (isIncrement) achievementValue += UserValue;
			// Each scan stops at the first threshold not yet reached, so the thresholds are
			// expected to rise along the list. Example: thresholds 10, 20 and 30, UserValue 15 and
			// an increment of 10 give 25. oldIndex ends at 0 because 15 >= 10, and newIndex ends
			// at 1 because 25 >= 20. Only the threshold at index 1 is returned.
			int oldIndex = -1, newIndex = -1;
			while (oldIndex + 1 < Thresholds.Count && UserValue >= Thresholds[oldIndex + 1].ThresholdValue) ++oldIndex;
			while (newIndex + 1 < Thresholds.Count && achievementValue >= Thresholds[newIndex + 1].ThresholdValue) ++newIndex;

			List<AchievementThreshold> newThresholds = new List<AchievementThreshold>();
			for (int i = oldIndex + 1; i < newIndex + 1; ++i) {
				newThresholds.Add(Thresholds[i]);
			}

			// The value is stored after the scans because the first scan has to compare against
			// the old value.
			UserValue = achievementValue;
			return newThresholds;
		}

		public void RegisterActionToken(string actionId, string actionToken, int thresholdIndex) {
			if (thresholdIndex >= Thresholds.Count) {
				UnityEngine.Debug.Log("Got action token for a threshold that does not exist : " + thresholdIndex);
				return;
			}

			Thresholds[thresholdIndex].RegisterActionToken(actionId, actionToken);
		}

	}
}
