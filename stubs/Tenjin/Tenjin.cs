// Stand-in for the Tenjin SDK (Tenjin, BaseTenjin): each call writes one log line.
using System.Collections.Generic;
using UnityEngine;

public static class Tenjin
{
    public static BaseTenjin getInstance(string apiKey)
    {
        Debug.Log("Tenjin: getInstance " + apiKey);
        // Returns a new instance on each call, where the Tenjin SDK reuses one per API key.
        return new BaseTenjin();
    }
}

public class BaseTenjin
{
    internal BaseTenjin()
    {
    }

    public void OptInParams(List<string> parameters)
    {
        Debug.Log("Tenjin: OptInParams " + string.Join(", ", parameters));
    }

    public void Connect()
    {
        Debug.Log("Tenjin: Connect");
    }

    public void Transaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId, string receipt, string signature)
    {
        Debug.Log("Tenjin: Transaction " + productId + " " + quantity + " x " + unitPrice + " " + currencyCode + " " + transactionId);
    }
}
