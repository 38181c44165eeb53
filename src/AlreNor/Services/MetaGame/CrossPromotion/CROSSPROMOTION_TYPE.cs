/*
 * Cross-promotion placements: banner, popup, or hub feature.
 */
namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public enum CROSSPROMOTION_TYPE
    {
        BANNER,
        POPUP,
        HUB_FEATURE
    }
}
