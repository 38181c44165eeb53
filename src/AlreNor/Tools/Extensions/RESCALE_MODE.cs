/*
 * Rescaling modes, either FIT or COVER.
 */
namespace AlreNor.Tools.Extensions
{
    public enum RESCALE_MODE
    {
        FIT,
        COVER
    }
}
