using UnityEngine;

namespace AlreNor.Services.GameTools.FeedbackHaptic
{
    /// <summary>
    /// Vibrates the device for the feedback types the settings enable.
    /// </summary>
    public class HapticFeedback : MonoBehaviour
    {
        public iOSFeedbackTypeSettings Settings = new iOSFeedbackTypeSettings();

        private static HapticFeedback _instance;

        /// <summary>
        /// Created on first access and kept across scene loads.
        /// </summary>
        public static HapticFeedback Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("HapticFeedback").AddComponent<HapticFeedback>();
                    DontDestroyOnLoad(_instance.gameObject);
                }

                return _instance;
            }
        }

        /// <summary>
        /// None and the types the settings disable do nothing.
        /// </summary>
        public void Trigger(FeedbackType type)
        {
            if (IsEnabled(type))
                Handheld.Vibrate();
        }

        private bool IsEnabled(FeedbackType type)
        {
            switch (type)
            {
                case FeedbackType.SelectionChange: return Settings.SelectionChange;
                case FeedbackType.ImpactLight: return Settings.ImpactLight;
                case FeedbackType.ImpactMedium: return Settings.ImpactMedium;
                case FeedbackType.ImpactHeavy: return Settings.ImpactHeavy;
                case FeedbackType.Success: return Settings.NotificationSuccess;
                case FeedbackType.Warning: return Settings.NotificationWarning;
                case FeedbackType.Failure: return Settings.NotificationFailure;
                default: return false;
            }
        }
    }
}
