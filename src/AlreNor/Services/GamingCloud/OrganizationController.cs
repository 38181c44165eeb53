/*
 * Creates an organization through the admin endpoint, then drops the cached member application and
 * organization lists so they are reloaded. It returns an Organization built locally from the
 * submitted name and slug, not from the server's response.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using RSG;
using AlreNor.Services.DevTools.Cache;

namespace AlreNor.Services.GamingCloud
{
    public static class OrganizationController
    {
        #region Create Organization

        public static IPromise<Organization> Create(string name, string slug)
        {
            JSONObject param = new JSONObject()
            {
                { "name", name },
                { "slug", slug }
            };

            return RequestHandler.PostAsAdmin("/admin/organization/create", param)

                .Then(response =>
                {
                    DataCache.RemoveOne("MEMBER_APPLICATIONS");
                    DataCache.RemoveOne("MEMBER_ORGANIZATIONS");

                    Organization organization = new Organization();
                    // Init gets no applications key here, so it adds an empty array and the new
                    // organization starts with no applications.
                    organization.Init(param);

                    return organization;
                });
        }

        #endregion Create Organization
    }
}
