using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using RSG;

namespace AlreNor.Services.MetaGame
{
    /// <summary>
    /// The player's anonymous account and cached profile. Its requests run inside SDK.Init, so
    /// they do not wait for the SDK to be initialized.
    /// </summary>
    public static class Account
    {
        private const string CACHE_KEY = "SELF_USER";

        /// <summary>
        /// Creates an account for this device and opens the Session with its id and token.
        /// </summary>
        public static IPromise<LoginResponse> CreateAnonymous(JSONObject additionnalParameters = null)
        {
            return RequestHandler.Post("/public/user/create/anonymous", additionnalParameters, false)
                .Then(response =>
                {
                    Session.Instance.Open(response.Data);
                    return new LoginResponse(response);
                });
        }

        /// <summary>
        /// With allowCache, a cached profile answers at once; otherwise it is fetched and cached.
        /// </summary>
        public static IPromise<SelfUser> ReloadMyself(bool allowCache = false)
        {
            SelfUser cached = allowCache ? DataCache.GetOne<SelfUser>(CACHE_KEY, false) : null;
            if (cached != null)
            {
                return Promise<SelfUser>.Resolved(cached);
            }

            return RequestHandler.Post("/user/get/profile", null, false)
                .Then(response =>
                {
                    SelfUser user = new SelfUser();
                    user.Init(response.Data["profile"].AsObject);
                    UpdateUserData(user);
                    return user;
                });
        }

        public static IPromise<SelfUser> GetProfile()
        {
            return ReloadMyself(true);
        }

        /// <summary>
        /// Replaces the cached profile, e.g. with one the server sent back.
        /// </summary>
        public static void UpdateUserData(SelfUser user)
        {
            DataCache.CacheOne(CACHE_KEY, user, -1L, TIME_UNIT.Milliseconds, false);
        }
    }
}
