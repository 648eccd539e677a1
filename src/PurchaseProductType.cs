/// <summary>
/// The kind of a gift bag (GiftBag.type; 1 and 2 are time and limited bags, see GiftBag).
/// </summary>
public enum PurchaseProductType
{
    GiftBag,
}
