/*
 * Fills the achievements list with custom rows and hands each row the shared popup. The inherited
 * Init is started from Start.
 */
using System;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Achievements.Unity;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;

namespace AlreNor.Template.Achievements {
    public class CustomAchievementsContainerComponent : AchievementsContainerComponent {
        public CustomAchievementPopupComponent Popup;
        
        private void Start() {
            Init();
        }

        protected override IPromise<AchievementsCatalogue> GetAchievements() {
            return AchievementsController.GetAll(false);
        }

        protected override void InitProduct(Achievement achievement) {
            // Each row is created as a child of the container and then configured through Init
            // with the shared Popup.
            var achievementGameObject = Instantiate(AchievementPrefab, AchievementsContainer.transform);
            var achievementComponent = achievementGameObject.GetComponent<CustomAchievementComponent>();

            // A prefab without the custom component stops the build of this row with an exception.
            if (achievementComponent == null)
                throw new Exception("The Achievement Prefab does not have a AchievementComponent script attached");

            achievementComponent.Init(achievement, Popup);
        }
    }
}
