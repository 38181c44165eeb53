/*
 * Shows end-of-game ads, plain interstitials, rewarded ads and a store rating popup through
 * AdsCenter and RatingPopUp, and turns each result into an IPromise<bool> that resolves true only
 * when something was shown. ShowEndGameDisplay reads a finished-game counter persisted in
 * DataCache, increments it, and uses the old count to pick an entry from displays. Interstitial
 * and rewarded displays that succeed are reported to AnalyticsCenter. Start initializes AdsCenter
 * and the rating popup with this component's pacing fields.
 */
using System;
using Facebook.Unity;
using AlreNor.Libs.JSON;
using AlreNor.Services;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.ExternalServices.Ads.GDPR;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.MetaGame.Rating;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;
using PromiseExtensions = AlreNor.Tools.Extensions.PromiseExtensions;

public class AdsManager : MonoBehaviour
{
    #region variables declarations

    public bool adOnFirstGame = false;

    [Header("GDPR")] public GDPRPopup gdprPopup;

    /// <summary>
    /// Indexed by the number of finished games, so entry n decides what ShowEndGameDisplay does
    /// after game n; counts past the end fall back to an interstitial.
    /// </summary>
    [Header("Display according to games played")]
    public DisplayType[] displays;

    #endregion

    /// <summary>
    /// minDelayBetweenInterstials also works as a startup grace period: with the default 10,
    /// ShowEndGameDisplay and ShowInterstitial resolve false during the first 10 seconds of real
    /// time.
    /// </summary>
    public int minDelayBetweenInterstials = 10, maxDelayBetweenInterstials = 30, nbGamesBetweenInterstitials = 3;
    [Header("Rate Popup")]
    public string rateTitle = "Like Monster Copter?";
    public string rateMessage = "Please take a second to rate the app on the store!";
    /// <summary>
    /// Rate popup period in levels, used by ShowRatePopup unless it is forced.
    /// </summary>
    public int nbOfGamesToShowRate = 10;

    private static Action om;
    
    private static string noAdsKey = "DidBuyNoAds";
    public static string noAdsBundle = "com.peldelix.monstercopter.no.ads";

    private static string numberOfGamesFinishedKey = "nubmerOfGamesFinishedKey";

    public static string noAdsPrice = "$1.99";
    /// <summary>
    /// When true, ShowEndGameDisplay and buyNoAds resolve false at once.
    /// </summary>
    public bool hasNoAds { get; private set; }

    void Start()
    {
        // Passes the pacing fields to AdsCenter, along with a callback that opens the GDPR popup
        // through AdsCenter itself.
        AdsCenter.Init(minDelayBetweenInterstials, maxDelayBetweenInterstials, nbGamesBetweenInterstitials, adOnFirstGame, String.Empty, string.Empty, gdprPopup,
            () => { AdsCenter.Instance.ShowGDPRPopUp(null, false); });

        hasNoAds = false;

        RatingPopUp.Init(0);

        if (hasNoAds)
        {
            ActivateNoAds();
        }
    }

    #region public functions

    public IPromise<bool> ShowEndGameDisplay()
    {
        if (hasNoAds || Time.realtimeSinceStartup < minDelayBetweenInterstials)
            return Promise<bool>.Resolved(false);

        // The counter defaults to 0 and is read before it is incremented, so the first finished
        // game uses displays[0].
        JSONNode playedGame = DataCache.GetValue(numberOfGamesFinishedKey, 0, false);
        DisplayType displayType = GetDisplayType(playedGame);

        // The count is bumped before branching, so a None entry still advances it.
        DataCache.CacheValue(numberOfGamesFinishedKey, (int)playedGame + 1, -1, TIME_UNIT.Milliseconds, false);

        Promise<bool> prm = new Promise<bool>();

        // Ad errors are resolved as false here rather than rejected, so callers of
        // ShowEndGameDisplay get a plain result.
        Action showInterstitialAction = () =>
        {
            AdsCenter.Instance.DisplayEndGameInterstitial().ThenInMainThread(shown =>
                {
                    prm.Resolve(shown);
                    if (shown)
                    {
                        AnalyticsCenter.PrintAds(AnalyticsCenter.ADS_TYPE.Interstitial, "EndGame");
                    }
                }).Catch(err => { prm.Resolve(false); });
        };

        if (displayType == DisplayType.None)
        {
            return Promise<bool>.Resolved(false);
        }

        if (displayType == DisplayType.PopupRate)
        {
            // Forced, which skips the level-period check in ShowRatePopup; prm resolves when the
            // popup callback fires.
            ShowRatePopup(shown => { prm.Resolve(shown); }, true);
        }
        else if (displayType == DisplayType.PopupNoAds)
        {
            showInterstitialAction();
        }
        else
        {
            showInterstitialAction();
        }

        return prm;
    }

