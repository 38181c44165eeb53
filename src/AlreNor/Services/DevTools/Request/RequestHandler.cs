/*
 * Sends POST requests to the backend as either an app user or an editor admin. Init first runs SDK
 * initialization and then loads workspace settings and, if asked, the selected application,
 * collecting server URL, timeout, app slug and version into a dictionary. Post and PostAsAdmin add
 * their own identity fields to the parameters, build the URL, and hand the form to
 * WebRequest.PostRequest. ResolvePromise then turns the JSON reply into an APIResponse. It
 * resolves on success; otherwise it rejects, and on a WRONG_TOKEN error it first closes the user
 * session or logs the admin out.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Language;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame;
using AlreNor.Tools.NET;
using RSG;

namespace AlreNor.Services.DevTools.Request
{
    public static class RequestHandler
    {
        #region Post

        /// <summary>
        /// The steps run in order: SDK, then settings, then application. A rejection at any step
        /// skips the rest and rejects the returned promise.
        /// </summary>
        private static IPromise<Dictionary<string, string>> Init(bool autoCreateAccount, bool useAppSlug = true)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            return SDK.Init(autoCreateAccount)
                .Then(e => WorkspaceSettings.Get())
                .Then(settings =>
                {
                    data.Add("ProdServerURL", settings.ProdServerURL);
                    data.Add("RequestTimeout", settings.RequestTimeout.ToString());
                    return useAppSlug ? ApplicationController.GetSelectedApplication() : Promise<Application>.Resolved(null);
                })
                .Then(app =>
                {
                    // With no application, AppSlug and VersionNumber are left out, so callers read
                    // null for them and GetURL falls back to "api".
                    if (app != null)
                    {
                        data.Add("AppSlug", app.Slug);
                        data.Add("VersionNumber", app.VersionNumber);
                    }

                    return data;
                });
        }

        /// <summary>
        /// Resolves only on a success status. A server error rejects with the first AlreNorError,
        /// and a transport failure rejects with its exception.
        /// </summary>
        public static IPromise<APIResponse> Post(string route, JSONObject parameters = null, bool needSDKInitialized = true, FormFile file = null)
        {
            var promise = new Promise<APIResponse>();
            // needSDKInitialized is passed to Init as its autoCreateAccount argument, and the
            // application lookup always runs.
            Init(needSDKInitialized).Then(data =>
            {
                data.TryGetValue("ProdServerURL", out string prodServerURL);
                data.TryGetValue("AppSlug", out string appSlug);
                data.TryGetValue("VersionNumber", out string versionNumber);
                if (!data.TryGetValue("RequestTimeout", out string requestTimeout))
                {
                    // Used when settings give no timeout; the value is passed on to
                    // UnityWebRequest.timeout, in seconds.
                    requestTimeout = "5";
                }

                if (parameters == null)
                {
                    parameters = new JSONObject();
                }
                
                // The caller's JSONObject is changed in place, so the added fields are visible to
                // the caller after the call.
                parameters = AddParameters(parameters, versionNumber);
                string url = GetURL(route, prodServerURL, appSlug);
                
                WebRequest.PostRequest(url, parameters, int.Parse(requestTimeout), file).Then(obj => ResolvePromise(url, obj, promise)).Catch(err => promise.Reject(err));
            }).Catch(err => promise.Reject(err));

            return promise;
        }

        public static IPromise<APIResponse> PostAsAdmin(string route, JSONObject parameters = null, bool useAppSlug = true, bool noCredentials = false, FormFile file = null)
        {
            // When credentials are needed and no member session is open, the call logs out and
            // rejects at once, without any network request.
            if (!noCredentials && !MemberController.IsSessionOpen)
            {
                MemberController.LogOut();
                UnityEngine.Debug.Log("You are not logged in.");
                return Promise<APIResponse>.Rejected(new AlreNorError(ERROR_STATUS.UNKNOWN_ERROR, "You are not logged in."));
            }
				
            var promise = new Promise<APIResponse>();
            // Admin calls never auto-create an account, and useAppSlug decides whether the
            // selected application is looked up.
            Init(false, useAppSlug).Then(data =>
            {
                data.TryGetValue("ProdServerURL", out string prodServerURL);
                data.TryGetValue("AppSlug", out string appSlug);
                data.TryGetValue("VersionNumber", out string versionNumber);
                if (!data.TryGetValue("RequestTimeout", out string requestTimeout))
                {
                    requestTimeout = "5";
                }

                if (parameters == null)
                {
                    parameters = new JSONObject();
                }
                
                parameters = AddAdminParameters(parameters);
                string url = GetURL(route, prodServerURL, appSlug);
                
                WebRequest.PostRequest(url, parameters, int.Parse(requestTimeout), file).Then(obj => ResolvePromise(url, obj, promise, true)).Catch(err => promise.Reject(err));
            }).Catch(err => promise.Reject(err));

            return promise;
        }

        /// <summary>
        /// A transport or HTTP failure never reaches this method, because PostRequest rejects
        /// first; only a parsed body gets here.
        /// </summary>
        private static void ResolvePromise(string url, JSONNode obj, Promise<APIResponse> promise, bool isAdmin = false)
        {
            var response = new APIResponse(obj as JSONObject);
            if (response.IsSuccess)
            {
                promise.Resolve(response);
            }
            else
            {
                // A failed response without errors rejects with an unknown error.
                var error = response.Errors.Count > 0 ? response.Errors[0] : new AlreNorError(ERROR_STATUS.UNKNOWN_ERROR, "Request failed: " + url);
                // A WRONG_TOKEN error ends the user session for normal calls, or the member login
                // for admin calls, and then rejects like any other error.
                if (error.Code == ERROR_STATUS.WRONG_TOKEN)
                {
                    if (isAdmin)
                    {
                        MemberController.LogOut();
                    }
                    else
                    {
                        Session.Instance.Close();
                    }
                }
                promise.Reject(error);
            }
        }

        /// <summary>
        /// With server URL "P", slug "shop" and route "/items", the URL is "P/shop/items". With no
        /// slug it is "P/api/items", so routes must start with "/".
        /// </summary>
        private static string GetURL(string route, string prodServerURL, string appSlug = null)
        {
            return prodServerURL + "/" + (appSlug ?? "api") + route;
        }

        private static JSONObject AddParameters(JSONObject parameters, string versionNumber)
        {
            parameters.Add("deviceId", Session.Instance.DeviceId);
            parameters.Add("app_version", versionNumber);
            parameters.Add("language", LanguageConverter.GetSystemLanguageFormatedForBack());
            parameters.Add("device", "android");

            // id and token are sent only while the session holds them, so requests made before
            // login carry only device and language data.
            if (Session.Instance.Id != null)
            {
                parameters.Add("id", Session.Instance.Id);
            }
            if (Session.Instance.Token != null)
            {
                parameters.Add("token", Session.Instance.Token);
            }

            return parameters;
        }

        private static JSONObject AddAdminParameters(JSONObject parameters)
        {
            parameters.Add("device", "editor");
            // With noCredentials and no open session, the request carries only the "editor" device
            // field.
            if (MemberController.IsSessionOpen)
            {
                parameters.Add("id", MemberController.SESSION.Id);
                parameters.Add("token", MemberController.SESSION.Token);
            }

            return parameters;
        }

        #endregion
    }
}
