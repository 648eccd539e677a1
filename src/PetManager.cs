/*
 * Keeps the player's pets. It reads pet definitions from a text resource into PetsList, then
 * rebuilds the owned pets (MyPets), the three challenge slots and the new-pet marks from DB
 * strings. Unlocking, levelling and merging with a server copy all change MyPets and then call
 * Save, which writes "id,level," pairs back. During a game, LoadPetsForGame maps each slotted
 * pet's collect color so CollectPowerInGame can fill its power and grant a temporary item;
 * UnLoadPetsForGame resets that power. OnCreate must read the config before parsing saved pets,
 * because parsing looks each id up in PetsList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Facebook.Unity;
using GameAnalyticsSDK.Wrapper;
using MiniJSON;
using Newtonsoft.Json;
using UnityEngine;
using System.IO;

public class PetManager : BaseManager
{
    /// <summary>
    /// Only one instance may exist: the first construction registers itself and runs OnCreate, and
    /// any later construction throws while Singleton is still set.
    /// </summary>
    public PetManager()
    {
        if (Singleton == null)
        {
            Singleton = this;
            OnCreate();
        }
        else
        {
            throw new Exception();
        }
    }

    public override void Reload()
    {
        // Singleton must be cleared first, or the constructor below would throw instead of
        // rebuilding the state.
        Singleton = null;
        new PetManager();
    }

    public static readonly int MAX_LEVEL = 5;

    public static PetManager Singleton { get; set; }
	
	/// <summary>
	/// 这地方你应该直接注册一下，告诉我 哪个金砖是由哪宠物控制的就ok了。
	/// </summary>
	/// <param name="color"></param>
	/// <param name="pet"></param>
	public void AddPetScoreColorMapping(TBlockColor color, PetEnum pet)
	{
		// The array is indexed by the color's integer value, so only colors below 48 can be
		// registered; a later call for the same color replaces the earlier pet.
		m_petsScoreColorInGame[(int) color] = pet;
	}
	
    private void OnCreate()
    {
        {
            // The item mappings and the config are built before any saved data is read, because
            // GetPetsMap and UnlockNormalPet both depend on PetsList.
            m_weightsIds = new List<PetEnum>();
            PetsList = new List<PetData>();
            //我的宠物
            AddItemPetRelation(PurchasedItem.ItemInGame_Hammer, PetEnum.Pet_Bear);
            AddItemPetRelation(PurchasedItem.ItemInGame_Rainbow, PetEnum.Pet_Octopus);
            AddItemPetRelation(PurchasedItem.ItemInGame_Resort, PetEnum.Pet_Duck);
            AddItemPetRelation(PurchasedItem.ItemInGame_Exchange, PetEnum.Pet_Crocodile);
            AddItemPetRelation(PurchasedItem.ItemPreGame_PlusStep, PetEnum.Pet_Joke);

            ReadConfig();
        }

        // On first launch there is no saved pet string, so one is seeded with every pet whose
        // openStage is already reached, each at level 1. For example, pets 1 and 2 open at stage 0
        // give "1,1,2,1".
        if (!DB.HasKey("Pets"))
        {
            var str = string.Empty;
            foreach (var pet in PetsList)
            {
                if (pet.openStage <= LocalUser.Current.FinishedStageCount)
                {
                    if (str.Length > 0)
                    {
                        str += ",";
                    }
                    str += pet.id.ToInt() + ",1";
                }
            }
            // If no pet is open yet, nothing is written and LoadSaved starts from an empty map.
            if(!string.IsNullOrEmpty(str))
                DB.SetString("Pets", str);
        }
        LoadSaved();
        // Ids are restored as a set, so an id stored twice collapses into one mark.
        if (DB.HasKey("PetsNew"))
        {
            var newpets = DB.GetIntArray("PetsNew");
            for (var i = 0; i < newpets.Length; i++)
            {
                NewPets.Add((PetEnum)newpets[i]);
            }
        }
        // This grants any stage-opened pets missing from the save and always saves the result, so
        // the seeded or loaded state is written back at once.
        UnlockNormalPet();
    }

    public void InitStage2()
    {
        // The total is rebuilt only when the stored statistic is 0; a non-zero total is left as it
        // is.
        if (LocalUser.Current.GameStatistics.PetTotalLevel == 0)
        {
            SumPetLevel();
        }
    }

    /// <summary>
    /// This is the weighted draw pool: each pet id appears once per unit of its configured weight,
    /// and DrawHidenPet picks from these copies.
    /// </summary>
    private List<PetEnum> m_weightsIds;

    public List<PetData> PetsList;

    /// <summary>
    /// This map is rebuilt by LoadPetsForGame for the current game. Each slotted pet with a collect
    /// color is keyed by that color, so one color can belong to only one pet.
    /// </summary>
    private Dictionary<TBlockColor, PetObj> m_petsCollectColorInGame = new Dictionary<TBlockColor, PetObj>();
    /// <summary>
    /// Holds the pet that boosts the score of each block color, indexed by the color's integer
    /// value. Slots that were never registered keep the enum's default value.
    /// </summary>
    private PetEnum[] m_petsScoreColorInGame = new PetEnum[48];

    /// <summary>
    /// This list has exactly three slots, filled with None by ReadConfig. The index of an entry is
    /// the challenge position it occupies, and None marks a free position.
    /// </summary>
    public List<PetEnum> PetsUsedInChallenge = new List<PetEnum>();

    /// <summary>
    /// Holds the owned pets keyed by id. Each entry pairs a level with the PetData from PetsList;
    /// ids that have no data are left out and go to MyNoDataPets instead.
    /// </summary>
    public Dictionary<PetEnum, PetObj> MyPets;
    private Dictionary<PurchasedItem, PetEnum> m_itemToPets = new Dictionary<PurchasedItem, PetEnum>();
    private Dictionary<PetEnum, PurchasedItem> m_petsToItem = new Dictionary<PetEnum, PurchasedItem>();
    /// <summary>
    /// Holds the ids unlocked since the marks were last cleared. These are saved as an int array
    /// under "PetsNew".
    /// </summary>
    public HashSet<PetEnum> NewPets = new HashSet<PetEnum>();
    public HashSet<PetEnum> MyNoDataPets = new HashSet<PetEnum>();

    public static bool IsWaittingServerCallback;

    private void ReadConfig()
    {
        // Each row is split on tabs and spaces. Column 0 is the id, 2 and 3 are comma lists of exp
        // and gold, 4 the type, 5 the rarity, 6 the unlock rule, 7 the needed power, 8 the collect
        // color, 9 the challenge flag and 10 the weight. Column 1 is not read.
        var content = ResourceManager.Singleton.LoadTextFile("PetData");
        if (content != string.Empty)
        {
            using (var reader = new StringReader(content))
            {
                var line = reader.ReadLine();
                while (line != null)
                {
                    //去注释
                    if (line.Contains("//"))
                    {
                        line = reader.ReadLine();
                        continue;
                    }
                    //去空行
                    if (string.IsNullOrEmpty(line))
                    {
                        line = reader.ReadLine();
                        continue;
                    }
                    var datas = line.Split(new[] { "\t", " " }, StringSplitOptions.RemoveEmptyEntries);
                    // Every row that reaches this point must have at least 11 columns, since the
                    // code indexes up to datas[10].
                    if (datas.Length > 0)
                    {
                        var data = new PetData();
                        var id = datas[0].ToInt();
                        data.id = (PetEnum) id;
                        data.name = Localization.Get("PetName" + id);
                        var exps = new List<int>();
                        foreach (var exp in datas[2].Split(','))
                        {
                            exps.Add(exp.ToInt());
                        }
                        data.exps = exps;
                        var golds = new List<int>();
                        foreach (var gold in datas[3].Split(','))
                        {
                            golds.Add(gold.ToInt());
                        }
                        data.golds = golds;
                        data.type = (PetType) datas[4].ToInt();
                        data.rarity = datas[5].ToInt();
                        // Each prefixed rule skips the prefix plus one separator character.
                        // "stage" is five letters, so the number starts at index 6; gold uses 5,
                        // petpoint 9 and challengerank 14.
                        if (datas[6].StartsWith("stage"))
                        {
                            data.openStage = datas[6].Substring(6, datas[6].Length - 6).ToInt();
                        }
                        else if (datas[6].StartsWith("gold"))
                        {
                            data.unlock = new PetUnlock();
                            data.unlock.condition = PetUnlock.PetUnlockCondition.Gold;
                            data.unlock.param = datas[6].Substring(5, datas[6].Length - 5).ToInt();
                            // Pets with a non-stage unlock get openStage 9999. This keeps them out
                            // of stage-based unlocking and seeding unless the finished stage count
                            // reaches that value.
                            data.openStage = 9999;
                        }
                        else if (datas[6].StartsWith("petpoint"))
                        {
                            data.unlock = new PetUnlock();
                            data.unlock.condition = PetUnlock.PetUnlockCondition.PetPoint;
                            data.unlock.param = datas[6].Substring(9, datas[6].Length - 9).ToInt();
                            data.openStage = 9999;
                        }
                        else if (datas[6].StartsWith("challengerank"))
                        {
                            data.unlock = new PetUnlock();
                            data.unlock.condition = PetUnlock.PetUnlockCondition.ChallengeRank;
                            data.unlock.param = datas[6].Substring(14, datas[6].Length - 14).ToInt();
                            data.openStage = 9999;
                        }
                        else
                        {
                            // A bare number is read as the stage that opens the pet.
                            data.openStage = datas[6].ToInt();
                        }
                        data.needPowerPoint = datas[7].ToInt();
                        data.collectColor = (TBlockColor) datas[8].ToInt();
                        data.canUseInChallenge = datas[9].ToInt();
                        data.weight = datas[10].ToInt();
                        // A weight of 0 or less adds no copies, so that pet can never be drawn.
                        for (var i = 0; i < data.weight; i++)
                        {
                            m_weightsIds.Add(data.id);
                        }
                        PetsList.Add(data);
                    }
                    line = reader.ReadLine();
                }
            }
        }
		
        // The three challenge slots are created even when the resource is empty, because LoadSaved
        // and the slot methods index into them directly.
        for (int i = 0; i < 3; i++)
        {
            PetsUsedInChallenge.Add(PetEnum.None);
        }
    }

    private void LoadSaved()
    {
        // Saved ids that have no config row are collected into MyNoDataPets rather than dropped
        // without a trace.
        MyPets = GetPetsMap(DB.GetString("Pets"), MyNoDataPets);

        var challenge = DB.GetString("PetsInChallenge");
        if (string.IsNullOrEmpty(challenge))
        {
            // With no saved slots, the Bear goes into the first slot by default. This happens only
            // once at least one position is unlocked and 40 stages are finished.
            if (LocalUser.Current.ChallengeTakePetCount >= 1 && LocalUser.Current.FinishedStageCount >= 40)
            {
                PetsUsedInChallenge[0] = PetEnum.Pet_Bear;
            }
        }
        else
        {
            var index = 0;
            // The saved string is written by Save with exactly three entries, one per slot; a
            // fourth entry would index past the list.
            foreach (var pet in challenge.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries))
            {
                PetsUsedInChallenge[index] = (PetEnum) pet.ToInt();
                index++;
            }
        }
    }

    public void Save()
    {
        var str = string.Empty;
        foreach (var pet in MyPets)
        {
            // Each pair ends with a comma, giving for example "1,3,5,1,". GetPetsMap drops the
            // empty trailing entry when it reads the string back.
            str += (int) pet.Key + "," + pet.Value.level + ",";
        }
        DB.SetString("Pets", str);
        var str2 = string.Empty;
        foreach (var pet in PetsUsedInChallenge)
        {
            // Every slot is written, None included, so the positions stay in place on reload.
            if (str2.Length > 0)
            {
                str2 += ",";
            }
            str2 += (int) pet;
        }
        DB.SetString("PetsInChallenge", str2);
        SaveNewPets();
    }

    public void SaveNewPets()
    {
        // The set has no order, so the saved array order is arbitrary; only membership matters on
        // load.
        var petarry = NewPets.ToArray();
        var intarry = new int[petarry.Length];
        for (var i = 0; i < petarry.Length; i++)
        {
            intarry[i] = (int)petarry[i];
        }
        DB.SetIntArray("PetsNew", intarry);
    }

    public Dictionary<PetEnum, PetObj> GetPetsMap(string petStr, HashSet<PetEnum> myNoDataPets = null)
    {
        var map = new Dictionary<PetEnum, PetObj>();
        if (string.IsNullOrEmpty(petStr))
        {
            return map;
        }
        // Entries are read as id,level pairs, and a trailing unpaired entry is ignored by the
        // Length / 2 bound. For example, "3,2,7" yields only pet 3 at level 2. A non-numeric entry
        // makes Convert throw, and a repeated id makes Add throw.
        var ids = petStr.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < ids.Length / 2; i++)
        {
            var pet = new PetObj();
            var petid = Convert.ToInt32(ids[i * 2]);		//petid
            pet.level = Convert.ToInt32(ids[i * 2 + 1]);		//petlevel
            pet.petData = GetPetData((PetEnum) petid);		//petdata
            if (pet.petData != null)
            {
                map.Add((PetEnum) petid, pet);
            }
            else if(myNoDataPets != null)
            {
                myNoDataPets.Add((PetEnum) petid);
            }
        }
        return map;
    }

    public void LoadServerPets(string petstr)
    {
        if (string.IsNullOrEmpty(petstr))
        {
            return;
        }
        // The first delegate merges the server and local levels and rebuilds MyPets. The second
        // delegate then writes the result to DB and recomputes the total level.
        BaseApplication.BaseSingleton.RunAsync(() => 
        {
            var betterPetStr = GetBetterPetStr(petstr);
            MyPets = GetPetsMap(betterPetStr);
        },() =>
        {
            Save();
            SumPetLevel();
        });
    }

    public string GetBetterPetStr(string serverPets)
    {
        var betterPetStr = string.Empty;
        // A sorted map is used so the output lists ids in ascending order, whatever order the
        // server or local copy used.
        var betterpetmap = new SortedDictionary<PetEnum, int>();
        //server
        if (!string.IsNullOrEmpty(serverPets))
        {
            var ids = serverPets.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < ids.Length / 2; i++)
            {
                var petid = Convert.ToInt32(ids[i * 2]);		//petid
                var petlevel = Convert.ToInt32(ids[i * 2 + 1]);		//petlevel
                // A repeated id in the server string makes Add throw.
                betterpetmap.Add((PetEnum)petid, petlevel);
            }
        }
        //local
        foreach (var localpet in MyPets.Values)
        {
            if (betterpetmap.ContainsKey(localpet.petData.id))
            {
                betterpetmap[localpet.petData.id] = Math.Max(localpet.level, betterpetmap[localpet.petData.id]);
            }
            else
            {
                betterpetmap.Add(localpet.petData.id, localpet.level);
            }
        }

        foreach (var pet in betterpetmap.Keys)
        {
            betterPetStr += (int) pet + "," + betterpetmap[pet] + ",";
        }
        return betterPetStr;
    }

    public PurchasedItem GetItemByPet(PetEnum petid)
    {
        // Returns None for pets with no linked item instead of throwing.
        if (m_petsToItem.ContainsKey(petid))
        {
            return m_petsToItem[petid];
        }
        return PurchasedItem.None;
    }

    public PetObj GetPetByItem(PurchasedItem item)
    {
        // The indexer throws for an item that has no linked pet. The result is null when the
        // linked pet is not owned.
        return GetPetObj(m_itemToPets[item]);
    }

    public PetObj UnlockNormalPet()
    {
        // This picks the last pet in file order whose openStage is reached, not the one with the
        // highest stage. Its id sets the upper end of the id range scanned below.
        var petDataNormal = PetsList.LastOrDefault(p => p.openStage <= LocalUser.Current.FinishedStageCount);
        if (petDataNormal == null)
        {
            return null;
        }
        // Every id from Pet_Goat up to that pet is checked. Ids with no config row, already owned,
        // or not yet opened are skipped; the rest are added at level 1 and marked new.
        for (var i = PetEnum.Pet_Goat.ToInt(); i <= petDataNormal.id.ToInt(); i++)
        {
            var index = (PetEnum)i;
            var pet = PetsList.FirstOrDefault(p => p.id == index);
            if (pet == null || MyPets.ContainsKey(index))
            {
                continue;
            }
            if (pet.openStage > LocalUser.Current.FinishedStageCount)
            {
                continue;
            }
            var petObj = new PetObj();
            petObj.level = 1;
            petObj.petData = pet;
            MyPets.Add(index, petObj);
            NewPets.Add(index);
        }
        // Saves even when nothing was added.
        Save();
        return GetPetObj(petDataNormal.id);
    }

    /// <summary>
    /// The caller must make sure the pet is not already owned, because Add throws on an existing
    /// id. OnChallengeRankChanged checks this before calling.
    /// </summary>
    public void UnlockPet(PetEnum petid)
    {
        var pet = new PetObj();
        pet.level = 1;
        pet.petData = PetsList.FirstOrDefault(p => p.id == petid);
        MyPets.Add(petid, pet);
        NewPets.Add(petid);
        Save();
    }

    public PetObj DrawHidenPet()
    {
        var lastPets = new List<PetEnum>();
        // Each unowned pet with positive weight adds all of its copies from the pool. For example,
        // unowned weights 3 and 1 give 4 entries, so the first pet is picked in 3 of 4 draws.
        foreach (var data in PetsList.Where(p => p.weight > 0))
        {
            if (MyPets.ContainsKey(data.id))
            {
                continue;
            }
            lastPets.AddRange(m_weightsIds.Where(p => p == data.id));
        }
        if (lastPets.Count == 0)
        {
            return null;
        }
        // The seed is the current second of the minute, so only 60 different seeds are possible.
        var random = new MyRandom(DateTime.Now.Second);
        var petid = lastPets[random.Next(0, lastPets.Count)];
        var pet = new PetObj();
        pet.level = 1;
        // Pet data is found by position (id minus one) rather than by searching, so this lookup
        // depends on the config rows being ordered by consecutive ids starting at 1.
        pet.petData = PetsList[(int) petid - 1];
        MyPets.Add(petid, pet);
        NewPets.Add(petid);
        Save();
        return pet;
    }

    public void LevelUp(PetEnum pet)
    {
        PetObj petObj;
        if (MyPets.TryGetValue(pet, out petObj))
        {
            int needGold, needPoint, basePoint;
            // When points fall short, needGold equals the shortfall and needPoint is the shortfall
            // too; otherwise needGold is 0 and needPoint is the full cost.
            GetLevelUpNeed(pet, out needGold, out needPoint, out basePoint);
            // When coins cover part of the cost, every remaining pet point is spent together with
            // the coins. For example, a cost of 50 with 30 points held consumes 20 coins and all
            // 30 points.
            if (needGold > 0)
            {

                PaymentManager.CoinsEvent = "PetLevelUp";
                // If the coins cannot be consumed, the level and the points are left unchanged.
                if (PaymentManager.GetInstance().ConsumeCoins(needGold))
                {
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddDesignEvent("Pet:" + pet + "_LevelUp" + petObj.level, needGold);
                        GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", needGold, "Pet", PurchasedItem.Item_PetUpdate.ToString());
                    }
                    TDGAItem.OnPurchase(PurchasedItem.Item_PetUpdate.ToString(), 1, needGold);
                    TDGAItem.OnUse(PurchasedItem.Item_PetUpdate.ToString(), 1);

                    // This runs before the level increases, so the Goat's bonus is granted for the
                    // level-up that is happening now.
                    CheckPetLevelUpChallengeChance(petObj);
                    UsePetPoint(LocalUser.Current.PetPoint);
                    petObj.level = (petObj.level + 1);
                    Save();
                }
            }
            else
            {
                CheckPetLevelUpChallengeChance(petObj);
                UsePetPoint(needPoint);
                petObj.level = (petObj.level + 1);
                Save();
            }
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", needGold,"Pet", PurchasedItem.Item_PetUpdate.ToString());
                GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "PetPoint", needPoint, "Pet", pet + "_LevelUp" + petObj.level);
                GA_Wrapper.AddDesignEvent("Pet:" + pet + "_LevelUp" + petObj.level, needGold);
            }
            // The total is recomputed after every call for an owned pet, whether or not the level
            // changed.
            SumPetLevel();
        }
    }

    public void LevelUpWithoutGoldOrPetPoint(PetEnum pet)
    {
        PetObj petObj;
        if (MyPets.TryGetValue(pet, out petObj))
        {
            CheckPetLevelUpChallengeChance(petObj);
            // The level rises with no cost check and no level cap here.
            petObj.level++;
            Save();
        }
    }

    private void SumPetLevel()
    {
        var level = 0;
        foreach (var pet in MyPets.Values)
        {
            level += pet.level;
        }
        // Stored in the game statistics; InitStage2 reads this value to decide whether to
        // recompute it.
        LocalUser.Current.GameStatistics.PetTotalLevel = level;
    }

    public void GetLevelUpNeed(PetEnum pet, out int needGold, out int needPoint, out int basePoint)
    {
        PetObj petObj;
        needGold = 0;
        needPoint = 0;
        basePoint = 0;
        if (MyPets.TryGetValue(pet, out petObj))
        {
            // At level 5 or above, all outputs stay 0. The cost index level - 1 means the exps
            // list needs one entry per level from 1 to 4.
            if (petObj.level >= 5)
            {
                return;
            }

            var point = petObj.petData.exps[petObj.level - 1];
			basePoint = (int)point;

            // For example, a cost of 50 with 30 points held gives needPoint 20 and needGold 20.
            // With 60 points held it gives needPoint 50 and needGold 0. Coins and points trade one
            // for one.
            if (LocalUser.Current.PetPoint < point)
            {
                needPoint = (int)point - LocalUser.Current.PetPoint;
                needGold = needPoint; // 1:1
            }
            else
            {
                needPoint = (int)point;
                needGold = 0;
            }
        }
    }


    public void GetSpinPetNeed(out int needGold, out int needPoint, out int basePoint)
    {
        needGold = 0;
        needPoint = 0;
        basePoint = 0;
        // Uses the same shortfall rule as GetLevelUpNeed, but the cost comes from a fixed config
        // value instead of the pet's level.
        var point = CapsConfig.PetSpinNeedPoint;
		
        basePoint = (int)point;
        if (LocalUser.Current.PetPoint < point)
        {
            needPoint = (int)point - LocalUser.Current.PetPoint;
            needGold = needPoint; // 1:1
        }
        else
        {
            needPoint = (int)point;
            needGold = 0;
        }
    }


    public float GetLevelUpRate(int totalPoint, int curPoint)
    {
        // The result steps down by quarters of totalPoint, with each bound truncated to an int.
        // For totalPoint 100: curPoint 25 gives 1, 50 gives 0.75, 75 gives 0.5, 99 gives 0.25, and
        // 100 or more gives 0. For totalPoint 10 the first bound is 2, so curPoint 3 already gives
        // 0.75.
        if (curPoint <= (int)(totalPoint * 0.25))
        {
            return 1;
        }
        if (curPoint <= (int)(totalPoint * 0.5) && curPoint > (int)(totalPoint * 0.25))
        {
            return 0.75f;
        }
        if (curPoint <= (int)(totalPoint * 0.75) && curPoint > (int)(totalPoint * 0.5))
        {
            return 0.5f;
        }
        if (curPoint < totalPoint && curPoint > (int)(totalPoint * 0.75))
        {
            return 0.25f;
        }
        return 0;
    }
    public void UseInChallenge(PetEnum pet)
    {
        // Does nothing if the pet is already slotted or all three slots are taken; otherwise the
        // pet fills the lowest free slot.
        if (PetsUsedInChallenge.Contains(pet))
        {
            return;
        }
        var index = PetsUsedInChallenge.FindIndex(p => p == PetEnum.None);
        if (index == -1)
        {
            return;
        }
        PetsUsedInChallenge[index] = pet;
        Save();
    }

    public int GetUsedIndexInChallenge(PetEnum pet)
    {
        // Scans the three slots and returns -1 when the pet is in none of them.
        for (var i = 0; i < 3; i++)
        {
            if (PetsUsedInChallenge[i] == pet)
            {
                return i;
            }
        }
        return -1;
    }

    public void UnLoadPetsForGame()
    {
        // Clears the in-game power and the waiting flag of each slotted, owned pet; empty and
        // unowned slots are skipped.
        foreach (var pet in PetsUsedInChallenge)
        {
            if (pet == PetEnum.None)
            {
                continue;
            }
            if (!MyPets.ContainsKey(pet))
            {
                continue;
            }
            var petObj = MyPets[pet];
            petObj.waitingToUseItem = false;
            petObj.collectPower = 0;
        }
    }

    public void LoadPetsForGame()
    {
        // The map is rebuilt from the slots at the start of each game. Two slotted pets with the
        // same collect color would make Add throw.
        m_petsCollectColorInGame.Clear();
        foreach (var pet in PetsUsedInChallenge)
        {
            if (pet == PetEnum.None)
            {
                continue;
            }
            var petObj = GetPetObj(pet);
            if (petObj == null)
            {
                continue;
            }
            // Power starts from zero every game.
            petObj.collectPower = 0;
            if (petObj.petData.collectColor != TBlockColor.NONE)
            {
                m_petsCollectColorInGame.Add(petObj.petData.collectColor, petObj);
            }

            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("Pet:PetUsedInGame_" + pet);
            }
        }
    }

    public void DischargeInChallenge(PetEnum pet)
    {
        // The pet must be in a slot; IndexOf returns -1 otherwise, and indexing with -1 throws.
        var index = PetsUsedInChallenge.IndexOf(pet);
        PetsUsedInChallenge[index] = PetEnum.None;
        Save();
    }

    public PetData GetPetData(PetEnum pet)
    {
        return PetsList.FirstOrDefault(p => p.id == pet);
    }

    public bool CollectPowerInGame(TBlockColor color, int count)
    {
        // This check also blocks further gains once the pet is full, so the item below is granted
        // at most once per game for each pet.
        if (!NeedCollectPower(color))
        {
            return false;
        }

        if (m_petsCollectColorInGame.ContainsKey(color))
        {
            var pet = m_petsCollectColorInGame[color];
            if (pet.petData.type != PetType.PetType_Passive)
            {
                return false;
            }

            var needPower = GetNeedPower(pet);

            // Power is capped at the need. For example, a need of 60, current power 50 and a gain
            // of 15 give 60, and the item is granted on this call.
            pet.collectPower = Math.Min(pet.collectPower + count, needPower);
            if (pet.collectPower == needPower)
            {
                // If no item maps to the pet, the default pair's key is compared with None to
                // decide whether to grant anything.
                var itemid = m_itemToPets.FirstOrDefault(p => p.Value == pet.petData.id).Key;
                if (itemid != PurchasedItem.None)
                {
                    GameUserItemManager.Instance.AddTemporaryPetItem(itemid, 1);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// 是否需要收集金砖
    /// </summary>
    /// <param name="color"></param>
    /// <returns></returns>
    public bool NeedCollectPower(TBlockColor color)
    {
        // This returns true only for a passive pet that is slotted for this color and has not
        // reached its needed power.
        if (color == TBlockColor.NONE)
        {
            return false;
        }
        if (m_petsCollectColorInGame.ContainsKey(color))
        {
            var pet = m_petsCollectColorInGame[color];
            if (pet.petData.type != PetType.PetType_Passive)
            {
                return false;
            }
            if (pet.collectPower >= GetNeedPower(pet))
            {
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// 这地方改成可以返回null的对象，因为每个宠物收集颜色不同的。 有些宠物是没有收集方块的。
    /// </summary>
    /// <param name="color"></param>
    /// <returns></returns>
    public PetObj GetInGamePetByColor(TBlockColor color)
    {
        PetObj ret = null;
        m_petsCollectColorInGame.TryGetValue(color, out ret);
        return ret;
    }

    /// <summary>
    /// 宠物的收集光球能否使用
    /// </summary>
    /// <param name="itemid"></param>
    /// <returns></returns>
    public bool CanUseCollectedPowerInGameByItemId(PurchasedItem itemid)
    {
        // The indexer throws for an item with no linked pet. It returns false when that pet is not
        // collecting in this game.
        var pet = m_itemToPets[itemid];
        var p = m_petsCollectColorInGame.Values.FirstOrDefault(c => c.petData.id == pet);
        if (p == null)
        {
            return false;
        }
        return p.collectPower >= GetNeedPower(p);
    }

    /// <summary>
    /// 使用宠物的收集光球
    /// </summary>
    /// <param name="itemid"></param>
    public void UseCollectedPowerInGame(PurchasedItem itemid)
    {
        var pet = m_itemToPets[itemid];
        // Only the waiting flag is cleared; collectPower is kept until UnLoadPetsForGame.
        var p = m_petsCollectColorInGame.FirstOrDefault(c => c.Value.petData.id == pet).Value;
        if (p != null)
        {
            p.waitingToUseItem = false;
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("Pet:" + p.petData.id + "_Used");
            }
        }
    }

    public int GetNeedPower(PetObj pet)
    {
        // Each level above 1 lowers the need by 20. For example, a base of 100 at level 3 needs
        // 60.
        return pet.petData.needPowerPoint - (pet.level - 1) * 20;
    }

    public void UnlockPetPosition()
    {
        // The new count is written to DB straight away, and the challenge list window is refreshed
        // to show the extra position.
        LocalUser.Current.ChallengeTakePetCount++;
        DB.SetInt("ChallengeTakePetCount", LocalUser.Current.ChallengeTakePetCount);
        UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshPetPosition();
    }

    public PetObj GetPetObj(PetEnum pet)
    {
        PetObj obj;
        // Returns null when the pet is not owned; both branches return the TryGetValue result.
        if (!MyPets.TryGetValue(pet, out obj))
        {
            return obj;
        }
        return obj;
    }

    public string GetCurrentCollectTypeStr(int index)
    {
        // The index must point to a slot holding an owned pet, because the returned object is used
        // without a null check.
        var petobj = GetPetObj(PetsUsedInChallenge[index]);
        if (petobj.petData.type != PetType.PetType_Passive)
        {
            return string.Empty;
        }
        return Localization.Get("PetCollectType" + petobj.petData.collectColor.ToInt());
    }

    public string GetCurrentCollectPowerStr(int index)
    {
        var petobj = GetPetObj(PetsUsedInChallenge[index]);
        if (petobj.petData.type != PetType.PetType_Passive)
        {
            return string.Empty;
        }
        return string.Format(Localization.Get("PetHasCollect"), petobj.collectPower, GetNeedPower(petobj));
    }

    public void GetPetSkillDescription(PetEnum petid, out string skillcurrent, out string skillnext)
    {
        skillcurrent = string.Empty;
        skillnext = string.Empty;
        var petdata = GetPetData(petid);
        var currentLevel = 0;
        var nextLevel = currentLevel + 1;
        var petobj = GetPetObj(petid);
        if (petobj != null)
        {
            // Values are computed from level - 1, so level 1 shows the base value. For a pet that
            // is not owned, both outputs show the base value.
            currentLevel = Math.Max(0, petobj.level - 1);
            nextLevel = currentLevel + 1;
        }
        var skilldesc = Localization.Get("PetUnlockInfo" + petid.ToInt());
        // An '@' in the localized text becomes a line break before the value is formatted in.
        skilldesc = skilldesc.Replace("@", "\n");
        switch (petdata.id)
        {
            case PetEnum.Pet_Bear:
            case PetEnum.Pet_Octopus:
            case PetEnum.Pet_Duck:
            case PetEnum.Pet_Crocodile:
                // Shows the needed power. For example, with a base of 100 at level 2 the current
                // text shows 80 and the next shows 60, matching GetNeedPower.
                skillcurrent = string.Format(skilldesc, petdata.needPowerPoint - currentLevel * 20);
		
				skillnext = petobj == null ? skillcurrent : string.Format(skilldesc, petdata.needPowerPoint- nextLevel * 20);
                break;
            case PetEnum.Pet_Goat:
                var init0 = 1;
                skillcurrent = string.Format(skilldesc, init0 + currentLevel);
                skillnext = petobj == null ? skillcurrent : string.Format(skilldesc, init0 + nextLevel);
                break;
            case PetEnum.Pet_Joke:
                skillcurrent = string.Format(skilldesc, 1 + currentLevel);
                skillnext = petobj == null ? skillcurrent : string.Format(skilldesc, 1 + nextLevel);
                break;
            case PetEnum.Pet_Rabbit:
                skillcurrent = string.Format(skilldesc, 1 + currentLevel);
                skillnext = petobj == null ? skillcurrent : string.Format(skilldesc, 1 + nextLevel);
                break;
            case PetEnum.Pet_Pirate:
                // The "0%" format multiplies by 100. For example, level 3 gives 0.1 + 2 * 0.05 =
                // 0.2, shown as "20%", and the next level shows "25%".
                skillcurrent = string.Format(skilldesc, (0.1f + currentLevel * 0.05f).ToString("0%"));
                skillnext = petobj == null ? skillcurrent : string.Format(skilldesc, (0.1f + nextLevel * 0.05f).ToString("0%"));
                break;
            case PetEnum.Pet_Anole1:
            case PetEnum.Pet_Anole2:
            case PetEnum.Pet_Anole3:
            case PetEnum.Pet_Anole4:
                skillcurrent = string.Format(skilldesc, (0.1f + currentLevel * 0.1f).ToString("0%"));
                skillnext = petobj == null ? skillcurrent : string.Format(skilldesc, (0.1f + nextLevel * 0.1f).ToString("0%"));
                break;
            case PetEnum.Pet_Anole5:
                skillcurrent = string.Format(skilldesc, (0.2f + currentLevel * 0.2f).ToString("0%"));
                skillnext = petobj == null ? skillcurrent : string.Format(skilldesc, (0.2f + nextLevel * 0.2f).ToString("0%"));
                break;
        }
    }

    /// <summary>
    /// Works like the overload above, but takes the level as a parameter instead of reading the
    /// owned pet, so a next value is always produced. Here the Goat's value starts at 2 rather than
    /// 1.
    /// </summary>
    public void GetPetSkillDescription(PetEnum petid, int petlevel, out string skillcurrent, out string skillnext)
    {
        skillcurrent = string.Empty;
        skillnext = string.Empty;
        var petdata = GetPetData(petid);
        var currentLevel = 0;
        var nextLevel = currentLevel + 1;		
        currentLevel = Math.Max(0, petlevel - 1);
        nextLevel = currentLevel + 1;
		
        var skilldesc = Localization.Get("PetUnlockInfo" + petid.ToInt());
        skilldesc = skilldesc.Replace("@", "\n");
        switch (petdata.id)
        {
            case PetEnum.Pet_Bear:
            case PetEnum.Pet_Octopus:
            case PetEnum.Pet_Duck:
            case PetEnum.Pet_Crocodile:
                skillcurrent = string.Format(skilldesc, petdata.needPowerPoint - currentLevel * 20);
                skillnext = string.Format(skilldesc, petdata.needPowerPoint - nextLevel * 20);
                break;
            case PetEnum.Pet_Goat:
                skillcurrent = string.Format(skilldesc, 2 + currentLevel);
                skillnext = string.Format(skilldesc, 2 + nextLevel);
                break;
            case PetEnum.Pet_Joke:
                skillcurrent = string.Format(skilldesc, 1 + currentLevel);
                skillnext = string.Format(skilldesc, 1 + nextLevel);
                break;
            case PetEnum.Pet_Rabbit:
                skillcurrent = string.Format(skilldesc, 1 + currentLevel);
                skillnext = string.Format(skilldesc, 1 + nextLevel);
                break;
            case PetEnum.Pet_Pirate:
                skillcurrent = string.Format(skilldesc, (0.1f + currentLevel * 0.05f).ToString("0%"));
                skillnext = string.Format(skilldesc, (0.1f + nextLevel * 0.05f).ToString("0%"));
                break;
            case PetEnum.Pet_Anole1:
            case PetEnum.Pet_Anole2:
            case PetEnum.Pet_Anole3:
            case PetEnum.Pet_Anole4:
                skillcurrent = string.Format(skilldesc, (0.1f + currentLevel * 0.1f).ToString("0%"));
                skillnext = string.Format(skilldesc, (0.1f + nextLevel * 0.1f).ToString("0%"));
                break;
            case PetEnum.Pet_Anole5:
                skillcurrent = string.Format(skilldesc, (0.2f + currentLevel * 0.2f).ToString("0%"));
                skillnext = string.Format(skilldesc, (0.2f + nextLevel * 0.2f).ToString("0%"));
                break;
        }
    }

    public int AddPetScore(TBlockColor color, int baseScore)
    {
        // Unmapped colors and unowned pets leave the score unchanged. Otherwise each level adds 10
        // percent, truncated: a base of 100 at level 3 gives 30 + 100 = 130.
        if (m_petsScoreColorInGame[(int)color] == PetEnum.None)
        {
            return baseScore;
        }
        var pet = m_petsScoreColorInGame[(int) color];
        if (!MyPets.ContainsKey(pet))
        {
            return baseScore;
        }
        return (int) (baseScore*MyPets[pet].level*0.1f) + baseScore;
    }

    public bool UsePetPoint(int point)
    {
        // Points are deducted only when the whole amount is available. The new balance is saved
        // and the spent amount is added to the usage statistics.
        if (LocalUser.Current.PetPoint >= point)
        {
            LocalUser.Current.PetPoint -= point;
            DB.SetInt("PetPoint", LocalUser.Current.PetPoint);
            LocalUser.Current.GameStatistics.TotalusePetPoint += point;
            return true;
        }
        return false;
    }

    public void AddPetPoint(int point)
    {
        // The amount is added and saved with no upper bound or sign check.
        LocalUser.Current.PetPoint += point;
        DB.SetInt("PetPoint", LocalUser.Current.PetPoint);
    }

    public bool CanLevelUpByPetPoint(PetEnum pet)
    {
        PetObj petObj;
        if (MyPets.TryGetValue(pet, out petObj))
        {
            if (petObj.level >= 5)
            {
                return false;
            }

            // Reads the same cost as GetLevelUpNeed, but only reports whether points alone can pay
            // it; coins are not considered.
            var point = petObj.petData.exps[petObj.level - 1];

            if (LocalUser.Current.PetPoint < point)
            {
                return false;
            }
            return true;
        }
        return false;
    }

    public bool HasCanLevelUpPet()
    {
        foreach (var pet in MyPets.Values)
        {
            if (CanLevelUpByPetPoint(pet.petData.id))
            {
                return true;
            }
        }
        return false;
    }

    public void OnChallengeRankChanged(int rank)
    {
        foreach (var pet in PetsList)
        {
            // Rank-locked pets unlock when the rank value is at or below the configured threshold,
            // so a smaller number counts as better. Owned pets are skipped so UnlockPet never adds
            // an id twice.
            if (pet.unlock != null && pet.unlock.condition == PetUnlock.PetUnlockCondition.ChallengeRank)
            {
                if (!MyPets.ContainsKey(pet.id))
                {
                    if (rank <= pet.unlock.param)
                    {
                        UnlockPet(pet.id);
                    }
                }
            }
        }
    }
    /// <summary>
    /// 增加的挑战券
    /// </summary>
    /// <returns></returns>
    public int GetPetExtraChallengeChance()
    {
        var pet = Singleton.GetPetObj(PetEnum.Pet_Goat);
        if (pet != null)
        {
            return GetPetExtraChallengeChance(pet.level);
        }
        return 0;
    }

    public int GetPetExtraChallengeChance(int level)
    {
        // One extra chance is given per Goat level.
        var chance = 0;
        chance += level;
        return chance;
    }

    /// <summary>
    /// 增加的挑战分数
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public int GetPetExtraChallengeScore(PetEnum id)
    {
        var pet = Singleton.GetPetObj(id);
        if (pet != null)
        {
            // Passive pets add score whenever owned; other pets add score only while they sit in a
            // challenge slot.
            if (pet.petData.type == PetType.PetType_Passive || PetsUsedInChallenge.Contains(id))
            {
                return GetPetExtraChallengeScore(id, pet.level);
            }
        }
        return 0;
    }

    public int GetPetExtraChallengeScore(PetEnum id, int level)
    {
        // The Goat adds its level, the challenge-score pet adds twice its level, and every other
        // pet adds nothing.
        if (id == PetEnum.Pet_Goat)
        {
            return level;
        }
        if (id == PetEnum.Pet_ChallengeScore)
        {
            return level * 2;
        }
        return 0;
    }

    public void CheckPetLevelUpChallengeChance(PetObj pet)
    {
        // Only the Goat has this effect: each level-up gives one challenge item, tagged with the
        // "PetLevel" event.
        if (pet.petData.id == PetEnum.Pet_Goat)
        {
            GameUserItemManager.ItemEvent = "PetLevel";
            GameUserItemManager.Instance.AddItem(PurchasedItem.Item_Challenge, 1, 0);
        }
    }

    public int GetReduceHeartInterval()
    {
        var pet = Singleton.GetPetObj(PetEnum.Pet_Rabbit);
        if (pet != null)
        {
            // The reduction grows by 60 per Rabbit level and is 0 when the Rabbit is not owned.
            return pet.level * 60;
        }
        return 0;
    }

    private void AddItemPetRelation(PurchasedItem item, PetEnum pet)
    {
        m_petsToItem.Add(pet, item);
        m_itemToPets.Add(item, pet);
    }
}
