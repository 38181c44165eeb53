using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using RSG;
using System.Collections.Generic;

namespace AlreNor.Services.GamingCloud
{
    /// <summary>
    /// Provides static methods to manage the Member and the Session
    /// </summary>
    public static class MemberController
    {
        /// <summary>
        /// Created once when the class first loads, restoring any session cached from a previous
        /// run.
        /// </summary>
        public static readonly MemberSession SESSION = new MemberSession();
        public static bool IsSessionOpen { get { return SESSION != null && SESSION.IsOpen; } }

        #region Create & Login

        /// <summary>
        /// Create an Member with the given fields and open the resulting Session.
        /// </summary>
        /// <param name="mail"> The mail to use to create and identify the Member. </param>
        /// <param name="password"> The password to use to create and authorize the Session. </param>
        /// <param name="firstName"> The first name of the Member. </param>
        /// <param name="lastName"> The last name of the Member. </param>
        /// <returns> A Promise. </returns>
        public static IPromise<APIResponse> Create(string mail, string password, string firstName, string lastName)
        {
            JSONObject param = new JSONObject()
            {
                { "mail", mail },
                { "password", password },
                { "firstname", firstName },
                { "lastname", lastName },
            };

            // Create and Login share the flow below: on success all cached data is cleared before
            // the new session opens, so nothing from a previous member survives.
            return RequestHandler.PostAsAdmin("/admin/member/create", param, false, true)

                .Then(apiResponse =>
                {
                    DataCache.RemoveAll();
                    SESSION.Open(apiResponse.Data);

                    return apiResponse;
                })
                ;
        }

        /// <summary>
        /// Login a Member with the given identifiers and open the ressuting Session.
        /// </summary>
        /// <param name="mail"> The identifier of the member. </param>
        /// <param name="password"> The password of the member. </param>
        /// <returns> A Promise. </returns>
        public static IPromise<APIResponse> Login(string mail, string password)
        {
            // Already logged in: resolves with null, not a response, and the given credentials are
            // ignored.
            if (SESSION.IsOpen)
                return Promise<APIResponse>.Resolved(null);

            JSONObject param = new JSONObject()
            {
                { "mail", mail },
                { "password", password },
            };

            return RequestHandler.PostAsAdmin("/admin/member/login", param, false, true)

                .Then(apiResponse =>
                {
                    DataCache.RemoveAll();
                    SESSION.Open(apiResponse.Data);

                    return apiResponse;
                })
                ;
        }

        #endregion Create & Login

        #region Logout

        /// <summary>
        /// Close the actual Session, clear the Cache, all Data are reloaded next time (require a Login).
        /// </summary>
        public static void LogOut()
        {
            // The cache is cleared before Close, whose Save then caches the emptied session again.
            DataCache.RemoveAll();
            SESSION.Close();
        }

        #endregion Logout

        #region Get Applications

        public static IPromise<Dictionary<string, Organization>> GetApplications()
        {
            // This cache key is what ApplicationController and OrganizationController invalidate
            // after creating apps or organizations.
            return DataLoader.GetMap<Organization>("/admin/member/get/applications", "memberships", null, "MEMBER_APPLICATIONS", false, null, true, false, true, false);
        }

        #endregion Get Applications
    }

    /// <summary>
    /// Represents the member session (access token & member id).
    /// </summary>
    public class MemberSession : JSONBasedClass
    {
        private const string CACHE_KEY = "MEMBER_SESSION";

        public MemberSession()
        {
            Init(DataCache.GetJSONObject(CACHE_KEY, false));
        }

        public string Id { get; private set; }
        public string Token { get; private set; }

        /// <summary>
        /// A session counts as open only when both id and token are present.
        /// </summary>
        public bool IsOpen { get { return this.Id != null && this.Token != null; } }

        public override void Init(JSONObject json)
        {
            if (json == null)
                json = new JSONObject();

            Id = json["id"];
            Token = json["token"];
        }

        public override JSONObject ToJSON()
        {
            JSONObject session = new JSONObject();

            if (this.Id != null)
                session["id"] = this.Id;

            if (this.Token != null)
                session["token"] = this.Token;

            return session;
        }

        public void Open(JSONObject json)
        {
            this.Init(json);
            this.Save();
        }

        public void Close()
        {
            this.Id = null;
            this.Token = null;
            this.Save();
        }

        public void Save()
        {
            DataCache.CacheOne(CACHE_KEY, this, -1L, TIME_UNIT.Milliseconds, true);
        }
    }
}
