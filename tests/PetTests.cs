using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Xunit;

// A returning player's save, written before the start as the game keeps it (PlayerPrefs.json in the data folder; DB
// obscures its core fields): stages 1..finished won with 3 stars, today's daily reward taken. Extra keys: "Key=Value".
public static class SavedPlayer
{
    public static string Make(int finished, int coins, int petPoint, params string[] more)
    {
        // StageAvailableCount is finished+1, so the next stage is open. For example, Make(5) gives
        // StageStars "3,3,3,3,3,0,…" with 30 entries in all.
        var keys = new Dictionary<string, string>
        {
            ["StageAvailableCount"] = Obscure(finished + 1),
            ["FinishedStageCount"] = Obscure(finished),
            ["Coins"] = Obscure(coins),
            ["PetPoint"] = Obscure(petPoint),
            ["StageStars"] = string.Join(",", Enumerable.Range(0, 30).Select(i => i < finished ? 3 : 0)),
            ["DailyGetRewardDay"] = "991231",
        };
        // Splitting at the first '=' keeps any later '=' inside the value. Extra keys override the
        // defaults, as AtBlocker's StageAvailableCount does. An entry with no '=' throws.
        foreach (var kv in more.Select(m => m.Split('=', 2)))
            keys[kv[0]] = kv[1];
        // Each call makes a fresh folder, which is the data folder to pass to the host.
        var dir = HostRun.NewDataDir();
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "PlayerPrefs.json"), JsonConvert.SerializeObject(keys));
        return dir;
    }

    public static string Obscure(int value)
    {
        // Each byte of the decimal text is XORed with the key byte at i mod the key length plus i,
        // wrapped to a byte, then the result is Base64 encoded.
        byte[] b = Encoding.UTF8.GetBytes(value.ToString()), key = Encoding.UTF8.GetBytes("Cooky.DB");
        for (int i = 0; i < b.Length; i++)
            b[i] ^= (byte)(key[i % key.Length] + i);
        return Convert.ToBase64String(b);
    }

    // The start of a returning player: the map, with the challenge notice (open from stage 10) closed.
    public const string ToMap = "wait 10\nclick NGUIRootUI/CenterAnchor/UILogin/PlayBtn\nwait 3\n"
        + "click NGUIRootUI/CenterAnchor/UIChallengeNotice/CloseBtn\nwait 1\n";
}

public class PetTests
{
    const string List = "NGUIRootUI/CenterAnchor/UIPetList/";

    // Stage 11 reached: the Goat (PetData.txt: opens at stage 10) has joined the four first pets, the Jester (12) is
    // still locked; the Bear levels up with 50 pet points; the Goat's skill gives one more challenge a day; the next
    // start remembers the Bear's level and the points left.
    [Fact]
    public void PetsListedUnlockedAndLevelledUpAreKeptAcrossARestart()
    {
        // 300 pet points: after the Bear's level-up at 50, 250 should be left, which the second
        // run checks.
        var data = SavedPlayer.Make(11, 500, 300);
        var output = HostRun.Run(SavedPlayer.ToMap + "click NGUIRootUI/CenterAnchor/UIHud/MyInfoBtn\nwait 0.5\n"
            + "click NGUIRootUI/CenterAnchor/UIUserInfo/PetCard1\nwait 1\nscreen\n"
            + "click " + List + "Enough/LevelUpBtn\nwait 2\nscreen\nclick " + List + "CancelBtn\nwait 1\n"
            + "click NGUIRootUI/CenterAnchor/UIUserInfo/CancelBtn\nwait 1\n"
            + "click NGUIRootUI/CenterAnchor/UIHud/ChallengeBtn\nwait 1\nscreen\nquit\n", data);
        Assert.Contains(List + "Pet(Clone) sprite=Block5 button", output);
        Assert.Contains(List + "Pet(Clone) sprite=Block6_1 button", output);
        Assert.Contains(List + "PetName label=\"Bear\"", output);
        Assert.Contains(List + "PetLevel label=\"Lv 2\"", output);
        Assert.Contains("UIChallengeList/ChanceTxt label=\"2\"", output);
        Assert.DoesNotContain("[error]", output);

        // The same data folder is used as a restart, to check what the first run saved.
        output = HostRun.Run(SavedPlayer.ToMap + "click NGUIRootUI/CenterAnchor/UIHud/MyInfoBtn\nwait 0.5\nscreen\nquit\n", data);
        Assert.Contains("UIUserInfo/PetCard1/LevelTxt label=\"Lv2\"", output);
        Assert.Contains("UIUserInfo/FriendPointTxt label=\"250\"", output);
    }

    const string Challenge = "NGUIRootUI/CenterAnchor/UIChallengeList/";
    const string BuySlot2 = "click NGUIRootUI/CenterAnchor/UIHud/ChallengeBtn\nwait 1\nclick " + Challenge + "Pet2Btn\nwait 1\nscreen\n"
        + "click NGUIRootUI/CenterAnchor/UIBuyPetPosition/BuyBtn\nwait 1\n";

