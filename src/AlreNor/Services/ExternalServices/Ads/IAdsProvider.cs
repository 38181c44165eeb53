using AlreNor.Services.ExternalServices.Ads.GDPR;
using RSG;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Ads
{
    /// <summary>
    /// An ad network as AdsCenter drives it.
    /// </summary>
    public interface IAdsProvider
    {
        void Init(string appleId, string androidId);
        bool IsInterstitialReady { get; }
        bool IsRewardedReady { get; }
        IPromise<bool> DisplayInterstitial();

        /// <summary>
        /// Resolves with the reward token; null or empty means no reward.
        /// </summary>
        IPromise<string> DisplayRewarded();

        void DisplayBanner();
        void HideBanner();
        bool IsSDKInitialized();
        void ShowGPDRPopUp(Transform onCanvas, bool force);
        void SetGPDRConsent(GDPRConsentType type);
    }
}
