using System.Collections.Generic;

/// <summary>
/// A list of rewards (coins, items, pet points, gift bags), read from the data files by CapsConfig.TranslateStrToRewards.
/// </summary>
public class GameRewards
{
    public class RewardValue
    {
        public GameRewardType Type;
        public PurchasedItem ItemId = PurchasedItem.None;
        public int Value;
        /// <summary>Hours an item lasts; 0 = no time limit.</summary>
        public int TimeLimit;
    }

    public List<RewardValue> Items = new List<RewardValue>();

    public GameRewards()
    {
    }

    public GameRewards(GameRewards other)
    {
        foreach (var item in other.Items)
        {
            Items.Add(new RewardValue { Type = item.Type, ItemId = item.ItemId, Value = item.Value, TimeLimit = item.TimeLimit });
        }
    }
}
