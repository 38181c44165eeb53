using AlreNor.Services.MetaGame.Shop;

namespace AlreNor.Services.MetaGame.Money
{
    /// <summary>
    /// A wallet's balance at one moment; a change gives a new view.
    /// </summary>
    public class WalletView
    {
        public WalletView(CURRENCY currency, int balance)
        {
            Currency = currency;
            Balance = balance;
        }

        public CURRENCY Currency { get; private set; }
        public int Balance { get; private set; }
    }
}
