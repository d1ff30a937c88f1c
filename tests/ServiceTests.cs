/*
 * Runs saving and the outside services end to end: the progress file round trip, progress kept on
 * the server, the daily gift, a new game, ads, crystal purchases and local notifications. Post
 * sends a form to the game's server and returns its reply text. The tests use it both to seed the
 * server and to read the gift state for this device's identifier. Capture swaps Console.Out for a
 * StringWriter while an action runs and restores it even if the action throws, because platform
 * calls show up as printed lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Room;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Saving, the game's server, sign-in, billing, ads and notifications, end to end.</summary>
public class ServiceTests : GameTest
{
    static string Post(string form)
    {
        using (HttpClient client = new HttpClient())
        {
            StringContent body = new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
            // The blocking Result waits keep each test sequential: the reply string is returned
            // only after the server answers.
            return client.PostAsync("http://admin.studio.example/api/game-server-tamagochi/v1/", body).Result.Content.ReadAsStringAsync().Result;
        }
    }

    static string Imei { get { return SystemInfo.deviceUniqueIdentifier; } }

    static string Capture(Action action)
    {
        TextWriter old = Console.Out;
        StringWriter text = new StringWriter();
        Console.SetOut(text);
        try { action(); } finally { Console.SetOut(old); }
        return text.ToString();
    }

    [Fact]
    public void SavedProgressLoadsBackAndABrokenFileLoadsAsNone()
    {
        DataLoader.LoadDefaultProgress(out ProgressData saved);
        saved.currentCoins = 1234;
        saved.currentLevel = 3;
        saved.currentFood = 0.25f;
        saved.lastMapLevelUpDoneName = "Map9";
        saved.listInventoryClothesID.Add(141);
        DataLoader.SaveProgress(saved);

        Assert.True(DataLoader.LoadLocalProgress(out ProgressData loaded));
        Assert.Equal(1234, loaded.currentCoins);
        Assert.Equal(3, loaded.currentLevel);
        Assert.Equal(0.25f, loaded.currentFood);
        Assert.Equal("Map9", loaded.lastMapLevelUpDoneName);
        Assert.Contains(141, loaded.listInventoryClothesID);
        Assert.NotEqual("<", File.ReadAllText(Room_ConstContainer.FILE_PROGRESS_PATH).Substring(0, 1));

        File.WriteAllText(Room_ConstContainer.FILE_PROGRESS_PATH, "not a save");
        // A file that does not parse makes LoadLocalProgress return false.
        Assert.False(DataLoader.LoadLocalProgress(out loaded));
    }

    [Fact]
    public void ProgressLeftOnTheServerIsLoadedAtPlayWhenNewer()
    {
        EnterRoom();
        GameManager.Instance.ChangeCoinsCount(100);
        // Losing focus saves the 600-coin progress, and its file text is kept as the newer copy.
        PlayerLoop.SendToAll("OnApplicationFocus", false);
        PlayerLoop.Frame();
        string newer = File.ReadAllText(Room_ConstContainer.FILE_PROGRESS_PATH);

        DataLoader.LoadDefaultProgress(out ProgressData older);
        older.currentCoins = 5;
        older.dateSave = DateTime.Now.AddDays(-1);
        // An older local save, a day old with 5 coins, is then written over it.
        DataLoader.SaveProgress(older);
        PlayerLoop.Frame();
        // Before seeding, the server's copy must differ from the newer text whenever that text is
        // non-empty.
        Assert.Equal(newer.Length > 0, Post("imei=" + Imei + "&action=get") != newer);
        Post("imei=" + Imei + "&action=set&data=" + Uri.EscapeDataString(newer));

        PlayerLoop.Reset();
        Boot();
        Find<MainMenuManager>().ClickButtonPlay();
        // Play prefers the newer server copy to the older local file, so the loaded coins are 600.
        Assert.Equal(600, DataLoader.LoadedProgressData.currentCoins);
    }

    [Fact]
    public void DailyGiftIsAskedAtRoomStartGrantedBySavedPopupAndOnceADay()
    {
        EnterRoom();
        // A fixed random seed makes the gift cells' numbers repeatable for the label checks.
        UnityEngine.Random.InitState(3);
        Match3Mode().LoadMap("Match3/Maps/Map1");
        GiftManager gift = Find<GiftManager>();
        Assert.True(PlayerLoop.RunUntil(() => gift.isVisible, 15));
        Assert.Equal("1", Field<UILabel>(gift.listCells[0], "_labelNum").text);
        Assert.Equal("100", Field<UILabel>(gift.listCells[2], "_labelNum").text);
        int coins = GameManager.Instance.CurrentCoins;
        gift.ClickBoxes();
        // With this seed, opening the boxes pays 50 coins and saves them at once. The server then
        // reports no gift left for the day.
        Assert.Equal(coins + 50, GameManager.Instance.CurrentCoins);
        Assert.True(DataLoader.LoadLocalProgress(out ProgressData saved));
        Assert.Equal(coins + 50, saved.currentCoins);
        Assert.Equal("nodata=1", Post("imei=" + Imei + "&action=everydaybonus"));

    }

    [Fact]
    public void NewGameSavesDefaultProgressAndResetsTheGift()
    {
        EnterRoom();
        // This first request takes the day's gift, so the later ok=1 shows that the new game reset
        // it.
        Post("imei=" + Imei + "&action=everydaybonus");
        GameManager.Instance.ChangeCoinsCount(300);
        GameManager.Instance.StartNewGame();
        PlayerLoop.RunFor(0.5f);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(DataLoader.LoadLocalProgress(out ProgressData saved));
        Assert.Equal(500, saved.currentCoins);
        Assert.StartsWith("ok=1", Post("imei=" + Imei + "&action=everydaybonus"));
    }

    [Fact]
    public void AnAdWatchedToTheEndPays15Coins()
    {
        EnterRoom();
        int coins = GameManager.Instance.CurrentCoins;
        Run("call TopPanelManager.ClickButtonADS");
        Assert.Equal(coins + 15, GameManager.Instance.CurrentCoins);
    }

    [Fact]
    public void CrystalPurchaseIsAnsweredUnpaid()
    {
        EnterRoom();
        int crystals = GameManager.Instance.CurrentCrystals;
        Run("call ShopBonusesManager.ClickButtonCrystals30");
        // A short wait lets the purchase's answer arrive. The crystals stay the same because the
        // answer is unpaid.
        PlayerLoop.RunFor(0.2f);
        Assert.Equal(crystals, GameManager.Instance.CurrentCrystals);
    }

    [Fact]
    public void LeavingSchedulesTheReminderAndComingBackRemovesIt()
    {
        EnterRoom();
        string left = Capture(() => PlayerLoop.SendToAll("OnApplicationFocus", false));
        Assert.Contains("LocalNotification.AddOneLocal(1, 28800,", left);
        string back = Capture(() => PlayerLoop.SendToAll("OnApplicationFocus", true));
        // Regaining focus removes every pending local notification.
        Assert.Contains("LocalNotification.RemoveOneAllLocal()", back);
    }
}
