/*
 * Shows one achievement row, with its name, progress toward the next threshold and the icon of the
 * reward. Clicking the row opens the shared popup for that threshold.
 */
using System;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Achievements.Unity;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.UI.Unity;
using AlreNor.Tools.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Achievements {
    public class CustomAchievementComponent : AchievementComponent {
        public Text Name;
        public GameObject ProgressBar;
        public Image RewardIcon;

        private CustomAchievementPopupComponent _achievementPopupComponent;

        /// <summary>
        /// Unity creates MonoBehaviours itself, so setup happens in Init.
        /// </summary>
        public CustomAchievementComponent(Achievement achievement) : base(achievement) {}

        public void Start() {
            var button = gameObject.GetComponent<Button>();
            // A Button is added at runtime if the prefab has none, so any row can be clicked.
            if (button == null) button = gameObject.AddComponent<Button>();
            button.onClick.AddListener(() => {
                if (_achievementPopupComponent == null)
                    throw new Exception("The AchievementPopupComponent was not found on the popup game object");

                // The threshold is read again at click time, so the popup shows the next threshold
                // as it stands then, not the one shown at Init.
                _achievementPopupComponent.Show(Achievement.GetNextThreshold()).Then(() => {
                    Debug.Log("Calimed reward");
                }).Catch(Debug.Log);
            });
        }

        /// <summary>
        /// Init must run before the row is clicked; otherwise the popup reference is null and the
        /// click throws.
        /// </summary>
        public void Init(Achievement achievement, CustomAchievementPopupComponent achievementPopupComponent) {
            base.Init(achievement);

            _achievementPopupComponent = achievementPopupComponent;

            var threshold = Achievement.GetNextThreshold();

            Name.text = Achievement.Name;
            var progressBarComponent = ProgressBar.GetComponent<ProgressBarComponent>();
            progressBarComponent.Init(threshold);

            // The icon is loaded asynchronously through the reward's shop product, so RewardIcon
            // stays unchanged until both promises resolve.
            threshold.Prize.GetShopProduct().Then(shopProduct => shopProduct.GetIcon()).Then(sprite => { RewardIcon.sprite = sprite; });
        }
    }
}
