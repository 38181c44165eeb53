/*
 * Bundles upload content with a file name and a MIME type for multipart form posts. The content
 * comes from a texture, a file path or raw bytes, and every path goes through Init. When no MIME
 * type is given, Init picks one from the text after the last dot in the name.
 */
using System.IO;
using AlreNor.Tools.Extensions;
using UnityEngine;

namespace AlreNor.Services.DevTools.Request
{
    public class FormFile
    {
        /// <summary>
        /// The bytes are PNG, so the default name is "image.png".
        /// </summary>
        public FormFile(Texture2D texture, string name = null)
            : this(ImageExtensions.GetBytes(texture), name ?? "image.png")
        {
        }

        public FormFile(string path, string name = null)
        {
            Path = path;
            // With no name given, the last '/' segment is used, so "Assets/data/config.json"
            // becomes "config.json" and later gets "text/json".
            name = name ?? path.Split('/').Last();
            // GetBytes throws when reading fails, so no FormFile is left without its content.
            Init(GetBytes(Path), name);
        }

        /// <summary>
        /// The byte-array constructor leaves Path null; only the path constructor sets it.
        /// </summary>
        public FormFile(byte[] bytes, string name, string mimeType = null)
        {
            Init(bytes, name, mimeType);
        }

        public string Path { get; private set; }
        public byte[] Bytes { get; private set; }
        public string Name { get; private set; }
        public string MimeType { get; private set; }

        /// <summary>
        /// Init is public, so an existing FormFile can be filled again with new content.
        /// </summary>
        public void Init(byte[] bytes, string name, string mimeType = null)
        {
            if (mimeType == null)
            {
                string[] splitName = name.Split('.');
                // A name with no dot yields the whole name as its extension, and any extension
                // other than png, json or assetbundle leaves MimeType null.
                var extension = splitName[splitName.Length - 1];
                switch (extension)
                {
                    case "png":
                        mimeType = "image/png";
                        break;
                    case "json":
                        mimeType = "text/json";
                        break;
                    case "assetbundle":
                        mimeType = "text";
                        break;
                }
            }
            Bytes = bytes;
            Name = name;
            MimeType = mimeType;
        }

        /// <summary>
        /// Read errors are logged, then thrown on to the caller.
        /// </summary>
        public static byte[] GetBytes(string path)
        {
            byte[] bytes = null;
            try
            {
                bytes = File.ReadAllBytes(path);
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
                throw;
            }
            // This is reached only when the read succeeded, because the catch always rethrows.
            return bytes;
        }
    }
}
