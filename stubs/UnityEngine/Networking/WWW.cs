// Stand-in for UnityEngine's WWW and WWWForm (real HTTP through System.Net.Http; file:// reads the file).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<Action<MultipartFormDataContent>> _parts = new List<Action<MultipartFormDataContent>>();

        /// <summary>A fresh copy each time, as in Unity: setting an entry changes nothing sent.</summary>
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string>(); }
        }

        public void AddField(string fieldName, string value)
        {
            _parts.Add(content => content.Add(new StringContent(value), fieldName));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            _parts.Add(content =>
            {
                ByteArrayContent part = new ByteArrayContent(contents);
                part.Headers.TryAddWithoutValidation("Content-Type", mimeType ?? "application/octet-stream");
                content.Add(part, fieldName, fileName);
            });
        }

        internal HttpContent ToContent()
        {
            MultipartFormDataContent content = new MultipartFormDataContent();
            foreach (Action<MultipartFormDataContent> part in _parts)
            {
                part(content);
            }
            return content;
        }
    }

    /// <summary>Starts its call at once; a coroutine yielding it waits until the call is done.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly Task<HttpCall> _task;
        private AssetBundle _assetBundle;

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            _task = HttpCall.Start(url, form, 0);
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            // The version is ignored and nothing is cached, so each call downloads again, while
            // Unity keeps the bundle in its cache under that version.
            return new WWW(url);
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public bool isDone
        {
            get { return _task.IsCompleted; }
        }

        private byte[] Data
        {
            get { return isDone ? _task.Result.Bytes : null; }
        }

        public string error
        {
            get { return isDone ? _task.Result.Error : null; }
        }

        public string text
        {
            get { return Data == null ? "" : Encoding.UTF8.GetString(Data); }
        }

        public Texture2D texture
        {
            get
            {
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(Data);
                return texture;
            }
        }

        /// <summary>Any downloaded data counts as a bundle (its content is not read).</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (_assetBundle == null && Data != null && error == null)
                {
                    _assetBundle = new AssetBundle();
                }
                return _assetBundle;
            }
        }

        public void Dispose()
        {
        }
    }
}
