// Stand-in for UnityEngine.Networking's UnityWebRequest (real HTTP through System.Net.Http; file:// reads the file).
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>One HTTP call (or file:// read) run as a task; the main thread reads its result once it is done.</summary>
    internal sealed class HttpCall
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        public long ResponseCode;
        public byte[] Bytes;
        public string Error;
        public bool NetworkError;

        /// <summary>GET when form is null, else POST of the form as multipart/form-data; timeout in seconds, 0 for none.</summary>
        public static Task<HttpCall> Start(string url, WWWForm form, int timeoutSeconds)
        {
            return Task.Run(() => Run(url, form, timeoutSeconds));
        }

        private static async Task<HttpCall> Run(string url, WWWForm form, int timeoutSeconds)
        {
            HttpCall call = new HttpCall();
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    call.Bytes = File.ReadAllBytes(uri.LocalPath);
                    call.ResponseCode = 200;
                    return call;
                }
                using (CancellationTokenSource cancel = new CancellationTokenSource())
                using (HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, uri))
                {
                    if (timeoutSeconds > 0)
                    {
                        cancel.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                    }
                    request.Content = form == null ? null : form.ToContent();
                    using (HttpResponseMessage response = await Client.SendAsync(request, cancel.Token))
                    {
                        call.ResponseCode = (long)response.StatusCode;
                        call.Bytes = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                        if (!response.IsSuccessStatusCode)
                        {
                            call.Error = "HTTP/1.1 " + call.ResponseCode + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                call.NetworkError = true;
                call.Error = e is OperationCanceledException ? "Request timeout" : e.Message;
            }
            return call;
        }
    }

    public class DownloadHandler
    {
        internal byte[] data;

        public string text
        {
            get { return data == null ? null : Encoding.UTF8.GetString(data); }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        private readonly string _url;
        private readonly WWWForm _form;
        private Task<HttpCall> _task;

        /// <summary>Seconds; 0 waits for ever.</summary>
        public int timeout;

        private UnityWebRequest(string url, WWWForm form)
        {
            _url = url;
            _form = form;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, null);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, formData ?? new WWWForm());
        }

        private HttpCall Done
        {
            get { return _task != null && _task.IsCompleted ? _task.Result : null; }
        }

        public bool isNetworkError
        {
            get { return Done != null && Done.NetworkError; }
        }

        public bool isHttpError
        {
            get { return Done != null && Done.ResponseCode >= 400; }
        }

        public string error
        {
            get { return Done == null ? null : Done.Error; }
        }

        public DownloadHandler downloadHandler
        {
            get { return new DownloadHandler { data = Done == null ? null : Done.Bytes }; }
        }

        public AsyncOperation SendWebRequest()
        {
            // Each call starts a new request here, while Unity throws if the request has already
            // been sent.
            _task = HttpCall.Start(_url, _form, timeout);
            return new AsyncOperation { task = _task };
        }

        /// <summary>
        /// The body is empty here, while Unity's Dispose frees the resources the request holds.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
