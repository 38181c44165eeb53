/*
 * Action identifiers, holding a single value, DISPLAY_REWARDED.
 */
namespace AlreNor.Services.Security
{
    public enum ACTION_ID
    {
        DISPLAY_REWARDED
    }
}
