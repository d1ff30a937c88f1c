/*
 * Tests the room's features one job at a time, mostly by calling the same click methods the UI
 * buttons call. Each test then checks coins, crystals, needs, inventory, the worn clothes, room
 * textures, label text and the saved progress file. Most tests start through EnterRoom, often
 * passing Save with a callback that sets fields of the progress to start from. Message popups are
 * picked out by their text key through Message. The static helpers read private fields by name
 * through Field and read the shared GameManager and HeroBase singletons. The Rule tests at the end
 * pin down the arithmetic and the popup ordering the jobs depend on.
 */
using System;
using System.IO;
using System.Linq;
using Match3;
using Room;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Match3_PlayerBonus;

/// <summary>Room jobs 3, 6, 7, 10, 17, 19, 21-24, 28 through the buttons' methods; then rules.</summary>
public class RoomJobTests : GameTest
{
    /// <summary>A test may end before a message's hide unsubscribes its caller from these statics.</summary>

    static GameManager Game { get { return GameManager.Instance; } }
    static HeroBase Hero { get { return HeroBase.Instance; } }
    /// <summary>
    /// Reads both balances into one array so a single assert compares coins and crystals together,
    /// as in new[] { 300, 5 }. A fresh array is built on each read.
    /// </summary>
    static int[] Cash { get { return new[] { Game.CurrentCoins, Game.CurrentCrystals }; } }

    /// <summary>
    /// Closes a message with its cancel button, then runs one simulated second so the message's
    /// closing can play out before the test goes on.
    /// </summary>
    static void Cancel(MessageManager m) { m.ClickButtonCancel(); PlayerLoop.RunFor(1f); }
    static string Text(object owner, string field) { return Field<UILabel>(owner, field).text; }
    static UIButton Button(object owner, string field) { return Field<UIButton>(owner, field); }
    /// <summary>
    /// Gives the texture name on a renderer field of the room object, such as _wall giving
    /// Wallpaper3. This lets a test see what the room shows rather than only its stored IDs.
    /// </summary>
    static string Tex(string part) { return Field<MeshRenderer>(RoomObject.Instance, part).sharedMaterial.mainTexture.name; }
    static int Has(Match3_PlayerBonus b) { return Game.inventory.GetPlayerBonusCount(b); }
    /// <summary>
    /// Compares the three needs within the given number of decimal digits, three by default. The
    /// minute-decay test uses four so that a single step is visible.
    /// </summary>
    static void Needs(float food, float health, float smile, int digits = 3)
    {
        Assert.Equal(food, Game.CurrentFood, digits);
        Assert.Equal(health, Game.CurrentHealth, digits);
        Assert.Equal(smile, Game.CurrentSmile, digits);
    }

    /// <summary>The clothes meshes the hero shows.</summary>
    static string[] Worn() { return Hero.GetComponentsInChildren<SkinnedMeshRenderer>().Select(m => m.name).ToArray(); }

    /// <summary>
    /// Opens the shop menu through the top panel command and returns it once it is shown. This is
    /// the first step of the shop jobs.
    /// </summary>
    static ShopPopupManager ShopMenu() { Run("call TopPanelManager.ClickButtonShop"); return Shown<ShopPopupManager>(); }

    [Fact]
    public void Job3_MenuSoundSupportLinkAndExit()
    {
        Boot();
        SettingsManager settings = Find<SettingsManager>();
        Run("call MainMenuManager.ClickButtonSound");
        // Reading Sound with a default of 1 means a missing key would fail, so the click must have
        // stored 0.
        Assert.Equal(0, PlayerPrefs.GetInt("Sound", 1));
        Assert.Equal("ButtonSoundOff", Button(Find<MainMenuManager>(), "_buttonSound").normalSprite);
        Assert.Equal("ButtonSoundOff", Button(settings, "_buttonSound").normalSprite);
        settings.ClickButtonSound(); // the settings popup is hidden: ignored
        Assert.Equal(0, PlayerPrefs.GetInt("Sound", 1));
        // Console output is redirected around the Tech click because opening the support link
        // shows up as an OpenURL line printed there. The old writer is restored before the assert.
        TextWriter old = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Run("call MainMenuManager.ClickButtonTech");
        Console.SetOut(old);
        Assert.Contains("OpenURL " + Room_ConstContainer.APPLICATION_SUPPORT_PATH, output.ToString());
        Run("call MainMenuManager.ClickButtonExit");
        Assert.True(PlayerLoop.quitRequested);
    }

