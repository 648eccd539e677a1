using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// Hearts, the store, gift bags, the bag and item unlocks, driven on the map of a returning player's save
// (SavedPlayer, PetTests.cs); and the purchase of coins with money, refused unless the test itself makes the billing
// stand-in pay.
[Collection("game")]
public class StoreTests
{
    readonly GameFixture m_game;
    public StoreTests(GameFixture game) { m_game = game; }

    const string Ui = "NGUIRootUI/CenterAnchor/", Hud = Ui + "UIHud/", Store = Ui + "UIStore/", Box = Ui + "UIMessageBox/";
    const string Area = "NGUIRootGameArea/CenterAnchor/GameArea/Block_";
    const string ToMap = "wait 10\nclick " + Ui + "UILogin/PlayBtn\nwait 3\n";

    /// <summary>
    /// Every script ends with quit so the host exits. A seed of -1 is passed on when no seed is
    /// given.
    /// </summary>
    static string Run(string script, string data, int seed = -1) => HostRun.Run(script + "quit\n", data, null, seed);

    // The HUD's coin button opens the store on its coin tab (StoreSetting's packages, the 3rd highlighted); on the
    // items tab the Hammer costs 60: bought with coins, the coins go down by 60 and the bag lists one Hammer.
    [Fact]
    public void ItemBoughtWithCoinsTakesTheCoinsAndGoesToTheBag()
    {
        var output = Run(ToMap + "click " + Hud + "AddCoinBtn\nwait 0.5\nscreen\nclick " + Store + "TabBtn2\nwait 0.5\n"
            + "click " + Store + "Other/StoreItemTrans/Item0/ItemBtn\nwait 0.5\nscreen\nclick " + Ui + "UIGetItem/Buy1Btn\nwait 0.5\n"
            + "click " + Store + "Other/CloseBtn\nwait 0.5\nclick " + Hud + "MainBtn\nwait 0.5\nclick " + Hud + "BagBtn\nwait 0.5\nscreen\n",
            SavedPlayer.Make(2, 100, 0));
        Assert.Contains(Store + "Other/GoldTrans/BuyItem3Btn/CoinBtn3 sprite=BtnMidOrange button", output);
        Assert.Contains(Store + "Other/PriceBtnText1 label=\"$0.99\"", output);
        Assert.Contains(Ui + "UIGetItem/ItemName label=\"Hammer\"", output);
        Assert.Contains(Hud + "MoneyNumber label=\"40\"", output);
        Assert.Contains(Ui + "UIBaggage/Item0/ItemName label=\"Hammer\"", output);
        Assert.Contains(Ui + "UIBaggage/Item0/ItemNum label=\"x1\"", output);
        Assert.DoesNotContain("[error]", output);
    }

    // The Hammer (60) chosen with 30 coins: the game's "not enough coins" question, whose OK turns the store to its
    // coin tab; nothing is taken.
    [Fact]
    public void ItemWithTooFewCoinsAsksForCoinsAndTakesNothing()
    {
        var output = Run(ToMap + "click " + Hud + "AddCoinBtn\nwait 0.5\nclick " + Store + "TabBtn2\nwait 0.5\n"
            + "click " + Store + "Other/StoreItemTrans/Item0/ItemBtn\nwait 0.5\nscreen\nclick " + Box + "RightBtn\nwait 0.5\nscreen\n",
            SavedPlayer.Make(2, 30, 0));
        Assert.Contains(Box + "MessageLabel label=\"Not enough coins. Get more?\"", output);
        Assert.Contains(Store + "TabBtn3 sprite=store_button_CoinsBright_page button", output);
        Assert.DoesNotContain(Ui + "UIGetItem/", output);
        Assert.Contains(Hud + "MoneyNumber label=\"30\"", output);
        Assert.DoesNotContain("AddItem Item", output);
        Assert.DoesNotContain("Sink Coins", output);
        Assert.DoesNotContain("[error]", output);
    }

    // Coins bought with money through the store's own coin button. The billing stand-in answers unpaid: the
    // game's failure message, no coins. Told by this test to pay, the same button adds the package's 100 coins.
    [Fact]
    public void CoinsBoughtWithMoneyAreRefusedUnlessTheTestMakesTheStandInPay()
    {
        LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
        m_game.Host.Run("wait 0.5");
        // The shared game's coins depend on earlier tests, so the checks are made relative to this
        // starting value.
        int coins = LocalUser.Current.Coins;
        Assert.True(m_game.Host.Run("click " + Store + "Other/GoldTrans/BuyItem1Btn/CoinBtn1"));
        m_game.Host.Run("wait 0.5");
        Assert.Equal("The purchase failed.", GameObject.Find(Box + "MessageLabel").GetComponent<UILabel>().text);
        Assert.Equal(coins, LocalUser.Current.Coins);
        // DB holds the saved value, so the count must be unchanged there as well as in memory.
        Assert.Equal(coins, DB.GetInt("Coins"));
        m_game.Host.Run("click " + Box + "OKBtn");
        m_game.Host.Run("wait 0.5");

        // This is set only now, so the first click above is answered unpaid.
        UnityPurchasing.TestPaysNext = true;
        Assert.True(m_game.Host.Run("click " + Store + "Other/GoldTrans/BuyItem1Btn/CoinBtn1"));
        m_game.Host.Run("wait 0.5");
        Assert.Equal("Thank you for your purchase!", GameObject.Find(Box + "MessageLabel").GetComponent<UILabel>().text);
        Assert.Equal(coins + 100, LocalUser.Current.Coins);
        Assert.Equal(coins + 100, DB.GetInt("Coins"));
        m_game.Host.Run("click " + Box + "OKBtn");
        m_game.Host.Run("wait 0.5");
    }

