/// <summary>
/// What a GameRewards.RewardValue gives: coins, an item, pet points, or a gift bag (Value is the bag id).
/// </summary>
public enum GameRewardType
{
    Gold,
    Item,
    PetPoint,
    Gift,
}
