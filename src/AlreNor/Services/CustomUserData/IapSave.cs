/*
 * Keeps one purchase flag, stored under the "no_ads" key, which Reset clears to false.
 */
using AlreNor.Libs.JSON;

namespace AlreNor.Services.CustomUserData {
    /// <summary>
    /// The player's in-app purchases that unlock features.
    /// </summary>
    public class IapSave : DataSave {

        public bool NoAds;

        public override void Reset() {
            NoAds = false;
        }

        public override void Init(JSONObject json) {
            // A number reads as true when nonzero, and a string when it parses as true.
            NoAds = json["no_ads"].AsBool;
        }

        public override JSONObject ToJSON() {
            return new JSONObject { { "no_ads", NoAds } };
        }
    }
}
