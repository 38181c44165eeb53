/*
 * Read-only progress view: current count, maximum, fractional ratio, and completion flag.
 */
namespace AlreNor.Services.UI.Model
{
    public interface IProgressor
    {
        int Progress { get; }
        int Max { get; }
        float Ratio { get; }
        bool IsComplete { get; }
    }
}
