/// <summary>
/// A gift bag, a row of GiftBags.txt (CapsConfig.GiftBags). type: 0 gift bag, 1 time bag (coins), 2 limited
/// (BuyCount times; -1 = no limit). PayType 0 = paid with Price coins, else paid with money through PayIndex.
/// </summary>
public class GiftBag
{
    public int Id;
    public string Name;
    public int type;
    public int PayType;
    public float Price;
    public float PayPrice;
    public int PayIndex;
    public int BuyCount;
    public bool ShowInStore;
    public int Order;
    public bool IsOpen;
    public string ImgBg;
    public GameRewards Rewards;
}
