/*
 * Runs a claim dialog for one achievement threshold and reports the outcome through a promise.
 * Show fills the dialog, activates it and returns a new promise. Claim resolves that promise after
 * the server claim succeeds, and Close rejects it with "User Cancelled".
 */
using System;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Achievements {
    public class CustomAchievementPopupComponent : MonoBehaviour {
        public Text Title;
        public Text Description;
        public Image RewardIcon;
        public Button CloseButton;
        public Button ClaimButton;

        public AchievementThreshold AchievementThreshold;
        
        /// <summary>
        /// Each call to Show replaces this, so the buttons always settle the promise from the
        /// latest Show.
        /// </summary>
        private Promise _claimPromise;

        public void Start() {
            CloseButton.onClick.AddListener(() => {
                gameObject.SetActive(false);
                if (_claimPromise != null) _claimPromise.Reject(new Exception("User Cancelled"));
            });

            ClaimButton.onClick.AddListener(() => {
                // An incomplete threshold ignores the click, so the dialog stays open and the
                // promise stays pending.
                if (!AchievementThreshold.IsComplete) return;
                AchievementsController.ClaimReward(AchievementThreshold.Achievement.Id).Then(reward => {
                    // The dialog is hidden only after ClaimReward resolves. If the claim fails,
                    // the popup stays open and the promise is left pending.
                    gameObject.SetActive(false);
                    _claimPromise.Resolve();
                });
            });
        }

        public IPromise Show(AchievementThreshold achievementThreshold) {
            _claimPromise = new Promise();

            AchievementThreshold = achievementThreshold;
            Title.text = AchievementThreshold.Achievement.Name;
            Description.text = AchievementThreshold.Description;

            // The icon loads asynchronously, so the dialog may appear before the sprite is set.
            AchievementThreshold.Prize
                .GetShopProduct().Then(shopProduct => shopProduct.GetIcon())
                .Then(sprite => { RewardIcon.sprite = sprite; });

            gameObject.SetActive(true);

            return _claimPromise;
        }
    }
}
