/*
 * Consent popup component. On Awake it normalises the privacy link, sends a popup-shown analytics
 * event, and starts a coroutine. The coroutine waits until the ad center exists and its provider
 * reports the SDK initialized, and only then wires the buttons. Accept, reject and close each
 * record a consent value through the ad center, then close the popup after 0.2 s. The privacy
 * button opens the link. Closing fires the animator's close trigger and destroys the object 1 s
 * later, or destroys it at once when there is no animator.
 */
using AlreNor.Services.DevTools;
using AlreNor.Services.ExternalServices.Analytics;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.ExternalServices.Ads.GDPR
{
    public class GDPRPopup : MonoBehaviour
    {
	    #region Properties

        [Header( "Buttons" )]
        public Button acceptButton;
        public Button rejectButton;
        public Button closeButton;
        public Button privacyButton;

	    [Header( "Animator" )]
	    public Animator animator;

	    [Header( "URL" )]
		public string privacyURL = "https://studio.example/#/privacy";
	    public string animatorCloseTrigger = "Close";

	    #region members

	    private IAdsProvider provider;

		#endregion

		#endregion

		#region Unity events

	    private void Awake()
	    {
		    if ( string.IsNullOrEmpty ( privacyURL ) ) privacyURL = "https://studio.example/#/privacy";
		    else if ( !privacyURL.StartsWith ( "http://" ) && !privacyURL.StartsWith ( "https://" ) ) privacyURL = "http://" + privacyURL;
		    StartCoroutine ( waitForMopubSDK () );
		    AnalyticsCenter.SendGDPRPopupShowEvent ();
	    }

		#endregion

		#region GDPR methods

	    private IEnumerator waitForMopubSDK()
	    {
		    // Polls once per frame. Until it ends the buttons have no listeners, so clicks before
		    // the SDK is ready do nothing.
		    while ( AdsCenter.Instance == null || !AdsCenter.Instance.IsProviderInitialized() )
		    {
			    yield return null;
		    }
		    SetupButtons ();
	    }

	    private void SetupButtons()
	    {
		    if ( acceptButton != null )
		    {
			    // The 0.2 s delay lets the button's own feedback play before the close starts.
			    acceptButton.onClick.AddListener ( delegate {
				    AdsCenter.Instance.SetGPDRConsent ( GDPRConsentType.Accepted );
					Sequence.Create().AddDelay(0.2f).AddAction( Close ).Run( 0 );
			    } );
		    }

		    if ( rejectButton != null )
		    {
			    rejectButton.onClick.AddListener ( delegate {
				    AdsCenter.Instance.SetGPDRConsent ( GDPRConsentType.Denied );
					Sequence.Create().AddDelay(0.2f).AddAction( Close ).Run( 0 );
				} );
		    }

		    if ( closeButton != null )
		    {
			    closeButton.onClick.AddListener ( delegate {
				    // Dismissing the popup records Unknown explicitly rather than leaving the
				    // previous consent in place.
				    AdsCenter.Instance.SetGPDRConsent ( GDPRConsentType.Unknown );
					Sequence.Create().AddDelay(0.2f).AddAction( Close ).Run( 0 );
				} );
		    }

		    if ( privacyButton != null )
		    {
			    privacyButton.onClick.AddListener ( delegate {
				    Application.OpenURL ( privacyURL );
				} );
		    }
	    }

		#endregion

		#region Private methods

		private void Close()
	    {
		    if ( animator != null )
		    {
				// The 1 s wait before Destroy gives the close animation time to play.
				animator.SetTrigger ( animatorCloseTrigger );
				Sequence.Create().AddDelay(1f).AddAction(delegate
				{
					Destroy (gameObject);
				}).Run(0);
		    }
		    else
		    {
				Destroy ( gameObject );
		    }
	    }

		#endregion
    }
}
