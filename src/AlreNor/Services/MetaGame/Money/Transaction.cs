using AlreNor.Libs.JSON;

namespace AlreNor.Services.MetaGame.Money
{
    /// <summary>
    /// The server's answer to an earning or a payment: the confirmed balance.
    /// </summary>
    public class Transaction : JSONBasedClass
    {
        public int Balance { get; private set; }

        public override void Init(JSONObject json)
        {
            Balance = json["balance"].AsInt;
        }
    }
}
