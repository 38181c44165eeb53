/*
 * Holds the name and slug of the organization behind a promoted application, read from and written
 * back to a JSON object with the same two keys.
 */
using UnityEngine;
using UnityEngine.UI;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public class CrossPromotionOrganization:JSONBasedClass
    {
        /// <summary>
        /// Both properties stay null until Init is called.
        /// </summary>
        public CrossPromotionOrganization() : base()
        {

        }
        public CrossPromotionOrganization(JSONObject json)
        {
            Init(json);
        }

        public string Name { get; private set; }
        public string Slug { get; private set; }

        public override void Init(JSONObject json)
        {
            Name = json["name"].AsString;
            Slug = json["slug"].AsString;
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject
            {
                { "name", Name },
                { "slug", Slug }
            };
        }
    }
}
