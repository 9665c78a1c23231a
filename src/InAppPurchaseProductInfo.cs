/// <summary>
/// A product as the store lists it.
/// </summary>
public class InAppPurchaseProductInfo
{
    public string sku;
    public double priceAmount;
    public string currencyCode;
    public string price;
}
