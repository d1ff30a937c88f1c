/*
 * Checks VK and Facebook sign-in and the 25-coin share reward by calling the game's own menu,
 * settings, shop and message handlers. Each test boots or enters a room, triggers an action, and
 * advances the player loop for a fixed time or until a condition holds. It then reads private UI
 * fields and PlayerPrefs.
 */
using System.Linq;
using Room;
using UnityEngine;
using Xunit;

/// <summary>VK and Facebook sign-in, and sharing for coins, through the game's own flows.</summary>
public class SocialTests : GameTest
{
    [Fact]
    public void VKLoginFromTheMenuHidesTheButtonsAndFillsTheProfile()
    {
        Boot();
        MainMenuManager menu = Find<MainMenuManager>();
        // VK login goes through Run with a call command, while the Facebook test calls the menu
        // method directly. The 0.2 s run gives the login time to hide the buttons and fill the
        // settings profile.
        Run("call MainMenuManager.ClickButtonConnectVK");
        PlayerLoop.RunFor(0.2f);
        Assert.False(Field<UIButton>(menu, "_buttonLoginVK").gameObject.activeSelf);
        Assert.False(Field<UIButton>(menu, "_buttonLoginFB").gameObject.activeSelf);
        SettingsManager settings = Find<SettingsManager>();
        Assert.EndsWith("Test User", Field<UILabel>(settings, "_labelName").text);
        Assert.NotNull(Field<UITexture>(settings, "_textureAvatar").mainTexture);
        Assert.Equal(1, PlayerPrefs.GetInt("VK", 0));
    }

    [Fact]
    public void VKSignsInAgainAtStartWhenItsPrefIsSet()
    {
        // The pref is set before Boot so that startup finds it and signs in to VK without a click.
        PlayerPrefs.SetInt("VK", 1);
        Boot();
        Assert.True(VKController.IsAuntificated);
        Assert.False(Field<UIButton>(Find<MainMenuManager>(), "_buttonLoginVK").gameObject.activeSelf);
    }

    [Fact]
    public void FacebookLoginFromTheMenuHidesTheButtonsAndFillsTheProfile()
    {
        Boot();
        MainMenuManager menu = Find<MainMenuManager>();
        menu.ClickButtonConnectFacebook();
        PlayerLoop.RunFor(0.1f);
        menu.ClickButtonConnectFacebook();
        PlayerLoop.RunFor(0.2f);
        Assert.False(Field<UIButton>(menu, "_buttonLoginFB").gameObject.activeSelf);
        SettingsManager settings = Find<SettingsManager>();
        Assert.EndsWith("Test User", Field<UILabel>(settings, "_labelName").text);
        Assert.Equal(1, PlayerPrefs.GetInt("FB", 0));

        // The settings popup is opened and given a second to show before Disconnect. Disconnect
        // must log Facebook out and leave the name label empty.
        settings.ShowPopup(0);
        PlayerLoop.RunFor(1f);
        settings.ClickButtonDisconnect();
        Assert.False(SPFacebook.Instance.IsLoggedIn);
        Assert.Equal("", Field<UILabel>(settings, "_labelName").text);
    }

    [Fact]
    public void ShareAfterBuyingClothesPostsAndPays25Coins()
    {
        EnterRoom();
        VKController.Instance.Login();
        PlayerLoop.RunFor(0.2f);
        RoomManager.Instance.ShowPopup(PopupType.ShopClothes, 0);
        ShopClothesManager shop = Find<ShopClothesManager>();
        Assert.True(PlayerLoop.RunUntil(() => shop.isVisible, 3));
        shop.ClickButtonHats();
        shop.ClickButtonRight();
        int coins = GameManager.Instance.CurrentCoins;
        shop.ClickButtonPay();
        // For example, 500 coins before and 400 after paying gives paid = 100, so the check below
        // expects 500 - 100 + 25 = 425 once the share is made.
        int paid = coins - GameManager.Instance.CurrentCoins;
        Assert.True(paid > 0);

        MessageManager message = Find<MessageManager>();
        Assert.True(PlayerLoop.RunUntil(() => message.isVisible, 5));
        message.ClickButtonOk();
        PlayerLoop.RunFor(1f);
        Assert.Equal(coins - paid + 25, GameManager.Instance.CurrentCoins);
        Assert.True(PlayerLoop.RunUntil(() => Find<LevelUpBonusesManager>().isVisible, 5));
    }
}
