/*
 * Controls the end-of-game page. When the page becomes enabled in the ENDGAME state, it clears the
 * "game" listener pool and calls the DuringEnable hook. Going home first tries an interstitial ad,
 * unless the user owns no-ads. The home page is shown in every case, whether the ad succeeds,
 * fails or is missing.
 */
using UnityEngine;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.CustomUserData;
using AlreNor.Tools.Extensions;

namespace AlreNor.Template {
    public class EndGameController : MonoBehaviour {

        protected PageManager pager;
        protected IapSave IapSave;

        public void Init(PageManager pager) {
            this.pager = pager;
        }

        void Start() {
            // This stays null if no module was registered under "iap". In that case ads are
            // treated as allowed.
            IapSave = UserDataSaver.GetModule<IapSave>("iap");
        }

        void OnEnable() {
            // OnEnable can fire before Init is called or while the page is in another state, so
            // both cases return early.
            if (pager == null) return;
            if (pager.Status != PAGE_STATUS.ENDGAME) return;

            // Destroying the "game" pool drops the listeners registered during play before the end
            // page's own logic runs.
            EventListenerCenter.DestroyPool("game");
            DuringEnable();
        }

        protected virtual void DuringEnable() {

        }


        public void Home() {
            // OnClick runs before navigation so that subclasses can react to the click first.
            OnClick();
            GoToHome();
        }
        
        protected void GoToHome() {
            
            // Ads are shown when no IAP save exists or when NoAds is false.
            if(IapSave == null || !IapSave.NoAds)
            {
                if (AdsCenter.Instance == null)
                {
                    pager.DisplayHome();
                    return;
                }
                // The callback runs on the main thread, and the ad is recorded in analytics only
                // when the result is true.
                AdsCenter.Instance.DisplayInterstitial().ThenInMainThread(v => {
                    
                    if (v){
                        AnalyticsCenter.PrintAds(AnalyticsCenter.ADS_TYPE.Interstitial);
                    }
                    
                    pager.DisplayHome();
                }).Catch(err => {
                    // A failed ad still leads home, so the player is never stuck on this page.
                    pager.DisplayHome();
                }).Done();            
            } else {
                pager.DisplayHome();
            }
        }

        protected virtual void OnClick() { }

    }
}
