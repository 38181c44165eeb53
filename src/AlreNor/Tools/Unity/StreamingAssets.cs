/*
 * Reads, writes and deletes files under Application.streamingAssetsPath. Reading runs in
 * coroutines through MainThreadExecutor and returns promises. GetFile chooses between a web
 * request and direct file IO depending on whether the path is a URL. GetArray and GetObject parse
 * on top of it, and SaveObject stores an object as a one-element array so that GetObject, which
 * reads element 0, gets it back.
 */
using System;
using System.Collections;
using System.IO;
using AlreNor.Libs.JSON;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace AlreNor.Tools.Unity
{
    public static class StreamingAssets
    {
        public static IPromise<String> GetFile(string pathInStreamingAsset)
        {
            var promise = new Promise<string>();
            MainThreadExecutor.ExecuteCoroutine(CoroutineLoadFile(pathInStreamingAsset, promise));
            return promise;
        }
        
        private static IEnumerator CoroutineLoadFile(string path, Promise<string> promise)
        {
            string filePath = Application.streamingAssetsPath + "/" + path;
            string content;

            // When streamingAssetsPath is a URL, which is why it contains "://", the file must be
            // fetched with UnityWebRequest; otherwise File IO reads it directly.
            if (filePath.Contains("://"))
            {
                UnityWebRequest www = UnityWebRequest.Get(filePath);
                yield return www.SendWebRequest();
                // Only a network error rejects here, and the rejection reports "Cannot find" with
                // the full path.
                if (www.isNetworkError)
                {
                    promise.Reject(new Exception("Cannot find " + filePath + "."));
                    www.Dispose();
                    yield break;
                }
                content = www.downloadHandler.text;
                www.Dispose();
            }
            else
            {
                // A missing local file rejects with the same message as a failed download, so
                // callers can treat both the same way.
                if (!File.Exists(filePath))
                {
                    promise.Reject(new Exception("Cannot find " + filePath + "."));
                    yield break;
                }
                content = File.ReadAllText(filePath);
            }
            
            promise.Resolve(content);
        }

        public static IPromise<AssetBundle> GetAssetBundle(string pathInStreamingAsset)
        {
            var promise = new Promise<AssetBundle>();
            MainThreadExecutor.ExecuteCoroutine(CoroutineLoadAssetBundle(pathInStreamingAsset, promise));
            return promise;
        }

        private static IEnumerator CoroutineLoadAssetBundle(string path, Promise<AssetBundle> promise)
        {
            string filePath = "file://" + Application.streamingAssetsPath + "/" + path;
            Debug.Log("Path : " + filePath);

            WWW req = new WWW(filePath);
            // Yielding the WWW object suspends the coroutine until the download is done.
            yield return req;

            if (req.error != null)
            {
                promise.Reject(new Exception(req.error));
                req.Dispose();
                yield break;
            }
            
            promise.Resolve(req.assetBundle);
            req.Dispose();
        }

        public static void WriteFile(string path, string content)
        {
            string filePath = Application.streamingAssetsPath + "/" + path;
            // Any missing parent folders are created first, so a nested path such as
            // "data/levels/a.json" can be written even if no folder exists yet.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllText(filePath, content);
        }

        public static IPromise<JSONArray> GetArray(string path)
        {
            // A body that is not a JSON array resolves with the null result of AsArray rather than
            // rejecting. The Catch passes read errors on as a rejection of the array promise.
            return GetFile(path)
                .Then(jsonString => JSON.Parse(jsonString).AsArray)
                .Catch(error => Promise<JSONArray>.Rejected(error));
        }

        public static IPromise<JSONObject> GetObject(string path)
        {
            return GetArray(path)
                .Then(jsonArray =>
                {
                    // An empty or non-array file resolves with null, not with an empty object.
                    if (jsonArray == null || jsonArray.Count == 0)
                    {
                        return null;
                    }
                    return jsonArray[0].AsObject;
                });
        }

        public static void SaveArray(string path, JSONArray json)
        {
            WriteFile(path, json.ToString());
        }

        public static void SaveObject(string path, JSONObject json)
        {
            // The object is wrapped in a one-element array, the layout GetObject reads back.
            SaveArray(path, new JSONArray() {json});
        }

        public static void RemoveFile(string path)
        {
            string filePath = Application.streamingAssetsPath + "/" + path;
            // Removing a file that does not exist does nothing.
            if (File.Exists(filePath))
                File.Delete(filePath);
        }
    }
}
