// Stand-in for UnityEngine's Texture2D, Sprite, AssetBundle and Caching (bytes kept, no decoding).
namespace UnityEngine
{
    public class Texture2D : Object
    {
        private byte[] _png = new byte[0];

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }
        public int height { get; private set; }

        /// <summary>Reads width and height from a PNG header (IHDR) and keeps the bytes; false for other data.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only PNG data is accepted, and it is kept undecoded; Unity's LoadImage also reads
            // JPG.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
            {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            _png = data;
            return true;
        }

        public byte[] EncodeToPNG()
        {
            // Returns the kept bytes, empty before any load, whereas Unity encodes the pixels.
            return _png;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture };
        }
    }

    public class AssetBundle : Object
    {
        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    public static class Caching
    {
        public static bool ready
        {
            get { return true; }
        }

        public static bool ClearAllCachedVersions(string assetBundleName)
        {
            return true;
        }
    }
}
