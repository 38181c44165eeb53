/*
 * Describes one media asset of a promotion (URL, width and height), taken from the JSON entry
 * named by the ads type, and loads it as a sprite on demand. Init reads the sub-object under
 * typeKey and ToJSON writes it back under the same key. GetSprite downloads through
 * Media.GetSprite once and then serves the stored sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using RSG;


namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public class CrossPromotionMedias : JSONBasedClass
    {
        Sprite sprite;
        string typeKey;
        /// <summary>
        /// typeKey stays null here. Init and ToJSON both depend on it, and only the two-argument
        /// constructor sets it.
        /// </summary>
        public CrossPromotionMedias() : base() { }
        public CrossPromotionMedias(JSONObject json, string adsType)
        {
            typeKey = adsType;
            Init(json);
            
        }
        public string URL { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public override void Init(JSONObject json)
        {
            JSONObject media = json[typeKey].AsObject;

            URL = media["url"].AsString;
            Width = media["width"].AsInt;
            Height = media["height"].AsInt;
        }

        public override JSONObject ToJSON()
        {
            JSONObject media = new JSONObject();
            JSONObject result = new JSONObject();

            media.Add("url", URL);
            media.Add("width", Width);
            media.Add("height", Height);

            result.Add(typeKey, media);
            return result;
        }

        public IPromise<Sprite> GetSprite()
        {
            // Calls made before the first download finishes each start their own download, and the
            // last to resolve is the one kept.
            if (this.sprite != null)
            {
                return Promise<Sprite>.Resolved(this.sprite);
            }

            return Media.GetSprite(URL).Then(sprite =>
            {
                this.sprite = sprite;

                return sprite;
            });
        }
    }
}
