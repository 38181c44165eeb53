/*
 * Reads a product's prices into a dictionary keyed by currency, writes them back under the same
 * lower-case keys, and answers price lookups that throw for a missing currency.
 */
using System;
using System.Collections.Generic;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.MetaGame.Shop
{
    /// <summary>
    /// A product's prices, read from an object keyed by the lower-case currency name, e.g.
    /// {"soft": 900, "premium": 20}.
    /// </summary>
    public class ShopProductPrices : JSONBasedClass
    {
        public ShopProductPrices()
        {
            Prices = new Dictionary<CURRENCY, ShopProductPrice>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so Prices exists before Init fills it.
        /// </summary>
        public ShopProductPrices(JSONObject json) : this()
        {
            Init(json);
        }

        public Dictionary<CURRENCY, ShopProductPrice> Prices { get; private set; }

        public override void Init(JSONObject json)
        {
            // Only currencies whose key is present get an entry, and Prices is not cleared, so a
            // second Init adds or replaces entries and keeps the rest. With {"soft": 900}, the one
            // entry is the currency whose lower-case name is soft, with amount 900.
            foreach (CURRENCY currency in Enum.GetValues(typeof(CURRENCY)))
            {
                string key = currency.ToString().ToLower();
                if (json.Has(key))
                {
                    Prices[currency] = new ShopProductPrice(currency, json[key].AsInt);
                }
            }
        }

        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();
            // Writes only the prices held, so a currency missing on input is missing on output
            // too.
            foreach (ShopProductPrice price in Prices.Values)
            {
                json[price.Currency.ToString().ToLower()] = price.Amount;
            }

            return json;
        }

        /// <summary>
        /// Throws when the product has no price in that currency.
        /// </summary>
        public int GetPrice(CURRENCY currency)
        {
            if (!Prices.TryGetValue(currency, out ShopProductPrice price))
            {
                throw new Exception("This product has no price in " + currency);
            }

            return price.Amount;
        }
    }
}