    [Fact]
    public void Job6_EnterRestoresHeroRoomInventoryAndTimeAway()
    {
        EnterRoom(Save(p =>
        {
            p.nameOfHero = "Toma2";
            p.currentHeroHatID = 201; p.currentHeroGlassesID = -1; p.currentHeroMouthID = 241; p.currentHeroClothesID = 262;
            p.currentRoomWallID = 3; p.currentRoomFloorID = 102; p.currentRoomCarpetID = 203; p.currentRoomWindowID = 302;
            p.listInventoryClothesID.AddRange(new[] { 201, 262 });
            p.listInventoryInteriorID.AddRange(new[] { 3, 302 });
            p.listBonuses.Add(new ProgressDataBonuses { bonus = Bonus1, count = 2 });
            p.currentFood = 0.9f; p.currentHealth = 0.7f; p.currentSmile = 0.8f;
            // Dating the save 100 minutes back makes entering the room apply 100 minutes of decay.
            p.dateSave = DateTime.Now.AddMinutes(-100);
        }));
        Assert.IsType<HeroToma2>(Hero); // glasses -1: Toma2's default 220
        Assert.Equal(new[] { 201, 220, 241, 262 }, new[] { Hero.currentHat.ID, Hero.currentGlasses.ID, Hero.currentMouth.ID, Hero.currentClothes.ID });
        RoomObject room = RoomObject.Instance;
        Assert.Equal(new[] { 3, 102, 203, 302 }, new[] { room.CurrentWall.ID, room.CurrentFloor.ID, room.CurrentCarpet.ID, room.CurrentCurtain.ID });
        // The texture names confirm that the chosen wall and window are applied to the room
        // meshes, not only recorded.
        Assert.Equal(new[] { "Wallpaper3", "Curtain2" }, new[] { Tex("_wall"), Tex("_curtain2") });
        Assert.True(Game.inventory.HasClothes(262) && Game.inventory.HasInterior(302));
        Assert.Equal(2, Has(Bonus1));
        // Each need loses its per-minute rate times the minutes away. Food is 0.9 - 100 × 0.0027 =
        // 0.63, health 0.7 - 0.08 = 0.62, and smile 0.8 - 0.13 = 0.67.
        Needs(0.9f - 100 * 0.0027f, 0.7f - 100 * 0.0008f, 0.8f - 100 * 0.0013f);
    }

    [Fact]
    public void Job7_NeedsFallEachMinuteAndHudFollows()
    {
        EnterRoom(Save(p => p.currentFood = p.currentSmile = p.currentHealth = 0.9f));
        float food = Game.CurrentFood, health = Game.CurrentHealth, smile = Game.CurrentSmile;
        // 58 seconds is short of a minute, so nothing decays yet. Three more seconds cross the
        // minute and apply one step of each rate.
        PlayerLoop.RunFor(58f);
        Assert.Equal(food, Game.CurrentFood); // not a whole minute yet
        PlayerLoop.RunFor(3f);
        Needs(food - 0.0027f, health - 0.0008f, smile - 0.0013f, 4);
        // The HUD's round food sprite is expected to fill to exactly the food value.
        Assert.Equal(Game.CurrentFood, Field<UISprite>(Find<NeedsHUDManager>(), "_spriteButtonFoodRound").fillAmount);
    }

