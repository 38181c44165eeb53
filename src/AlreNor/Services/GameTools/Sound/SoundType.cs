/*
 * Sound categories: sound effects or music.
 */
namespace AlreNor.Services.GameTools.Sound
{
    public enum SoundType
    {
        FX,
        Music
    }
}
