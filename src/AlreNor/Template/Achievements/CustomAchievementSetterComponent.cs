/*
 * Debug row for setting a user value on one achievement. The button parses the input field and
 * sends the value to the achievements controller.
 */
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Achievements {
    public class CustomAchievementSetterComponent : MonoBehaviour {
        public Text Name;
        public InputField ValueField;
        public Button SetButton;
        
        private Achievement _achievement;
        
        private void Start() {
            SetButton.onClick.AddListener(() => {
                int val;
                // Input that is not an integer, such as "" or "abc", is ignored silently.
                if (!int.TryParse(ValueField.text, out val)) return;
                AchievementsController.SetUserValue(_achievement.Id, val).Then(gotReward => {
                    Debug.Log("Got reward : " + gotReward);
                });
            });
        }

        /// <summary>
        /// Init must run before the button is used, because the click reads _achievement.
        /// </summary>
        public void Init(Achievement achievement) {
            _achievement = achievement;
            Name.text = _achievement.Name;
        }
    }
}
