/*
 * Checks the game's data files against what its source code asks for. Code joins every .cs file
 * under Src so that regexes can pull out the text keys and prefab paths the code names, and each
 * one found must then exist in the English and Russian localization or in Resources. Other tests
 * walk every level's maps, check each shop category's free defaults and priced items, and load a
 * map's fractional time under a culture that writes decimals with a comma.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Match3;
using Room;
using UnityEngine;
using Xunit;

/// <summary>The data the game loads by name holds what its code asks for.</summary>
public class DataTests : GameTest
{
    /// <summary>
    /// Four directories up from the test output folder, then src.
    /// </summary>
    static readonly string Src = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src"));
    /// <summary>
    /// Read again on every access, so each test that uses it scans all the source files anew.
    /// </summary>
    static string Code { get { return string.Join("\n", Directory.GetFiles(Src, "*.cs", SearchOption.AllDirectories).Select(File.ReadAllText)); } }

    [Fact]
    public void EveryLevelHasItsMapsAndEveryMapLoads()
    {
        ExperienceManager experience = new ExperienceManager();
        DataLoader.LoadLevelData(out List<LevelData> levels);
        // There must be more levels than the index LEVEL_GROW_UP_TOMA2, so that index is a real
        // level. IsHighLevel must be true for the last index and false for that one.
        Assert.True(levels.Count > Room_ConstContainer.LEVEL_GROW_UP_TOMA2);
        Assert.True(experience.IsHighLevel(levels.Count - 1));
        Assert.False(experience.IsHighLevel(Room_ConstContainer.LEVEL_GROW_UP_TOMA2));
        // Starts at 1, so index 0 is not checked. A map is valid only with one non-null cell per
        // grid slot (e.g. 8 by 9 needs 72), at least one item type, and its own name as MapName.
        for (int i = 1; i < levels.Count; i++)
        {
            LevelData level = experience.GetLevelData(i);
            Assert.NotEmpty(level.listNeedsGames);
            if (i < levels.Count - 1) Assert.True(level.listLevelUpGames.Count >= 2);
            foreach (string map in level.listNeedsGames.Concat(level.listLevelUpGames))
            {
                Match3_MapData data = Match3_Manager.LoadMapData(level.path + map);
                Assert.Equal(data.MapWidth * data.MapHeight, data.ListCellsData.Count(c => c != null));
                Assert.NotEmpty(data.ListItemTypes);
                Assert.Equal(map, data.MapName);
            }
        }
    }

    [Fact]
    public void AMapsFractionalTimeLoadsUnderACommaCulture()
    {
        // Restored in finally, so a failed assert does not leave ru-RU as the culture for the
        // tests that follow.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
        try { Assert.Equal(45.5f, Match3_Manager.LoadMapData("TestMaps/Timed").Time); }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void EveryTextTheCodeAsksForHasEnglishAndRussian()
    {
        // The lazy match takes the first quoted identifier after GetText( and before the next
        // semicolon. Keys ending in an underscore are dropped: for GetText("Room_Message_" + n)
        // the found key Room_Message_ is skipped.
        HashSet<string> keys = new HashSet<string>(Regex.Matches(Code, "GetText\\s*\\([^;]*?\"([A-Za-z0-9_]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).Where(k => !k.EndsWith("_")));
        // Also catches quoted keys with one of three prefixes anywhere in the code, outside
        // GetText, such as "MessageWin_2".
        foreach (string key in Regex.Matches(Code, "\"([A-Za-z0-9]+_[A-Za-z0-9_]+)\"").Cast<Match>().Select(m => m.Groups[1].Value))
            if (key.StartsWith("Tutorial_1_Text") || key.StartsWith("Room_Message") || key.StartsWith("MessageWin_")) keys.Add(key);
        for (int i = 1; i <= 4; i++) keys.Add("Notification_" + i);
        // Stops the test from passing with nothing checked if the regexes stop matching.
        Assert.True(keys.Count > 50);
        foreach (SystemLanguage language in new[] { SystemLanguage.English, SystemLanguage.Russian })
        {
            DataLoader.LoadLocalization(out Dictionary<string, string> texts, language);
            foreach (string key in keys)
                Assert.False(string.IsNullOrEmpty(texts.GetValueOrDefault(key)), language + " " + key);
        }
    }

    [Fact]
    public void EveryShopCategoryHasItsDefaultsAndItemsForSale()
    {
        foreach (Room_ShopSection section in Enum.GetValues(typeof(Room_ShopSection)))
        {
            // Interior uses the room categories, and every other section uses the four clothing
            // categories.
            string[] categories = section == Room_ShopSection.Interior ? new[] { "Wall", "Floor", "Carpet", "Curtain" } : new[] { "Hat", "Glasses", "Mouth", "Clothes" };
            foreach (string category in categories)
            {
                List<ShopItem> items = ShopDataManager.GetCategory(section, category);
                Assert.True(items.Count(x => x.price > 0) >= 2, section + " " + category);
                Assert.All(items, x => Assert.False(string.IsNullOrEmpty(x.title)));
            }
        }
        // Ids that must cost nothing in each section.
        foreach (int id in new[] { 1, 101, 201, 301 }) Assert.Equal(0, ShopDataManager.GetItem(id, Room_ShopSection.Interior).price);
        foreach (int id in new[] { 100, 140, 160 }) Assert.Equal(0, ShopDataManager.GetItem(id, Room_ShopSection.ClothesToma1).price);
        foreach (int id in new[] { 220, 240, 260 }) Assert.Equal(0, ShopDataManager.GetItem(id, Room_ShopSection.ClothesToma2).price);
        foreach (int id in new[] { 400, 420, 440, 460 }) Assert.Equal(0, ShopDataManager.GetItem(id, Room_ShopSection.ClothesToma4).price);
    }

    [Fact]
    public void EveryPrefabTheCodeLoadsCarriesWhatItsCallerAsks()
    {
        // Prefabs whose root must carry the given component. These are loaded even when the scan
        // does not find them.
        Dictionary<string, Type> prefabs = new Dictionary<string, Type>
        {
            { "Room/Prefabs/Toma1", typeof(HeroToma1) }, { "Room/Prefabs/Toma2", typeof(HeroToma2) }, { "Room/Prefabs/Toma4", typeof(HeroToma4) },
            { "Room/Prefabs/MusicManager", typeof(MusicManager) }, { "Room/Prefabs/FBController", typeof(FBController) }, { "Room/Prefabs/VKController", typeof(VKController) },
            { "Match3/Prefabs/TaskItemStep", typeof(Match3_TaskItemStep) }, { "Match3/Prefabs/TaskScoreStep", typeof(Match3_TaskScoreStep) },
            { "Match3/Prefabs/TaskCellBlockStep", typeof(Match3_TaskCellBlockStep) }, { "Particles/Prefabs/StarsNonGravity", typeof(ParticleSystem) },
            { "Particles/Prefabs/Match3_ElectricityBoltTexture", typeof(UITexture) },
        };
        // Group 3 is the path string in a Load( or InstanceObject<T>( call with a /Prefabs/
        // segment, e.g. Room/Prefabs/Toma1. Distinct drops paths that are found twice or are also
        // in the table.
        foreach (string path in Regex.Matches(Code, "(Load|InstanceObject(<\\w+>)?)\\s*\\(\\s*\"([A-Za-z0-9_/]+/Prefabs/[A-Za-z0-9_]+)\"").Cast<Match>().Select(m => m.Groups[3].Value).Concat(prefabs.Keys).Distinct())
        {
            GameObject prefab = Resources.Load(path) as GameObject;
            Assert.True(prefab != null, path);
            if (prefabs.TryGetValue(path, out Type type)) Assert.NotNull(prefab.GetComponent(type));
        }
        // Private lists inside two of the prefabs, read by field name: Toma1 needs exactly two
        // gesture points, and MusicManager needs at least one crash-box sound.
        Assert.Equal(2, Field<List<GesturePoint>>(Resources.Load<GameObject>("Room/Prefabs/Toma1").GetComponent<HeroToma1>(), "_listGesturePoints").Count);
        Assert.NotEmpty(Field<List<AudioClip>>(Resources.Load<GameObject>("Room/Prefabs/MusicManager").GetComponent<MusicManager>(), "_listCrashBoxSounds"));
    }
}
