/*
 * Unity behaviour base class that holds one Achievement, assigned through Init.
 */
using AlreNor.Services.MetaGame.Achievements.Model;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Achievements.Unity
{
    public abstract class AchievementComponent : MonoBehaviour
    {
        public AchievementComponent(Achievement achievement)
        {
            Init(achievement);
        }
        
        public Achievement Achievement { get; private set; }

        /// <summary>
        /// Overrides should call this base version, because the setter is private and nothing else
        /// assigns Achievement.
        /// </summary>
        public virtual void Init(Achievement achievement)
        {
            Achievement = achievement;
        }
    }
}
