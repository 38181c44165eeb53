/*
 * Fetches one cross-promotion for a display format from the server and keeps the latest result per
 * format in a static map. The public overload maps the enum to a format string and always passes
 * isVideo as false. The private overload builds the request body and posts it. It builds a
 * CrossPromotionModel from the response's application object and rejects when that model's checks
 * fail. Otherwise it stores the model under the format key, replacing any earlier one.
 */
using AlreNor.Libs.JSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using AlreNor.Services.DevTools.Request;
using RSG;
using AlreNor.Services.DevTools;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public static class CrossPromotionManager
    {
        static Dictionary<string, CrossPromotionModel> promotions;
        public static IPromise<CrossPromotionModel> GetPromotion(CROSSPROMOTION_TYPE type, string targetDevice = null)
        {
            string adType = null;
            bool isVideo = false;
            // An enum value with no case leaves adType null, which the private overload turns into
            // a rejected promise without sending a request.
            switch (type)
            {
                case CROSSPROMOTION_TYPE.BANNER:
                    adType = "banner";
                    break;
                case CROSSPROMOTION_TYPE.POPUP:
                    adType = "popup";
                    break;
                case CROSSPROMOTION_TYPE.HUB_FEATURE:
                    adType = "hub_feature";
                    break;
            }
            return GetPromotion(adType, isVideo, targetDevice);
        }

        static IPromise<CrossPromotionModel> GetPromotion(string adsType, bool isVideo, string targetDevice)
        {
            if (promotions == null)
                promotions = new Dictionary<string, CrossPromotionModel>();

            if (adsType == null)
                return Promise<CrossPromotionModel>.Rejected(new AlreNorError(ERROR_STATUS.UNKNOWN_ERROR, "Ads Type is not registered in SDK."));

            JSONObject data = new JSONObject();
            data.Add("format", adsType);
            
            // When no target device is given, the request asks for the android platform.
            if (targetDevice != null)
                data.Add("platform", targetDevice);
            else
                data.Add("platform", "android");

            // Throwing inside the Then callback rejects the returned promise, so callers get the
            // incomplete-application error through their Catch. The map keeps its previous entry
            // for that format.
            return RequestHandler.Post("/public/cross_promotion/get", data, true).Then(response =>
            {
                CrossPromotionModel promotion = new CrossPromotionModel(isVideo, adsType);
                JSONObject application = response.Data["application"].AsObject;
                // An application without icon, cross promotion or usable link is no promotion.
                if (!promotion.InitWithCheck(application))
                    throw new AlreNorError(ERROR_STATUS.UNKNOWN_ERROR, "The promoted application is incomplete.");

                if (promotions.ContainsKey(adsType))
                    promotions[adsType] = promotion;
                else
                    promotions.Add(adsType, promotion);

                return promotion;
            });
        }
    }
}
