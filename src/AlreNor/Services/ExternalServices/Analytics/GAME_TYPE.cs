/*
 * Game mode for analytics: endless play or a stage.
 */
namespace AlreNor.Services.ExternalServices.Analytics
{
    public enum GAME_TYPE
    {
        ENDLESS,
        STAGE
    }
}