    [Fact]
    public void Job10_MaxLevelMessageOrLowNeedPulse()
    {
        EnterRoom(Save(p => p.currentLevel = 20)); // needs at 0.5, but the top level is checked first
        Run("call NeedsHUDManager.ClickButtonPlayMatch3");
        Message("Room_MessageMaxHeroLevel");
        // The max-level message takes the place of the round, so the start popup stays hidden.
        Assert.False(Find<StartGamePopup>().isVisible);

        PlayerLoop.Reset();
        // With food and health full, smile left at its default is the low need. Pressing play
        // pulses its button instead of queuing a round: the scale above 1.05 after half a second
        // catches the pulse, and no popup task remains.
        EnterRoom(Save(p => { p.currentLevel = 3; p.currentFood = p.currentHealth = 1f; }));
        NeedsHUDManager hud = Find<NeedsHUDManager>();
        Run("call NeedsHUDManager.ClickButtonPlayMatch3");
        PlayerLoop.RunFor(0.5f);
        Assert.True(Button(hud, "_buttonSmile").transform.localScale.x > 1.05f);
        Assert.Equal(0, RoomManager.Instance.TasksCount);
    }

    [Fact]
    public void Job17_LevelUpWinGivesGiftsPopupAndCostsNeeds()
    {
        EnterRoom(Save(p => { p.currentLevel = 4; p.currentProgressLevel = 460; p.currentFood = p.currentSmile = p.currentHealth = 1f; }));
        Run("call NeedsHUDManager.ClickButtonPlayMatch3");
        Shown<StartGamePopup>();
        Run("call StartGamePopup.ClickButtonOK");
        Assert.True(PlayerLoop.RunUntil(() => Match3_Manager.Instance.GameState == Match3_GameState.Play, 10));
        Match3_Manager.Instance.Win(); // +50: 510, level 5
        // Coins are the 500 start plus the 200 and 500 gifts that the two gift labels show at the
        // end.
        Assert.Equal(new[] { 5, 500 + 200 + 500 }, new[] { Game.CurrentLevel, Game.CurrentCoins });
        // After the won round, the needs from full stand at food 0.5, health 0.85 and smile 0.75.
        Needs(0.5f, 0.85f, 0.75f);
        WinPopup win = Shown<WinPopup>();
        LevelUpBonusesManager gifts = Find<LevelUpBonusesManager>();
        // The gift popup waits behind the win popup and appears only after Next.
        Assert.False(gifts.isVisible);
        win.ClickButtonNext();
        Assert.True(PlayerLoop.RunUntil(() => gifts.isVisible, 5));
        Assert.Equal(new[] { "200", "500" }, new[] { Text(gifts, "_labelBonus1"), Text(gifts, "_labelBonus2") });
    }

    [Fact]
    public void Job19_GrowUpAfterYesRefundsAndSaves()
    {
        EnterRoom(Save(p => { p.currentLevel = 5; p.currentProgressLevel = 500; p.currentCoinsSpentOnClothes = 300; p.currentDiamondsSpentOnClothes = 10; }));
        Run("call LevelHUDManager.ClickButtonHeroGrowUp");
        // Cancelling the question leaves the hero as Toma1. Only OK swaps the hero.
        Cancel(Message("Room_MessageHeroGrowUp"));
        Assert.IsType<HeroToma1>(Hero);
        Run("call LevelHUDManager.ClickButtonHeroGrowUp");
        Message("Room_MessageHeroGrowUp").ClickButtonOk();
        Assert.IsType<HeroToma2>(Hero);
        Assert.Null(Hero.currentHat);
        // Growing up puts on Toma2's default outfit with no hat.
        Assert.Equal(new[] { 220, 240, 260 }, new[] { Hero.currentGlasses.ID, Hero.currentMouth.ID, Hero.currentClothes.ID });
        // The clothes spending is refunded: 500 + 300 = 800 coins and 15 + 10 = 25 crystals.
        Assert.Equal(new[] { 800, 25 }, Cash);
        Assert.Equal(0, Game.CurrentCoinsSpentOnClothes);
        // The save written by growing up already carries the new hero name, glasses and refunded
        // coins.
        Assert.True(DataLoader.LoadLocalProgress(out ProgressData saved));
        Assert.Equal("Toma2", saved.nameOfHero);
        Assert.Equal(new[] { 220, 800 }, new[] { saved.currentHeroGlassesID, saved.currentCoins });
    }

