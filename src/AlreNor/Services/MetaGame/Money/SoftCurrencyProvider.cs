/*
 * Soft currency money provider. Earn and Pay each request one Transaction from the matching
 * /soft_currency endpoint, forwarding the caller's parameters and reading the result from the
 * "transaction" field.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Request;
using RSG;

namespace AlreNor.Services.MetaGame.Money
{
    public class SoftCurrencyProvider : IMoneyProvider
    {
        public IPromise<Transaction> Earn(JSONObject parameters)
        {
            return DataLoader.GetOne<Transaction>("/soft_currency/earn", "transaction", parameters, null);
        }

        public IPromise<Transaction> Pay(JSONObject parameters)
        {
            return DataLoader.GetOne<Transaction>("/soft_currency/pay", "transaction", parameters, null);
        }
    }
}
