using UnityEngine;

namespace AlreNor.Tools.Extensions
{
    public static class ImageExtensions
    {
        /// <summary>
        /// The texture as PNG bytes.
        /// </summary>
        public static byte[] GetBytes(this Texture2D texture)
        {
            return texture.EncodeToPNG();
        }
    }
}
