/*
 * Time units for scheduling local notifications, from seconds up to years.
 */
namespace AlreNor.Services.MetaGame.LocalNotification
{
    public enum LOCALNOTIFICATION_UNIT
    {
        Seconds,
        Minutes,
        Hours,
        Days,
        Months,
        Years
    }
}
