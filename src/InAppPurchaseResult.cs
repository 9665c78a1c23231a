/// <summary>
/// How a purchase ended, as the store answered it.
/// </summary>
public class InAppPurchaseResult
{
    public bool isSuccess;
    public string sku;
    public string transactionId;
    public string receipt;
    public bool sandbox;
}
