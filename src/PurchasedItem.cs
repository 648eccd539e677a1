/// <summary>
/// Every item the player can own, buy or get as a reward. The value is the item's index in CapsConfig.GameItems,
/// in the saved item arrays and in the "ItemName" localization keys; None is the count.
/// </summary>
public enum PurchasedItem
{
    ItemInGame_Resort,
    ItemInGame_Hammer,
    ItemInGame_Rainbow,
    ItemInGame_Exchange,
    ItemInGame_Extra10Moves,
    ItemInGame_ChocoStoper,
    ItemInGame_TimeStoper,
    ItemPreGame_PlusStep,
    ItemPreGame_AddEatColor,
    ItemPreGame_AddBomb,
    ItemPreGame_UnlockLevel,
    ItemAfterGame_PlusStep,
    ItemAfterGame_PlusBombTime,
    ItemAfterGame_PlusBombTimeAndStep,
    ItemAfterGame_BlockQuest,
    ItemDrawChance,
    Item_Challenge,
    Item_GetPet,
    Item_PetUpdate,
    Item_OpenRiddle,
    Item_Hearts,
    Item_AddOneHeart,
    Item_InfiniteHeart,
    None,
}
