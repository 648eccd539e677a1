/// <summary>
/// A billing channel (Unity IAP, a channel SDK, the test one): PaymentManager adds the products to it, initialises it,
/// asks it for prices and hands it each purchase; the channel answers through PaymentManager.OnPurchased,
/// OnPurchaseFailed or OnPurchaseCanceled.
/// </summary>
public interface PayImplement
{
    void InitPayment();

    PayImplementState GetInitState();

    void AddProduct(string productID);

    /// <summary>The store's localised price, or string.Empty to keep the configured one.</summary>
    string GetProductPrice(string productID);

    /// <summary>Whether PaymentManager shows UIWait while the purchase runs.</summary>
    bool IsShowWaitUI();

    void Purchase(string productID, PurchaseMethod payType, string sdkPayType);

    void RestorePurchases();

    void RenewSubscriptions();
}
