/*
 * Fetches the achievement catalogue through DataLoader, picking the admin or player route and
 * cache key. When the returned catalogue does not report IsComplete, it calls itself again with
 * forceReset set to true, and resolves once a complete catalogue arrives.
 */
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame.Achievements.Model;
using RSG;

namespace AlreNor.Services.MetaGame.Achievements {
	public static class AchievementsSDK {

		//████ Public Methods ████
		public static IPromise<AchievementsCatalogue> GetAll(bool isAdmin, bool forceReset = false) {
			string route = isAdmin ? "/admin/achievements/get" : "/achievements/get";
			string cacheKey = isAdmin ? "ACHIEVEMENTS_ADMIN" : "ACHIEVEMENTS";

			return DataLoader.GetOne<AchievementsCatalogue>(route, "achievements", null, cacheKey, true, "achievements.json", isAdmin, false, forceReset, true).
				Then<AchievementsCatalogue>((AchievementsCatalogue catalogue) => {
				// IsComplete becomes true only after the catalogue's Init has run on non-null
				// JSON, so a catalogue that was never filled leads to a forced reload.
				if (catalogue.IsComplete) {
					return Promise<AchievementsCatalogue>.Resolved(catalogue);
				}
				else {
					return GetAll(isAdmin, true);
				}
			});
		}

	}
}
