/*
 * Keeps the player's running progress in one live instance: coins, crystals, level and experience,
 * stored in an encoded integer form, plus food, health and smile needs held between 0 and 1. Start
 * spawns the hero and restores progress from DataLoader.LoadedProgressData. After that,
 * FixedUpdate drains the needs each real minute, while match-3 wins, ads and level-ups add to or
 * take from them. Changes are announced through static Action events. Losing focus or quitting
 * saves a GetCurrentProgressData snapshot and schedules a reminder notification, which regaining
 * focus cancels.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using Match3;
using Room;
using System;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    #region Events

    /// <summary>
    /// Each event is raised only after a null check, so raising it with no subscribers does
    /// nothing.
    /// </summary>
    public static Action<int> OnHeroLevelChange;
    public static Action<int, int> OnHeroLevelUp;
    public static Action<int> OnExperienceChange;
    public static Action<int, int> OnExperienceAdd;
    public static Action OnHeroGrowUp;
    public static Action<int> OnCoinsCountChange;
    public static Action<int> OnCrystalsCountChange;
    public static Action<float, float, float> OnNeedChanged;
    public static Action<float> OnFoodChanged;
    public static Action<float> OnHealthChanged;
	public static Action<float> OnSmileChanged;
	
	public static bool isTutorial = false;
	public static Match3_PlayerBonus PlayerBonus1;
	public static Match3_PlayerBonus PlayerBonus2;
	public static Match3_PlayerBonus PlayerBonus3;
	/// <summary>
	/// LoadMatch3 assigns this to the kind of game being started.
	/// </summary>
	public static Match3_Item_Sprite_Set SpriteSet;

    #endregion

    /// <summary>
    /// The first GameManager to wake sets this, and any later one destroys itself in Awake.
    /// </summary>
    private static GameManager _instance = null;

    private Inventory _inventory;
    private ExperienceManager _experience;
    /// <summary>
    /// These six codes hold (value - 7) * 4 and are read back as code * 0.25 + 7, truncated to int.
    /// Until InitProgress overwrites them, they read as level 7 (1 gives 7.25, truncated to 7),
    /// experience 0 (-28 gives 0), and 44 coins and crystals (150 gives 44.5, truncated to 44).
    /// </summary>
    private int _currentLevelCode = 1;
    private int _currentExperienceCode = -28;
    private int _currentCoinsCode = 150;
    private int _currentCrystalsCode = 150;
    private int _currentCoinsSpentOnClothesCode = 0;
    private int _currentCrystalsSpentOnClothesCode = 0;

    /// <summary>
    /// Real-time mark up to which need decay has already been applied; FixedUpdate moves it forward
    /// only in whole 60-second steps.
    /// </summary>
    private float _timeNeedsUpdate = 0f;
    private float _currentHealth = 1f;
    private float _currentFood = 1f;
    private float _currentSmile = 1f;

    /// <summary>
    /// Name of the last Education map won; GetMapPath picks the map after it, and SetLevel clears
    /// the name whenever the level changes.
    /// </summary>
    private string _lastMapLevelUpDoneName = string.Empty;

    public static GameManager Instance { get { return _instance; } }

    /// <summary>
    /// LoadMatch3 sets this; it is empty when no map was available.
    /// </summary>
    public string CurrentMapPath { get; protected set; }

    /// <summary>
    /// Read-only; only SetLevel and InitLevel write the stored level.
    /// </summary>
    public int CurrentLevel { get { return (int)(_currentLevelCode * 0.25f + 7f); } }

    public int CurrentExperience { get { return (int)(_currentExperienceCode * 0.25f + 7f); } }

    public int CurrentCoins
    {
        get { return (int)(_currentCoinsCode * 0.25f + 7f); }
        protected set
        {
            // Setting 50 stores (50 - 7) * 4 = 172, and the getter returns 172 * 0.25 + 7 = 50;
            // subscribers receive the plain value, not the code.
            _currentCoinsCode = (value - 7) * 4;
            if (OnCoinsCountChange != null)
                OnCoinsCountChange(value);
        }
    }

    public int CurrentCoinsSpentOnClothes
    {
        get { return (int)(_currentCoinsSpentOnClothesCode * 0.25f + 7f); }
        protected set { _currentCoinsSpentOnClothesCode = (value - 7) * 4; }
    }

    public int CurrentCrystals
    {
        get { return (int)(_currentCrystalsCode * 0.25f + 7f); }
        protected set
            {
                _currentCrystalsCode = (value - 7) * 4;
                if (OnCrystalsCountChange != null)
                    OnCrystalsCountChange(value);
            }
    }

    public int CurrentCrystalsSpentOnClothes
    {
        get { return (int)(_currentCrystalsSpentOnClothesCode * 0.25f + 7f); }
        protected set { _currentCrystalsSpentOnClothesCode = (value - 7) * 4; }
    }

    public float CurrentFood
    {
        get { return _currentFood; }
        set
        {
            // The clamp stops a decrease at 0 and a win bonus at 1. OnNeedChanged receives all
            // three needs first, and then the specific event receives the new value alone; the
            // health and smile setters follow the same pattern.
            _currentFood = Mathf.Clamp(value, 0f, 1f);
            if (OnNeedChanged != null)
                OnNeedChanged(_currentFood, _currentHealth, _currentSmile);
            if (OnFoodChanged != null)
                OnFoodChanged(_currentFood);
        }
    }

    public float CurrentHealth
    {
        get { return _currentHealth; }
        set
        {
            _currentHealth = Mathf.Clamp(value, 0f, 1f);
            if (OnNeedChanged != null)
                OnNeedChanged(_currentFood, _currentHealth, _currentSmile);
            if (OnHealthChanged != null)
                OnHealthChanged(_currentHealth);
        }
    }

    public float CurrentSmile
    {
        get { return _currentSmile; }
        set
        {
            _currentSmile = Mathf.Clamp(value, 0f, 1f);
            if (OnNeedChanged != null)
                OnNeedChanged(_currentFood, _currentHealth, _currentSmile);
            if (OnSmileChanged != null)
                OnSmileChanged(_currentSmile);
        }
    }

    public Inventory inventory
    {
        get
        {
            // The inventory is created on first access, so this getter never returns null.
            if (_inventory == null)
                _inventory = new Inventory();
            return _inventory;
        }
    }
    public ExperienceManager experience
    {
        get
        {
            if (_experience == null)
                _experience = new ExperienceManager();
            return _experience;
        }
    }

    private void Awake()
    {
        if (_instance == null)
            _instance = this;
        else if (_instance != this)
        {
            Destroy(gameObject);
            return;
        }
    }
	
    private void Start()
    {
        // Any reminder scheduled at the last exit is cancelled because the game is running again.
        DestroyLocalNotifications();
        // Starts the decay clock now; InitProgress separately applies the decay for the time the
        // game was closed, using the saved date.
        _timeNeedsUpdate = Time.realtimeSinceStartup;
        MiniGameHelper.InstanceObject<GameObject>(Room_ConstContainer.GetHeroPrefabPath(DataLoader.LoadedProgressData.nameOfHero));
        // InitProgress dresses the hero through HeroBase.Instance, so the hero prefab is spawned
        // on the line before it.
        InitProgress(DataLoader.LoadedProgressData);
    }

    private void OnEnable()
    {
        ADSManager.OnShowingFinished += OnShowADSFinished;
        Match3_Manager.OnWin += OnWin;
    }

    private void OnDisable()
    {
        ADSManager.OnShowingFinished -= OnShowADSFinished;
        Match3_Manager.OnWin -= OnWin;
    }

    /// <summary>
    /// Applies need decay for each whole real minute. With 130 seconds elapsed, the loop runs
    /// twice, timeUpdate is 2, the mark advances by 120, and the remaining 10 seconds carry into
    /// the next call. Minutes that pass while FixedUpdate isn't called are applied together on the
    /// next call.
    /// </summary>
    private void FixedUpdate()
    {
        float time; 
        time = Time.realtimeSinceStartup - _timeNeedsUpdate;
        if (time >= 60)
        {
            int timeUpdate = 0;
            while (time >= 60)
            {
                time -= 60;
                _timeNeedsUpdate += 60;
                timeUpdate++;
            }
            CurrentFood -= timeUpdate * Room_ConstContainer.NEED_FOR_FOOD_DECREASE_INMINUTE;
            CurrentSmile -= timeUpdate * Room_ConstContainer.NEED_FOR_SMILE_DECREASE_INMINUTE;
            CurrentHealth -= timeUpdate * Room_ConstContainer.NEED_FOR_HEALTH_DECREASE_INMINUTE;
        }
    }

    /// <summary>
    /// Losing focus saves first and then schedules the reminder; regaining focus cancels it.
    /// </summary>
    private void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus)
        {
            DestroyLocalNotifications();
        }
        else 
        {
            DataLoader.SaveProgress(GetCurrentProgressData());
            CreateLocalNotifications();
        }
    }

    private void OnApplicationQuit()
    {
        DataLoader.SaveProgress(GetCurrentProgressData());
        CreateLocalNotifications();
    }

    /// <summary>
    /// Pass a negative count to spend. With isClothesBuyed, the spent counter moves the opposite
    /// way, so spending -30 on clothes raises it by 30. HeroGrowUp passes the positive total with
    /// true, which refunds it and returns the counter to 0. The cash sound plays only on a gain.
    /// </summary>
    public void ChangeCoinsCount(int count, bool isClothesBuyed = false)
    {
        CurrentCoins += count;
        if (isClothesBuyed)
            CurrentCoinsSpentOnClothes -= count;
        if (count > 0)
            MusicManager.PlayOneShot(Room_AudioClipType.CashBox2);
    }

    public void ChangeCrystalsCount(int count, bool isClothesBuyed = false)
    {
        CurrentCrystals += count;
        if (isClothesBuyed)
            CurrentCrystalsSpentOnClothes -= count;
        if (count > 0)
            MusicManager.PlayOneShot(Room_AudioClipType.CashBox2);
    }

    /// <summary>
    /// Experience is cumulative: the level rises while the new total reaches the global threshold
    /// of the next level. For example, at level 3 with thresholds of 100 and 250 for levels 4 and
    /// 5, a total of 260 gives level 5. Zero returns without events, and a negative value lowers
    /// experience but never the level.
    /// </summary>
    public void AddExperience(int value)
    {
        if (value == 0) return;
        int newValue = CurrentExperience + value;
        _currentExperienceCode = (newValue - 7) * 4;
        if (OnExperienceAdd != null)
            OnExperienceAdd(newValue, value);
        if (OnExperienceChange != null)
            OnExperienceChange(newValue);
        int levelPredict = CurrentLevel;
        while (newValue >= experience.GetGlobalExperienceForCurrentLevel(levelPredict + 1))
        {
            levelPredict++;
        }
        if (levelPredict != CurrentLevel)
            SetLevel(levelPredict);
    }

    /// <summary>
    /// Overwrites the saved progress with the defaults, resets bonuses through NetManager and loads
    /// the main menu scene.
    /// </summary>
    public void StartNewGame()
    {
        ProgressData defaultData;
        DataLoader.LoadDefaultProgress(out defaultData);
        DataLoader.SaveProgress(defaultData);
        NetManager.Instance.ResetBonuses();
        SceneManager.LoadScene(Room_ConstContainer.SCENE_MAINMENU_NAME);
    }

    /// <summary>
    /// Advances the hero one stage, from Toma1 to Toma2 or from Toma2 to Toma4; with no hero, or a
    /// Toma4 hero, nothing happens. The old hero is destroyed before the replacement is spawned in
    /// the room and dressed. Everything spent on clothes is then refunded, and progress is saved
    /// before OnHeroGrowUp fires.
    /// </summary>
    public void HeroGrowUp()
    {
        if (HeroBase.Instance == null || HeroBase.Instance is HeroToma4) return;
        string nextHeroName = HeroBase.Instance is HeroToma2 ? Room_ConstContainer.TOMA4_NAME_OF_HERO : HeroBase.Instance is HeroToma1 ? Room_ConstContainer.TOMA2_NAME_OF_HERO : string.Empty;
        if (string.IsNullOrEmpty(nextHeroName)) return;
        HeroBase.DestroyInstance();
		RoomObject lRoom = RoomObject.Instance;
		MiniGameHelper.InstanceObject<GameObject>(Room_ConstContainer.PARTICLE_GROWUP_PATH, lRoom.transform);
		HeroBase lNewHero = MiniGameHelper.InstanceObject<HeroBase>(Room_ConstContainer.GetHeroPrefabPath(nextHeroName), lRoom.transform);
        bool isNextToma2 = lNewHero is HeroToma2;
        Room_ShopSection lSection = isNextToma2 ? Room_ShopSection.ClothesToma2 : Room_ShopSection.ClothesToma4;
        // An ID of -1 leaves the Toma2 hero without a hat; the other IDs are the starting items of
        // the new hero's section.
        lNewHero.SetCurrent(isNextToma2 ? -1 : 400, lSection, Room_ClothesType.Hats);
        lNewHero.SetCurrent(isNextToma2 ? 220 : 420, lSection, Room_ClothesType.Glasses);
        lNewHero.SetCurrent(isNextToma2 ? 240 : 440, lSection, Room_ClothesType.Mouth);
        lNewHero.SetCurrent(isNextToma2 ? 260 : 460, lSection, Room_ClothesType.Clothes);
        ChangeCoinsCount(CurrentCoinsSpentOnClothes, true);
        ChangeCrystalsCount(CurrentCrystalsSpentOnClothes, true);
        DataLoader.SaveProgress(GetCurrentProgressData());
        if (OnHeroGrowUp != null)
            OnHeroGrowUp();
    }

    /// <summary>
    /// Any empty hero or room slot is written as -1; for hero slots, InitProgress turns that into
    /// the stage's default item. Both HeroBase.Instance and RoomObject.Instance are dereferenced,
    /// so both must exist when this runs.
    /// </summary>
    public ProgressData GetCurrentProgressData()
    {
        var data = new ProgressData();
        //coins
        data.currentCoins = CurrentCoins;
        data.currentCoinsSpentOnClothes = CurrentCoinsSpentOnClothes;
        //crystals
        data.currentDiamonds = CurrentCrystals;
        data.currentDiamondsSpentOnClothes = CurrentCrystalsSpentOnClothes;
        //level
        data.currentLevel = CurrentLevel;
        data.currentProgressLevel = CurrentExperience;
        //needs
        data.currentHealth = CurrentHealth;
        data.currentFood = CurrentFood;
        data.currentSmile = CurrentSmile;
        //time
        data.dateSave = DateTime.Now;
        //lastMapDoneName
        data.lastMapLevelUpDoneName = _lastMapLevelUpDoneName;
        //tutorial
        data.tutorial1Finished = DataLoader.LoadedProgressData.tutorial1Finished;
        //hero
        HeroBase lHeroController = HeroBase.Instance;
        data.nameOfHero = lHeroController.GetHeroName();
        data.currentHeroHatID = lHeroController.currentHat != null ? lHeroController.currentHat.ID : -1;
        data.currentHeroGlassesID = lHeroController.currentGlasses != null ? lHeroController.currentGlasses.ID : -1;
        data.currentHeroMouthID = lHeroController.currentMouth != null ? lHeroController.currentMouth.ID : -1;
        data.currentHeroClothesID = lHeroController.currentClothes != null ? lHeroController.currentClothes.ID : -1;
        //room
        RoomObject lRoomController = RoomObject.Instance;
        data.currentRoomWallID = lRoomController.CurrentWall != null ? lRoomController.CurrentWall.ID : -1;
        data.currentRoomFloorID = lRoomController.CurrentFloor != null ? lRoomController.CurrentFloor.ID : -1;
        data.currentRoomCarpetID = lRoomController.CurrentCarpet != null ? lRoomController.CurrentCarpet.ID : -1;
        data.currentRoomWindowID = lRoomController.CurrentCurtain != null ? lRoomController.CurrentCurtain.ID : -1;
        //inventory clothes
        for (int i = 0; i < inventory.CountClothes; i++)
        {
            data.listInventoryClothesID.Add(inventory.GetClothesID(i));
        }
        //inventory interior
        for (int i = 0; i < inventory.CountInterior; i++)
        {
            data.listInventoryInteriorID.Add(inventory.GetInteriorID(i));
        }
        //bonuses
        data.listBonuses.Add(new ProgressDataBonuses() { bonus = Match3_PlayerBonus.Bonus1, count = inventory.GetPlayerBonusCount(Match3_PlayerBonus.Bonus1) });
        data.listBonuses.Add(new ProgressDataBonuses() { bonus = Match3_PlayerBonus.Bonus2, count = inventory.GetPlayerBonusCount(Match3_PlayerBonus.Bonus2) });
        data.listBonuses.Add(new ProgressDataBonuses() { bonus = Match3_PlayerBonus.Bonus3, count = inventory.GetPlayerBonusCount(Match3_PlayerBonus.Bonus3) });
        data.listBonuses.Add(new ProgressDataBonuses() { bonus = Match3_PlayerBonus.Bonus4, count = inventory.GetPlayerBonusCount(Match3_PlayerBonus.Bonus4) });
        data.listBonuses.Add(new ProgressDataBonuses() { bonus = Match3_PlayerBonus.Bonus5, count = inventory.GetPlayerBonusCount(Match3_PlayerBonus.Bonus5) });
        return data;
    }

    /// <summary>
    /// When GetMapPath returns an empty path, a message popup with a single OK button is shown
    /// instead of entering match-3 mode.
    /// </summary>
    public void LoadMatch3(Match3_Item_Sprite_Set set)
    {
		SpriteSet = set;
        CurrentMapPath = GetMapPath(set);
        if (!string.IsNullOrEmpty(CurrentMapPath))
            RoomManager.Instance.SetMatch3Mode();
        else
        {
            object[] lMessage = {
                                    LocalizationManager.Instance.GetText("Room_MessageMaxHeroLevel"),
                                    new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageOK"), 0f),
                                    new MessageManager.MessageButtonSettings(false, string.Empty, 0f)
                                 };
            RoomManager.Instance.ShowPopup(PopupType.Message, 0, lMessage, null, null, false);
        }
    }

    /// <summary>
    /// For Education, IndexOf returns -1 for an empty or unknown last name, so play starts at index
    /// 0, and the clamp keeps replaying the final map: with maps a, b and c and c last won, index 3
    /// is clamped to 2. Other kinds pick a random needs game, taken half the time from the previous
    /// level once the level is above 1.
    /// </summary>
    string GetMapPath (Match3_Item_Sprite_Set set)
    {
        LevelData lLevelData = experience.GetLevelData(CurrentLevel);
        if (lLevelData == null)
        {
            Debug.LogError("Empty Level Data");
            return string.Empty;
        }
        switch (set)
        {
            case Match3_Item_Sprite_Set.Education:
                if (lLevelData.listLevelUpGames.Count == 0)
                    return string.Empty;
                int nextMapIndex = lLevelData.listLevelUpGames.IndexOf(_lastMapLevelUpDoneName) + 1;
                nextMapIndex = Mathf.Clamp(nextMapIndex, 0, lLevelData.listLevelUpGames.Count - 1);
                return lLevelData.path + lLevelData.listLevelUpGames[nextMapIndex];
            default: 
                if (CurrentLevel > 1 && UnityEngine.Random.Range(0, 2) == 0)
                {
                    LevelData lLevelDataPrevious = experience.GetLevelData(CurrentLevel - 1);
                    return lLevelDataPrevious.path + lLevelDataPrevious.listNeedsGames[UnityEngine.Random.Range(0, lLevelDataPrevious.listNeedsGames.Count)];
                }
                return lLevelData.path + lLevelData.listNeedsGames[UnityEngine.Random.Range(0, lLevelData.listNeedsGames.Count)];
        }
    }

    /// <summary>
    /// Restores a snapshot through the setters, so every change event fires. Needs also lose decay
    /// for the minutes since dateSave: for example, food saved at 0.8, after 100 minutes at 0.002
    /// per minute, becomes 0.6.
    /// </summary>
    public void InitProgress(ProgressData data)
    {
        CurrentCoins = data.currentCoins;
        CurrentCoinsSpentOnClothes = data.currentCoinsSpentOnClothes;
        CurrentCrystals = data.currentDiamonds;
        CurrentCrystalsSpentOnClothes = data.currentDiamondsSpentOnClothes;
        InitLevel(data.currentLevel);
        InitExperience(data.currentProgressLevel);
        float timePassed = (float)(DateTime.Now - data.dateSave).TotalMinutes;
        CurrentHealth = data.currentHealth - timePassed * Room_ConstContainer.NEED_FOR_HEALTH_DECREASE_INMINUTE;
        CurrentFood = data.currentFood - timePassed * Room_ConstContainer.NEED_FOR_FOOD_DECREASE_INMINUTE;
        CurrentSmile = data.currentSmile - timePassed * Room_ConstContainer.NEED_FOR_SMILE_DECREASE_INMINUTE;
        _lastMapLevelUpDoneName = data.lastMapLevelUpDoneName;
        HeroBase lHero = HeroBase.Instance;
        Room_ShopSection lSection = lHero.GetShopSection();
        // A negative slot means empty and is replaced by the section's starting item, such as hat
        // 100 for Toma1 or 400 for Toma4; Toma2 gets -1 and stays without a hat.
        if (data.currentHeroHatID < 0) data.currentHeroHatID = (lSection == Room_ShopSection.ClothesToma1) ? 100 : (lSection == Room_ShopSection.ClothesToma4) ? 400 : -1;
        if (data.currentHeroGlassesID < 0) data.currentHeroGlassesID = (lSection == Room_ShopSection.ClothesToma2) ? 220 : (lSection == Room_ShopSection.ClothesToma4) ? 420 : -1;
        if (data.currentHeroMouthID < 0) data.currentHeroMouthID = (lSection == Room_ShopSection.ClothesToma1) ? 140 : (lSection == Room_ShopSection.ClothesToma2) ? 240 : (lSection == Room_ShopSection.ClothesToma4) ? 440 : -1;
        if (data.currentHeroClothesID < 0) data.currentHeroClothesID = (lSection == Room_ShopSection.ClothesToma1) ? 160 : (lSection == Room_ShopSection.ClothesToma2) ? 260 : (lSection == Room_ShopSection.ClothesToma4) ? 460 : -1;
        lHero.SetCurrent(data.currentHeroHatID, lSection, Room_ClothesType.Hats);
        lHero.SetCurrent(data.currentHeroGlassesID, lSection, Room_ClothesType.Glasses);
        lHero.SetCurrent(data.currentHeroMouthID, lSection, Room_ClothesType.Mouth);
        lHero.SetCurrent(data.currentHeroClothesID, lSection, Room_ClothesType.Clothes);
        RoomObject lRoom = RoomObject.Instance;
        lRoom.SetCurrent(data.currentRoomWallID, Room_InteriorType.Wall, true);
		lRoom.SetCurrent(data.currentRoomFloorID, Room_InteriorType.Floor, true);
		lRoom.SetCurrent(data.currentRoomCarpetID, Room_InteriorType.Carpet, true);
		lRoom.SetCurrent(data.currentRoomWindowID, Room_InteriorType.Window, true);
        foreach (int clothesID in data.listInventoryClothesID)
        {
            inventory.AddClothes(clothesID);
        }
		foreach (int interiorID in data.listInventoryInteriorID)
        {
            inventory.AddInterior(interiorID);
        }
        foreach (ProgressDataBonuses bonusData in data.listBonuses)
        {
            inventory.AddPlayerBonus(bonusData.bonus, bonusData.count);
        }
    }

    /// <summary>
    /// Going from level 3 to 5 grants the gifts of levels 4 and 5, with a popup for each level that
    /// has any, and then applies need penalties multiplied by 2. The loop reads the old
    /// CurrentLevel, so it must run before the code is replaced. A drop in level skips the gifts,
    /// the penalties and OnHeroLevelUp.
    /// </summary>
    void SetLevel(int value)
    {
        int offset = value - CurrentLevel;
        for (int i = CurrentLevel + 1; i <= value; i++)
        { 
            LevelData data = experience.GetLevelData(i);
            foreach (Gift gift in data.listTakeLevelGifts)
            {
                gift.GetToPlayer();
            }
            if (data.listTakeLevelGifts.Count > 0)
	            RoomManager.Instance.ShowPopup(PopupType.LevelUpBonuses, 0, new object[] { LocalizationManager.Instance.GetText("LevelUpBonuses_TitleWin"), data.listTakeLevelGifts }, null, null, true);
        }
        _currentLevelCode = (value - 7) * 4;
        if (OnHeroLevelChange != null)
            OnHeroLevelChange(value);
        if (offset != 0)
            _lastMapLevelUpDoneName = string.Empty;
        if (offset > 0)
        {
            CurrentFood -= Room_ConstContainer.NEED_FOR_FOOD_DECREASE_ONLEVELUP * offset;
            CurrentHealth -= Room_ConstContainer.NEED_FOR_HEALTH_DECREASE_ONLEVELUP * offset;
            CurrentSmile -= Room_ConstContainer.NEED_FOR_SMILE_DECREASE_ONLEVELUP * offset;
            if (OnHeroLevelUp != null)
                OnHeroLevelUp(value, offset);
        }
    }

    /// <summary>
    /// Used when loading: it sets the level without the gifts, penalties or map reset that SetLevel
    /// applies.
    /// </summary>
    void InitLevel(int value)
    {
        _currentLevelCode = (value - 7) * 4;
        if (OnHeroLevelChange != null)
            OnHeroLevelChange(value);
    }

    void InitExperience(int value)
    {
        _currentExperienceCode = (value - 7) * 4;
        if (OnExperienceChange != null)
            OnExperienceChange(value);
    }

    /// <summary>
    /// The map name is stored after AddExperience. After a level-up, it therefore names a map from
    /// the previous level's list, and play starts at the new list's first map unless that list
    /// contains the same name.
    /// </summary>
    void OnWin(Match3_Item_Sprite_Set set, Match3_MapData mapData)
    {
        switch (set)
        {
            case Match3_Item_Sprite_Set.Education:
                AddExperience(mapData.Experience);
                _lastMapLevelUpDoneName = mapData.MapName;
                break;
            case Match3_Item_Sprite_Set.Food:
                CurrentFood += Match3_ConstContainer.NEED_FOR_FOOD_INCREASE_FOR_WIN;
                break;
            case Match3_Item_Sprite_Set.Smile:
                CurrentSmile += Match3_ConstContainer.NEED_FOR_SMILE_INCREASE_FOR_WIN;
                break;
            case Match3_Item_Sprite_Set.Health:
                CurrentHealth += Match3_ConstContainer.NEED_FOR_HEALTH_INCREASE_FOR_WIN;
                break;
        }
    }

    /// <summary>
    /// Only a fully watched ad pays 15 coins.
    /// </summary>
    private void OnShowADSFinished(ShowResult result)
    {
        if (result == ShowResult.Finished)
        {
            ChangeCoinsCount(15, false);
        }
    }
    /// <summary>
    /// The message key is Notification_1 to Notification_4, because the int overload of
    /// Random.Range excludes its upper bound of 5.
    /// </summary>
    void CreateLocalNotifications()
    {
        Debug.Log("Create local notifications");
        GCMHelper.AddOneLocal("1", "28800", "app", "TaM", LocalizationManager.Instance.GetText("Notification_" + UnityEngine.Random.Range(1, 5).ToString()), "true", "notification");
    }

    void DestroyLocalNotifications()
    {
        Debug.Log("Destroy local notifications");
        GCMHelper.RemoveOneAllLocal();
    }
}
