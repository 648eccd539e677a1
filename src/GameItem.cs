/// <summary>
/// An item's settings, a row of GameItems.txt (CapsConfig.GameItems[(int)item]): its price in coins, the stage that
/// unlocks it, and where the store and the bag show it.
/// </summary>
public class GameItem
{
    public PurchasedItem Item;
    public int Price;
    public int UnLockStage;
    public bool IsStore;
    /// <summary>Position in the store's item list; 0 = not listed.</summary>
    public int StoreOrder;
    /// <summary>Position in the bag; 0 = first.</summary>
    public int BagOrder;
    public bool UseInBag;
}
