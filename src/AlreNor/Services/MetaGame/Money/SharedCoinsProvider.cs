/*
 * Shared coins money provider. Earn and Pay each request one Transaction from the matching /coins
 * endpoint, forwarding the caller's parameters and reading the result from the response's
 * "transaction" field.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Request;
using RSG;

namespace AlreNor.Services.MetaGame.Money
{
    public class SharedCoinsProvider : IMoneyProvider
    {
        public IPromise<Transaction> Earn(JSONObject parameters)
        {
            return DataLoader.GetOne<Transaction>("/coins/earn", "transaction", parameters, null);
        }

        public IPromise<Transaction> Pay(JSONObject parameters)
        {
            return DataLoader.GetOne<Transaction>("/coins/pay", "transaction", parameters, null);
        }
    }
}
