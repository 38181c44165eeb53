/*
 * Shows one hub app entry. Once the model's icon sprite arrives it sets the image and wires the
 * button to send a HUB_APP_CLICKED analytics event and open the app's link.
 */
using System.Collections.Generic;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.MetaGame.CrossPromotion;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.MetaGame.HubApps
{
    public class AppLineBehaviour : MonoBehaviour {
        [SerializeField] private Image Icon;
        [SerializeField] private Button button;

        public void Init(CrossPromotionModel model)
        {
            model.GetIcon().Then(sprite =>
            {
                Icon.sprite = sprite;
                // The listener is only added after the icon resolves, so the button does nothing
                // until then. Each Init call adds another listener.
                button.onClick.AddListener(() =>
                {
                    const string eventName = "HUB_APP_CLICKED";
                    var eventParam = new Dictionary<string, object>
                    {
                        {"APP_NAME",model.Name},
                        {"TYPE",model.AdsType}
                    
                    };
                    AnalyticsCenter.SendEvent(eventName, eventParam, AnalyticsCenter.PROVIDERS.ALL);
                    Application.OpenURL(model.Links.GetURL());
                });
            });
            
        }
  }
}
