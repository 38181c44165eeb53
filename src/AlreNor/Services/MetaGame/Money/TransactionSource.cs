/*
 * Origin of a money transaction: none or a gift.
 */
namespace AlreNor.Services.MetaGame.Money
{
    public enum TransactionSource
    {
        NONE,
        GIFT
    }
}
