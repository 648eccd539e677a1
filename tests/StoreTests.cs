using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[Collection("game")]
public class StoreTests
{
    readonly GameFixture m_game;
    public StoreTests(GameFixture game) { m_game = game; }

    const string Box = "NGUIRootUI/CenterAnchor/UIMessageBox";

    // Buying coins with money through the store's coin button: the billing stand-in answers unpaid, the game shows its
    // own failure message and gives no coins; only when the test itself tells the stand-in to pay are the coins added.
    [Fact]
    public void BuyingCoinsIsRefusedUnlessTheTestMakesTheStandInPay()
    {
        LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
        m_game.Host.Run("wait 0.5");
        int coins = LocalUser.Current.Coins;
        var log = (System.IO.StringWriter)m_game.Host.Out;
        m_game.Host.Run("click NGUIRootUI/CenterAnchor/UIStore/Other/GoldTrans/BuyItem1Btn/CoinBtn1");
        m_game.Host.Run("wait 0.5");
        m_game.Host.Screen();
        m_game.Host.Run("click " + Box + "/OKBtn");
        m_game.Host.Run("wait 0.5");
        UnityPurchasing.TestPaysNext = true;
        m_game.Host.Run("click NGUIRootUI/CenterAnchor/UIStore/Other/GoldTrans/BuyItem1Btn/CoinBtn1");
        m_game.Host.Run("wait 0.5");
        m_game.Host.Screen();
        System.IO.File.WriteAllText("/tmp/store/fx.txt", coins + " " + LocalUser.Current.Coins + "\n" + log);
    }
}
