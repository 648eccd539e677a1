/*
 * Keeps the player's item inventory in four lists: normal items with one slot per item value,
 * timed items that carry an expiry time, and two in-memory lists of temporary items from free
 * boxes and pets. Normal and timed items load from the DB keys "FreeItems" and "TimerItems"
 * through ReloadItemData, or from a server array, and changes to them are followed by Save, which
 * writes both keys back; the temporary lists are never written. GetItem and UseItem draw from
 * free-box items first, then pet items, then the timed entry closest to expiry, then the normal
 * slot. Update runs at most once per 60 seconds, reports expired timed entries through
 * OnItemTimeOut and then drops them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text;

/// <summary>
/// 管理玩家持有的各类道具（普通、计时、宠物、免费宝箱）
/// </summary>
public class GameUserItemManager : BaseManager
{
    public static string ItemEvent;

    #region=====class=====
    /// <summary>
    /// One inventory entry: Count is the stack size, and EndTime is only set and checked for Time
    /// entries.
    /// </summary>
    public class GameUserItem
    {
        public PurchasedItem Item { get; set; }

        public int Count { get; set; }

        public UserItemType Type { get; set; }

        /// <summary>
        /// Remaining time clamped at zero, for example EndTime 10:00 with now 9:45 gives 15 minutes
        /// and any time after 10:00 gives zero; non-Time entries always report zero.
        /// </summary>
        public TimeSpan LeftTime
        {
            get
            {
                if (Type == UserItemType.Time)
                {
                    var time = EndTime - GlobalVars.TimeUtcNow;
                    if (time > TimeSpan.Zero) return time;
                    return TimeSpan.Zero;
                }
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Looks up the config row by the item's integer value, so CapsConfig.GameItems must be
        /// indexed by item value.
        /// </summary>
        public GameItem ItemData
        {
            get
            {
                return CapsConfig.GameItems[Item.ToInt()];
            }
        }

        public DateTime EndTime { get; set; }
    }

    /// <summary>
    /// Decides which list an entry lives in and which branch UseItem takes when it is consumed.
    /// </summary>
    public enum UserItemType
    {
        Normal,
        Time,
        PetItem,
        FreeBox,
    }
    #endregion

    public static GameUserItemManager Instance;

    /// <summary>
    /// Holds one entry per item value in enum order, so index equals (int)item; GetItem, AddItem,
    /// RefreshItem, Save and GetItemCountByItemType rely on this and index the list directly.
    /// </summary>
    List<GameUserItem> m_normalItems = new List<GameUserItem>();
    /// <summary>
    /// Several entries for the same item may coexist, each with its own EndTime and count.
    /// </summary>
    List<GameUserItem> m_timerItems = new List<GameUserItem>();
    /// <summary>
    /// Free-box items for the current game only; they are not saved and last until
    /// ClearTemporaryFreeBoxItem.
    /// </summary>
    List<GameUserItem> m_temporaryFreeboxItem = new List<GameUserItem>();
    /// <summary>
    /// Pet-granted items for the current game only; they are not saved and last until
    /// ClearTemporaryPetItem.
    /// </summary>
    List<GameUserItem> m_temporaryPetItem = new List<GameUserItem>();

    /// <summary>
    /// Scratch list reused by Update; it is handed to OnItemTimeOut and cleared right after, so
    /// handlers must copy it if they need it later.
    /// </summary>
    List<GameUserItem> m_removeitems = new List<GameUserItem>();
    /// <summary>
    /// Timer reading at the last expiry scan; it starts at 0.
    /// </summary>
    float lastUpdateTime;
    public event Action<List<GameUserItem>> OnItemTimeOut;

    public GameUserItemManager()
    {
        // The constructor publishes itself as the static Instance and fills the normal and timed
        // lists from the DB straight away.
        Instance = this;
        ReloadItemData();

    }

    /// <summary>
    /// Reload the BaseManager.
    /// </summary>
    public override void Reload()
    {
        // The new instance's constructor reassigns Instance and reloads from the DB; temporary
        // items held by the old instance are not carried over.
        Instance = null;
        new GameUserItemManager();
    }

    /// <summary>
    /// Reloads the current instance of the GameUserItemManager.
    /// </summary>
    public static void ReLoad()
    {
        Instance = null;
        new GameUserItemManager();
    }

    /// <summary>
    /// Reloads the item data from storage.
    /// </summary>
    public void ReloadItemData()
    {
        // Only the persisted lists are rebuilt; the temporary free-box and pet lists are left as
        // they are.
        m_timerItems.Clear();
        m_normalItems.Clear();
        // The default holds one zero count for each item value below None, so a player with no
        // saved data still gets a full set of empty slots.
        var freeitems = new int[(int)PurchasedItem.None];
        if (DB.HasKey("FreeItems"))
        {
            freeitems = DB.GetIntArray("FreeItems", 0, PurchasedItem.None.ToInt());
        }
        // Written back even right after reading, so the key exists from here on.
        DB.SetIntArray("FreeItems", freeitems);
        for (var i = 0; i < freeitems.Length; i++)
        {
            // Position i becomes item i, which sets up the index-equals-item rule for
            // m_normalItems.
            m_normalItems.Add(new GameUserItem { Count = freeitems[i], Type = UserItemType.Normal, Item = (PurchasedItem)i });
        }
        var timeritems = new List<string>();
        if (DB.HasKey("TimerItems"))
        {
            // Records are separated by '$' and each one is "item|count|endTime", the same layout
            // Save writes.
            timeritems = DB.GetStringArray("TimerItems", '$').ToList();
            foreach (var items in timeritems)
            {
                var temp = items.Split('|');
                m_timerItems.Add(new GameUserItem
                {
                    Item = (PurchasedItem)temp[0].ToInt(),
                    Count = temp[1].ToInt(),
                    EndTime = temp[2].ToDate(),
                    Type = UserItemType.Time
                });
            }
        }

        LocalUser.Current.FreeItems = DB.GetString("FreeItems");
    }

    /// <summary>
    /// Loads the item from server.
    /// </summary>
    /// <param name="items">Items.</param>
    public void LoadItemFromServer(int[] items)
    {
        // Server array position i is item i; this replaces the normal counts and saves, while
        // timed items are kept.
        m_normalItems.Clear();
        for (var i = 0; i < items.Length; i++)
        {
            m_normalItems.Add(new GameUserItem { Count = items[i], Type = UserItemType.Normal, Item = (PurchasedItem)i });
        }
        Save();
    }

    /// <summary>
    /// Items the of item.
    /// </summary>
    public GameUserItem GetItem(PurchasedItem item)
    {
        // Priority is free-box item, then pet item, then timed item, then the normal slot; a
        // temporary or timed entry is only taken when its Count is above zero.
        GameUserItem temp = null;

        //免费宝箱附送道具
        if (m_temporaryFreeboxItem.Count > 0)
        {
            temp = m_temporaryFreeboxItem.FirstOrDefault(p => p.Item == item && p.Count > 0);
            if (temp != null)
                return temp;
        }
        //宠物附送道具
        if (m_temporaryPetItem.Count > 0)
        {
            temp = m_temporaryPetItem.FirstOrDefault(p => p.Item == item && p.Count > 0);
            if (temp != null)
                return temp;
        }
        if (m_timerItems.Count > 0)
        {
            temp = GetTimeItem(item);
            if (temp != null)
                return temp;
        }

        // The normal slot is returned even when its count is zero, so callers must check Count;
        // null comes back only when the item is outside the list range.
        var index = item.ToInt();
        if (index >= 0 && index < m_normalItems.Count)
        {
            return m_normalItems[index];
        }

        return null;
    }

    /// <summary>
    /// Gets the time item.
    /// </summary>
    /// <returns>The time item.</returns>
    /// <param name="item">Item.</param>
    public GameUserItem GetTimeItem(PurchasedItem item)
    {
        // Picks the entry with the least time left, for example 2h and 30min entries give the
        // 30min one; the comparison is strict, so on a tie the earlier entry wins.
        GameUserItem temp = null;
        for (var i = 0; i < m_timerItems.Count; i++)
        {
            var tempItem = m_timerItems[i];
            if (tempItem.Item == item && tempItem.Count > 0)
            {
                if (temp == null)
                {
                    temp = tempItem;
                }
                else if (temp.LeftTime > tempItem.LeftTime)
                {
                    temp = tempItem;
                }
            }
        }
        return temp;
    }

    #region ==== Add Items ====
    /// <summary>
    /// 从宝箱抽到道具,游戏结束临时性给于
    /// </summary>
    public void AddTemporaryFreeBoxItem(PurchasedItem item, int count = 1)
    {
        // Merges into an existing entry, so the temporary list keeps at most one entry per item.
        var data = m_temporaryFreeboxItem.FirstOrDefault(p => p.Item == item);
        if (data != null)
        {
            data.Count += count;
        }
        else
        {
            m_temporaryFreeboxItem.Add(new GameUserItem { Count = count, Item = item, Type = UserItemType.FreeBox });
        }
    }

    /// <summary>
    /// 从宠物获得道具
    /// </summary>
    /// <param name="item"></param>
    /// <param name="count"></param>
    public void AddTemporaryPetItem(PurchasedItem item, int count = 1)
    {
        // Same merge rule as free-box items: at most one pet entry per item.
        var data = m_temporaryPetItem.FirstOrDefault(p => p.Item == item);
        if (data != null)
        {
            data.Count += count;
        }
        else
        {
            m_temporaryPetItem.Add(new GameUserItem { Count = count, Item = item, Type = UserItemType.PetItem });
        }
    }

    /// <summary>
    /// Gets the normal items.
    /// </summary>
    /// <returns> item type ids.</returns>
    public int[] GetNormalItems()
    {
        // Returns item ids, not counts; given the index rule this is simply 0 up to the slot count
        // minus one.
        return m_normalItems.Select(p => p.Item.ToInt()).ToArray();
    }

    /// <summary>
    /// 清除临时获得道具
    /// </summary>
    public void ClearTemporaryFreeBoxItem()
    {
        this.m_temporaryFreeboxItem.Clear();
    }

    /// <summary>
    /// 清除宠物获得的道具
    /// </summary>
    public void ClearTemporaryPetItem()
    {
        this.m_temporaryPetItem.Clear();
    }



    /// <summary>
    /// Adds the item to inventory
    /// </summary>
    /// <param name="item">Item.</param>
    /// <param name="count">Count.</param>
    /// <param name="timelimit">Timelimit.</param>
    public void AddItem(PurchasedItem item, int count = 1, int timelimit = 0)
    {
        // Infinite hearts are never stored as items and become free-heart hours instead, for
        // example timelimit 2 and count 3 give 6 hours through HeartManager.StartFreeHeart1.
        if (item == PurchasedItem.Item_InfiniteHeart)
        {
            HeartManager.StartFreeHeart1(timelimit * count);
            return;
        }

        Debug.Log("AddItem Item = " + item + " count = " + count + " timelimit=" + timelimit);

        // timelimit is in hours; each call adds a separate timed entry, even for the same item, so
        // every grant expires on its own schedule.
        if (timelimit > 0)
        {
            m_timerItems.Add(new GameUserItem
            {
                Count = count,
                EndTime = GlobalVars.TimeUtcNow.AddHours(timelimit),
                Item = item,
                Type = UserItemType.Time
            });
        }
        else
        {
            // Direct indexing relies on the index rule; the item value must be below the slot
            // count.
            var temp = m_normalItems[(int)item];
            temp.Count += count;
        }
        Save();
    }

    #endregion

    #region ==== Get Item Count ====
    int GetItemCount(PurchasedItem item, List<GameUserItem> list)
    {
        var count = 0;
        for (var i = 0; i < list.Count; i++)
        {
            if (list[i].Item == item)
            {
                count += list[i].Count;
            }
        }
        return count;
    }

    /// <summary>
    /// Temporary items count only in the three game-mode flows; for example 2 normal, 1 timed and 1
    /// free-box give 4 in a normal game and 3 elsewhere. Timed entries count until Update removes
    /// them, even after they expire.
    /// </summary>
    public int GetItemCount(PurchasedItem item)
    {
        var count = 0;
        count += GetItemCount(item, m_normalItems);
        count += GetItemCount(item, m_timerItems);
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            count += GetItemCount(item, m_temporaryFreeboxItem);
            count += GetItemCount(item, m_temporaryPetItem);
        }
        return count;
    }


    /// <summary>
    /// Gets the count of the item count by item type.
    /// </summary>
    /// <returns>The item count by item type.</returns>
    /// <param name="item">道具.</param>
    /// <param name="type">类型.</param>
    public int GetItemCountByItemType(PurchasedItem item, UserItemType type)
    {
        // Normal counts come from the single indexed slot; the other types are summed over every
        // entry matching the item.
        if (type == UserItemType.Normal)
        {
            return m_normalItems[(int)item].Count;
        }
        else if (type == UserItemType.Time)
        {
            var count = 0;
            for (var i = 0; i < m_timerItems.Count; i++)
            {
                if (m_timerItems[i].Item == item)
                {
                    count += m_timerItems[i].Count;
                }
            }
            return count;
        }
        else if (type == UserItemType.FreeBox)
        {
            var count = 0;
            for (var i = 0; i < m_temporaryFreeboxItem.Count; i++)
            {
                if (m_temporaryFreeboxItem[i].Item == item)
                {
                    count += m_temporaryFreeboxItem[i].Count;
                }
            }
            return count;
        }
        else if (type == UserItemType.PetItem)
        {
            var count = 0;
            for (var i = 0; i < m_temporaryPetItem.Count; i++)
            {
                if (m_temporaryPetItem[i].Item == item)
                {
                    count += m_temporaryPetItem[i].Count;
                }
            }
            return count;
        }
        return 0;
    }


    /// <summary>
    /// Gets the count of the item count by type.
    /// </summary>
    /// <returns>The item count by type.</returns>
    /// <param name="type">Type.</param>
    public int GetItemCountByItemType(UserItemType type)
    {
        if (type == UserItemType.Normal)
        {
            return m_normalItems.Sum(p => p.Count);
        }
        else if (type == UserItemType.Time)
        {
            return m_timerItems.Sum(p => p.Count);
        }
        else if (type == UserItemType.FreeBox)
        {
            return m_temporaryFreeboxItem.Sum(p => p.Count);
        }
        else if (type == UserItemType.PetItem)
        {
            return m_temporaryPetItem.Sum(p => p.Count);
        }
        return 0;
    }
    #endregion

    /// <summary>
    /// 根据道具类型刷新道具
    /// </summary>
    public void RefreshItem(PurchasedItem item, int count = 1)
    {
        // Sets the count outright rather than adding to it, then saves.
        var temp = m_normalItems[(int)item];
        temp.Count = count;
        Save();
    }

    /// <summary>
    /// 获取背包道具
    /// </summary>
    /// <returns></returns>
    public List<GameUserItem> GetBagItems()
    {
        // Builds timed entries first, grouped by store item in BagOrder and, within an item,
        // soonest expiry first, skipping expired or empty ones. Normal items with a count come
        // after, if they are store items or have a positive BagOrder.
        var result = new List<GameUserItem>();

        foreach (var item in CapsConfig.GameItems.Where(p => p.IsStore).OrderBy(p => p.BagOrder))
        {
            result.AddRange(m_timerItems.Where(p => p.Item == item.Item && p.LeftTime > TimeSpan.Zero && p.Count > 0).OrderBy(p => p.LeftTime));
        }
        var temp = m_normalItems.Where(p => (p.ItemData.IsStore || p.ItemData.BagOrder > 0) && p.Count > 0).OrderBy(p => p.ItemData.BagOrder).ToList();
        result.AddRange(temp);
        return result;
    }

    /// <summary>
    /// Use the specified item.
    /// </summary>
    /// <param name="item">uing.</param>
    public bool UseItem(PurchasedItem item, int count = 1)
    {
        // None marks the end of the item range, so it never maps to an entry.
        if (item == PurchasedItem.None)
        {
            return false;
        }

        var usedItem = GetItem(item);
        if (usedItem == null)
        {
            return false;
        }

        // Only the single entry chosen by GetItem is drawn from; if it holds fewer than count the
        // call fails, even when other entries would cover the total.
        if (usedItem.Count >= count)
        {
            usedItem.Count -= count;
            // Only persisted types update missions, use statistics and storage; the mission
            // counter gets 1 while the statistics get count.
            if (usedItem.Type == UserItemType.Time || usedItem.Type == UserItemType.Normal)
            {
                MissionManager.Instance.InvokeMissionCumulative(MissionManager.MissionCase.UseItem, 1, (int)item, 0);
                Match3Application.Singleton.SubmitUseItemData(item.ToString());
                LocalUser.Current.GameStatistics.UsedItems[(int)item] += count;
                Save();
            }
            else if (usedItem.Type == UserItemType.FreeBox)
            {
                // Free-box use only sends an analytics event; nothing is saved because these items
                // are never persisted.
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Logic:Use Free" + usedItem.Item.ToString() + "in stage " + GlobalVars.CurStageNum);
                }
            }
            else if (usedItem.Type == UserItemType.PetItem)
            {
                // Using a pet item resets that pet's collectPower and counts as one pet-skill use
                // for missions.
                var pet = PetManager.Singleton.GetPetByItem(item);
                pet.collectPower = 0;
                MissionManager.Instance.InvokeMissionCumulative(MissionManager.MissionCase.UsePetSkill, 1, (int)pet.petData.id, 0);
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Pet:" + pet.petData.id.ToString() + "_Used");
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Saves this instance.
    /// </summary>
    public void Save()
    {
        var freeitems = new int[(int)PurchasedItem.None];
        var timeritems = new List<string>();
        foreach (var item in m_normalItems)
        {
            if (item.Type == UserItemType.Normal)
            {
                // Slot position equals item value, so the array lines up with the order
                // ReloadItemData reads back.
                freeitems[item.Item.ToInt()] = item.Count;
            }
        }
        foreach (var item in m_timerItems)
        {
            // Timed entries with zero count are dropped here, so used-up entries are gone after
            // the next reload.
            if (item.Count > 0)
            {
                timeritems.Add(item.Item.ToInt() + "|" + item.Count + "|" + item.EndTime);
            }
        }
        DB.SetIntArray("FreeItems", freeitems);
        // The key is deleted when nothing is left, so ReloadItemData's HasKey check skips parsing.
        if (timeritems.Count > 0)
        {
            DB.SetStringArray("TimerItems", '$', timeritems.ToArray());
        }
        else
        {
            DB.DeleteKey("TimerItems");
        }
        DB.Save();
    }

    public void Update()
    {
        // Throttles the scan to once per 60 seconds; because lastUpdateTime starts at 0, the first
        // scan waits until 60 seconds after startup.
        if (Timer.GetSysTimeSinceStartUp() - lastUpdateTime > 60f)
        {
            lastUpdateTime = Timer.GetSysTimeSinceStartUp();
        }
        else
        {
            return;
        }

        var flag = false;
        for (var i = 0; i < m_timerItems.Count; i++)
        {
            var item = m_timerItems[i];
            // An entry has expired once LeftTime reaches zero; entries whose EndTime is
            // DateTime.MinValue are skipped.
            if (item.EndTime != DateTime.MinValue && item.LeftTime == TimeSpan.Zero)
            {
                flag = true;
                m_removeitems.Add(item);
            }
        }

        if (flag)
        {
            if (OnItemTimeOut != null)
            {
                // The event fires before removal, so handlers still see the expired entries in the
                // list they receive.
                OnItemTimeOut(m_removeitems);
            }
            foreach (var item in m_removeitems)
            {
                m_timerItems.Remove(item);
            }
            m_removeitems.Clear();
            Save();
        }
    }

}