    [Fact]
    public void Job21_BoosterShopBuysRefusesAndExchanges()
    {
        EnterRoom();
        ShopMenu().ClickButtonPopupBonuses();
        ShopBonusesManager shop = Shown<ShopBonusesManager>();
        shop.ClickButtonBonus1(); // 200 coins
        shop.ClickButtonBonus4(); // 10 crystals
        // Starting from 500 coins and 15 crystals, 500 - 200 = 300 coins and 15 - 10 = 5 crystals
        // remain.
        Assert.Equal(new[] { 300, 5 }, Cash);
        Assert.Equal(new[] { 1, 1 }, new[] { Has(Bonus1), Has(Bonus4) });
        // Each purchase is saved at once, so the file already shows the Bonus4 count.
        Assert.True(DataLoader.LoadLocalProgress(out ProgressData saved));
        Assert.Equal(1, saved.listBonuses.Find(b => b.bonus == Bonus4).count);
        shop.ClickButtonBonus3(); // 500 coins: too few
        Cancel(Message("Room_MessageNoCoins"));
        // The refused purchase leaves the coins and the Bonus3 count unchanged.
        Assert.Equal(new[] { 300, 0 }, new[] { Game.CurrentCoins, Has(Bonus3) });
        shop.ClickButton100Coins(); // 5 crystals
        // The exchange turns the last 5 crystals into 100 coins, giving 400 coins and 0 crystals.
        Assert.Equal(new[] { 400, 0 }, Cash);
    }

    [Fact]
    public void Job22_BoosterShopShowsCrystalPackPrices()
    {
        EnterRoom();
        Run("call TopPanelManager.ClickButtonDiamonds");
        ShopBonusesManager shop = Shown<ShopBonusesManager>();
        // Each price label is found by the pack size in its field name. The packs of 300, 150, 90
        // and 30 crystals map in that order.
        Assert.Equal(new[] { "$9.99 USD", "$4.99 USD", "$2.99 USD", "$0.99 USD" },
            new[] { 300, 150, 90, 30 }.Select(n => Text(shop, "_labelCostCrystals" + n)));
        shop.ClickButtonCrystals90(); // answered unpaid: the packs stay on offer
        Assert.True(Button(shop, "_buttonCrystals90").isEnabled);
    }

    [Fact]
    public void Job23_ClothesShopPreviewBackAndBuy()
    {
        EnterRoom(Save(p => p.currentCoins = 100)); // Toma1 in cap 100
        ShopMenu().ClickButtonPopupClothes();
        ShopClothesManager shop = Shown<ShopClothesManager>();
        // Worn lists the mesh names in hierarchy order, so the arrays are compared position by
        // position.
        Assert.Equal(new[] { "Hat_Cap", "Mouth_Smile", "Clothes_Romper" }, Worn());
        shop.ClickButtonHats();
        shop.ClickButtonRight();
        // Right moves the preview to the straw hat at 300 coins, and the hero wears it at once
        // even though it is not bought.
        Assert.Equal(new[] { "Straw hat", "300" }, new[] { Text(shop, "_labelName"), Text(shop, "_labelPrice") });
        Assert.Equal(new[] { "Hat_Straw", "Mouth_Smile", "Clothes_Romper" }, Worn());
        shop.ClickButtonPay();
        Cancel(Message("Room_MessageNoCoins"));
        shop.ClickButtonBack();
        // Back drops the unpaid preview: the hat ID and the coins both stay at 100, and the cap
        // returns.
        Assert.Equal(new[] { 100, 100 }, new[] { Hero.currentHat.ID, Game.CurrentCoins });
        Assert.Equal(new[] { "Hat_Cap", "Mouth_Smile", "Clothes_Romper" }, Worn());
        shop.ClickButtonMouth();
        shop.ClickButtonLeft(); // wraps to the last: tongue, 5 crystals
        shop.ClickButtonPay();
        // The tongue costs 5 crystals, leaving 15 - 5 = 10. The 5 is counted as crystals spent on
        // clothes, which growing up refunds.
        Assert.Equal(new[] { 142, 10, 5 }, new[] { Hero.currentMouth.ID, Game.CurrentCrystals, Game.CurrentCrystalsSpentOnClothes });
        Assert.True(Game.inventory.HasClothes(142));
        Assert.Equal(new[] { "Hat_Cap", "Mouth_Tongue", "Clothes_Romper" }, Worn());
    }

