/*
 * Holds one image with its suffix, as base64 text, as a Sprite, or as both, and converts between
 * the two only when asked. An instance read from JSON has only the text, so GetSprite decodes it
 * once and keeps the sprite. An instance built from a sprite gets its text when ToJSON calls
 * GetBase64, which encodes the texture as PNG.
 */
using System;
using AlreNor.Libs.JSON;
using UnityEngine;

namespace AlreNor.Services.DevTools
{
    public class CachedImage : JSONBasedClass
    {
        private string _suffix;
        private string _image64;
        private Sprite _sprite;

        private static readonly Vector2 PIVOT = new Vector2(0.5f, 0.5f);

        public CachedImage() { }

        public CachedImage(JSONObject json) : this()
        {
            Init(json);
        }

        public CachedImage(string suffix, Sprite sprite) : this()
        {
            //ONLY FOR OPTIMIZATION
            _suffix = suffix;
            _sprite = sprite;
        }

        public override void Init(JSONObject json)
        {
            _suffix = json["suffix"];
            _image64 = json["image64"];
        }

        /// <summary>
        /// Null and empty count as the same suffix: a stored null matches a given "", while a
        /// stored "v=2" matches only "v=2".
        /// </summary>
        public bool SuffixEquals(string suffix)
        {
            return (string.IsNullOrEmpty(_suffix) && string.IsNullOrEmpty(suffix)) || (!string.IsNullOrEmpty(_suffix) && _suffix.Equals(suffix));
        }

        public Sprite GetSprite()
        {
            if (_sprite != null)
                return _sprite;
            
            // The 1x1 size is a placeholder: LoadImage resizes the texture to the decoded image,
            // so the Rect below covers the whole picture.
            var texture = new Texture2D(1, 1);
            texture.LoadImage(Convert.FromBase64String(_image64));
            _sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), PIVOT);

            return _sprite;    
        }

        private string GetBase64()
        {
            if (!string.IsNullOrEmpty(_image64))
                return _image64;
            var bytes = _sprite.texture.EncodeToPNG();
            _image64 = Convert.ToBase64String(bytes);
            return _image64;
        }

        public override JSONObject ToJSON()
        {
            var json = new JSONObject();
            json.Accumulate("suffix", _suffix)
                .Accumulate("image64", GetBase64());
            return json;
        }
    }
}
