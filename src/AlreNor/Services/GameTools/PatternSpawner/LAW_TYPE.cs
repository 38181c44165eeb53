/*
 * Spawn law kinds: RANDOM_PROBA or LEVEL.
 */
namespace AlreNor.Services.GameTools.PatternSpawner
{
    public enum LAW_TYPE
    {
        RANDOM_PROBA,
        LEVEL
    }
}
