/*
 * Keeps each currency's wallet on the local profile in step with a remote provider. Earn and Pay
 * first change the local wallet through MockEarning, then send the amount, source, timestamp and
 * an encrypted key to the provider registered for that currency. They then overwrite the local
 * balance with the balance the provider reports. Every local change fires a
 * "<currency>WalletChanged" event carrying the new wallet. Init must run before Earn or Pay, since
 * the provider map starts out empty.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Event;
using AlreNor.Services.MetaGame.Shop;
using RSG;

namespace AlreNor.Services.MetaGame.Money
{
    public static class MoneyController
    {
        /// <summary>
        /// Maps each currency to its provider. A currency with no entry makes the lookup in Earn or
        /// Pay fail.
        /// </summary>
        private static Dictionary<CURRENCY, IMoneyProvider> _providers = new Dictionary<CURRENCY, IMoneyProvider>();

        public static IPromise Init()
        {
            // Init replaces the whole map rather than adding to it, so calling it again drops the
            // earlier provider instances; it resolves at once.
            _providers = new Dictionary<CURRENCY, IMoneyProvider>()
            {
                { CURRENCY.COINS, new SharedCoinsProvider() },
                { CURRENCY.PREMIUM, new PremiumCurrencyProvider() },
                { CURRENCY.SOFT, new SoftCurrencyProvider() }
            };
            
            return Promise.Resolved();
        }

        public static IPromise<WalletView> Earn(CURRENCY currency, int amount, TransactionSource cause = TransactionSource.NONE)
        {
            // The local wallet changes first; the returned promise then waits for the provider and
            // resolves with the confirmed wallet. A failed or refused call takes the local credit
            // back and rejects.
            return MockEarning(currency, amount).Then(walletView =>
            {
                // The timestamp sent in the payload is the same value passed with the amount to
                // Encryption.Encrypt.
                var time = DataCache.GetTimeStamp();
                var earnData = new JSONObject
                {
                    {"amount", amount},
                    {"source", (int) cause},
                    {"timestamp", time},
                    {"amountKey", Encryption.Encrypt(amount, time)}
                };
                
                return _providers[currency].Earn(earnData).Then(transaction =>
                {
                    // The provider's balance replaces the local value outright rather than being
                    // added, so it supersedes the optimistic credit.
                    return SetWalletBalance(currency, transaction.Balance);
                }).Catch(err => MockEarning(currency, -amount).Then(restored => Promise<WalletView>.Rejected(err)));
            });
        }

        public static IPromise<WalletView> Pay(CURRENCY currency, int amount, TransactionSource cause = TransactionSource.NONE)
        {
            return MockPayment(currency, amount).Then(walletView =>
            {
                var time = DataCache.GetTimeStamp();
                var payData = new JSONObject
                {
                    {"amount", amount},
                    {"source", (int) cause},
                    {"timestamp", time},
                    {"amountKey", Encryption.Encrypt(amount, time)}
                };
                
                // As in Earn: a failed or refused call gives the local deduction back and rejects.
                return _providers[currency].Pay(payData).Then(transaction =>
                {
                    return SetWalletBalance(currency, transaction.Balance);
                }).Catch(err => MockEarning(currency, amount).Then(restored => Promise<WalletView>.Rejected(err)));
            });
        }

        public static IPromise<WalletView> MockPayment(CURRENCY currency, int amount)
        {
            // A payment is an earning of the negated amount, so paying 30 from a local balance of
            // 100 leaves 70.
            return MockEarning(currency, -amount);
        }

        public static IPromise<WalletView> MockEarning(CURRENCY currency, int amount)
        {
            return Account.GetProfile().Then(user =>
            {
                // The amount is signed, so the same call both credits and deducts. The event name
                // is the enum name plus "WalletChanged", for example "COINSWalletChanged".
                user.AddToWallet(currency, amount);
                var wallet = user.GetWallet(currency);
                
                //Trigger shared event
                EventDispatcher.Trigger(currency + "WalletChanged", wallet);

                return wallet;
            });
        }

        public static IPromise<WalletView> SetWalletBalance(CURRENCY currency, int balance)
        {
            return Account.GetProfile().Then(user =>
            {
                // Sets an absolute balance but fires the same event as MockEarning, so listeners
                // see optimistic and confirmed changes alike.
                user.SetWalletBalance(currency, balance);
                var wallet = user.GetWallet(currency);
                
                //Trigger shared event
                EventDispatcher.Trigger(currency + "WalletChanged", wallet);
                
                return wallet;
            });
        }

        public static IPromise<WalletView> GetWallet(CURRENCY currency)
        {
            // Reads only the local profile with no provider call, so the result includes changes
            // not yet confirmed.
            return Account.GetProfile().Then(selfUser => Promise<WalletView>.Resolved(selfUser.GetWallet(currency)));
        }

        public static IPromise<Dictionary<CURRENCY, WalletView>> GetWallets()
        {
            return Account.GetProfile().Then(selfUser => Promise<Dictionary<CURRENCY, WalletView>>.Resolved((selfUser.GetWallets())));
        }
    }
}
