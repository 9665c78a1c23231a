/*
 * Fixed catalogue for the shop. ProductMoneyList trades gems for coins. ProductGoldList names the
 * store products that sell gems, with ids built from the bundle identifier. InAppPurchaseHelper
 * asks the store for these ids, and FindProductGoldBySKU matches a store SKU back to its pack.
 */
using System.Collections.Generic;

/// <summary>
/// What the shop sells: coins for gems, and gem packs for money through the store.
/// </summary>
public static class InAppPurchaseConfig
{
    public class ProductMoney
    {
        public int amount;
        public int price;
        public string productText;

        public ProductMoney(int amount, int price, string productText)
        {
            this.amount = amount;
            this.price = price;
            this.productText = productText;
        }
    }

    public class ProductGold
    {
        public string productIdentifier;
        public int amount;
        /// <summary>
        /// The constructor leaves priceAmount at 0 and currencyCode empty.
        /// </summary>
        public double priceAmount;
        public string currencyCode = string.Empty;
        public string productText;

        public ProductGold(string productIdentifier, int amount, string productText)
        {
            this.productIdentifier = productIdentifier;
            this.amount = amount;
            this.productText = productText;
        }
    }

    /// <summary>
    /// amount is the number of coins and price is the cost in gems. For example, 55000 coins cost 5
    /// gems, which is 11000 coins a gem against 10000 for the smallest pack.
    /// </summary>
    public static readonly List<ProductMoney> ProductMoneyList = new List<ProductMoney> {
        new ProductMoney(10000, 1, "A pouch of coins"),
        new ProductMoney(55000, 5, "A bag of coins"),
        new ProductMoney(120000, 10, "A sack of coins"),
        new ProductMoney(650000, 50, "A chest of coins"),
    };

    /// <summary>
    /// Each identifier is the bundle identifier plus a suffix such as ".gem55", and amount is the
    /// number of gems granted.
    /// </summary>
    public static readonly List<ProductGold> ProductGoldList = new List<ProductGold> {
        new ProductGold(CurrentBundleVersion.bundleIdentifier + ".gem10", 10, "A handful of gems"),
        new ProductGold(CurrentBundleVersion.bundleIdentifier + ".gem55", 55, "A pouch of gems"),
        new ProductGold(CurrentBundleVersion.bundleIdentifier + ".gem120", 120, "A bag of gems"),
        new ProductGold(CurrentBundleVersion.bundleIdentifier + ".gem250", 250, "A sack of gems"),
        new ProductGold(CurrentBundleVersion.bundleIdentifier + ".gem650", 650, "A chest of gems"),
    };

    public static ProductGold FindProductGoldBySKU(string sku)
    {
        // This is an exact, case-sensitive match. An unknown SKU gives null.
        return ProductGoldList.Find(p => p.productIdentifier == sku);
    }
}
