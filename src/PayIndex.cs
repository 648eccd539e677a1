/// <summary>
/// A product's pay index (PaymentManager.GetMinOrderItem); the indexes themselves are the ints Initor.InitPayment
/// gives its products (0 starter package, 1.. coin packages, 7.. gift bags).
/// </summary>
public enum PayIndex
{
}
