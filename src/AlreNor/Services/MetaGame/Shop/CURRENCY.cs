/*
 * Price currencies: premium, soft, coins, or in-app purchase.
 */
namespace AlreNor.Services.MetaGame.Shop
{
    public enum CURRENCY
    {
        PREMIUM,
        SOFT,
        COINS,
        IAP
    }
}