    // From stage 5 (CapsConfig OpenGiftStage) the HUD's gift button opens UIGift with the "Super Valuable" bag (id 3,
    // paid with money): its buy button goes to the billing stand-in, which answers unpaid: the failure message, no coins.
    [Fact]
    public void GiftBagPaidWithMoneyIsRefused()
    {
        var output = Run(ToMap + "click " + Ui + "UIGift/CancelBtn\nwait 0.5\nclick " + Hud + "GiftBagBtn\nwait 0.5\nscreen\n"
            + "click " + Ui + "UIGift/ConfirmBtn\nwait 0.5\nscreen\n", SavedPlayer.Make(4, 0, 0));
        // The first dump shows the gift bag; the second shows the answer to ConfirmBtn.
        var screens = output.Split("[screen end]");
        Assert.Contains(Ui + "UIGift/TitleTxt label=\"Super Valuable\"", screens[0]);
        Assert.Contains(Ui + "UIGift/PriceNow label=\"$0.99\"", screens[0]);
        Assert.Contains(Box + "MessageLabel label=\"The purchase failed.\"", screens[1]);
        Assert.Contains(Hud + "MoneyNumber label=\"0\"", screens[1]);
        Assert.DoesNotContain("[error]", output);
    }

    // A gift bag bought with coins on the store's gift tab ("Hammer Bag", 150 coins): the game asks, takes the coins,
    // adds the bag's 3 Hammers and shows them in UINewItem.
    [Fact]
    public void GiftBagBoughtWithCoinsShowsItsItemsInUINewItem()
    {
        // The fixture's game is shared across the "game" collection. Adding 150 first makes the
        // bag affordable whatever earlier tests left, and both counts are read afterwards.
        PaymentManager.GetInstance().AddCoins(150);
        int coins = LocalUser.Current.Coins, hammers = GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Hammer);
        LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.GIFT);
        m_game.Host.Run("wait 0.5");
        // The bag is found by its label among the active children rather than by a fixed path, so
        // inactive children and the bag's position do not matter.
        var bag = GameObject.Find(Store + "Other/GiftBagTrans").transform.Cast<Transform>()
            .First(t => t.gameObject.activeSelf && t.Find("GiftBagName").GetComponent<UILabel>().text == "Hammer Bag");
        bag.Find("Texture").gameObject.SendMessage("OnClick");
        m_game.Host.Run("wait 0.5");
        Assert.Equal("Buy Hammer Bag?", GameObject.Find(Box + "MessageLabel").GetComponent<UILabel>().text);
        Assert.True(m_game.Host.Run("click " + Box + "RightBtn"));
        m_game.Host.Run("wait 0.5");
        Assert.Equal("ItemInGame_Hammer", GameObject.Find(Ui + "UINewItem/Item1").GetComponent<UISprite>().spriteName);
        Assert.Equal("x3", GameObject.Find(Ui + "UINewItem/Item1/ItemNum").GetComponent<UILabel>().text);
        Assert.Equal(coins - 150, DB.GetInt("Coins"));
        Assert.Equal(hammers + 3, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Hammer));
        // The back key must close UINewItem so the shared game is left without it.
        m_game.Host.Run("back");
        m_game.Host.Run("wait 0.5");
        Assert.False(UIWindowManager.Singleton.IsVisible<UINewItem>());
    }

    // Stage 3 (collect 14 green) won with --seed 1 in five swaps: arriving at stage 4 (LevelRewards.txt) the map shows
    // UIUnlockItem with the Hammer it unlocks; after OK the HUD's bag lists the 2 Hammers given.
    [Fact]
    public void HammerUnlockedAtStageFourShowsAndGoesToTheBag()
    {
        // With seed 1 the five fixed swaps collect the 14 greens of stage 3.
        var output = Run(ToMap + "tap Map3D/MapArea1(Clone)/StageButtons/Stage3\nwait 1\nclick " + Ui + "UIStageInfo/PlayBtn\nwait 5\n"
            + Swaps("5_1 6_1", "0_3 1_3", "1_2 2_2", "2_2 3_2", "0_3 1_3") + "wait 15\nscreen\nclick " + Ui + "UIUnlockItem/OKBtn\nwait 6\nclick " + Ui + "UIStageInfo/CloseBtn\nwait 1\n"
            + "click " + Hud + "MainBtn\nwait 0.5\nclick " + Hud + "BagBtn\nwait 0.5\nscreen\n", SavedPlayer.Make(2, 0, 0), 1);
        Assert.Contains(Ui + "UIUnlockItem/MessageLabel label=\"You unlocked the Hammer!\"", output);
        Assert.Contains(Ui + "UIUnlockItem/Item/UnlockitemImg sprite=ItemInGame_Hammer", output);
        Assert.Contains(Ui + "UIUnlockItem/Item/UnlockitemCount label=\" x 2\"", output);
        Assert.Contains(Ui + "UIBaggage/Item0/ItemName label=\"Hammer\"", output);
        Assert.Contains(Ui + "UIBaggage/Item0/ItemNum label=\"x2\"", output);
        Assert.DoesNotContain("[error]", output);
    }

    // With no heart left, a stage tapped on the map opens UINoMoreHearts; its one-heart button (no heart item yet)
    // offers the Heart item for 25 coins: bought, the button uses it, the heart count is 1 and the play button shows.
    [Fact]
    public void WithNoHeartAStageOpensNoMoreHeartsWhereCoinsBuyAHeart()
    {
        const string Hearts = Ui + "UINoMoreHearts/";
        var output = Run(ToMap + "tap Map3D/MapArea1(Clone)/StageButtons/Stage3\nwait 1\nscreen\nclick " + Hearts + "Heart1Btn\nwait 0.5\n"
            + "screen\nclick " + Ui + "UIGetItem/Buy1Btn\nwait 0.5\nclick " + Hearts + "Heart1Btn\nwait 0.5\nscreen\n",
            SavedPlayer.Make(2, 100, 0, "HeartCount=0", "GetHeartTime=" + Convert.ToString(DateTime.UtcNow)));
        Assert.Contains(Hearts + "MessageLabel label=\"You are out of hearts!\"", output);
        Assert.Contains(Hearts + "HeartNum label=\"0\"", output);
        Assert.Contains(Ui + "UIGetItem/ItemName label=\"Heart\"", output);
        Assert.Contains(Hearts + "HeartNum label=\"1\"", output);
        Assert.Contains(Hearts + "PlayGameBtn button", output);
        Assert.DoesNotContain("[error]", output);
    }

    // Hearts: 3 saved, the last one got 31 minutes ago (interval 30 min, CapsConfig): at the start one has come back and
    // the HUD shows 4/5 and the time to the next (29:00 left). Stage 9 replayed and lost (--seed 1, 15 swaps that spend
    // its steps, then UIGameEnd's give-up): UIRetry, and back on the map the HUD shows 3/5.
    [Fact]
    public void HeartsComeBackWithTimeAndALostStageCostsOne()
    {
        // Seed 1 fixes the board, so these 15 swaps use up stage 9's steps without winning.
        var output = Run(ToMap + "screen\nclick " + Ui + "UIGift/CancelBtn\nwait 0.5\nclick " + Ui + "UIChallengeNotice/CloseBtn\nwait 0.5\ntap Map3D/MapArea1(Clone)/StageButtons/Stage9\n"
            + "wait 1\nclick " + Ui + "UIStageInfo/PlayBtn\nwait 5\n" + Swaps("5_3 5_4", "1_4 1_5", "4_5 5_5", "4_2 5_2", "4_0 4_1",
            "1_5 2_5", "0_0 0_1", "4_7 5_7", "6_2 6_3", "3_1 3_2", "4_4 4_5", "3_4 4_4", "2_2 3_2", "0_4 1_4", "2_0 2_1")
            + "click NGUIRootUI/BottomAnchor/UIGameEnd/GiveUpBtn\nwait 3\nscreen\nclick " + Ui + "UIRetry/CloseBtn\nwait 5\nscreen\n",
            SavedPlayer.Make(9, 0, 0, "HeartCount=3", "GetHeartTime=" + Convert.ToString(DateTime.UtcNow.AddMinutes(-31))), 1);
        var screens = output.Split("[screen end]");
        Assert.Contains(Hud + "HeartNum label=\"4/5\"", screens[0]);
        // The save says the last heart came 31 minutes ago, so one 30-minute interval is complete
        // and 1 minute of the next has passed, leaving 29:00. Seconds spent between writing the
        // save and taking the screen can bring this down to 28:5x.
        Assert.Matches("HeartTime label=\"(29:00|28:5\\d)\"", screens[0]);
        Assert.Contains(Ui + "UIRetry/StageLabel label=\"Level 9\"", screens[1]);
        Assert.Contains(Hud + "HeartNum label=\"3/5\"", screens[2]);
        Assert.DoesNotContain("[error]", output);
    }

    /// <summary>
    /// Each move names two blocks, and both get the board prefix. For example, "5_1 6_1" becomes
    /// "drag …/Block_5_1 …/Block_6_1" followed by "wait 3", so each swap gets time to settle before
    /// the next.
    /// </summary>
    static string Swaps(params string[] moves) =>
        string.Concat(moves.Select(m => "drag " + Area + m.Replace(" ", " " + Area) + "\nwait 3\n"));
}
