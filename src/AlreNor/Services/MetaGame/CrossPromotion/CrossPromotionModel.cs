/*
 * Models one promoted application: its name, slug, organization, platform links, format-specific
 * media and icon. It is parsed from a server JSON object and can be written back. InitWithCheck
 * fills the fields and returns false when the icon, the cross_promotion block, its links block or
 * a preferred-platform URL is missing. Init calls it and drops the result. Media is parsed only
 * when the constructor received an ads type, and the icon sprite is downloaded on first request
 * and kept.
 */
using UnityEngine;
using UnityEngine.UI;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using RSG;

namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public class CrossPromotionModel : JSONBasedClass
    {
        public CrossPromotionModel() { }
        public CrossPromotionModel(bool isVideo, string adsType)
        {
            IsVideo = isVideo;
            AdsType = adsType;
        }

        public string Name { get; private set; }
        public string Slug { get; private set; }
        public CrossPromotionOrganization Organization { get; private set; }
        public CrossPlaterformLinks Links { get; private set; }
        public CrossPromotionMedias PromotionMedia { get; private set; }
        public bool IsVideo { get; private set; }
        public string AdsType { get; private set; }
        public string IconURL { get; private set; }

        /// <summary>
        /// Fields are assigned as each check passes, so a false result can leave the model partly
        /// filled. For example, JSON with icon_url but no cross_promotion sets Name, Slug and
        /// IconURL and leaves Organization, Links and PromotionMedia null.
        /// </summary>
        public bool InitWithCheck(JSONObject json)
        {
            Name = json["name"].AsString;
            Slug = json["slug"].AsString;
            if (!json.Has("icon_url"))
                return false;
            IconURL = json["icon_url"].AsString;
            JSONObject organization = json["organization"].AsObject;
            if (!json.Has("cross_promotion"))
                return false;
            JSONObject crossPromotion = json["cross_promotion"].AsObject;
            if (!crossPromotion.Has("links"))
                return false;
            JSONObject medias = crossPromotion["medias"].AsObject;
            JSONObject links = crossPromotion["links"].AsObject;

            Organization = new CrossPromotionOrganization(organization);
            Links = new CrossPlaterformLinks(links);
            // With the parameterless constructor AdsType is null, so PromotionMedia stays null, as
            // for the hub apps built by GlobalAppManager.
            if (AdsType != null)
                PromotionMedia = new CrossPromotionMedias(medias, AdsType);
            // A links block whose keys are all outside branch, android, web and ios makes the
            // application incomplete even though Links is already set.
            if (Links.GetURL() == null)
                return false;
            return true;
        }

        public override void Init(JSONObject json)
        {
            InitWithCheck(json);
        }

        /// <summary>
        /// Writes only organization and cross_promotion under "application", not name, slug or
        /// icon_url. It needs Organization, PromotionMedia and Links to be non-null.
        /// </summary>
        public override JSONObject ToJSON()
        {
            JSONObject root = new JSONObject();
            JSONObject data = new JSONObject();
            JSONObject organization = Organization.ToJSON();
            JSONObject crossPromotionData = new JSONObject();
            JSONObject media = PromotionMedia.ToJSON();
            JSONObject links = Links.ToJSON();

            crossPromotionData.Add("medias", media);
            crossPromotionData.Add("links", links);
            
            data.Add("organization", organization);
            data.Add("cross_promotion", crossPromotionData);

            root.Add("application", data);
            return root;
        }

        public Sprite Sprite { get; private set; }
        /// <summary>
        /// As with the media sprite, calls made before the first download resolves each start their
        /// own download.
        /// </summary>
        public IPromise<Sprite> GetIcon()
        {
            if (this.Sprite != null)
            {
                return Promise<Sprite>.Resolved(this.Sprite);
            }

            return Media.GetSprite(IconURL).Then(sprite =>
            {
                this.Sprite = sprite;

                return sprite;
            });
        }
    }
}
