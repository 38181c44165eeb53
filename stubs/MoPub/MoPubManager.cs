// Stand-in for the MoPub SDK's MoPubManager: a hidden object that raises the ad and consent events from its Update.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MoPubManager : MonoBehaviour
{
    public static event Action<MoPubBase.Consent.Status, MoPubBase.Consent.Status, bool> OnConsentStatusChangedEvent;
    public static event Action OnConsentDialogShownEvent;
    public static event Action OnConsentDialogLoadedEvent;
    public static event Action<string> OnConsentDialogFailedEvent;

    public static event Action<string, float> OnAdLoadedEvent;
    public static event Action<string, string> OnAdFailedEvent;
    public static event Action<string> OnAdClickedEvent;
    public static event Action<string> OnAdExpandedEvent;
    public static event Action<string> OnAdCollapsedEvent;

    public static event Action<string> OnInterstitialLoadedEvent;
    public static event Action<string, string> OnInterstitialFailedEvent;
    public static event Action<string> OnInterstitialShownEvent;
    public static event Action<string> OnInterstitialClickedEvent;
    public static event Action<string> OnInterstitialDismissedEvent;
    public static event Action<string> OnInterstitialExpiredEvent;

    public static event Action<string> OnRewardedVideoLoadedEvent;
    public static event Action<string, string> OnRewardedVideoFailedEvent;
    public static event Action<string> OnRewardedVideoExpiredEvent;
    public static event Action<string> OnRewardedVideoShownEvent;
    public static event Action<string> OnRewardedVideoClickedEvent;
    public static event Action<string, string> OnRewardedVideoFailedToPlayEvent;
    public static event Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
    public static event Action<string> OnRewardedVideoClosedEvent;
    public static event Action<string> OnRewardedVideoLeavingApplicationEvent;

    private static MoPubManager _instance;

    private readonly List<Action> _queue = new List<Action>();

    /// <summary>Rewarded ad units whose video has loaded and has not been shown yet.</summary>
    private static readonly HashSet<string> LoadedRewarded = new HashSet<string>();

    /// <summary>Queues events for the next Update; makes the manager's object when there is none (or it was destroyed).</summary>
    internal static void Raise(params Action[] raises)
    {
        if (_instance == null)
        {
            GameObject go = new GameObject("MoPubManager");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<MoPubManager>();
        }
        _instance._queue.AddRange(raises);
    }

    private void Update()
    {
        // Events queued while these run wait for the next frame.
        List<Action> due = new List<Action>(_queue);
        _queue.Clear();
        foreach (Action raise in due)
        {
            raise();
        }
    }

    internal static void InterstitialLoaded(string adUnitId)
    {
        Raise(() => OnInterstitialLoadedEvent?.Invoke(adUnitId));
    }

    internal static void InterstitialShown(string adUnitId)
    {
        // Shown and dismissed fire in the same Update, with nothing displayed; in MoPub dismissal
        // waits for the player to close the ad.
        Raise(() => OnInterstitialShownEvent?.Invoke(adUnitId),
            () => OnInterstitialDismissedEvent?.Invoke(adUnitId));
    }

    internal static void RewardedVideoLoaded(string adUnitId)
    {
        Raise(() =>
        {
            LoadedRewarded.Add(adUnitId);
            OnRewardedVideoLoadedEvent?.Invoke(adUnitId);
        });
    }

    /// <summary>As in MoPub, showing with no video loaded fails to play.</summary>
    internal static void RewardedVideoShown(string adUnitId)
    {
        if (!LoadedRewarded.Remove(adUnitId))
        {
            Raise(() => OnRewardedVideoFailedToPlayEvent?.Invoke(adUnitId, "No video loaded"));
            return;
        }
        // Shown, a reward of 1 and closed fire in one Update with nothing played; MoPub grants the
        // reward only after the video is watched.
        Raise(() => OnRewardedVideoShownEvent?.Invoke(adUnitId),
            () => OnRewardedVideoReceivedRewardEvent?.Invoke(adUnitId, "reward", 1f),
            () => OnRewardedVideoClosedEvent?.Invoke(adUnitId));
    }

    internal static void BannerLoaded(string adUnitId)
    {
        // A fixed height of 50, where MoPub reports the banner's height.
        Raise(() => OnAdLoadedEvent?.Invoke(adUnitId, 50f));
    }

    internal static void ConsentDialogLoaded()
    {
        Raise(() => OnConsentDialogLoadedEvent?.Invoke());
    }

    internal static void ConsentDialogShown()
    {
        Raise(() => OnConsentDialogShownEvent?.Invoke());
    }

    internal static void ConsentStatusChanged(MoPubBase.Consent.Status oldStatus, MoPubBase.Consent.Status newStatus)
    {
        Raise(() => OnConsentStatusChangedEvent?.Invoke(oldStatus, newStatus, newStatus == MoPubBase.Consent.Status.Consented));
    }
}
