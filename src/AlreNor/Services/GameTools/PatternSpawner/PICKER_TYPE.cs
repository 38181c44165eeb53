/*
 * Pattern picker kinds, holding a single value, DIFFICULTY.
 */
namespace AlreNor.Services.GameTools.PatternSpawner
{
    public enum PICKER_TYPE
    {
        DIFFICULTY
    }
}
