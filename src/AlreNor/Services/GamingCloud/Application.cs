/*
 * Holds one application's record as read from and written to JSON: names, slug, store ids, version
 * and per-module configuration objects. The constructor seeds the version from the running Unity
 * player. Init merges a JSON object over the current values, so absent keys keep what is already
 * there, and ToJSON writes flat keys that Init also reads. GetAndroidVersionCode packs the version
 * and build number into one integer.
 */
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GamingCloud
{
    /// <summary>
    /// Application Class.
    /// </summary>
    public class Application : JSONBasedClass
    {
        public Application()
        {
            // The default version is the Unity player's version string, so Init's "0.0.1" fallback
            // applies only when this is null.
            this.VersionNumber = UnityEngine.Application.version;
            // Created here so Init can clear and fill it without a null check.
            this.ModulesConfig = new Dictionary<string, JSONObject>();
        }

        public Application(JSONObject json) : this()
        {
            // Runs after the parameterless constructor, so JSON values override its defaults.
            this.Init(json);
        }

        #region Properties

        public string Name { get; private set; }
        public string Slug { get; private set; }
        public string IconURL { get; private set; }
        public string OrgSlug { get; private set; }
        public string iOSAppId { get; private set; }
        public string AndroidAppId { get; private set; }

        public string VersionNumber { get; private set; }
        public int BuildNumber { get; private set; }

        public Dictionary<string, JSONObject> ModulesConfig { get; private set; }

        #endregion Properties

        #region Converting methodes

        public override void Init(JSONObject json)
        {
            if (json == null)
                json = new JSONObject();

            // Here as for the ids below, a missing key keeps the current value.
            this.Name = (string)json["name"] ?? this.Name;

            this.Slug = (string)json["slug"] ?? this.Slug;
            this.IconURL = (string)json["icon_url"] ?? this.IconURL;

            // A nested organization.slug wins over the flat orgSlug key; with neither, the current
            // value stays.
            this.OrgSlug = json["organization"] != null && json["organization"]["slug"] != null ? json["organization"]["slug"] : (string)json["orgSlug"] ?? this.OrgSlug;

            this.iOSAppId = (json["iosAppId"] != null ? json["iosAppId"].AsString : this.iOSAppId ?? string.Empty);
            // The fallback is built from OrgSlug and Slug assigned above, so those lines must come
            // first. For example, OrgSlug "org" and Slug "app" with no stored id give
            // "com.org.app".
            this.AndroidAppId = (json["androidAppId"] != null ? json["androidAppId"].AsString : this.AndroidAppId ?? "com." + this.OrgSlug + "." + this.Slug);

            this.VersionNumber = (json["versionNumber"] != null ? json["versionNumber"].AsString : this.VersionNumber ?? "0.0.1");
            // Without the key the build number stays as it is, which is 0 on a fresh instance.
            this.BuildNumber = (json["buildNumber"] != null ? json["buildNumber"].AsInt : this.BuildNumber);

            // Modules are replaced outright when the JSON has "modules", and kept when it has none.
            if (json["modules"] != null)
                this.ModulesConfig.Clear();

            // Each module's value is stored as its JSON object, keyed by module name.
            foreach (string key in json["modules"].AsObject.Keys)
                this.ModulesConfig[key] = json["modules"].AsObject[key].AsObject;
        }

        public override JSONObject ToJSON()
        {
            // OrgSlug is written under the flat orgSlug key, which Init falls back to when no
            // nested organization object is present.
            return new JSONObject()
            {
                { "name", this.Name },
                { "slug", this.Slug },
                { "orgSlug", this.OrgSlug},

                { "iosAppId", this.iOSAppId },
                { "androidAppId", this.AndroidAppId },

                { "versionNumber", this.VersionNumber },
                { "buildNumber", this.BuildNumber },

                { "icon_url", this.IconURL },

                { "modules", this.ModulesConfig.ConvertToJSON() }
            };
        }

        #endregion Converting methodes

        public void UpdateUnitySetting()
        {
        }

        /// <summary>
        /// Gets the page index. Used in JSONWrapper to cache all application's pages.
        /// </summary>
        /// <param name="pageIndexKey"> The page index key. </param>
        /// <returns> The page index. </returns>
        public override string GetPageIndex(string pageIndexKey = "")
        {
            // The key is ignored: an application's slug alone identifies its page.
            return Slug;
        }

        public int GetAndroidVersionCode()
        {
            // This expects at least three dot-separated integers. Extra parts are ignored, and
            // fewer or non-numeric parts make it throw.
            string[] tokens = this.VersionNumber.Split('.');

            // Each part gets its own decimal slot: version "1.2.3" with build 4 gives 1,000,000 +
            // 20,000 + 300 + 4 = 1020304.
            int versionCode = int.Parse(tokens[0]) * 1000000;
            versionCode += int.Parse(tokens[1]) * 10000;
            versionCode += int.Parse(tokens[2]) * 100;
            versionCode += this.BuildNumber;

            return versionCode;
        }
    }
}
