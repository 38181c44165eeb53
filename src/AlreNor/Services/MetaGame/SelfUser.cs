using System;
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame.Money;
using AlreNor.Services.MetaGame.Shop;

namespace AlreNor.Services.MetaGame
{
    /// <summary>
    /// The player's own profile: a wallet per currency, read from "wallets" keyed by the lower-case
    /// currency name, e.g. {"soft": 100}.
    /// </summary>
    public class SelfUser : User
    {
        private Dictionary<CURRENCY, WalletView> _wallets = new Dictionary<CURRENCY, WalletView>();

        public override void Init(JSONObject json)
        {
            base.Init(json);
            JSONObject wallets = json["wallets"].AsObject;
            foreach (CURRENCY currency in Enum.GetValues(typeof(CURRENCY)))
            {
                _wallets[currency] = new WalletView(currency, wallets[currency.ToString().ToLower()].AsInt);
            }
        }

        public override JSONObject ToJSON()
        {
            JSONObject wallets = new JSONObject();
            foreach (WalletView wallet in _wallets.Values)
            {
                wallets[wallet.Currency.ToString().ToLower()] = wallet.Balance;
            }

            JSONObject json = base.ToJSON();
            json["wallets"] = wallets;
            return json;
        }

        /// <summary>
        /// A negative amount takes from the wallet; one that would take the balance below zero
        /// throws and leaves the wallet unchanged.
        /// </summary>
        public void AddToWallet(CURRENCY currency, int amount)
        {
            if (_wallets[currency].Balance + amount < 0)
            {
                throw new Exception("Not enough " + currency + " in the wallet");
            }
            SetWalletBalance(currency, _wallets[currency].Balance + amount);
        }

        public void SetWalletBalance(CURRENCY currency, int balance)
        {
            _wallets[currency] = new WalletView(currency, balance);
        }

        public WalletView GetWallet(CURRENCY currency)
        {
            return _wallets[currency];
        }

        public Dictionary<CURRENCY, WalletView> GetWallets()
        {
            return new Dictionary<CURRENCY, WalletView>(_wallets);
        }
    }
}
