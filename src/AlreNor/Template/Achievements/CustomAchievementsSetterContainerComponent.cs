/*
 * Builds a debug list with one setter row for each achievement. Start runs Init, which checks that
 * the prefab is set, removes the old rows, fetches the catalogue and creates the new rows once the
 * fetch resolves.
 */
using System;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;

namespace AlreNor.Template.Achievements {
    public class CustomAchievementsSetterContainerComponent : MonoBehaviour {
        public GameObject AchievementSettersContainer;
        public GameObject AchievementSetterPrefab;

        // Use this for initialization
        private void Start() {
            Init();
        }

        private void Init() {
            // The check runs before the container is cleared, so a missing prefab leaves the
            // existing rows in place.
            if (AchievementSetterPrefab == null) throw new Exception("Achievement Setter Prefab was not defined");

            // Clear list
            foreach (var child in AchievementSettersContainer.GetChildren()) Destroy(child);
            
            // Regenerate
            GetAchievements().Then(catalogue => {
                // One row is created for each achievement in the catalogue, in the order of the
                // dictionary's values.
                foreach (var achievement in catalogue.Achievements.Values) InitProduct(achievement);
            });
        }

        private void InitProduct(Achievement achievement) {
            var achievementSetterGameObject = Instantiate(AchievementSetterPrefab, AchievementSettersContainer.transform);
            var achievementSetterComponent = achievementSetterGameObject.GetComponent<CustomAchievementSetterComponent>();

            // A prefab without the setter component throws here, and rows that are not yet built
            // for the rest of the catalogue are skipped.
            if (achievementSetterComponent == null)
                throw new Exception(
                    "The Achivement Setter Prefab does not have a CustomAchievementSetterComponent script attached");

            achievementSetterComponent.Init(achievement);
        }

        private static IPromise<AchievementsCatalogue> GetAchievements() {
            return AchievementsController.GetAll(false);
        }
    }
}
