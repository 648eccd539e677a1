/// <summary>
/// The billing channel a payment goes through.
/// </summary>
public enum PurchaseMethod
{
    None,
    Unity_IAP,
    WP_MG,
}
