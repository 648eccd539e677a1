/// <summary>
/// Which billing channel PaymentManager prefers when a product has more than one (PaymentManager.PaymentPriority);
/// the game has one channel, so none is named.
/// </summary>
public enum PayPriority
{
}
