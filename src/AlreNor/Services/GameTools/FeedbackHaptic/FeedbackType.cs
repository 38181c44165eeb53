/*
 * Haptic feedback kinds: selection change, three impact strengths, success, warning, failure, and
 * None.
 */
namespace AlreNor.Services.GameTools.FeedbackHaptic
{
    public enum FeedbackType
    {
        SelectionChange,
        ImpactLight,
        ImpactMedium,
        ImpactHeavy,
        Success,
        Warning,
        Failure,
        None
    }
}