    // Stage 40 finished (the challenge pet slots open; slot 1 holds the Octopus): the second slot costs 200 coins
    // (UIBuyPetPosition, PetPositionPrice); bought, it takes the pet the player selects (the Bear, first in the list)
    // and the third slot is next to buy. With 150 coins the purchase is refused: the coin store opens, nothing spent.
    [Fact]
    public void ChallengePetSlotIsBoughtWithCoinsAndTakesAPet()
    {
        // 500 coins less the slot's 200 leaves 300.
        var output = HostRun.Run(SavedPlayer.ToMap + BuySlot2 + "click " + Challenge + "Pet2Btn\nwait 1\n"
            + "click " + Challenge + "SelectPetBtn\nwait 1\nscreen\nclick " + Challenge + "CancelBtn\nwait 1\nscreen\nquit\n",
            SavedPlayer.Make(40, 500, 0, "PetsInChallenge=2"));
        Assert.Contains("UIBuyPetPosition/MessageLabel label=\"Unlock a pet position for 200 coins?\"", output);
        Assert.Contains(Challenge + "PetTrans1 label=\"Lv1\" sprite=Block2", output);
        Assert.Contains(Challenge + "PetTrans2 label=\"Lv1\" sprite=Block1", output);
        Assert.Contains(Challenge + "Pet3Btn sprite=bg-companions-lock button", output);
        Assert.Contains("UIHud/MoneyNumber label=\"300\"", output);
        Assert.DoesNotContain("[error]", output);

        // 150 coins is less than the 200 price, so the coin store opens; it is closed and so is
        // the challenge list.
        output = HostRun.Run(SavedPlayer.ToMap + BuySlot2 + "screen\nclick NGUIRootUI/CenterAnchor/UIStore/Other/CloseBtn\nwait 1\n"
            + "click " + Challenge + "CancelBtn\nwait 1\nscreen\nquit\n", SavedPlayer.Make(40, 150, 0));
        Assert.Contains("UIStore/Other/GoldTrans/BuyItem1Btn", output);
        Assert.Contains("UIHud/MoneyNumber label=\"150\"", output);
        Assert.DoesNotContain(Challenge + "PetTrans2", output);
    }
}

// The pet spin and a locked pet, in the game started in this process.
[Collection("game")]
public class PetSpinTests
{
    readonly GameFixture m_game;
    public PetSpinTests(GameFixture game) { m_game = game; }

    // A hidden pet (PetData.txt weight > 0) is found with PetSpinNeedPoint (100) pet points and joins at level 1; a
    // locked pet (the Jester opens at stage 12) shows where it opens and offers no button to spend anything on it.
    [Fact]
    public void HiddenPetSpinUsesPetPointsAndALockedPetIsRefused()
    {
        // The 100 points the spin costs are added, so it can pay whatever earlier tests left;
        // after the spin the points are back where they started.
        PetManager.Singleton.AddPetPoint(100);
        int points = LocalUser.Current.PetPoint, coins = LocalUser.Current.Coins;
        // Recording the owned pets means the found pet is the one new key afterwards.
        var owned = PetManager.Singleton.MyPets.Keys.ToList();
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIPetList>());
        m_game.Host.Run("wait 1");

        var locked = m_game.Run("click NGUIRootUI/CenterAnchor/UIPetList/Pet(Clone)#5\nwait 1\nscreen"); // the Jester (Block6_1)
        Assert.Contains("UIPetList/Unlock label=\"Opens at stage 12.\"", locked);
        Assert.DoesNotContain("Enough/", locked);

        var hidden = m_game.Run("click NGUIRootUI/CenterAnchor/UIPetList/Pet(Clone)#9\nwait 1\nscreen"); // the first hidden pet (None)
        Assert.Contains("UIPetList/PetName label=\"Hidden pet\"", hidden);
        Assert.Contains("UIPetList/Enough/LevelUpBtn/PetLevelUpTxt1 label=\"Find a pet\"", hidden);
        var found = m_game.Run("click NGUIRootUI/CenterAnchor/UIPetList/Enough/LevelUpBtn\nwait 3\nscreen");
        // Single: the spin adds exactly one pet.
        var pet = PetManager.Singleton.MyPets.Keys.Except(owned).Single();
        Assert.True(PetManager.Singleton.GetPetData(pet).weight > 0);
        Assert.Contains("UIPetList/PetName label=\"" + PetManager.Singleton.GetPetData(pet).name + "\"", found);
        Assert.Contains("UIPetList/PetLevel label=\"Lv 1\"", found);
        Assert.Equal(points - 100, LocalUser.Current.PetPoint);
        Assert.Equal(coins, LocalUser.Current.Coins);
        Assert.DoesNotContain("[error]", found + hidden + locked);
        m_game.Run("click NGUIRootUI/CenterAnchor/UIPetList/CancelBtn\nwait 1");
        // the game in this process is shared: give the found pet back, as other tests count a new player's pets
        PetManager.Singleton.MyPets.Remove(pet);
        PetManager.Singleton.NewPets.Remove(pet);
        PetManager.Singleton.Save();
    }
}
