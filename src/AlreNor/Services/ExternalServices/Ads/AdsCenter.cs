/*
 * Schedules ad display through one static instance that Init creates, wrapping the ad provider's
 * singleton. Interstitials are gated on two things: unscaled time since the last shown ad, and a
 * count of finished games. The count is kept in the data cache, so it survives restarts. Showing
 * an interstitial or rewarded ad resets both. The display methods return promises that resolve
 * false or null when nothing is shown, and reject when there is no provider. onProviderInitialized
 * runs the callback passed to Init at most once.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.ExternalServices.Ads.GDPR;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.Security;
using AlreNor.Tools;
using RSG;
using System;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Ads
{
	public class AdsCenter
	{
		#region Events

		/// <summary>
		/// Notification names, each equal to its field name.
		/// </summary>
		public static string Notif_Rewarded_Started = "Notif_Rewarded_Started";
		public static string Notif_Rewarded_Loaded = "Notif_Rewarded_Loaded";
		public static string Notif_Rewarded_LoadFailed = "Notif_Rewarded_LoadFailed";
		public static string Notif_Rewarded_Clicked = "Notif_Rewarded_Clicked";
		public static string Notif_Rewarded_Error = "Notif_Rewarded_Error";
		public static string Notif_Rewarded_Reward = "Notif_Rewarded_Reward";
		public static string Notif_Rewarded_Closed = "Notif_Rewarded_Closed";
		public static string Notif_Rewarded_LeavingApp = "Notif_Rewarded_LeavingApp";
		public static string Notif_Interstitial_Started = "Notif_Interstitial_Started";
		public static string Notif_Interstitial_LoadFailed = "Notif_Interstitial_LoadFailed";
		public static string Notif_Interstitial_Loaded = "Notif_Interstitial_Loaded";
		public static string Notif_Interstitial_Clicked = "Notif_Interstitial_Clicked";
		public static string Notif_Interstitial_Closed = "Notif_Interstitial_Closed";

		#endregion

		#region Members

		private float _minDelayBetweenInterstitial;
		private float _maxDelayBetweenInterstitial;
		private int _nbGamesBetweenInterstitial;
		/// <summary>
		/// Data cache key under which the finished-games count is persisted.
		/// </summary>
		private const string NbGamesCountKey = "MJNbGamesSinceLastInterstitial";

		private int _nbGamesCount;
		/// <summary>
		/// Unscaled time, in seconds, of the last shown ad. Both delay checks measure from it.
		/// </summary>
		private float _lastTimeInterstitial;

		private GDPRPopup _gdprPopup;
		private IAdsProvider _provider;
		private Action onInitAction;

		#endregion

		#region Constructors

		private AdsCenter( float minDelayBetweenInterstitial, float maxDelayBetweenInterstitial, int nbGamesBetweenInterstitial, bool enableFirstAds = false, string appleId = null, string androidId = null, GDPRPopup gdprPopup = null,  Action onInit = null )
		{
			_minDelayBetweenInterstitial = minDelayBetweenInterstitial;
			_maxDelayBetweenInterstitial = maxDelayBetweenInterstitial;
			// With enableFirstAds and a max delay of 30, this starts at -30. At unscaled time 0.5
			// the elapsed time is 30.5, which is greater than 30, so the first end-game check can
			// already return true. Without the flag it starts at 0, and the first ad waits for the
			// max delay or the games threshold.
			_lastTimeInterstitial = enableFirstAds ? -maxDelayBetweenInterstitial : 0;
			_nbGamesBetweenInterstitial = nbGamesBetweenInterstitial;
			// Restores the persisted count, defaulting to 0 on first run.
			_nbGamesCount = DataCache.GetValue ( NbGamesCountKey, 0 );
			_gdprPopup = gdprPopup;
			onInitAction = onInit;
			// May be null. The methods below check for that before using the provider.
			_provider = MoPubProvider.Instance;

			if ( _provider != null )
			{
				_provider.Init ( appleId, androidId );
			}
			else
			{
				Debug.LogError ( "DON'T FORGET TO DEFINE A GAME OBJECT WITH THE MoPubProvider COMPONENT" );
			}
		}

		#endregion

		#region Static methods

		public static AdsCenter Instance
		{
			get;
			private set;
		} = null;

		public static bool IsInitialized
		{
			get
			{
				return Instance != null;
			}
		}

		public static void Init( float minDelayBetweenInterstitial = 0f, float maxDelayBetweenInterstitial = 30f, int nbGamesBetweenInterstitial = 3, bool enableFirstAds = false, string appleId = null, string androidId = null, GDPRPopup gdprPopup = null, Action onInit = null )
		{
			// Later calls are ignored along with their arguments, so the first call's settings
			// hold until the setters change them.
			if ( Instance != null )
			{
				return;
			}
			Instance = new AdsCenter ( minDelayBetweenInterstitial, maxDelayBetweenInterstitial, nbGamesBetweenInterstitial, enableFirstAds, appleId, androidId, gdprPopup, onInit );
		}

		#endregion

		/// <summary>
		/// Elapsed time under the min delay always gives false. Otherwise it gives true when
		/// elapsed time exceeds the max delay, or when the game just ended reaches the threshold.
		/// Example: min 0, max 30, threshold 3, stored count 2. After 10 s the check gives true
		/// because 2 + 1 &gt;= 3.
		/// </summary>
		public bool ShouldPlayInterstitial()
		{
			if ( _provider == null
			|| !_provider.IsInterstitialReady )
			{
				return false;
			}

			if ( Time.unscaledTime - _lastTimeInterstitial < _minDelayBetweenInterstitial )
			{
				return false;
			}
			if ( Time.unscaledTime - _lastTimeInterstitial > _maxDelayBetweenInterstitial
			|| _nbGamesCount + 1 >= _nbGamesBetweenInterstitial )
			{
				return true;
			}
			if ( _provider == null
			|| !_provider.IsInterstitialReady )
			{
				AnalyticsCenter.SendEvent ( "skipped interstitial" );
				return false;
			}
			return false;
		}

		public void MarkInterstitialShown()
		{
			SetNbGamesCount ( 0 );
			_lastTimeInterstitial = Time.unscaledTime;
		}

		public void DisplayBanner()
		{
			if ( _provider == null ) return;

			_provider.DisplayBanner ();
		}

		public IPromise<bool> DisplayEndGameInterstitial()
		{
			bool shouldPlayInterstitial = ShouldPlayInterstitial ();
			// The count is raised after the check, which is why the check adds 1 itself. If the
			// provider reports the ad as not shown, the count stays raised: 2 becomes 3, and the
			// next game ends at 4 >= 3.
			SetNbGamesCount ( _nbGamesCount + 1 ); // game over so a new game is going to start
			if ( shouldPlayInterstitial )
			{
				return _provider.DisplayInterstitial ()
					.Then ( delegate ( bool shown ) {
						if ( shown )
						{
							MarkInterstitialShown ();
						}
						return shown;
					} );
			}
			return Promise<bool>.Resolved ( false );
		}

		public IPromise<bool> DisplayInterstitial()
		{
			if ( _provider == null )
			{
				return Promise<bool>.Rejected ( new Exception ( "No Provider defined" ) );
			}

			// Only the min delay and readiness apply here. The max delay and the games count do
			// not, and the count is not raised.
			if ( Time.unscaledTime - _lastTimeInterstitial > _minDelayBetweenInterstitial
			&& _provider.IsInterstitialReady )
			{
				return _provider.DisplayInterstitial ()
					.Then ( delegate ( bool shown ) {
						if ( shown )
						{
							MarkInterstitialShown ();
						}
						return shown;
					} )
					.Catch ( delegate ( Exception err ) {
						return Promise<bool>.Rejected ( err );
					} );
			}
			return Promise<bool>.Resolved ( false );
		}

		public IPromise<ActionToken> DisplayRewarded()
		{

			if ( _provider == null )
			{
				return Promise<ActionToken>.Rejected ( new Exception ( "No Provider defined" ) );
			}
			if ( !_provider.IsRewardedReady )
			{
				// Not ready resolves null rather than rejecting, so callers must check for null.
				return Promise<ActionToken>.Resolved ( null );
			}

			return _provider.DisplayRewarded ()
				.Then ( delegate ( string token ) {
					// A null or empty token from the provider means no reward was granted, and the
					// promise resolves null.
					bool hasError = string.IsNullOrEmpty ( token );
					if ( hasError )
					{
						return null;
					}
					// A completed rewarded ad resets the interstitial timer and games count, just
					// like an interstitial.
					MarkInterstitialShown ();
					ActionToken actionToken = new ActionToken ( ACTION_ID.DISPLAY_REWARDED.ToString () );
					// The server request is not awaited. The locally built token is returned at
					// once.
					DataLoader.GetOne<ActionToken> ( "/api/signed/ads/reward/video/create", "action_token", actionToken.ToJSON (), null );
					return actionToken;
				} );
		}

		public void HideBanner()
		{
			if ( _provider == null )
			{
				return;
			}

			_provider.HideBanner();
		}

		public bool IsRewardedReady
		{
			get
			{
				return _provider != null && _provider.IsRewardedReady;
			}
		}

		public bool IsInterstitialReady
		{
			get
			{
				return _provider != null && _provider.IsInterstitialReady;
			}
		}

		/// <summary>
		/// The new delays and count take effect at the next check. The stored games count is left
		/// as it is.
		/// </summary>
		public void SetMinDelayBetweenInterstitial( float newDelay )
		{
			_minDelayBetweenInterstitial = newDelay;
		}

		public void SetMaxDelayBetweenInterstitial( float newDelay )
		{
			_maxDelayBetweenInterstitial = newDelay;
		}

		public void SetNbOfGamesBetweenInterstitial( int count )
		{
			_nbGamesBetweenInterstitial = count;
		}

		public void ShowGDPRPopUp( Transform onCanvas, bool force = false )
		{
			if ( _provider == null )
			{
				return;
			}

			_provider.ShowGPDRPopUp ( onCanvas, force );
		}

		public void SetGPDRConsent( GDPRConsentType type )
		{
			if ( _provider == null )
			{
				return;
			}

			Debug.Log ( "GPDR: Setting consent to: " + type );
			_provider.SetGPDRConsent ( type );
			AnalyticsCenter.SendGDPRStatusChangedEvent ( type );
		}

		#region Getters

		public bool IsProviderInitialized()
		{
			return _provider != null && _provider.IsSDKInitialized ();
		}

		public GDPRPopup GetGpdrPopup()
		{
			return _gdprPopup;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Writes through to the data cache so the count persists across sessions.
		/// </summary>
		private void SetNbGamesCount( int nb )
		{
			_nbGamesCount = nb;
			DataCache.CacheValue ( NbGamesCountKey, _nbGamesCount );
		}

		#endregion

		/// <summary>
		/// Clears the callback after running it, so repeated calls do nothing.
		/// </summary>
		internal void onProviderInitialized()
		{
			if ( onInitAction != null )
			{
				onInitAction ();
				onInitAction = null;
			}
		}
	}
}
