using UnityEngine;
using UnityEngine.UI;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using RSG;


namespace AlreNor.Services.MetaGame.CrossPromotion
{
    /// <summary>
    /// One media entry for a single format, read from the object stored under that format's key.
    /// </summary>
    public class CrossPromotionMedias : JSONBasedClass
    {
        Sprite sprite;
        string typeKey;
        public CrossPromotionMedias() : base() { }
        /// <summary>
        /// typeKey must be set before Init, which reads it to pick the nested object.
        /// </summary>
        public CrossPromotionMedias(JSONObject json, string adsType)
        {
            typeKey = adsType;
            Init(json);
            
        }
        public string URL { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// The parameterless constructor leaves typeKey null, so Init on such an instance fails on
        /// the lookup.
        /// </summary>
        public override void Init(JSONObject json)
        {
            JSONObject banner = json[typeKey].AsObject;

            URL = banner["url"].AsString;
            Width = banner["width"].AsInt;
            Height = banner["height"].AsInt;
        }

        public override JSONObject ToJSON()
        {
            JSONObject banner = new JSONObject();
            JSONObject result = new JSONObject();

            banner.Add("url", URL);
            banner.Add("width", Width);
            banner.Add("height", Height);

            result.Add(typeKey, banner);
            return result;
        }

        /// <summary>
        /// The downloaded sprite is cached after the first success; concurrent first calls each
        /// start their own download.
        /// </summary>
        public IPromise<Sprite> GetSprite()
        {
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
