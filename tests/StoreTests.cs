using System;
using System.IO;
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
    const string ToMap = "wait 10\nclick " + Ui + "UILogin/PlayBtn\nwait 3\n";

    static string Run(string name, string script, string data, int seed = -1)
    {
        var output = HostRun.Run(script + "quit\n", data, null, seed);
        File.WriteAllText("/tmp/store/t-" + name + ".out", output);
        return output;
    }

    // The HUD's coin button opens the store on its coin tab (StoreSetting's packages, the 3rd highlighted); on the
    // items tab the Hammer costs 60: bought with coins, the coins go down by 60 and the bag lists one Hammer.
    [Fact]
    public void ItemBoughtWithCoinsTakesTheCoinsAndGoesToTheBag()
    {
        var output = Run("item", ToMap + "click " + Hud + "AddCoinBtn\nwait 0.5\nscreen\nclick " + Store + "TabBtn2\nwait 0.5\n"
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

    // Harmless mistake: the Hammer (60) chosen with 30 coins: the game's "not enough coins" question, whose OK turns the
    // store to its coin tab; nothing is taken.
    [Fact]
    public void ItemWithTooFewCoinsAsksForCoinsAndTakesNothing()
    {
        var output = Run("few", ToMap + "click " + Hud + "AddCoinBtn\nwait 0.5\nclick " + Store + "TabBtn2\nwait 0.5\n"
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

    // Issue 8: coins bought with money through the store's own coin button. The billing stand-in answers unpaid: the
    // game's failure message, no coins. Told by this test to pay, the same button adds the package's 100 coins.
    [Fact]
    public void CoinsBoughtWithMoneyAreRefusedUnlessTheTestMakesTheStandInPay()
    {
        LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
        m_game.Host.Run("wait 0.5");
        int coins = LocalUser.Current.Coins;
        Assert.True(m_game.Host.Run("click " + Store + "Other/GoldTrans/BuyItem1Btn/CoinBtn1"));
        m_game.Host.Run("wait 0.5");
        Assert.Equal("The purchase failed.", UnityEngine.GameObject.Find(Box + "MessageLabel").GetComponent<UILabel>().text);
        Assert.Equal(coins, LocalUser.Current.Coins);
        Assert.Equal(coins, DB.GetInt("Coins"));
        m_game.Host.Run("click " + Box + "OKBtn");
        m_game.Host.Run("wait 0.5");

        UnityPurchasing.TestPaysNext = true;
        Assert.True(m_game.Host.Run("click " + Store + "Other/GoldTrans/BuyItem1Btn/CoinBtn1"));
        m_game.Host.Run("wait 0.5");
        Assert.Equal("Thank you for your purchase!", UnityEngine.GameObject.Find(Box + "MessageLabel").GetComponent<UILabel>().text);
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
        var output = Run("gift", ToMap + "click " + Ui + "UIGift/CancelBtn\nwait 0.5\nclick " + Hud + "GiftBagBtn\nwait 0.5\nscreen\n"
            + "click " + Ui + "UIGift/ConfirmBtn\nwait 0.5\nscreen\n", SavedPlayer.Make(4, 0, 0));
        Assert.Contains(Ui + "UIGift/TitleTxt label=\"Super Valuable\"", output);
        Assert.Contains(Box + "MessageLabel label=\"The purchase failed.\"", output);
        Assert.Contains(Hud + "MoneyNumber label=\"0\"", output);
        Assert.DoesNotContain("[error]", output);
    }

    // A gift bag bought with coins on the store's gift tab ("Hammer Bag", 150 coins): the game asks, takes the coins,
    // adds the bag's 3 Hammers and shows them in UINewItem.
    [Fact]
    public void GiftBagBoughtWithCoinsShowsItsItemsInUINewItem()
    {
        PaymentManager.GetInstance().AddCoins(150);
        int coins = LocalUser.Current.Coins, hammers = GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Hammer);
        LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.GIFT);
        m_game.Host.Run("wait 0.5");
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
        Assert.True(m_game.Host.Run("click " + Ui + "UINewItem/OKBtn"));
        m_game.Host.Run("wait 2");
    }
}
