/*
 * Currency earning and paying, each taking JSON parameters and resolving asynchronously to a
 * Transaction.
 */
using AlreNor.Libs.JSON;
using RSG;

namespace AlreNor.Services.MetaGame.Money
{
    public interface IMoneyProvider
    {
        IPromise<Transaction> Earn(JSONObject parameters);
        IPromise<Transaction> Pay(JSONObject parameters);
    }
}
