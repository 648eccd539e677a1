using UnityEngine;
using Xunit;

[Collection("game")]
public class FrameworkTests
{
    readonly GameFixture m_game;
    public FrameworkTests(GameFixture game) { m_game = game; }

    // A window opened through UIWindowManager as a popup; its own CancelBtn handler closes it.
    [Fact]
    public void PopupWindowClosesByItsOwnCancelButton()
    {
        var state = BaseApplication.BaseSingleton.mCurGameState;
        var window = UIWindowManager.Singleton.GetUIWindow<UIQuitConfirm>();
        state.PopUpWindow(window);
        m_game.Host.Run("wait 0.5");
        Assert.Same(window, state.GetPopUpWindow());

        Assert.True(m_game.Host.Run("click NGUIRootUI/CenterAnchor/UIQuitConfirm/CancelBtn"));
        m_game.Host.Run("wait 0.5");
        Assert.False(window.Visible);
        Assert.Null(GameObject.Find("NGUIRootUI/CenterAnchor/UIQuitConfirm"));
    }

    // DB keeps typed values in PlayerPrefs' file: they come back after PlayerPrefs re-reads it.
    [Fact]
    public void DbValuesSurviveReloadOfPlayerPrefs()
    {
        DB.SetInt("Coins", 321);
        DB.SetIntArray("TestStars", new[] { 3, 1, 2 });
        DB.Save();
        PlayerPrefs.Reload();
        Assert.Equal(321, DB.GetInt("Coins"));
        Assert.Equal(new[] { 3, 1, 2 }, DB.GetIntArray("TestStars", 0, 3));
        Assert.NotEqual("321", PlayerPrefs.GetString("Coins"));
    }
}
