/*
 * Sends HTTP requests and resolves promises with the parsed JSON body. GetRequest uses an async
 * WebClient download. PostRequest builds a WWWForm from JSON parameters and an optional file, then
 * runs a UnityWebRequest coroutine through MainThreadExecutor. The coroutine rejects on network or
 * HTTP errors and otherwise parses the response text.
 */
using System;
using System.Collections;
using System.Net;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Unity;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace AlreNor.Tools.NET
{
    public static class WebRequest
    {
        public static IPromise<JSONNode> GetRequest(string url)
        {
            var promise = new Promise<JSONNode>();
            var client = new WebClient();
            client.DownloadStringCompleted += (s, ev) =>
            {
                if (ev.Error != null)
                {
                    promise.Reject(ev.Error);
                }
                else
                {
                    var json = JSON.Parse(ev.Result);
                    promise.Resolve(json);
                }
                // The client is disposed inside the completion handler, after the promise has been
                // settled either way.
                client.Dispose();
            };
            client.DownloadStringAsync (new Uri(url));
            return promise;
        }

        public static IPromise<JSONNode> PostRequest(string url, JSONObject parameters, int requestTimeout = 5, FormFile file = null)
        {
            WWWForm form = new WWWForm();

            if (file != null)
            {
                // The file always goes under the form field "file", with the name and MIME type
                // from the FormFile.
                form.AddBinaryData("file", file.Bytes, file.Name, file.MimeType);
                form.headers["Content-Type"] = "multipart/form-data";
            }

            if (parameters == null)
            {
                parameters = new JSONObject();
            }
            // A request with no parameters gets a single field named Fill with the value Empty, so
            // the form always has at least one field. This also changes the caller's object.
            if (parameters.Count == 0)
            {
                parameters.Add("Fill", "Empty");
            }
            
            foreach (string parameter in parameters.Keys)
            {
                // Each value is sent as its Stringified text, the form in which the JSON library
                // writes that node.
                form.AddField(parameter, parameters[parameter].Stringified);
            }

            var promise = new Promise<JSONNode>();
            // The promise is returned before the coroutine finishes and is settled later from the
            // coroutine.
            MainThreadExecutor.ExecuteCoroutine(PostRequestCoroutine(url, form, promise, requestTimeout));
            return promise;
        }
        
        private static IEnumerator PostRequestCoroutine(string url, WWWForm form, Promise<JSONNode> promise, int requestTimeout = 5)
        {
            using (UnityWebRequest www = UnityWebRequest.Post(url, form))
            {
                // UnityWebRequest.timeout is in seconds, like requestTimeout.
                www.timeout = requestTimeout;
                yield return www.SendWebRequest();

                if (www.isNetworkError || www.isHttpError)
                {
                    promise.Reject(new Exception(www.error));
                }
                else
                {
                    var jsonString = www.downloadHandler.text;
                    var json = JSON.Parse(jsonString);
                    promise.Resolve(json);
                }
            }
        }
        
        private static IEnumerator PostRequestCoroutineEditor(string url, WWWForm form, Promise<JSONNode> promise)
        {
            using (WWW www = new WWW(url, form))
            {
                while (!www.isDone)
                {
                    yield return null;
                }

                if (!string.IsNullOrEmpty(www.error))
                {
                    promise.Reject(new Exception(www.error));
                }
                else
                {
                    var jsonString = www.text;
                    var json = JSON.Parse(jsonString);
                    promise.Resolve(json);
                }
            }
        }
    }
}