    [Fact]
    public void Job24_InteriorShopPreviewBuyApply()
    {
        EnterRoom(Save(p => p.currentCoins = 200));
        ShopMenu().ClickButtonPopupInterior();
        ShopInteriorManager shop = Shown<ShopInteriorManager>();
        RoomObject room = RoomObject.Instance;
        shop.ClickButtonWallpaper();
        shop.ClickButtonRight();
        // Right only previews: ShowingWall moves to 2 while CurrentWall stays at 1 until paid.
        Assert.Equal(new[] { 2, 1 }, new[] { room.ShowingWall.ID, room.CurrentWall.ID });
        Assert.Equal("Wallpaper2", Tex("_wall"));
        shop.ClickButtonBack();
        Assert.Equal("Wallpaper1", Tex("_wall"));
        shop.ClickButtonFloor();
        shop.ClickButtonRight(); // 250 coins: too few
        shop.ClickButtonPay();
        Cancel(Message("Room_MessageNoCoins"));
        shop.ClickButtonBack();
        Assert.Equal("Floor1", Tex("_floor"));
        shop.ClickButtonWindow();
        shop.ClickButtonLeft(); // velvet, 5 crystals
        shop.ClickButtonPay();
        Assert.Equal(303, room.CurrentCurtain.ID);
        // The 200 coins are untouched and 15 - 5 = 10 crystals remain after the velvet curtain.
        Assert.Equal(new[] { 200, 10 }, Cash);
        Assert.Equal("Curtain3", Tex("_curtain"));
        Assert.True(Game.inventory.HasInterior(303));
    }

    [Fact]
    public void Job28_SettingsNewGameAndConfirmedExit()
    {
        EnterRoom(Save(p => p.currentCoins = 900));
        Run("call TopPanelManager.ClickButtonSettings");
        Shown<SettingsManager>().ClickButtonStartNewGame();
        MessageManager message = Message("Room_MessageNewGame");
        Assert.False(Button(message, "_buttonOk").isEnabled); // Yes waits 4 s
        PlayerLoop.RunFor(4.1f);
        Assert.True(Button(message, "_buttonOk").isEnabled);
        message.ClickButtonOk();
        PlayerLoop.RunFor(0.5f);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // OK returns to the main menu and saves default progress, so the 900 coins become the
        // default 500.
        Assert.True(DataLoader.LoadLocalProgress(out ProgressData saved) && saved.currentCoins == 500);

        PlayerLoop.Reset();
        EnterRoom();
        Run("call TopPanelManager.ClickButtonSettings");
        SettingsManager settings = Shown<SettingsManager>();
        settings.ClickButtonExit();
        Cancel(Message("Room_MessageExit"));
        // Cancelling the exit question keeps the game running. Only OK requests the quit.
        Assert.False(PlayerLoop.quitRequested);
        settings.ClickButtonExit();
        Message("Room_MessageExit").ClickButtonOk();
        Assert.True(PlayerLoop.quitRequested);
    }

