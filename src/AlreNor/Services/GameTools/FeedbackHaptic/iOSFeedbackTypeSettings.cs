/*
 * Serializable switches, all on by default, for each iOS haptic feedback kind; Notifications is
 * true when at least one of the three notification kinds is on.
 */
namespace AlreNor.Services.GameTools.FeedbackHaptic
{
    [System.Serializable]
    public class iOSFeedbackTypeSettings
    {
        public bool SelectionChange = true;

        public bool ImpactLight = true;
        public bool ImpactMedium = true;
        public bool ImpactHeavy = true;

        public bool NotificationSuccess = true;
        public bool NotificationWarning = true;
        public bool NotificationFailure = true;
        
        public bool Notifications => NotificationSuccess || NotificationWarning || NotificationFailure;
    }
}
