/*
 * Abstract Unity component that fills a container object with one instantiated prefab per
 * achievement. Init checks that the prefab is set, destroys every current child of the container,
 * then asks the subclass for a catalogue through GetAchievements. Once that promise resolves,
 * InitProduct runs for each achievement: it instantiates the prefab under the container and hands
 * the achievement to the instance's AchievementComponent.
 */
using System;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Tools.Extensions;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Achievements.Unity
{
    public abstract class AchievementsContainerComponent : MonoBehaviour
    {
        public GameObject AchievementsContainer;
        public GameObject AchievementPrefab;

        public void Init()
        {
            if (AchievementPrefab == null)
                throw new Exception("Achievements Prefab was not defined");

            // Clearing runs before the asynchronous fetch, so the container stays empty until the
            // catalogue arrives.
            foreach (GameObject child in AchievementsContainer.GetChildren())
                Destroy(child);

            GetAchievements().Then(catalogue =>
            {
                foreach (Achievement achievement in catalogue.Achievements.Values)
                    InitProduct(achievement);
            });
        }

        protected virtual void InitProduct(Achievement achievement)
        {
            var prefab =
                Instantiate(AchievementPrefab, AchievementsContainer.transform);

            var achievementComponent = prefab.GetComponent<AchievementComponent>();
            if (achievementComponent == null)
                throw new Exception("The Achievement Prefab does not have a AchievementComponent script attached");

            achievementComponent.Init(achievement);
        }

        protected abstract RSG.IPromise<AchievementsCatalogue> GetAchievements();
    }
}