    public IPromise<bool> ShowInterstitial()
    {
        // Unlike ShowEndGameDisplay, this checks initialization and readiness first and passes ad
        // errors on as a rejection.
        if (!AdsCenter.IsInitialized || !AdsCenter.Instance.IsInterstitialReady ||
            Time.realtimeSinceStartup < minDelayBetweenInterstials)
            return Promise<bool>.Resolved(false);

        Promise<bool> prm = new Promise<bool>();

        AdsCenter.Instance.DisplayInterstitial().ThenInMainThread(shown =>
            {
                prm.Resolve(shown);
                if (shown)
                {
                    AnalyticsCenter.PrintAds(AnalyticsCenter.ADS_TYPE.Interstitial, "Death");
                }
            })
            .CatchInMainThread(err => { prm.Reject(err); });

        return prm;
    }

    public void ShowRatePopup(Action<bool> callback = null, bool force = false)
    {
        int currentLevel = GameManager.Instance.levelManager.currentLevel;
        if (!force)
        {
            // With nbOfGamesToShowRate 10, levels 20 and 30 show the popup, while 10 (not above)
            // and 25 (not a multiple) return early and never invoke callback.
            if (currentLevel <= nbOfGamesToShowRate || (currentLevel % nbOfGamesToShowRate != 0)) return;
        }

        RatingPopUp.ShowRatePopUp(rateTitle, rateMessage).ThenInMainThread(state =>
        {
            GameManager.Instance.analyticsManager.ShowRatePopup();
            // On success the callback reports true after a 1.5 second delay run by Sequence.
            Sequence.Create().AddDelay(1.5f).AddAction(() =>
            {
                callback?.Invoke(true);
            }).Run();
        }).Catch(err =>
        {
            callback?.Invoke(false);
        });
    }

    public IPromise<bool> StartRewarded()
    {
        Promise<bool> prm = new Promise<bool>();

        AdsCenter.Instance.DisplayRewarded().ThenInMainThread(reward =>
        {
            // A non-null reward counts as completion; a null reward resolves false and logs no
            // analytics event.
            prm.Resolve((reward != null));
            if (reward != null)
            {
                AnalyticsCenter.PrintAds(AnalyticsCenter.ADS_TYPE.Rewarded, "Skip");
            }
        }).Catch(err => { prm.Reject(err); });
        return prm;
    }

    public IPromise<bool> RestorePurchases()
    {
        return Promise<bool>.Resolved(false);
    }

    public IPromise<bool> buyNoAds()
    {
        Debug.Log("NoAds enabled: " + hasNoAds);
        if (hasNoAds)
        {
            return Promise<bool>.Resolved(false);
        }

        Promise<bool> prm = new Promise<bool>();    
        prm.Resolve(false);
        return prm;
    }

    #endregion

    #region private functions

    private void ActivateNoAds()
    {
    }
    
    private DisplayType GetDisplayType(int nbGames)
    {
        // Out-of-range counts fall back to an interstitial; e.g. with three entries, count 3 and
        // above show interstitials.
        if (nbGames < 0 || nbGames >= displays.Length) return DisplayType.Interstitial;
        return displays[nbGames];
    }


    public void ShowGDPRPopup()
    {
        AdsCenter.Instance.ShowGDPRPopUp(GameManager.Instance.uiManager.mainMenuCanvas.transform.parent);
    }
    #endregion

    
}
