/*
 * Links the Android billing manager to the game. Init registers the handlers once and asks for the
 * gem products. Buy starts a purchase. The billing answers are converted into the game's own types
 * and raised on the two static actions.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Gem purchases through the store's billing service: the product list and each purchase's
/// answer come back through the static events.
/// </summary>
public static class InAppPurchaseHelper
{
    /// <summary>
    /// No-op defaults let the actions be raised before anyone has subscribed.
    /// </summary>
    public static Action<List<InAppPurchaseProductInfo>> OnProductsLoaded = (products) => { };
    public static Action<InAppPurchaseResult> OnProductPurchased = (result) => { };

    private static bool isInitialized;

    public static void Init()
    {
        var billing = AndroidInAppPurchaseManager.instance;
        // The flag stops repeated Init calls from adding the handlers again. Every call still asks
        // for the product list.
        if (!isInitialized)
        {
            billing.OnProductsRetrieved += HandleProductsRetrieved;
            billing.OnPurchaseFinished += HandlePurchaseFinished;
            isInitialized = true;
        }
        // Only the gem pack ids from InAppPurchaseConfig are requested.
        billing.retrieveProducts(InAppPurchaseConfig.ProductGoldList.ConvertAll(p => p.productIdentifier));
    }

    public static void Buy(string sku)
    {
        AndroidInAppPurchaseManager.instance.purchase(sku);
    }

    static void HandleProductsRetrieved(List<BillingProduct> products)
    {
        // Each billing product is copied into InAppPurchaseProductInfo. price is the store's
        // localised text, and priceAmount is its number.
        OnProductsLoaded(products.ConvertAll(p => new InAppPurchaseProductInfo {
            sku = p.SKU,
            priceAmount = p.PriceAmount,
            currencyCode = p.PriceCurrencyCode,
            price = p.LocalizedPrice,
        }));
    }

    static void HandlePurchaseFinished(BillingPurchase purchase)
    {
        // Failed purchases are passed on as well, so listeners must check isSuccess before
        // granting gems.
        OnProductPurchased(new InAppPurchaseResult {
            isSuccess = purchase.IsSuccess,
            sku = purchase.SKU,
            transactionId = purchase.OrderId,
            receipt = purchase.Receipt,
            sandbox = purchase.IsSandbox,
        });
    }
}
