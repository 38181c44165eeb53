/*
 * Holds an organization record and the applications it contains, converting it to and from JSON.
 * Init reads the name, slug and icon URL and builds one Application per element of the
 * applications array. ToJSON writes the same keys back, and the slug serves as its page index.
 */
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using System.Collections.Generic;

namespace AlreNor.Services.GamingCloud
{
    /// <summary>
    /// Organization Class.
    /// </summary>
    public class Organization : JSONBasedClass
    {
        public Organization()
        {
        }

        #region Properties

        public string Name { get; private set; }
        public string Slug { get; private set; }
        public string IconURL { get; private set; }
        public List<Application> Applications { get; private set; }

        #endregion Properties

        #region Converting methodes

        public override void Init(JSONObject json)
        {
            if (json == null)
                json = new JSONObject();

            // A missing applications key is filled with an empty array, so Applications becomes an
            // empty list rather than null; this writes into the caller's JSON object.
            if (json["applications"] == null)
                json["applications"] = new JSONArray();

            this.Name = json["name"];
            this.Slug = json["slug"];
            this.IconURL = json["icon_url"];

            // Each array element becomes an Application through its own JSON conversion.
            this.Applications = json["applications"].AsArray.ConvertIntoList<Application>();
        }

        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();

            json.Add("name", this.Name);
            json.Add("slug", this.Slug);
            json.Add("icon_url", this.IconURL);
            json.Add("applications", this.Applications.ConvertIntoJSONArray());

            return json;
        }

        #endregion Converting methodes

        /// <summary>
        /// Gets the page index. Used in JSONWrapper to cache all organization's pages.
        /// </summary>
        /// <param name="pageIndexKey"> The page index key. </param>
        /// <returns> The page index. </returns>
        public override string GetPageIndex(string pageIndexKey = "")
        {
            return Slug;
        }
    }
}
