using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using RSG;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.DevTools
{
    /// <summary>
    /// Class to control all aspects of the media module.
    /// </summary>
    public static class Media
    {
        #region Fields and Properties

        /// <summary>
        /// Data cache key under which the bundle key to version map survives restarts.
        /// </summary>
        private const string ASSET_VERSIONS_CACHE_KEY = "ASSET_VERSIONS_CACHE_KEY";
        internal const string PATH_TO_CACHED_MEDIAS = "medias"; //Always under the persistent data path and the streaming assets path of the app

        /// <summary>
        /// Downloads in flight, keyed by sprite id, so concurrent requests for the same image share
        /// one promise; entries are removed when the download settles.
        /// </summary>
        private static readonly Dictionary<string, IPromise<Sprite>> SPRITE_PROMISES = new Dictionary<string, IPromise<Sprite>>();

        private static readonly Dictionary<string, IPromise<AssetBundle>> ASSET_BUNDLE_PROMISES = new Dictionary<string, IPromise<AssetBundle>>();
        private static readonly Dictionary<string, AssetBundle> ASSET_BUNDLES = new Dictionary<string, AssetBundle>();
        private static readonly Dictionary<string, string> ASSET_BUNDLE_VERSIONS = new Dictionary<string, string>();

        private static readonly Dictionary<string, JSONObject> JSON_FILES = new Dictionary<string, JSONObject>();

        /// <summary>
        /// Queue of pending downloads; only the head runs, so sprites download one at a time in
        /// request order.
        /// </summary>
        private static readonly List<Func<IPromise<Sprite>>> DOWNLOAD_POOL = new List<Func<IPromise<Sprite>>>();

        private static bool _initialized = false;

        #endregion Fields and Properties

        #region Init Sequence

        /// <summary>
        /// Lazily loads the persisted bundle versions once; called from GetAssetBundle before any
        /// version comparison.
        /// </summary>
        static void Init()
        {
            if (_initialized)
                return;
            _initialized = true;
            ASSET_BUNDLE_VERSIONS.Clear();
            var datas = DataCache.GetJSONObject(ASSET_VERSIONS_CACHE_KEY);
            if (datas == null)
                return;
            foreach (var key in datas.Keys)
                ASSET_BUNDLE_VERSIONS.Add(key, datas[key]);
        }

        #endregion Init Sequence

        #region Sprites Functions

        /// <summary>
        /// Cache hit requires the same query string, so a changed "?v=" style suffix forces a new
        /// download of the same image id.
        /// </summary>
        public static IPromise<Sprite> GetSprite(string url, bool noCache = false)
        {
            if (url == null)
                return Promise<Sprite>.Rejected(new Exception("Missing url"));
            var infos = GetSplittedURL(url);
            var spriteId = infos.Item1;
            var suffix = infos.Item2;
            // LoadLocalSprite returns null for a null id, but the id here is never null because
            // url was checked above.
            return LoadLocalSprite(spriteId).Then(cachedImage =>
            {
                if (cachedImage != null && cachedImage.SuffixEquals(suffix))
                    return Promise<Sprite>.Resolved(cachedImage.GetSprite());
                if (SPRITE_PROMISES.ContainsKey(spriteId))
                {
                    return SPRITE_PROMISES[spriteId];
                }

                // Registered before the continuation runs, so a second caller arriving during the
                // download gets this promise instead of starting another.
                SPRITE_PROMISES[spriteId] = DownloadInPool(url);
                // The removal runs on success and failure alike, so a failed id can be requested
                // again later.
                SPRITE_PROMISES[spriteId].Then(sprite => CacheImage(url, sprite, noCache)).Catch(err => Debug.LogError(err)).Finally(() => SPRITE_PROMISES.Remove(spriteId));
                return SPRITE_PROMISES[spriteId];
            });
        }

        /// <summary>
        /// Memory cache first, then the JSON copy on disk; any disk error resolves null so callers
        /// treat it as a miss.
        /// </summary>
        public static IPromise<CachedImage> LoadLocalSprite(string spriteId)
        {
            if (spriteId == null)
                return null;
            var cachedImage = DataCache.GetOne<CachedImage>(spriteId);
            if (cachedImage != null)
                return Promise<CachedImage>.Resolved(cachedImage);
            return StreamingAssets.GetObject(GetSpritePath(spriteId)).Then(cachedImageJSON =>
            {
                cachedImage = cachedImageJSON != null ? new CachedImage(cachedImageJSON) : null;
                // Cached in memory with no expiry (-1) so later GetLocalSprite calls find it
                // synchronously.
                if (cachedImage != null)
                    DataCache.CacheOne(spriteId, cachedImage, -1, TIME_UNIT.Milliseconds);
                return Promise<CachedImage>.Resolved(cachedImage);
            }).Catch(error => Promise<CachedImage>.Resolved(null));
        }

        /// <summary>
        /// Try to find the cashed image for the given url on the local storage.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static Sprite GetLocalSprite(string url)
        {
            // Only the memory cache is consulted; an image saved on disk but not yet loaded this
            // session returns null.
            var infos = GetSplittedURL(url);
            if (infos == null)
                return null;
            var spriteId = infos.Item1;
            var cachedImage = DataCache.GetOne<CachedImage>(spriteId);
            return cachedImage != null ? cachedImage.GetSprite() : null;
        }

        /// <summary>
        /// Function called after the successful download of a Sprite online to cache it.
        /// </summary>
        private static Sprite CacheImage(string url, Sprite sprite, bool noCache)
        {
            // Order matters: memory cache first, then disk unless noCache, so noCache images still
            // serve from memory this session.
            if (sprite == null)
                return null;
            var infos = GetSplittedURL(url);
            var spriteId = infos.Item1;
            var suffix = infos.Item2;
            var cachedImage = new CachedImage(suffix, sprite);
            DataCache.CacheOne(spriteId, cachedImage, -1, TIME_UNIT.Milliseconds);
            if (!noCache)
                StreamingAssets.SaveObject(GetSpritePath(spriteId), cachedImage.ToJSON());
            return sprite;
        }

        /// <summary>
        /// Drops both the memory and disk copy; a download already queued for the same url is not
        /// cancelled.
        /// </summary>
        public static void RemoveImage(string url)
        {
            var infos = GetSplittedURL(url);
            var spriteId = infos.Item1;
            DataCache.RemoveOne(spriteId);
            StreamingAssets.RemoveFile(GetSpritePath(spriteId));
        }

        private static IPromise<Sprite> DownloadInPool(string url)
        {
            var promise = new Promise<Sprite>();

            Func<IPromise<Sprite>> action = () => 
            {
                MainThreadExecutor.ExecuteCoroutine(DownloadSpriteCoroutine(url, promise));
                return promise;
            };

            // The first entry starts the queue; later entries wait for ContinuePool to reach them.
            DOWNLOAD_POOL.Add(action);
            if(DOWNLOAD_POOL.Count == 1)
                ContinuePool(action);

            return promise;
        }
        
        /// <summary>
        /// This function continue an action of the pool, then remove it fromt the pool.
        /// </summary>
        /// <param name="action">Pool's action to continue</param>
        private static void ContinuePool(Func<IPromise<Sprite>> action)
        {
            //Execute Action
            action.Invoke()
                .Finally(() => //When settled
                {
                    // The finished action is always at index 0 because only the head ever runs.
                    DOWNLOAD_POOL.RemoveAt(0);
                    if (DOWNLOAD_POOL.Count > 0)
                        ContinuePool(DOWNLOAD_POOL[0]);
                });
        }

        static IEnumerator DownloadSpriteCoroutine(string url, Promise<Sprite> promise)
        {
            var www = new WWW(url);
            yield return www;
            if (www.error != null)
                promise.Reject(new AlreNorError(ERROR_STATUS.UNKNOWN_ERROR, www.error));
            else
            {
                var tx = www.texture;
                // Pivot is the bottom-left corner here, unlike CachedImage which centres it, so
                // the same image can be placed differently depending on which path served it.
                promise.Resolve(Sprite.Create(tx, new Rect(0, 0, tx.width, tx.height), Vector2.zero));
            }
            www.Dispose();
        }

        public static IPromise<Sprite> DownloadProfilePicture(string url)
        {
            return GetSprite(url);
        }

        public static IPromise<Sprite> DownloadProfilePictureFacebook(string facebookId)
        {
            var url = $"https://graph.facebook.com/{facebookId}/picture?type=large";
            return GetSprite(url);
        }

        private static RSG.Tuple<string, string> GetSplittedURL(string url)
        {
            if (url == null)
                return null;

            //Get URL without HTTP://,...
            url = url.Split(new[] { "://" }, StringSplitOptions.None)[1];

            //Split the url with the '?' character and return the first part 
            var splitted = url.Split('?');
            // Only an extension is cut: a dot before the last '/' (as in the host) is kept, so
            // "a.b/c" stays whole and "a.b/c.png" gives "a.b/c".
            var dot = splitted[0].LastIndexOf('.');
            var mainId = dot > splitted[0].LastIndexOf('/') ? splitted[0].Remove(dot) : splitted[0];
            var rest = splitted.Length > 1 ? splitted[1] : string.Empty;
            return RSG.Tuple.Create(mainId, rest);
        }

        private static string GetSpritePath(string spriteId)
        {
            // E.g. id "host/dir/img" is stored at "medias/host/dir/img.json".
            return PATH_TO_CACHED_MEDIAS + "/" + spriteId + ".json";
        }

        #endregion Sprites Functions

        #region AssetBundles Functions

        /// <summary>
        /// This function allow to load an assetbundle by checking different locations
        ///     - Download the assetbundles from internet, sotre it in the app temporary folder and return it in a IPromise
        ///     - Load cached assetbundle from the app temporary folder
        ///     - Load build assetbundle from the AssetBundles folder of the app (app build)
        /// </summary>
        /// <param name="url">Assetbundle's url</param>
        /// <returns>IPromise containing the assetbundle</returns>
        public static IPromise<AssetBundle> GetAssetBundle(string url)
        {
            if (url == null)
                return Promise<AssetBundle>.Rejected(new Exception("Missing url"));
            Init();
            var infos = GetAssetBundleInfos(url);
            var assetKey = infos.Item1;
            var assetId = infos.Item2;
            // Last is an extension from the project, so assetName is the last segment of the key,
            // e.g. "a/b/c" gives "c".
            var assetName = assetKey.Split('/').Last();

            //Already loaded bundles
            if (ASSET_BUNDLES.ContainsKey(assetKey))
                return Promise<AssetBundle>.Resolved(ASSET_BUNDLES[assetKey]);

            //Already downloading bundle
            if (ASSET_BUNDLE_PROMISES.ContainsKey(assetKey) && ASSET_BUNDLE_PROMISES[assetKey] != null)
                return ASSET_BUNDLE_PROMISES[assetKey];

            // Set by the download continuation so the disk-load branch does not overwrite the
            // version map with a stale bundle after a newer one was cached.
            var cachedFromInternet = false;

            //Funcion to download internet version when needed
            Func<IPromise<AssetBundle>> getFromInternet = () =>
            {
                //Perform download from internet
                var download = DownloadAssetBundle(url, assetId);
                //On sucess, cache the new bundle
                download.Then(assetBundle =>
                {
                    CacheAssetBundle(assetKey, assetId, assetBundle);
                    cachedFromInternet = true;
                    return assetBundle;
                });
                return download;
            };

            IPromise<AssetBundle> internetPromise = null;

            //Check if there is a more recent version
            if (!ASSET_BUNDLE_VERSIONS.ContainsKey(assetKey) || ASSET_BUNDLE_VERSIONS[assetKey] != assetId)
                internetPromise = getFromInternet();

            //Define the promise
            ASSET_BUNDLE_PROMISES[assetKey] = //Try Cached
                                              StreamingAssets.GetAssetBundle(PATH_TO_CACHED_MEDIAS + "/" + assetKey + "/" + assetId + ".assetbundle")
                                                             //If cached not exist, try to load it in the AssetBundles folder of the app build
                                                             .Catch(error =>
                                                             {
                                                                 var bundlePath = "AssetBundles";
                                                                 // The build fallback path is fixed to the Android
                                                                 // folder whatever the platform.
                                                                 bundlePath += "/Android/";
                                                                 return StreamingAssets.GetAssetBundle(bundlePath + assetName + ".assetbundle");
                                                             }).Then(assetBundle =>
                                                             {
                                                                 // While a newer id downloads, a disk bundle (maybe the
                                                                 // build's older one) is not recorded as that id.
                                                                 if(!cachedFromInternet && internetPromise == null)
                                                                     CacheAssetBundle(assetKey, assetId, assetBundle);
                                                                 return assetBundle;
                                                             }).Catch(error => internetPromise ?? getFromInternet());

            return ASSET_BUNDLE_PROMISES[assetKey];
        }

        /// <summary>
        /// This function allow to download an asset bundle from the given url
        /// </summary>
        /// <param name="url"></param>
        /// <param name="assetId">if the asset has a version name in the url, You need to give this name for the caching mechanism</param>
        /// <returns>IPromise with the asset bundle</returns>
        private static IPromise<AssetBundle> DownloadAssetBundle(string url, string assetId)
        {
            var promise = new Promise<AssetBundle>();
            MainThreadExecutor.ExecuteCoroutine(DownloadAssetBundleCoroutine(url, assetId, promise));
            return promise;
        }

        /// <summary>
        /// Coroutine to load an assetbundle from the disck cache of the has it already.
        /// </summary>
        /// <param name="url">Url to the asset bundle</param>
        /// <param name="assetId">if the asset has a version name in the url, You need to give this name for the caching mechanism</param>
        /// <param name="promise">promise to resolve once the asset is loaded</param>
        /// <returns>IEnumerator</returns>
        private static IEnumerator DownloadAssetBundleCoroutine(string url, string assetId, Promise<AssetBundle> promise)
        {
            // LoadFromCacheOrDownload needs the cache system ready before use.
            while (!Caching.ready)
                yield return new WaitForSeconds(0.01F);
            // The Unity cache takes an int version, so the id string is reduced to the first four
            // bytes of its MD5; a changed id gives a new version and a fresh download.
            var md5Hasher = System.Security.Cryptography.MD5.Create();
            var hashed = md5Hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(assetId));
            var assetVersion = System.BitConverter.ToInt32(hashed, 0);

            using (var www = WWW.LoadFromCacheOrDownload(url, assetVersion))
            {
                yield return www;
                if (!string.IsNullOrEmpty(www.error) || www.assetBundle == null)
                    promise.Reject(new Exception(www.error));
                else
                    promise.Resolve(www.assetBundle);
            }
        }

        /// <summary>
        /// Function to store an assetbundle on the cache and on the persitent data path (Not loaded assetbundle)
        /// </summary>
        /// <param name="assetKey"></param>
        /// <param name="assetId"></param>
        /// <param name="assetBundle"></param>
        private static void CacheAssetBundle(string assetKey, string assetId, AssetBundle assetBundle)
        {
            // Also persists the whole version map each time, so a restart knows which id is
            // already local.
            ASSET_BUNDLES[assetKey] = assetBundle;
            ASSET_BUNDLE_VERSIONS[assetKey] = assetId;
            DataCache.CacheJSONObject(ASSET_VERSIONS_CACHE_KEY, ASSET_BUNDLE_VERSIONS.ConvertToJSON());
        }

        /// <summary>
        /// This function allow to extract the assetId and the assetKey from the url of an asset bundle where the assetKey is this form siteId/channelId/appId/assetId
        /// </summary>
        /// <param name="url"></param>
        /// <returns>Tuple where the first elem is the assetKey and the second the assetId</returns>
        public static RSG.Tuple<string, string> GetAssetBundleInfos(string url)
        {
            var cleanURL = GetSplittedURL(url).Item1;
            var splited = cleanURL.Split('/');
            var assetId = splited[splited.Length - 1];
            var assetKey = cleanURL.Remove(cleanURL.LastIndexOf('/'));
            return RSG.Tuple.Create(assetKey, assetId);
        }

        /// <summary>
        /// This function allow to remove an assetbundle and the associated cache
        ///
        /// The versionname is a string composed of the id of the app and the id version
        /// </summary>
        /// <param name="assetKey"></param>
        public static void RemoveAssetBundleVersionName(string assetKey)
        {
            if (ASSET_BUNDLES.ContainsKey(assetKey))
            {
                ASSET_BUNDLES[assetKey].Unload(true);
                ASSET_BUNDLES.Remove(assetKey);
            }
            // Clears Unity's cached versions for the key; the entry in the persisted version map
            // is left as it was.
            Caching.ClearAllCachedVersions(assetKey);
        }

        #endregion AssetBundles Functions

        #region JSON Functions

        /// <summary>
        /// This function allow to retrieve a JSON file from the web
        /// </summary>
        /// <param name="url">File url</param>
        /// <returns>IPromise containing a JSONObject</returns>
        public static IPromise<JSONObject> GetJSONFile(string url)
        {
            // JSON_FILES is only read here, so every call after the first miss still goes to disk
            // or network.
            if (JSON_FILES.ContainsKey(url))
                return Promise<JSONObject>.Resolved(JSON_FILES[url]);

            var infos = GetAssetBundleInfos(url);
            var assetKey = infos.Item1;
            var assetId = infos.Item2;
            var path = PATH_TO_CACHED_MEDIAS + "/" + assetKey + "/" + assetId + ".json";

            // The disk copy wins whenever present, so a newer file at the same url is never
            // fetched while the old one is saved.
            return StreamingAssets.GetObject(path).Catch(err =>  
                DownloadJSONFileFromInternet(url).Then(result => 
                {
                    StreamingAssets.SaveObject(path, result);
                    return result;
                })
            );
        }

        private static IPromise<JSONObject> DownloadJSONFileFromInternet(string url)
        {
            var promise = new Promise<JSONObject>();
            MainThreadExecutor.ExecuteCoroutine(DownloadJSONFileCorountine(url, promise));
            return promise;
        }

        private static IEnumerator DownloadJSONFileCorountine(string url, Promise<JSONObject> promise)
        {

            using (var www = new WWW(url))
            {
                yield return www;

                if (!string.IsNullOrEmpty(www.error))
                    promise.Reject(new Exception(www.error));
                else
                {
                    var node = JSON.Parse(www.text);
                    if (node != null)
                    {
                        var js = node.AsObject;
                        if (js != null)
                        {
                            promise.Resolve(js);
                            // Stops the coroutine so the rejection below runs only when parsing or
                            // the object cast failed.
                            yield break;
                        }
                    }
                    promise.Reject(new Exception("Fail decode text to JSONObject format."));
                }
            }
        }

        #endregion JSON Functions
    }
}
