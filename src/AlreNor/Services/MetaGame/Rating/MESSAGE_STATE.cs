/*
 * Seven states of a rating prompt: button answers, rated, remind, declined, closed.
 */
namespace AlreNor.Services.MetaGame.Rating
{
    public enum MESSAGE_STATE
    {
        OK,
        YES,
        NO,
        RATED,
        REMIND,
        DECLINED,
        CLOSED
    }
}
