/*
 * Makes its GameObject a button that loads a scene by name when clicked, adding a Button component
 * if there is none.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace AlreNor.Services.DevTools.SceneNavigation.Unity
{
    public class GoToSceneComponent : MonoBehaviour
    {
        public string TargetSceneName;
        
        private void Start ()
        {
            Button btn = gameObject.GetComponent<Button>();
            if (btn == null)
                btn = gameObject.AddComponent<Button>();
            
            // The lambda reads TargetSceneName when the button is clicked, so a change made after
            // Start still takes effect.
            btn.onClick.AddListener(() => SceneManager.LoadScene(TargetSceneName));
        }
    }
}
