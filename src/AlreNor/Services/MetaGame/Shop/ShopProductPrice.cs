namespace AlreNor.Services.MetaGame.Shop
{
    /// <summary>
    /// One price of a product: an amount in a currency.
    /// </summary>
    public class ShopProductPrice
    {
        public ShopProductPrice(CURRENCY currency, int amount)
        {
            Currency = currency;
            Amount = amount;
        }

        public CURRENCY Currency { get; private set; }
        public int Amount { get; private set; }
    }
}
