/*
 * Spawn heights as distinct bits (1, 2, 4), so several heights can be combined in one mask.
 */
namespace AlreNor.Services.GameTools.PatternSpawner
{
    public enum HeightPosition
    {
        Low = 1 << 0,
        Mid = 1 << 1,
        High = 1 << 2
    }
}