    // ---- Rules the jobs rest on ----

    [Fact]
    public void Rule_NeedsClamp_TwoLevelsGiveBothGifts()
    {
        // With the save dated a day ahead, food 0.8, health 0.2 and the default smile all come out
        // at exactly 1, which is the clamp.
        EnterRoom(Save(p => { p.currentLevel = 3; p.currentProgressLevel = 340; p.currentFood = 0.8f; p.currentHealth = 0.2f; p.dateSave = DateTime.Now.AddDays(1); }));
        Needs(1f, 1f, 1f); // a save from the future
        Game.AddExperience(160); // 500: levels 4 (5 crystals) and 5 (700 coins)
        Assert.Equal(5, Game.CurrentLevel);
        // Both levels' gifts are applied: 500 + 700 = 1200 coins and 15 + 5 = 20 crystals.
        Assert.Equal(new[] { 1200, 20 }, Cash);
        // From full needs, two level-ups give 0, 0.7 and 0.5, which is twice the drop seen in
        // Job17: 0.5 food, 0.15 health and 0.25 smile per level.
        Needs(0f, 0.7f, 0.5f);
        Assert.Equal("5", Text(Shown<LevelUpBonusesManager>(), "_labelBonus1")); // level 4's first
    }

    [Fact]
    public void Rule_AnExactBalanceBuys_GrowingUpRefundsClothesSpendingOnly()
    {
        EnterRoom(Save(p => { p.currentLevel = 5; p.currentProgressLevel = 500; p.currentCoins = 450; }));
        ShopMenu().ClickButtonPopupClothes();
        ShopClothesManager clothes = Shown<ShopClothesManager>();
        clothes.ClickButtonGlasses();
        clothes.ClickButtonRight(); // round glasses, 250 coins
        clothes.ClickButtonPay();
        Cancel(Message("Room_MessageScreenshotNewClothes")); // no share
        clothes.ClickButtonCoins(); // the booster shop over the clothes shop
        // After the glasses the coins are exactly 200, and the purchase still goes through, so an
        // equal balance is enough to buy.
        Shown<ShopBonusesManager>().ClickButtonBonus1(); // 200 of 200 coins
        Assert.Equal(new[] { 0, 1, 250 }, new[] { Game.CurrentCoins, Has(Bonus1), Game.CurrentCoinsSpentOnClothes });
        Game.HeroGrowUp();
        // Growing up refunds the 250 spent on glasses but not the 200 spent on the booster.
        Assert.Equal(new[] { 250, 0 }, new[] { Game.CurrentCoins, Game.CurrentCoinsSpentOnClothes });
    }

    [Fact]
    public void Rule_PopupQueue_LowerLayerWaits()
    {
        EnterRoom();
        Run("call TopPanelManager.ClickButtonSettings");
        SettingsManager settings = Shown<SettingsManager>();
        settings.ClickButtonExit(); // layer 1 shows over layer 0
        MessageManager message = Message("Room_MessageExit");
        // The shop is queued on layer 0, which the open settings popup already holds, so it waits.
        RoomManager.Instance.ShowPopup(PopupType.Shop, 0);
        ShopPopupManager shop = Find<ShopPopupManager>();
        PlayerLoop.RunFor(1.5f);
        Assert.False(shop.isVisible);
        Cancel(message);
        Assert.False(shop.isVisible); // its layer is still held by the settings
        settings.ClickButtonClose();
        // Closing the settings frees layer 0, and the queued shop then appears.
        Assert.True(PlayerLoop.RunUntil(() => shop.isVisible, 3));
        shop.ClickButtonPopupClose();
        PlayerLoop.RunFor(1f);
        // Closing the shop leaves the popup queue empty.
        Assert.Equal(0, RoomManager.Instance.TasksCount);
    }
}
