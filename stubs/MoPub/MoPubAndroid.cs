// Stand-in for the MoPub SDK's MoPubAndroid statics: an ad network that always fills, events on later frames.
using System.Collections.Generic;
using UnityEngine;

public static class MoPubAndroid
{
    private static readonly Dictionary<string, bool> Banners = new Dictionary<string, bool>();

    public static bool IsSdkInitialized { get; private set; }

    /// <summary>Whether GDPR applies to the player; the host may set it (default true).</summary>
    public static bool? IsGdprApplicable { get; set; } = true;

    public static MoPubBase.Consent.Status CurrentConsentStatus { get; private set; }

    /// <summary>True until consent is granted or revoked.</summary>
    public static bool ShouldShowConsentDialog
    {
        get { return CurrentConsentStatus == MoPubBase.Consent.Status.Unknown; }
    }

    public static void InitializeSdk(MoPubBase.SdkConfiguration configuration)
    {
        Debug.Log("MoPub: InitializeSdk " + configuration.AdUnitId + " with " + string.Join<MoPubBase.RewardedNetwork>(", ", configuration.NetworksToInit));
        // IsSdkInitialized becomes true in a later Update of MoPubManager, with no initialized
        // event raised, where MoPub raises one.
        MoPubManager.Raise(() => IsSdkInitialized = true);
    }

    public static void LoadRewardedVideoPluginsForAdUnits(string[] adUnitIds)
    {
        Debug.Log("MoPub: LoadRewardedVideoPluginsForAdUnits " + string.Join(", ", adUnitIds));
    }

    public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds)
    {
        Debug.Log("MoPub: LoadInterstitialPluginsForAdUnits " + string.Join(", ", adUnitIds));
    }

    public static void LoadBannerPluginsForAdUnits(string[] adUnitIds)
    {
        Debug.Log("MoPub: LoadBannerPluginsForAdUnits " + string.Join(", ", adUnitIds));
    }

    public static void RequestInterstitialAd(string adUnitId, string keywords, string userDataKeywords)
    {
        Debug.Log("MoPub: RequestInterstitialAd " + adUnitId);
        MoPubManager.InterstitialLoaded(adUnitId);
    }

    public static void ShowInterstitialAd(string adUnitId)
    {
        Debug.Log("MoPub: ShowInterstitialAd " + adUnitId);
        // Raises shown and then dismissed whether or not an interstitial was requested, and
        // nothing is displayed.
        MoPubManager.InterstitialShown(adUnitId);
    }

    /// <summary>The mediation settings are not read (callers pass null).</summary>
    public static void RequestRewardedVideo(string adUnitId, object mediationSettings, string keywords,
        string userDataKeywords, double latitude, double longitude, string customerId)
    {
        Debug.Log("MoPub: RequestRewardedVideo " + adUnitId);
        MoPubManager.RewardedVideoLoaded(adUnitId);
    }

    public static void ShowRewardedVideo(string adUnitId, string customData)
    {
        Debug.Log("MoPub: ShowRewardedVideo " + adUnitId);
        MoPubManager.RewardedVideoShown(adUnitId);
    }

    public static void CreateBanner(string adUnitId, MoPubBase.AdPosition position)
    {
        Debug.Log("MoPub: CreateBanner " + adUnitId + " at " + position);
        Banners[adUnitId] = true;
        MoPubManager.BannerLoaded(adUnitId);
    }

    public static void ShowBanner(string adUnitId, bool shouldShow)
    {
        Debug.Log("MoPub: ShowBanner " + adUnitId + " " + shouldShow);
        if (Banners.ContainsKey(adUnitId))
        {
            Banners[adUnitId] = shouldShow;
        }
    }

    /// <summary>Host query (not MoPub API): whether the banner of this ad unit is created and showing.</summary>
    public static bool IsBannerShown(string adUnitId)
    {
        bool shown;
        return Banners.TryGetValue(adUnitId, out shown) && shown;
    }

    public static void DestroyBanner(string adUnitId)
    {
        Debug.Log("MoPub: DestroyBanner " + adUnitId);
        Banners.Remove(adUnitId);
    }

    public static void LoadConsentDialog()
    {
        Debug.Log("MoPub: LoadConsentDialog");
        MoPubManager.ConsentDialogLoaded();
    }

    public static void ShowConsentDialog()
    {
        Debug.Log("MoPub: ShowConsentDialog");
        // Nothing is displayed and the consent status stays as it is; here it changes only through
        // PartnerApi, unlike MoPub, where the player's choice in the dialog sets it.
        MoPubManager.ConsentDialogShown();
    }

    private static void SetConsent(MoPubBase.Consent.Status status)
    {
        MoPubBase.Consent.Status old = CurrentConsentStatus;
        CurrentConsentStatus = status;
        Debug.Log("MoPub: consent " + old + " -> " + status);
        MoPubManager.ConsentStatusChanged(old, status);
    }

    public static class PartnerApi
    {
        public static void GrantConsent()
        {
            SetConsent(MoPubBase.Consent.Status.Consented);
        }

        public static void RevokeConsent()
        {
            SetConsent(MoPubBase.Consent.Status.Denied);
        }
    }
}
