using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using RSG;

namespace AlreNor.Services.GamingCloud
{
    /// <summary>
    /// Provides static methods to manage the selected application.
    /// </summary>
    public static class ApplicationController
    {
        /// <summary>
        /// Set by GetSelectedApplication, SelectApplication and DeselectApplication; null means no
        /// application is selected yet.
        /// </summary>
        public static Application Application { get; private set; }

        private static string FILE_PATH = "application.json";
        private static string CACHE_KEY = "APPLICATION";

        /// <summary>
        /// Request informations about the project from the server.
        /// </summary>
        /// <param name="isAdmin"> True if user is an admin, default is true. </param>
        /// <returns> A Promise. </returns>
        public static IPromise Init(bool isAdmin = true)
        {
            // A selected application short-circuits the request, so Init never refreshes it from
            // the server.
            if (Application != null)
                return Promise.Resolved();

            // Failures are swallowed by the Catch below, so callers of Init see success even when
            // no application could be loaded.
            return GetSelectedApplication(isAdmin)
                .Then(app =>
                {
                    return Promise.Resolved();
                })
                .Catch(error =>
                {
                    Promise.Resolved();
                    return;
                });
        }

        /// <summary>
        /// The "/admin" prefix is added only when isAdmin is true, giving either
        /// "/admin/application/get" or "/application/get".
        /// </summary>
        public static IPromise<Application> GetOne(string appSlug, bool isAdmin = true)
        {
            JSONObject data = new JSONObject()
            {
                { "appSlug", appSlug }
            };

            string path = (isAdmin ? "/admin" : "") + "/application/get";
            string dataKey = "application";

            return DataLoader.GetOne<Application>(path, dataKey, data, CACHE_KEY, false, FILE_PATH, true, false, true, false, null);
        }

        private static IPromise<Application> _initPromise;

        /// <summary>
        /// Get the selected application. Check for the cache, then streamingAssets or server to get the Application informations (appId).
        /// </summary>
        /// <param name="isAdmin"> True if user is an admin, default is true. </param>
        /// <returns> A Promise. </returns>
        public static IPromise<Application> GetSelectedApplication(bool isAdmin = true)
        {
            // Concurrent callers share one in-flight promise, so the cache and the StreamingAssets
            // file are read at most once per selection.
            if (_initPromise != null)
                return _initPromise;

            // The local cache wins over StreamingAssets; a cached hit resolves at once without any
            // server call.
            Application = DataCache.GetOne<Application>(CACHE_KEY, false);

            if (Application != null)
            {
                _initPromise = Promise<Application>.Resolved(Application);
                return _initPromise;
            }

            _initPromise = StreamingAssets.GetObject(FILE_PATH)
                .Then(json =>
                {
                    // The file only has to supply the slug; the full record is then fetched from
                    // the server with it and replaces the file's.
                    Application = new Application(json);

                    return GetOne(Application.Slug, isAdmin).Then(app => Application = app);
                })
                .Catch(error =>
                {
                    // Clearing the stored promise on failure lets a later call retry instead of
                    // returning the same rejection forever.
                    _initPromise = null;
                    return Promise<Application>.Rejected(error);
                });

            return _initPromise;
        }

        /// <summary>
        /// Post the appSlug to get the Application informations in databse (appId).
        /// </summary>
        /// <param name="appSlug"> The appSlug of the application. </param>
        /// <returns> A Promise. </returns>
        public static IPromise<Application> SelectApplication(string appSlug)
        {
            // GetOne defaults isAdmin to true, so selection always goes through the admin route.
            return GetOne(appSlug)
                .Then(application =>
                {
                    Application = application;
                    _initPromise = Promise<Application>.Resolved(application);
                    return application;
                });
        }

        /// <summary>
        /// Updates the Application instance
        /// in DataCache & StreamingAssets.
        /// </summary>
        /// <returns> A Promise. </returns>
        public static IPromise<Application> UpdateApplication(JSONObject data, FormFile file)
        {
            // Ensures a selected Application exists before it is mutated; the app argument is
            // ignored in favour of the static field.
            return GetSelectedApplication()
                .Then(app =>
                {
                    // Local data is applied first so the update request sends the merged record
                    // rather than only the changed fields.
                    Application.Init(data);
                    Application.UpdateUnitySetting();

                    return DataLoader.GetOne<Application>("/admin/application/update", "application", Application.ToJSON(), null, true, null, true, false, false, true, file);
                })
                .Then(app =>
                {
                    // The server response is applied on top so server-side values replace the
                    // locally merged ones.
                    Application.Init(app.ToJSON());
                    Application.UpdateUnitySetting();

                    // A duration of -1 is passed to the cache and to MemberSession and
                    // WorkspaceSettings saves alike, for entries meant to outlive the session.
                    DataCache.CacheOne(CACHE_KEY, Application, -1L, TIME_UNIT.Milliseconds, false);
                    StreamingAssets.SaveObject(FILE_PATH, Application.ToJSON());

                    return Application;
                });
        }

        /// <summary>
        /// Removes the selected Application from the cache & StreamingAssets.
        /// </summary>
        public static void DeselectApplication()
        {
            // Clearing _initPromise too is required; otherwise GetSelectedApplication would keep
            // returning the old resolved application.
            Application = null;
            _initPromise = null;

            DataCache.RemoveOne(CACHE_KEY);
            StreamingAssets.RemoveFile(FILE_PATH);

            AlreNor.Services.MetaGame.Shop.ShopSDK.Reset();
        }

        #region Create Application

        public static IPromise<Application> Create(string appName, string appSlug, string orgSlug)
        {
            JSONObject param = new JSONObject()
            {
                { "name", appName },
                { "slug", appSlug },
                { "orgSlug", orgSlug }
            };

            return RequestHandler.PostAsAdmin("/admin/application/create", param)

                .Then(response =>
                {
                    // The membership list now lacks the new app, so its cache entry is dropped to
                    // force a reload.
                    DataCache.RemoveOne("MEMBER_APPLICATIONS");

                    return SelectApplication(appSlug);
                });
        }

        #endregion Create Application
    }
}
