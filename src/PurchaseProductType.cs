/// <summary>
/// The kind of a gift bag (GiftBag.type): a plain gift bag, a time bag (coins, UIGiftTime), a limited bag (BuyCount).
/// </summary>
public enum PurchaseProductType
{
    GiftBag,
    TimeBag,
    LimitBag,
}
