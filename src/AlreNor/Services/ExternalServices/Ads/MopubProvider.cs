/*
 * Wraps the MoPub Android SDK as an ads provider for interstitial, rewarded-video and banner ads,
 * and handles GDPR consent. Init picks the id set, starts the SDK and polls until it is ready,
 * then loads the ad plugins and tells AdsCenter. The SDK's static events are wired in OnEnable and
 * removed in OnDisable. They set the ready and loading flags that the IsInterstitialReady and
 * IsRewardedReady getters read and refill. Each Display call stores a promise that the matching
 * dismiss, close or failure handler resolves, hiding a visible banner first and restoring it
 * afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AlreNor.Services.ExternalServices.Ads.GDPR;
using AlreNor.Services.ExternalServices.Analytics;
using RSG;
using System;
using AlreNor.Services.DevTools.EventListener;
using UnityEngine.Events;

namespace AlreNor.Services.ExternalServices.Ads
{
	public class MoPubProvider : MonoBehaviour, IAdsProvider
	{

		/// <summary>
		/// Set by the first Awake, so it points at the one instance kept across scene loads; later
		/// copies destroy their own GameObject.
		/// </summary>
		internal static MoPubProvider Instance;

		/// <summary>
		/// Per-device id sets edited in the Inspector; SelectPlateform only ever picks android.
		/// </summary>
		[SerializeField] PlateformIds iPhone;
		[SerializeField] PlateformIds iPad;
		[SerializeField] PlateformIds android;
		[Header("GDPR Canvas")]
		public Transform gdprCanvas;

		/// <summary>
		/// The id set that every SDK call here reads; it stays null until Init runs
		/// SelectPlateform, so Init must come before any ad call.
		/// </summary>
		PlateformIds choosenPlateform;

		/// <summary>
		/// Banner state captured when a full-screen ad starts, so the close and failure handlers
		/// know whether to bring the banner back.
		/// </summary>
		bool wasShowingBanner;

		bool isInterstitialReady;

		public bool IsInterstitialReady
		{
			// Reading this has a side effect: when nothing is ready or loading it starts a
			// request, so polling it also refills the ad. That first read still returns false,
			// since the load completes later in onInterstitialLoadedEvent.
			get
			{
				if (!isInterstitialReady && !loadingInterstitial)
					LoadInterstitial();

				return isInterstitialReady;
			}
		}

		/// <summary>
		/// Replaced on each DisplayInterstitial call and resolved with true by the dismiss handler.
		/// </summary>
		Promise<bool> interPromise;

		bool loadingInterstitial;

		bool showingBanner;

		Promise<string> rewardedPromise;

		/// <summary>
		/// Holds a GUID once a reward event arrives during a show; DisplayRewarded resets it to
		/// null before each show.
		/// </summary>
		string videoRewarded;

		bool loadingRewarded;
		bool rewardedReady;

		public bool IsRewardedReady
		{
			get
			{
				// Same refill-on-read pattern as IsInterstitialReady, driven by the rewarded load
				// and failure handlers.
				if (!rewardedReady && !loadingRewarded)
					LoadRewarded();

				return rewardedReady;
			}
		}

		public void Init(string appleId, string androidId)
		{
			// Must run first because the configuration below reads the chosen set's first
			// interstitial id.
			SelectPlateform();

			// Instantiate MoPub's SDK configuration object
			MoPubBase.SdkConfiguration sdkConfig = new MoPubBase.SdkConfiguration
			{
				AdUnitId = choosenPlateform.interstitialIds[0],
				NetworksToInit = new MoPubBase.RewardedNetwork[]
				{
						MoPubBase.RewardedNetwork.AppLovin,
						MoPubBase.RewardedNetwork.Unity,
						MoPubBase.RewardedNetwork.Vungle,
						MoPubBase.RewardedNetwork.IronSource,
						MoPubBase.RewardedNetwork.Facebook,
						MoPubBase.RewardedNetwork.Chartboost,
				},
			};

			MoPubAndroid.InitializeSdk(sdkConfig);

			StartCoroutine(InitCoroutine());
		}

		IEnumerator InitCoroutine()
		{
			// Polls every 0.2 s instead of blocking; AdsCenter is told only after the plugins for
			// all configured rewarded, interstitial and banner ids are loaded.
			while (!MoPubAndroid.IsSdkInitialized)
			{
				yield return new WaitForSeconds(0.2f);
			}

			//Automatically initiliaze adapters
			MoPubAndroid.LoadRewardedVideoPluginsForAdUnits(choosenPlateform.rewardedIds);
			MoPubAndroid.LoadInterstitialPluginsForAdUnits(choosenPlateform.interstitialIds);
			MoPubAndroid.LoadBannerPluginsForAdUnits(choosenPlateform.bannerIds);

			AdsCenter.Instance.onProviderInitialized();
		}

		void Awake()
		{
			// DontDestroyOnLoad keeps the first instance alive across scenes, while any later copy
			// removes its whole GameObject.
			if (Instance == null)
			{
				Instance = this;
				// Sets this to not be destroyed when reloading scene
				DontDestroyOnLoad(gameObject);
			}
			else if (Instance != this)
			{
				// Destroy the gameObject, there can only be one instance of this script
				Destroy(gameObject);
			}

		}

		void SelectPlateform()
		{
			// Picks the android ids whatever the device.
			choosenPlateform = android;
		}

		void OnEnable()
		{
			// Listen to consent and ad lifecycle events
			MoPubManager.OnConsentStatusChangedEvent += onConsentChanged;
			// These events are static, so each += here is matched by a -= in OnDisable; a disabled
			// or destroyed component then stops receiving callbacks.
			MoPubManager.OnConsentDialogShownEvent += onConsentDialogShown;
			MoPubManager.OnConsentDialogLoadedEvent += onConsentDialogLoaded;
			MoPubManager.OnConsentDialogFailedEvent += onConsentDialogFailed;


			MoPubManager.OnAdLoadedEvent += onAdLoadedEvent;
			MoPubManager.OnAdFailedEvent += onAdFailedEvent;
			MoPubManager.OnAdClickedEvent += onAdClickedEvent;
			MoPubManager.OnAdExpandedEvent += onAdExpandedEvent;
			MoPubManager.OnAdCollapsedEvent += onAdCollapsedEvent;

			MoPubManager.OnInterstitialLoadedEvent += onInterstitialLoadedEvent;
			MoPubManager.OnInterstitialFailedEvent += onInterstitialFailedEvent;
			MoPubManager.OnInterstitialShownEvent += onInterstitialShownEvent;
			MoPubManager.OnInterstitialClickedEvent += onInterstitialClickedEvent;
			MoPubManager.OnInterstitialDismissedEvent += onInterstitialDismissedEvent;
			MoPubManager.OnInterstitialExpiredEvent += onInterstitialExpiredEvent;

			MoPubManager.OnRewardedVideoLoadedEvent += onRewardedVideoLoadedEvent;
			MoPubManager.OnRewardedVideoFailedEvent += onRewardedVideoFailedEvent;
			MoPubManager.OnRewardedVideoExpiredEvent += onRewardedVideoExpiredEvent;
			MoPubManager.OnRewardedVideoShownEvent += onRewardedVideoShownEvent;
			MoPubManager.OnRewardedVideoClickedEvent += onRewardedVideoClickedEvent;
			MoPubManager.OnRewardedVideoFailedToPlayEvent += onRewardedVideoFailedToPlayEvent;
			MoPubManager.OnRewardedVideoReceivedRewardEvent += onRewardedVideoReceivedRewardEvent;
			MoPubManager.OnRewardedVideoClosedEvent += onRewardedVideoClosedEvent;
			MoPubManager.OnRewardedVideoLeavingApplicationEvent += onRewardedVideoLeavingApplicationEvent;
		}

		void OnDisable()
		{
			MoPubManager.OnConsentStatusChangedEvent -= onConsentChanged;
			MoPubManager.OnConsentDialogShownEvent -= onConsentDialogShown;
			MoPubManager.OnConsentDialogLoadedEvent -= onConsentDialogLoaded;
			MoPubManager.OnConsentDialogFailedEvent -= onConsentDialogFailed;

			MoPubManager.OnAdLoadedEvent -= onAdLoadedEvent;
			MoPubManager.OnAdFailedEvent -= onAdFailedEvent;
			MoPubManager.OnAdClickedEvent -= onAdClickedEvent;
			MoPubManager.OnAdExpandedEvent -= onAdExpandedEvent;
			MoPubManager.OnAdCollapsedEvent -= onAdCollapsedEvent;

			MoPubManager.OnInterstitialLoadedEvent -= onInterstitialLoadedEvent;
			MoPubManager.OnInterstitialFailedEvent -= onInterstitialFailedEvent;
			MoPubManager.OnInterstitialShownEvent -= onInterstitialShownEvent;
			MoPubManager.OnInterstitialClickedEvent -= onInterstitialClickedEvent;
			MoPubManager.OnInterstitialDismissedEvent -= onInterstitialDismissedEvent;
			MoPubManager.OnInterstitialExpiredEvent -= onInterstitialExpiredEvent;

			MoPubManager.OnRewardedVideoLoadedEvent -= onRewardedVideoLoadedEvent;
			MoPubManager.OnRewardedVideoFailedEvent -= onRewardedVideoFailedEvent;
			MoPubManager.OnRewardedVideoExpiredEvent -= onRewardedVideoExpiredEvent;
			MoPubManager.OnRewardedVideoShownEvent -= onRewardedVideoShownEvent;
			MoPubManager.OnRewardedVideoClickedEvent -= onRewardedVideoClickedEvent;
			MoPubManager.OnRewardedVideoFailedToPlayEvent -= onRewardedVideoFailedToPlayEvent;
			MoPubManager.OnRewardedVideoReceivedRewardEvent -= onRewardedVideoReceivedRewardEvent;
			MoPubManager.OnRewardedVideoClosedEvent -= onRewardedVideoClosedEvent;
			MoPubManager.OnRewardedVideoLeavingApplicationEvent -= onRewardedVideoLeavingApplicationEvent;
		}

		/// <summary>
		/// Hides a visible banner, remembers that it did, and shows the first interstitial id; the
		/// returned promise resolves with true only when the dismiss event arrives.
		/// </summary>
		public IPromise<bool> DisplayInterstitial() {
			interPromise = new Promise<bool>();

			wasShowingBanner = showingBanner;

			if (wasShowingBanner) {
				HideBanner();
			}

			MoPubAndroid.ShowInterstitialAd(choosenPlateform.interstitialIds[0]);

			return interPromise;
		}

		/// <summary>
		/// The promise resolves from the close handler with the reward GUID, or null when no reward
		/// was received; a video that fails to play resolves it with null.
		/// </summary>
		public IPromise<string> DisplayRewarded()
		{
			rewardedPromise = new Promise<string>();

			wasShowingBanner = showingBanner;

			// Cleared before the show because onRewardedVideoReceivedRewardEvent fills it while
			// the video is open and the close handler reads it.
			videoRewarded = null;

			if (wasShowingBanner)
			{
				HideBanner();
			}

			MoPubAndroid.ShowRewardedVideo(choosenPlateform.rewardedIds[0], null);

			return rewardedPromise;
		}

		public void DisplayBanner()
		{
			// The guard makes repeated calls a no-op, so only one banner is created, using the
			// first banner id at the configured position.
			if (showingBanner)
				return;

			MoPubAndroid.CreateBanner(choosenPlateform.bannerIds[0], choosenPlateform.bannerPosition);

			showingBanner = true;
		}

		public void RefreshAds()
		{
			// Hide then display destroys and recreates the banner; when none was showing,
			// HideBanner returns early and this just creates one.
			HideBanner();
			DisplayBanner();
		}

		public void HideBanner()
		{
			if (!showingBanner)
				return;

			// The banner is hidden before it is destroyed; clearing showingBanner afterwards lets
			// DisplayBanner create a fresh one.
			MoPubAndroid.ShowBanner(choosenPlateform.bannerIds[0], false);
			MoPubAndroid.DestroyBanner(choosenPlateform.bannerIds[0]);

			showingBanner = false;
		}

		public bool IsSDKInitialized()
		{
			return MoPubAndroid.IsSdkInitialized;
		}

		public void SetGPDRConsent(GDPRConsentType type)
		{
			Debug.Log("GDPR: Setting consent to " + type);
			// Unknown changes neither grant nor revoke, but both ads are still re-requested below
			// so new loads follow the current consent.
			if(type == GDPRConsentType.Accepted)
            {
				MoPubAndroid.PartnerApi.GrantConsent();
            }else if(type == GDPRConsentType.Denied)
            {
				MoPubAndroid.PartnerApi.RevokeConsent();
			}
			LoadInterstitial();
			LoadRewarded();
		}

		public GDPRConsentType GetGPDRConsent()
		{
			// Maps Consented to Accepted, Denied to Denied, and any other status to Unknown.
			MoPubBase.Consent.Status status = MoPubAndroid.CurrentConsentStatus;
			return status == MoPubBase.Consent.Status.Consented ?
				GDPRConsentType.Accepted : status == MoPubBase.Consent.Status.Denied ? GDPRConsentType.Denied : GDPRConsentType.Unknown;
		}

		public void ShowGPDRPopUp(Transform onCanvas, bool force = false)
		{
			// A null canvas falls back to the Inspector's gdprCanvas.
			if (onCanvas == null) {
				onCanvas = gdprCanvas;
			}
			bool? gdprApplicable = MoPubAndroid.IsGdprApplicable;
			// Shows a popup when applicability is unknown (null), when GDPR applies and the SDK
			// asks for the dialog, or when force is set. Otherwise consent is settled and ads load
			// straight away.
			if (!gdprApplicable.HasValue || (gdprApplicable.Value && MoPubAndroid.ShouldShowConsentDialog) || force)
			{
				Debug.Log("GRPD: Showing Popup !");
				GDPRPopup gdprPopup = AdsCenter.Instance.GetGpdrPopup();
				if (gdprPopup == null)
				{
					Debug.Log("GRPD: Showing Default !");
					// With no custom popup from AdsCenter, the SDK's own dialog is loaded and then
					// shown by onConsentDialogLoaded.
					ShowDefaultGDPRPopup(force);
					return;
				}
				else
				{
					Debug.Log("GRPD: Showing Custom !");
					GameObject popupObject = GameObject.Instantiate(gdprPopup.gameObject);
					// Assigning transform.parent keeps the world transform, so position, size
					// delta and scale are reset after parenting; with stretched anchors a zero
					// sizeDelta fills the parent.
					popupObject.transform.parent = onCanvas;
					RectTransform rectTransform = popupObject.GetComponent<RectTransform>();

					popupObject.transform.position = Vector3.zero;
					rectTransform.sizeDelta = Vector2.zero;
					rectTransform.anchoredPosition = Vector2.zero;
					popupObject.transform.localScale = Vector3.one;
				}
			}
			else
			{
				// No dialog is needed, so both ads are requested now rather than waiting for a
				// consent change.
				LoadInterstitial();
				LoadRewarded();
			}
		}

		void ShowDefaultGDPRPopup(bool force = false)
		{
			// Only starts loading; the dialog appears from onConsentDialogLoaded once the load
			// finishes.
			MoPubAndroid.LoadConsentDialog();
		}

		#region GDPR

		public void onConsentChanged(MoPubBase.Consent.Status oldValue, MoPubBase.Consent.Status newValue, bool canCollect)
		{
			// Uses the same mapping as GetGPDRConsent, reports the new state to analytics and
			// re-requests both full-screen ads under it.
			var consentType = newValue == MoPubBase.Consent.Status.Consented ?
				GDPRConsentType.Accepted : newValue == MoPubBase.Consent.Status.Denied ? GDPRConsentType.Denied : GDPRConsentType.Unknown;
			AnalyticsCenter.SendGDPRStatusChangedEvent(consentType);
			LoadInterstitial();
			LoadRewarded();
			Debug.Log($"GDPR Consent changed from '{oldValue}' to '{newValue}' ({canCollect})\n\n{Environment.StackTrace}");
		}

		public void onConsentDialogShown()
		{
			AnalyticsCenter.SendGDPRPopupShowEvent();
		}

		public void onConsentDialogLoaded()
		{
			// Completes the path begun by ShowDefaultGDPRPopup by showing the dialog as soon as it
			// has loaded.
			MoPubAndroid.ShowConsentDialog();
		}

		public void onConsentDialogFailed(string error)
		{
			Debug.LogError("GDPR dialog error: " + error);
		}
		#endregion GDPR

		#region Interstitials

		void onInterstitialLoadedEvent(string adUnitId)
		{
			Debug.Log("onInterstitialLoadedEvent: " + adUnitId);

			isInterstitialReady = true;
			// Clearing loadingInterstitial lets the getter request again once this ad is used or
			// lost.
			loadingInterstitial = false;

			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_Loaded, true);
		}

		void onInterstitialFailedEvent(string adUnitId, string error)
		{
			Debug.Log("onInterstitialFailedEvent: " + adUnitId);

			// A failure clears both flags, so the next IsInterstitialReady read retries the load.
			isInterstitialReady = false;
			loadingInterstitial = false;

			AnalyticsCenter.SendEvent("fail interstitial:" + error, null, AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);

			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_LoadFailed, true);
		}

		void onInterstitialShownEvent(string adUnitId)
		{
			Debug.Log("onInterstitialShownEvent: " + adUnitId);
			// Marks the ad used as soon as it shows; the next load starts from the dismiss
			// handler.
			isInterstitialReady = false;

			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_Started, true);
		}

		void onInterstitialClickedEvent(string adUnitId)
		{
			Debug.Log("onInterstitialClickedEvent: " + adUnitId);
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_Clicked, true);

		}

		void onInterstitialDismissedEvent(string adUnitId)
		{
			Debug.Log("onInterstitialDismissedEvent: " + adUnitId);
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_Closed, true);
			isInterstitialReady = false;
			// The next load starts before the promise resolves, and the banner comes back only if
			// DisplayInterstitial hid it; clearing wasShowingBanner keeps a later close from
			// showing it again.
			LoadInterstitial();

			interPromise.Resolve(true);

			if (!wasShowingBanner)
				return;

			DisplayBanner();
			wasShowingBanner = false;
		}

		void onInterstitialExpiredEvent(string adUnitId)
		{
			Debug.Log("onInterstitialExpiredEvent: " + adUnitId);
			// Only ready is cleared; loadingInterstitial is already false, so the next getter read
			// requests a new ad.
			isInterstitialReady = false;
		}

		void LoadInterstitial()
		{
			// An inactive platform never requests, so the readiness getters keep returning false
			// for it.
			if (!choosenPlateform.isActive)
				return;

			AnalyticsCenter.SendEvent("request Interstitial", null, AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);

			MoPubAndroid.RequestInterstitialAd(choosenPlateform.interstitialIds[0], string.Empty, string.Empty);
			loadingInterstitial = true;
		}

		#endregion Interstitials

		#region Banner Callbacks

		void onAdLoadedEvent(string adUnitId, float height)
		{
			// Banner callbacks only log; banner state is tracked by showingBanner alone.
			Debug.Log("onAdLoadedEvent. height: " + height);
		}

		void onAdFailedEvent(string adUnitId, string error)
		{
			Debug.Log("onAdFailedEvent: " + adUnitId);
		}

		void onAdClickedEvent(string adUnitId)
		{
			Debug.Log("onAdClickedEvent: " + adUnitId);
		}

		void onAdExpandedEvent(string adUnitId)
		{
			Debug.Log("onAdExpandedEvent: " + adUnitId);
		}

		void onAdCollapsedEvent(string adUnitId)
		{
			Debug.Log("onAdCollapsedEvent: " + adUnitId);
		}

		#endregion Banner Callbacks

		#region Rewarded Ad Callbacks

		void onRewardedVideoLoadedEvent(string adUnitId)
		{
			Debug.Log("onRewardedVideoLoadedEvent: " + adUnitId);

			// Clearing loadingRewarded lets IsRewardedReady request again after this video is used
			// or lost.
			loadingRewarded = false;
			rewardedReady = true;

			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Loaded, true);
		}

		void onRewardedVideoFailedEvent(string errorMsg, string s)
		{
			Debug.Log("onRewardedVideoFailedEvent: " + errorMsg);

			loadingRewarded = false;
			rewardedReady = false;

			// The first argument goes to the log but the second is the one sent to analytics.
			AnalyticsCenter.SendEvent("fail rewarded:" + s, null, AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);

			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_LoadFailed, true);
		}

		void onRewardedVideoExpiredEvent(string adUnitId)
		{
			rewardedReady = false;
			Debug.Log("onRewardedVideoExpiredEvent: " + adUnitId);
		}

		void onRewardedVideoShownEvent(string adUnitId)
		{
			Debug.Log("onRewardedVideoShownEvent: " + adUnitId);

			rewardedReady = false;

			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Started, true);
		}

		void onRewardedVideoClickedEvent(string adUnitId)
		{
			Debug.Log("onRewardedVideoClickedEvent: " + adUnitId);

			// A click also clears ready; the promise still waits for the close handler.
			rewardedReady = false;
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Clicked, true);
		}

		/// <summary>
		/// Unlike the close path, this one requests no new video; the getter's refill starts one on
		/// its next read, since loadingRewarded is already false.
		/// </summary>
		void onRewardedVideoFailedToPlayEvent(string errorMsg, string s)
		{
			Debug.Log("onRewardedVideoFailedToPlayEvent: " + errorMsg);

			rewardedReady = false;

			AnalyticsCenter.SendEvent("fail rewarded:" + errorMsg, null, AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);

			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Error, true);

			// No video played and none will close, so this resolves with null (no reward) and puts
			// the banner back.
			rewardedPromise.Resolve(null);

			if (!wasShowingBanner)
				return;

			DisplayBanner();
			wasShowingBanner = false;
		}

		void onRewardedVideoReceivedRewardEvent(string adUnitId, string label, float amount)
		{
			Debug.Log("onRewardedVideoReceivedRewardEvent: " + adUnitId + " -> " + label + " -> " + amount);
			// A fresh GUID marks this show as rewarded; the label and amount are only logged.
			videoRewarded = Guid.NewGuid().ToString();
			rewardedReady = false;
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Reward, true);
		}

		void onRewardedVideoClosedEvent(string adUnitId)
		{
			Debug.Log("onRewardedVideoClosedEvent: " + adUnitId);

			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Closed, true);

			// Resolves with the GUID, or null if no reward event came during this show.
			rewardedPromise.Resolve(videoRewarded);

			rewardedReady = false;

			// Requests the next video, then restores the banner only if DisplayRewarded hid it.
			LoadRewarded();

			if (!wasShowingBanner)
				return;

			DisplayBanner();
			wasShowingBanner = false;
		}

		void onRewardedVideoLeavingApplicationEvent(string adUnitId)
		{
			Debug.Log("onRewardedVideoLeavingApplicationEvent: " + adUnitId);
			// The video is still open: the close handler resolves the promise when it closes.
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_LeavingApp, true);
		}

		void LoadRewarded()
		{
			// Same inactive-platform guard as LoadInterstitial; the request uses the first
			// rewarded id.
			if (!choosenPlateform.isActive)
				return;

			AnalyticsCenter.SendEvent("request rewarded", null, AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);

			MoPubAndroid.RequestRewardedVideo(choosenPlateform.rewardedIds[0], null, null, null, 99999d, 99999d, null);
			loadingRewarded = true;

		}
		#endregion Rewarded Ad Callbacks
	}

	/// <summary>
	/// Serializable so each platform's ids are set in the Inspector. Display and load calls read
	/// element 0 of each array, so each needs at least one entry, while the plugin loads use whole
	/// arrays.
	/// </summary>
	[System.Serializable]
	public class PlateformIds
	{
		/// <summary>
		/// Defaults to false, and while false LoadInterstitial and LoadRewarded return without
		/// requesting.
		/// </summary>
		[SerializeField]
		internal bool isActive = false;
		[SerializeField]
		internal MoPubBase.BannerType bannerType;
		[SerializeField]
		internal MoPubBase.AdPosition bannerPosition;
		[SerializeField]
		internal string[] rewardedIds = new string[] { "YOUR_AD_UNIT_ID" };
		[SerializeField]
		internal string[] interstitialIds = new string[] { "YOUR_AD_UNIT_ID" };
		[SerializeField]
		internal string[] bannerIds = new string[] { "YOUR_AD_UNIT_ID" };

		public override string ToString()
		{
			// Indexing element 0 throws if any array is empty.
			return $"REWARDED : {rewardedIds[0]} Inter : {interstitialIds[0]} Banner : {bannerIds[0]}";
		}
	}

	public class RewardedLoaderBehaviour : MonoBehaviour
	{
		public UnityEvent RewardedReady;

		private void Awake()
		{
			// Forwards the rewarded-loaded notification to a UnityEvent for Inspector wiring; the
			// subscription lasts as long as this GameObject.
			EventListenerCenter.Default.SubscribeUntilDestroy(AdsCenter.Notif_Rewarded_Loaded, this.gameObject, delegate (bool result)
			{
				this.RewardedReady.Invoke();
			}, null);
		}
	}
}
