// Stand-in for the store's billing service (through the Android native plug-in): it lists the
// products asked for at the store's price tiers, answers every purchase unpaid, and records what
// is consumed. Only a test's own call may make it answer one purchase paid.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class BillingProduct
{
    public string SKU;
    public double PriceAmount;
    public string PriceCurrencyCode;
    public string LocalizedPrice { get { return "$" + PriceAmount.ToString("0.00", CultureInfo.InvariantCulture); } }
}

public class BillingPurchase
{
    public bool IsSuccess;
    public string SKU;
    public string OrderId;
    public string Receipt;
    public bool IsSandbox;
}

public class AndroidInAppPurchaseManager
{
    static readonly double[] PriceTiers = { 0.99, 4.99, 9.99, 19.99, 49.99, 99.99 };
    static readonly AndroidInAppPurchaseManager manager = new AndroidInAppPurchaseManager();
    bool answerPaid;

    public static AndroidInAppPurchaseManager instance { get { return manager; } }

    public event Action<List<BillingProduct>> OnProductsRetrieved = p => { };
    public event Action<BillingPurchase> OnPurchaseFinished = p => { };

    public readonly List<string> Consumed = new List<string>();

    public void retrieveProducts(IList<string> skus)
    {
        var products = new List<BillingProduct>();
        for (int i = 0; i < skus.Count; i++)
            products.Add(new BillingProduct { SKU = skus[i], PriceAmount = PriceTiers[Math.Min(i, PriceTiers.Length - 1)], PriceCurrencyCode = "USD" });
        OnProductsRetrieved(products);
    }

    public void purchase(string sku)
    {
        bool paid = answerPaid;
        answerPaid = false;
        Debug.Log("Billing: " + sku + (paid ? " paid" : " not paid"));
        OnPurchaseFinished(new BillingPurchase
        {
            IsSuccess = paid,
            SKU = sku,
            OrderId = paid ? "GPA." + Guid.NewGuid().ToString("N").Substring(0, 16) : "",
            Receipt = paid ? Convert.ToBase64String(Guid.NewGuid().ToByteArray()) : "",
            IsSandbox = true,
        });
    }

    public void consume(string sku)
    {
        Consumed.Add(sku);
    }

    /// <summary>For a test's own call only: the next purchase is answered paid.</summary>
    public void AnswerNextPurchasePaidForTest()
    {
        answerPaid = true;
    }
}
