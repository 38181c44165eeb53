/*
 * Describes one step of an achievement: the value to reach, its xp, an optional prize and an
 * optional action id and token pair, with a round trip to and from JSON. As an IProgressor it
 * measures progress with the owning achievement's UserValue against ThresholdValue.
 */
using System;
using System.Linq;
using AlreNor.Tools.Extensions;
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame.Shop.Model;
using UnityEngine;
using AlreNor.Services.UI.Model;

namespace AlreNor.Services.MetaGame.Achievements.Model {
	public class AchievementThreshold : JSONBasedClass, IProgressor{
		public int Xp { get; private set; }
		public string Description { get; private set; }
		public int ThresholdValue { get; private set; }
		public string ActionId { get; private set; }
		public string ActionToken { get; private set; }
		public ShopProductRef Prize { get; set; }
		public Achievement Achievement { get; set; }

		public AchievementThreshold() { }

		public override void Init(JSONObject json) {
			Xp = json["xp"].AsInt;
			Description = json["description"].AsString;
			ThresholdValue = json["value"].AsInt;

			// The nested actionToken object carries both the id and the token. ToJSON writes it
			// back only when both are set.
			if (json.Has("actionToken")) {
				ActionId = json["actionToken"]["action_id"].AsString;
				ActionToken = json["actionToken"]["action_token"].AsString;
			}

			if (!json.Has("prize")) return;
			Prize = json["prize"].AsObject.ConvertInto<ShopProductRef>();
		}

		public override JSONObject ToJSON() {
			JSONObject json = new JSONObject {
				{"xp", Xp},
				{"description", Description},
				{"value", ThresholdValue},
				{"prize", Prize}
			};

			if (ActionId != null && ActionToken != null) {
				JSONObject actionJSON = new JSONObject {
					{"action_id", ActionId},
					{"action_token", ActionToken}
				};
				json.Add("actionToken", actionJSON);
			}

			return json;
		}

		public int Progress {
			get {
				// Returns 0 when the threshold is not linked to an achievement.
				return Achievement == null ? 0 : Achievement.UserValue;
			}
		}

		public int Max {
			get {
				return ThresholdValue;
			}
		}

		public float Ratio {
			get {
 				// Capped at 1, so going past the threshold still shows as full. For example,
 				// progress 25 against a max of 20 gives 1.
 				return Mathf.Min(1, (float)Progress / (float)Max);
			}
		}

		public bool IsComplete {
			get {
				// Counts as complete only when the value is reached and a token is registered.
				// ClearActionToken makes it incomplete again.
				return Progress >= Max && ActionToken != null;
			}
		}

		public void ClearActionToken() {
			ActionToken = null;
		}

		public void RegisterActionToken(string actionId, string actionToken) {
			ActionId = actionId;
			ActionToken = actionToken;
		}

	}
}
