using AlreNor.Libs.JSON;

namespace AlreNor.Services.MetaGame.Shop
{
    /// <summary>
    /// An asset of a product, kept as the server sent it; "url_assetbundle" names its bundle.
    /// </summary>
    public class ShopProductAsset : JSONBasedClass
    {
        private JSONObject _json;

        public string URLAssetBundle { get; private set; }

        public bool HasAssetBundle { get { return !string.IsNullOrEmpty(URLAssetBundle); } }

        public override void Init(JSONObject json)
        {
            _json = json;
            URLAssetBundle = json["url_assetbundle"].AsString;
        }

        public override JSONObject ToJSON()
        {
            return _json;
        }
    }
}
