/*
 * Loads the hub's application list from the server and splits it into the running application and
 * the others, caching both in static fields. GetThisApp and GetOtherApps return the cached value
 * when present and otherwise call InitApps. InitApps posts a request and keeps only entries whose
 * InitWithCheck passes. It matches each slug against the running application's slug.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame.CrossPromotion;
using RSG;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AlreNor.Services.MetaGame.HubApps
{
    public static class GlobalAppManager
    {
        static List<CrossPromotionModel> apps;
        static CrossPromotionModel thisApp;


        public static IPromise<CrossPromotionModel> GetThisApp(string prefix = "")
        {
            // thisApp stays null when no entry matches the running slug, so every call then sends
            // a new request and resolves to null.
            if (thisApp != null) return Promise<CrossPromotionModel>.Resolved(thisApp);
            return InitApps().Then(res =>
            {
                return thisApp;
            });
        }

        public static IPromise<List<CrossPromotionModel>> GetOtherApps(string prefix = "")
        {
            // Two calls before the first response both send requests, and the later response
            // replaces the cached lists.
            if (apps!=null) return Promise<List<CrossPromotionModel>>.Resolved(apps);
            return InitApps().Then(res =>
            {
                return apps;
            });
        }

        private static IPromise<bool> InitApps()
        {
            var data = new JSONObject();
            data.Add("prefix", "PeldeLix");

            return RequestHandler.Post("/application/get/hub", data, true).Then(response =>
            {
                // A reload starts a fresh list, while thisApp keeps its old value if the new
                // response has no matching slug.
                apps = new List<CrossPromotionModel>();
                JSONArray applications = response.Data["applications"].AsArray;

                for (int i = 0; i < applications.Count; i++)
                {
                    // Built without an ads type, so PromotionMedia is never parsed for hub apps.
                    CrossPromotionModel app = new CrossPromotionModel();
                    if (app.InitWithCheck(applications[i].AsObject))
                    {
                        if (app.Slug==ApplicationController.Application.Slug)
                        thisApp = app;
                        else
                        apps.Add(app);
                    }

                }
                return true;
            });
        }
    }
}
