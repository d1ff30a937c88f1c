/*
 * Plays whole player jobs end to end, from the tutorial and the start-game popup through boosters,
 * lost rounds, hero gestures, VK posting, language choice and sound settings, and then checks the
 * board rules those jobs depend on. Helpers act through the same entry points a player would: NGUI
 * messages on items, Run commands that call buttons, hover and touch, and strokes over gesture
 * points in screen coordinates. Each step is followed by Settle, Playing or Shown, which run the
 * loop until animations end or a state is reached. Static culture and NGUI input state are
 * restored in Dispose because they outlive a test.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Match3;
using Room;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using B = Match3_PlayerBonus;
using D = Match3_Direction;

/// <summary>Jobs 5, 9, 15, 18, 20, 27, 29, 30, then rules they rest on.</summary>
public class FlowJobTests : GameTest
{
    /// <summary>
    /// Captured when the test object is built, before the language test changes the UI culture.
    /// </summary>
    readonly CultureInfo _culture = CultureInfo.CurrentUICulture;

    public override void Dispose()
    {
        CultureInfo.CurrentUICulture = _culture;
        // NGUI's hovered object and touch 0 are static, so a hover or held finger left by
        // UseBooster or Stroke would otherwise carry into the next test.
        UICamera.hoveredObject = null;
        UICamera.RemoveTouch(0);
        base.Dispose();
    }

    /// <summary>
    /// Read on every access, so after a scene load these return the current board and round, never
    /// an old instance.
    /// </summary>
    static Match3_Field Board { get { return Match3_Field.Instance; } }
    static Match3_Manager Round { get { return Match3_Manager.Instance; } }
    /// <summary>
    /// First throws when no cell has these coordinates, and Item can be null on an empty cell.
    /// </summary>
    static Match3_Item At(int x, int y) { return Board.listCells.First(c => c.X == x && c.Y == y).Item; }
    /// <summary>
    /// Returns false after 10 s of game time instead of throwing, so callers assert on the result.
    /// </summary>
    static bool Playing() { return PlayerLoop.RunUntil(() => Round.GameState == Match3_GameState.Play, 10); }
    static string Text(string key) { return LocalizationManager.Instance.GetText(key); }
    static bool Scene(string name) { return PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == name, 1); }
    static void StartRound(Match3_Item_Sprite_Set set)
    {
        // Seeding the generator makes the dealt board the same on every run, so coordinates and
        // swaps found later repeat.
        UnityEngine.Random.InitState(1);
        GameManager.Instance.LoadMatch3(set);
        Assert.True(Playing());
        Settle();
    }

    /// <summary>
    /// The three start-game booster choices in slot order, so a whole layout can be compared with
    /// one Assert.Equal.
    /// </summary>
    static B[] Slots() { return new[] { GameManager.PlayerBonus1, GameManager.PlayerBonus2, GameManager.PlayerBonus3 }; }

    // Today's gift is taken first: it shows once a round plays, ahead of the round's popups.
    static void EnterRoomWith(params (B bonus, int count)[] bonuses)
    {
        Boot();
        NetManager.Instance.GetBonuses();
        PlayerLoop.RunFor(0.2f);
        DataLoader.LoadDefaultProgress(out ProgressData progress);
        // 1000 coins is enough for the shop purchases the tests make, and each given pair becomes
        // one inventory entry.
        progress.currentCoins = 1000;
        foreach ((B bonus, int count) in bonuses) progress.listBonuses.Add(new ProgressDataBonuses { bonus = bonus, count = count });
        EnterRoom(progress);
    }

    // NGUI's drag on an item: press, drag past the threshold, release.
    static void Drag(Match3_Item item, float dx, float dy)
    {
        // A positive dy drags upward and a negative dx drags left; Settle waits for the swap, and
        // for its revert when nothing matches.
        item.SendMessage("OnPress", true);
        item.SendMessage("OnDrag", new Vector2(dx, dy));
        item.SendMessage("OnPress", false);
        Settle();
    }

    static bool SwapWithMatch()
    {
        // ToList fixes the candidate cells first, because a kept swap changes the board under the
        // query.
        foreach (Match3_Cell cell in Board.listCells.Where(c => Match3_Item.CheckMovingCountWithMatch3Execute(c, true) > 0).ToList())
            foreach (D side in new[] { D.Top, D.Right, D.Bottom, D.Left })
            {
                // TrySwap returns true only when the swap is kept; a failed swap plays back, so
                // Settle lets it finish before the next side is tried.
                if (cell.Item.TrySwap(side)) return true;
                Settle();
            }
        // False when no candidate swap on any side is kept, which NoSwapWhileABoosterIsPicked
        // relies on.
        return false;
    }

    // As the Player's user does it: press the slot, move over the target, release.
    static void UseBooster(int slot, string releasedOver)
    {
        // The hover target is an object path such as "Match3_Cell[X=2,Y=2].Item", and releasing
        // over "Match3_Manager" drops the booster off the board.
        Run("call Match3_BonusesManager.PressButtonBonus " + slot + " true");
        Run("hover " + releasedOver);
        Run("call Match3_BonusesManager.PressButtonBonus " + slot + " false");
        Settle();
    }

    [Fact]
    public void TutorialWalksThreeSwapsAndTheShopThenOpensTheRoom()
    {
        Boot();
        // The fresh progress has no finished tutorial, so Play leads to Tutorial_1 and not to the
        // room.
        Run("call MainMenuManager.ClickButtonPlay");
        Assert.True(Scene("Tutorial_1"));
        Assert.Empty(PlayerLoop.errors); // a Unity message's exception is logged, not thrown
        Tutorial_1_Manager tutorial = Find<Tutorial_1_Manager>();
        // _step is private; the local function re-reads it each time it is called.
        int Step() { return Field<int>(tutorial, "_step"); }
        Run("call Tutorial_1_Manager.ClickButtonStartTutorial");
        Run("call Tutorial_1_Manager.ClickButtonFood");
        Assert.Equal(Match3_GameState.Play, Round.GameState);

        Drag(At(0, 1), 0, 40); // would match, but only the demonstrated pair takes a drag
        Assert.Equal(3, Step());
        // The demonstrated pair, dragged left, moves _step from 3 to 4.
        Drag(At(3, 3), -40, 0);
        Assert.Equal(4, Step());
        float start = Time.time;
        Drag(At(3, 0), 0, 40);
        Assert.True(PlayerLoop.RunUntil(() => Step() == 6, 10));
        // This step's scripted pause is about 8 s of game time; the ±0.1 s window allows for frame
        // steps.
        Assert.InRange(Time.time - start, 7.9f, 8.1f);
        start = Time.time;
        Drag(At(6, 3), -40, 0);
        Assert.True(PlayerLoop.RunUntil(() => Step() == 8, 5));
        // The next scripted pause is about 3 s.
        Assert.InRange(Time.time - start, 2.9f, 3.1f);

        // The shop part of the tutorial: open the shop, buy wallpaper, visit the bonuses page, go
        // back, then continue.
        foreach (string click in new[] { "Shop", "Interior", "Wallpaper", "PayWallpaper", "Shop", "Bonuses", "ShopBonusesBack", "StartTutorial" })
            Run("call Tutorial_1_Manager.ClickButton" + click);
        Assert.Equal(Text("Tutorial_1_Text13"), Field<UILabel>(tutorial, "_labelStep1").text);
        // This second press ends the tutorial: it marks the progress, clears the tutorial flag and
        // loads the room.
        tutorial.ClickButtonStartTutorial();
        Assert.True(DataLoader.LoadedProgressData.tutorial1Finished);
        Assert.False(GameManager.isTutorial);
        Assert.True(Scene("Match3_Room"));
    }

    [Fact]
    public void StartGameSlotCyclesOwnedBoostersAndAnEmptySlotOpensTheBoosterShop()
    {
        EnterRoomWith();
        // The health play button opens the start-game popup.
        Run("call NeedsHUDManager.ClickButtonPlayMatch3Health");
        StartGamePopup popup = Shown<StartGamePopup>();
        // Slot 1 is empty because no boosters are owned, so pressing it opens the booster shop.
        popup.ClickButtonBonus1();
        ShopBonusesManager shop = Shown<ShopBonusesManager>();
        // Each click buys one booster, so all four end up owned.
        foreach (string click in new[] { "Bonus1", "Bonus2", "Bonus3", "Bonus4" }) Run("call ShopBonusesManager.ClickButton" + click);
        shop.ClickButonBack();
        PlayerLoop.RunFor(1f);
        // After the shop closes, the first three boosters bought fill the slots in order.
        Assert.Equal(new[] { B.Bonus1, B.Bonus2, B.Bonus3 }, Slots());

        // With all four owned, slot 1 goes from Bonus1 to Bonus4 while Bonus2 and Bonus3 sit in
        // the other slots, and a second press brings it back to Bonus1.
        popup.ClickButtonBonus1();
        Assert.Equal(B.Bonus4, GameManager.PlayerBonus1);
        popup.ClickButtonBonus1();
        Assert.Equal(B.Bonus1, GameManager.PlayerBonus1);
        popup.ClickButtonOK();
        Assert.True(Playing());
        // The round's HUD shows the sprite for slot 1's Bonus1.
        Assert.Equal("Upgrade_1", Field<UISprite>(Round.bonusesManager, "_spriteBonus1").spriteName);
    }

    [Fact]
    public void BoostersDroppedOnItemsFireAndAreSpent()
    {
        // Two Bonus2 and one Bonus4 are owned; slot 1 holds Bonus2 and slot 2 holds Bonus4.
        EnterRoomWith((B.Bonus2, 2), (B.Bonus4, 1));
        GameManager.PlayerBonus1 = B.Bonus2;
        GameManager.PlayerBonus2 = B.Bonus4;
        StartRound(Match3_Item_Sprite_Set.Food);
        Inventory inventory = GameManager.Instance.inventory;

        int score = Round.Score;
        UseBooster(1, "Match3_Manager"); // released off the board
        // A release off the board cancels the pick and spends nothing, and the score stays the
        // same.
        Assert.Equal(B.None, Round.PlayerBonus);
        Assert.Equal(2, inventory.GetPlayerBonusCount(B.Bonus2));
        Assert.Equal(score, Round.Score);

        UseBooster(1, "Match3_Cell[X=2,Y=2].Item");
        Assert.Equal(1, inventory.GetPlayerBonusCount(B.Bonus2));
        // Bonus2 scores at least 20 points per board row; for a board of 7 rows, that is at least
        // 140.
        Assert.True(Round.Score - score >= 20 * Board.RowCount);

        Match3_Item target = At(4, 4);
        // Counted before the booster fires, because the items it clears are gone afterwards.
        int same = Board.listCells.Count(c => c.Item != null && c.Item.type == target.type);
        score = Round.Score;
        UseBooster(2, "Match3_Cell[X=4,Y=4].Item");
        Assert.Equal(0, inventory.GetPlayerBonusCount(B.Bonus4));
        // Bonus4 scores at least 20 for every item of the target's type that was on the board.
        Assert.True(Round.Score - score >= 20 * same);
    }

    [Fact]
    public void ALostRoundRestartsTheSameMapAndNextGoesBackToTheRoom()
    {
        EnterRoomWith();
        StartRound(Match3_Item_Sprite_Set.Food);
        // The round's full step count, before the matching swap spends one.
        int steps = Round.Steps;
        Assert.True(SwapWithMatch());
        Settle();
        Round.Lose(); // running out of steps: Match3Tests
        Find<LosePopup>().ClickButtonRestart(); // still fading in
        // The restart click is ignored, so the step already spent is still missing.
        Assert.Equal(steps - 1, Round.Steps);

        Shown<LosePopup>().ClickButtonRestart();
        // Once the popup is fully shown, restart reloads the same map with all its steps.
        Assert.Equal(steps, Round.Steps);
        Assert.True(Playing());
        Round.Lose();
        Shown<LosePopup>().ClickButtonNext();
        PlayerLoop.RunFor(1f);
        // Next hides the round's root, which returns to the room.
        Assert.False(RoomManager.Instance.rootMatch3.gameObject.activeSelf);
    }

    /// <summary>A finger down over the first point, moved over each in turn, then lifted.</summary>
    static void Stroke(params GesturePoint[] points)
    {
        // The room camera is centred on the screen, so a point's screen position is its offset
        // from the camera plus half the screen; a point at x 1.5 with the camera at 0 on an
        // 800-wide screen is at 401.5.
        Vector3 camera = RoomManager.Instance.cameraRoom.transform.position;
        // The invariant culture keeps '.' as the decimal mark while the language test has switched
        // CurrentUICulture.
        System.Func<GesturePoint, string> over = p => string.Format(CultureInfo.InvariantCulture, "touch {0} {1}",
            p.transform.position.x - camera.x + Camera.screenWidth / 2f, p.transform.position.y - camera.y + Camera.screenHeight / 2f);
        Run(over(points[0]));
        // One frame with the finger down over the first point registers the press before any move.
        PlayerLoop.Frame();
        foreach (GesturePoint point in points) { Run(over(point)); PlayerLoop.RunFor(0.1f); }
        Run("release");
    }

    static bool Idle(HeroBase hero, string state)
    {
        // Idle requires both the named animator state and a hero that is no longer busy, so a new
        // gesture is not dropped; it gives up after 2 s.
        return PlayerLoop.RunUntil(() => hero.GetComponent<Animator>().state == state && !Field<bool>(hero, "_isBusy"), 2);
    }

    [Fact]
    public void GestureFromTheFirstPointToTheSecondMakesTheHeroSmile()
    {
        // Seeded so the hero's random idle activities happen the same way on each run.
        UnityEngine.Random.InitState(1);
        EnterRoom();
        HeroToma1 hero = (HeroToma1)HeroBase.Instance;
        Transform sphere = Field<GestureMainSphere>(hero, "gestureMainSphere").transform;
        List<GesturePoint> points = Field<List<GesturePoint>>(hero, "_listGesturePoints");

        Vector3 rest = sphere.position;
        // The mouse position moves over a point but no touch is down, so the sphere must stay
        // where it is.
        Input.mousePosition = points[0].transform.position; // no finger down: nothing moves
        PlayerLoop.RunFor(0.1f);
        Assert.Equal(rest, sphere.position);

        Stroke(points.ToArray());
        Assert.Equal("Улыбка начало", hero.GetComponent<Animator>().state);
        // After the gesture is recognised, the points it collected are cleared, so the next stroke
        // starts from nothing.
        Assert.Empty(Field<List<GesturePoint>>(hero, "_listPoints"));

        PlayerLoop.RunFor(30f); // idle activities come and go
        // The test waits for idle first, so the second stroke checks that the gesture can be
        // repeated.
        Assert.True(Idle(hero, "Ожидание"));
        Stroke(points.ToArray());
        Assert.Equal("Улыбка начало", hero.GetComponent<Animator>().state);
    }

    [Fact]
    public void Toma2JumpsAtAStrokeUpAndRefusesItWhenHungry()
    {
        UnityEngine.Random.InitState(1);
        EnterRoom(Save(p => p.nameOfHero = "Toma2"));
        HeroToma2 hero = (HeroToma2)HeroBase.Instance;
        // The bottom, centre and top points in that order make an upward stroke.
        GesturePoint[] up = new[] { "_pointBot", "_pointCenter", "_pointTop" }.Select(n => Field<GesturePoint>(hero, n)).ToArray();
        // Seven distinct points, so the list holds no duplicates.
        Assert.Equal(7, Field<List<GesturePoint>>(hero, "_listGesturePoints").Distinct().Count());
        Stroke(up);
        Assert.Equal("Прыжок", hero.GetComponent<Animator>().state);
        Assert.True(Idle(hero, "Ожидание 1"));
        // At 0.2 food the same stroke gives a refusal state instead of the jump.
        GameManager.Instance.CurrentFood = 0.2f;
        Stroke(up);
        Assert.StartsWith("Отказ", hero.GetComponent<Animator>().state);
    }

    [Fact]
    public void AWinAndTheRoomArePostedToVKAndWithoutLoginTheHudAsksForIt()
    {
        EnterRoomWith();
        // Social without a VK login shows the message that asks for a login.
        Run("call NeedsHUDManager.ClickButtonSocial");
        Message("Room_MessageNeedLogin").ClickButtonCancel();
        PlayerLoop.RunFor(1f);

        VKController.Instance.Login();
        PlayerLoop.RunFor(0.2f);
        // After logging in, Social posts the screenshot and reports success.
        Run("call NeedsHUDManager.ClickButtonSocial");
        Message("Room_MessageScreenshotPostVKSucsess").ClickButtonOk();
        PlayerLoop.RunFor(1f);

        StartRound(Match3_Item_Sprite_Set.Smile);
        Round.Win();
        WinPopup win = Shown<WinPopup>();
        BoxCollider next = Field<UIButton>(win, "_buttonNext").GetComponent<BoxCollider>();
        int coins = GameManager.Instance.CurrentCoins;
        win.ClickButtonPost();
        // Posting disables Next until the result message is dismissed.
        Assert.False(next.enabled);
        Message().ClickButtonOk();
        PlayerLoop.RunFor(0.5f);
        Assert.True(next.enabled);
        // A post after a win pays 25 coins, and its own button stays disabled afterwards.
        Assert.Equal(coins + 25, GameManager.Instance.CurrentCoins);
        Assert.False(Field<UIButton>(win, "_buttonPost").GetComponent<BoxCollider>().enabled);
    }

    [Fact]
    public void TextsAreRussianForRussianAndUkrainianSystemsAndEnglishOtherwise()
    {
        // ShopDataManager's private static _isInit is cleared so the shop texts load again in each
        // culture.
        FieldInfo shopLoaded = typeof(ShopDataManager).GetField("_isInit", BindingFlags.Static | BindingFlags.NonPublic);
        string[] ru = { "Уровень 1", "Зелёные листья" }, en = { "Level 1", "Green leaves" };
        // Ukrainian maps to the Russian texts, and German falls back to English.
        foreach ((string culture, string[] text) in new[] { ("ru-RU", ru), ("uk-UA", ru), ("de-DE", en) })
        {
            PlayerLoop.Reset(); // a new start, as the language is read once
            shopLoaded.SetValue(null, false);
            CultureInfo.CurrentUICulture = new CultureInfo(culture);
            EnterRoom();
            Run("call NeedsHUDManager.ClickButtonPlayMatch3Food");
            Assert.Equal(text[0], Field<UILabel>(Shown<StartGamePopup>(), "_labelLevel").text);
            Assert.Equal(text[1], ShopDataManager.GetItem(2, Room_ShopSection.Interior).title);
        }
        // An unknown key gives the empty string.
        Assert.Equal("", Text("No_Such_Key"));
        // Cleared again so the next test reloads the shop data instead of keeping the last
        // culture's texts.
        shopLoaded.SetValue(null, false);
    }

    [Fact]
    public void MusicPausesAndPlaysWithTheSettingAndTheHeroMutesWithSound()
    {
        EnterRoom();
        AudioSource music = Field<AudioSource>(Find<MusicManager>(), "_audioSourceMusic");
        AudioSource sounds = Field<AudioSource>(Find<MusicManager>(), "_audioSourceSounds");
        AudioSource purr = HeroBase.Instance.GetComponent<AudioSource>();
        SettingsManager settings = Find<SettingsManager>();
        // Music is already playing when the room is entered.
        Assert.True(music.isPlaying);
        settings.ClickButtonMusic(); // settings not open yet
        Assert.True(music.isPlaying);

        Run("call TopPanelManager.ClickButtonSettings");
        Shown<SettingsManager>();
        // Both toggles take effect once the settings are shown: music pauses and the hero's audio
        // source is muted.
        settings.ClickButtonMusic();
        settings.ClickButtonSound();
        Assert.False(music.isPlaying);
        Assert.True(purr.mute);
        // With sound off, the ADS click must add no one-shot, so the count is taken just before
        // it.
        int heard = sounds.oneShots.Count;
        Run("call TopPanelManager.ClickButtonADS");
        Assert.Equal(heard, sounds.oneShots.Count);
        settings.ClickButtonMusic();
        settings.ClickButtonSound();
        Assert.True(music.isPlaying);
        Assert.False(purr.mute);
        Run("call TopPanelManager.ClickButtonADS");
        // With sound on again, the last one-shot is the cash-box clip.
        Assert.Same(Field<AudioClip>(Find<MusicManager>(), "_soundCashBox2"), sounds.oneShots.Last());
    }

    // Rules the jobs above rest on.

    [Fact]
    public void NoSwapWhileABoosterIsPicked()
    {
        EnterRoomWith();
        StartRound(Match3_Item_Sprite_Set.Food);
        int steps = Round.Steps;
        // While a booster is picked, every swap is refused and no step is spent.
        Round.PlayerBonus = B.Bonus1;
        Assert.False(SwapWithMatch());
        Assert.Equal(steps, Round.Steps);
    }

    [Fact]
    public void StartGameSlotsDropUnownedAndDoubledBoostersAndPackLeft()
    {
        EnterRoomWith((B.Bonus1, 1), (B.Bonus2, 3));
        GameManager.PlayerBonus1 = B.Bonus3;
        GameManager.PlayerBonus2 = GameManager.PlayerBonus3 = B.Bonus1;
        Run("call NeedsHUDManager.ClickButtonPlayMatch3Smile");
        Shown<StartGamePopup>();
        // From (Bonus3, Bonus1, Bonus1) with only Bonus1 and Bonus2 owned, the popup shows
        // (Bonus2, Bonus1, None): the unowned Bonus3 and the second Bonus1 are gone.
        Assert.Equal(new[] { B.Bonus2, B.Bonus1, B.None }, Slots());
    }

    [Fact]
    public void ABoosterReleasedOnABlockedCellIsRefusedAndKept()
    {
        EnterRoomWith((B.Bonus3, 1));
        GameManager.PlayerBonus1 = B.Bonus3;
        Match3Mode().LoadMap("Match3/Maps/Map4");
        Assert.True(Playing());
        Settle();
        int score = Round.Score;
        // First throws if Map4 has no blocked cell that holds an item.
        Match3_Cell blocked = Board.listCells.First(c => c.block != Match3_Cell_Block.Null && c.Item != null);
        UseBooster(1, "Match3_Cell[X=" + blocked.X + ",Y=" + blocked.Y + "].Item");
        // The booster is refused: the pick is cleared, the count is kept and no score is added.
        Assert.Equal(B.None, Round.PlayerBonus);
        Assert.Equal(1, GameManager.Instance.inventory.GetPlayerBonusCount(B.Bonus3));
        Assert.Equal(score, Round.Score);
    }
}
