/*
 * Shows a progressor's state once: its ratio as the image fill and its count as text, for example
 * "3 / 10". The view does not update later on its own.
 */
using AlreNor.Services.UI.Model;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.UI.Unity {
    public class ProgressBarComponent : MonoBehaviour {
        
        public Image ProgressContent;
        public Text ProgressText;
        
        private IProgressor _progressor;

        public void Init(IProgressor progressor) {
            _progressor = progressor;

            if (ProgressContent != null)
                ProgressContent.fillAmount = _progressor.Ratio;
            
            if (ProgressText != null)
                ProgressText.text = string.Concat(_progressor.Progress, " / ", _progressor.Max);
        }
    }
}
