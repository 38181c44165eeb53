/*
 * Base Unity component that loads one cross-promotion of its configured type the first time it is
 * enabled and hands it to a subclass to show. Image and button start hidden, BeforeLoading runs,
 * then the promotion is fetched. On success it is stored and passed to DisplayAds; on failure the
 * error is logged and FailedPromotion runs. OnClickAds and ResizeElement read the stored
 * promotion, so they need a successful load first. Only the failure path clears IsLoading in this
 * class.
 */
using System.Collections.Generic;
using AlreNor.Services.ExternalServices;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Tools.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.MetaGame.CrossPromotion
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(Button))]
    public abstract class CrossPromotionBehaviour : MonoBehaviour 
    {
        public bool IsLoading { get; protected set; }

        [SerializeField] protected CROSSPROMOTION_TYPE AdsType;
        [SerializeField] protected Image Image;
        [SerializeField] protected Button Button;
        [SerializeField] protected float widthScale = 0.8f;
        [SerializeField] protected float heightScale = 0.8f;
        
        private CrossPromotionModel _promotion;
        /// <summary>
        /// Set on the first OnEnable so the load runs once per component instance, even if the
        /// object is disabled and enabled again.
        /// </summary>
        private bool alreadyEnabled;

        private void OnEnable()
        {
            if(alreadyEnabled) return;
            alreadyEnabled = true;
            
            // Both stay off here; turning them back on is left to the subclass, typically in
            // DisplayAds.
            Image.enabled = false;
            Button.enabled = false;
            
            BeforeLoading();
            
            IsLoading = true;
            CrossPromotionManager.GetPromotion(AdsType, null)
                .Then(promo => {
                    _promotion = promo;
                    DisplayAds(promo);
                    return promo;
                })
                .CatchInMainThread(err => {
                    Debug.LogError(err);
                    FailedPromotion();
                    IsLoading = false;
                });
        }
        protected virtual void BeforeLoading()
        {
        }
        protected abstract void DisplayAds(CrossPromotionModel promotion);

        protected virtual void FailedPromotion()
        {
        }

        /// <summary>
        /// Needs a successful load, since _promotion is only assigned there. With no URL, nothing
        /// is sent or opened.
        /// </summary>
        protected virtual void OnClickAds()
        {
            var url = _promotion.Links.GetURL();
            if (url != null)
            {
                const string eventName = "CROSSPROMO_CLICKED";
                var eventParam = new Dictionary<string, object>
                {
                    {"APP_NAME",_promotion.Name},
                    {"TYPE",_promotion.AdsType}
                    
                };
                AnalyticsCenter.SendEvent(eventName, eventParam, AnalyticsCenter.PROVIDERS.ALL);
                Application.OpenURL(url);
            }
        }

        protected void ResizeElement(RectTransform transform)
        {
            // Fits the media inside widthScale of the screen width and heightScale of its height,
            // keeping aspect ratio by using the smaller ratio. Example: screen 1080x1920, scales
            // 0.8, media 500x1000 gives ratios 1.728 and 1.536, so the size becomes 768x1536.
            float widthRatio = Screen.width * widthScale / _promotion.PromotionMedia.Width;
            float heightRatio = Screen.height * heightScale / _promotion.PromotionMedia.Height;
            Vector2 targetSizeDelta = new Vector2(_promotion.PromotionMedia.Width, _promotion.PromotionMedia.Height);
            targetSizeDelta *= (widthRatio < heightRatio) ? widthRatio : heightRatio;
            transform.sizeDelta = targetSizeDelta;
        }
    }

}
