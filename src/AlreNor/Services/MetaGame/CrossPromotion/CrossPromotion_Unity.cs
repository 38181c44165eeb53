/*
 * Three Unity display variants built on CrossPromotionBehaviour. Each overrides DisplayAds to load
 * the promotion's media sprite, then on the main thread shows it in the inherited Image and Button
 * and wires the click to OnClickAds. The banner shows the image and resizes to its RectTransform.
 * The popup hides its panel and close button before loading and reveals them with the sprite. The
 * hub feature hides its field before loading and on failure, and shows it with the sprite at
 * preserved aspect.
 */
using AlreNor.Libs.JSON;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Networking;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.DevTools;
using RSG;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public class CrossPromotionBanner : CrossPromotionBehaviour
    {
        protected override void DisplayAds(CrossPromotionModel promotion)
        {
            promotion.PromotionMedia.GetSprite()
                .ThenInMainThread((Sprite sprite) =>
                {
                    Image.enabled = true;
                    Button.enabled = true;
                    Image.sprite = sprite;
                    // Listeners accumulate: each successful DisplayAds on the same object adds one
                    // more OnClickAds handler.
                    Button.onClick.AddListener(OnClickAds);
                    ResizeElement(GetComponent<RectTransform>());
                })
                .CatchInMainThread((Exception err) =>
                {
                    Debug.LogError(err);
                });
        }
    }

    public class CrossPromotionPopUp : CrossPromotionBehaviour
    {
        [SerializeField] GameObject Panel;
        [SerializeField] GameObject CrossButton;

        /// <summary>
        /// Unlike HUBFeatureImage, this override does not call base.BeforeLoading.
        /// </summary>
        protected override void BeforeLoading()
        {
            Panel.SetActive(false);
            CrossButton.SetActive(false);
        }

        protected override void DisplayAds(CrossPromotionModel promotion)
        {
            promotion.PromotionMedia.GetSprite()
                .ThenInMainThread((Sprite sprite) =>
                {
                    Image.enabled = true;
                    Button.enabled = true;

                    Panel.SetActive(true);
                    CrossButton.SetActive(true);

                    Image.sprite = sprite;
                    Button.onClick.AddListener(OnClickAds);
                    ResizeElement(GetComponent<RectTransform>());
                })
                .CatchInMainThread((Exception err) =>
                {
                    Debug.LogError(err);
                });
        }
    }

    public class HUBFeatureImage : CrossPromotionBehaviour
    {
        [SerializeField] GameObject FeatureField;

        protected override void FailedPromotion()
        {
            FeatureField.SetActive(false);

        }

        protected override void BeforeLoading()
        {
            base.BeforeLoading();
            FeatureField.SetActive(false);
        }

        protected override void DisplayAds(CrossPromotionModel promotion)
        {
            promotion.PromotionMedia.GetSprite().ThenInMainThread(sprite=> {
                // Unity's bool conversion is false once the component is destroyed, so a sprite
                // that arrives after the object is gone is dropped instead of touching destroyed
                // fields.
                if (!this)
                    return;
                FeatureField.SetActive(true);
                Image.sprite = sprite;
                Image.preserveAspect = true;
                Image.enabled = true;
                Button.enabled = true;
                // Of the three variants, only this one clears IsLoading itself.
                IsLoading = false;
                Button.onClick.AddListener(OnClickAds);
            });
        }
    }
}
