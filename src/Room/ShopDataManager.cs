/*
 * Serves shop items for four sections. Every section's categories load once, on first use, into
 * static fields that last for the rest of the run. Both public lookups call Init first, so callers
 * need no setup order. GetCategory returns one category's list by section and name, and GetItem
 * scans one section's categories for an ID. ShopItem holds one entry's data, which only its
 * constructor or a subclass can set.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Room
{
    public static class ShopDataManager
    {
        /// <summary>
        /// Flat lists of every interior item and of every clothes item across the three clothes
        /// sections, sorted by ascending ID and filled by Init.
        /// </summary>
        private static List<ShopItem> _listInteriorItems = null;
        private static List<ShopItem> _listClothesItems;

        /// <summary>
        /// Per-section maps from category name to that category's items, as produced by DataLoader.
        /// </summary>
        private static Dictionary<string, List<ShopItem>> _dicInterior;
        private static Dictionary<string, List<ShopItem>> _dicClothesToma1;
        private static Dictionary<string, List<ShopItem>> _dicClothesToma2;
        private static Dictionary<string, List<ShopItem>> _dicClothesToma4;

        /// <summary>
        /// Set only at the very end of Init, so loading runs once per process. The system language
        /// read on that first call is kept for every later lookup.
        /// </summary>
        private static bool _isInit = false;


        /// <summary>
        /// Returns the cached list itself, not a copy, so a caller that changes it changes what
        /// later calls see. An unmatched section, a null map or a missing category gives a fresh
        /// empty list instead.
        /// </summary>
        public static List<ShopItem> GetCategory(Room_ShopSection section, string category)
        {
            Init();

            switch (section)
            {
                case Room_ShopSection.Interior:
                    return _dicInterior != null && _dicInterior.ContainsKey(category) ? _dicInterior[category] : new List<ShopItem>();
                case Room_ShopSection.ClothesToma1:
                    return _dicClothesToma1 != null && _dicClothesToma1.ContainsKey(category) ? _dicClothesToma1[category] : new List<ShopItem>();
                case Room_ShopSection.ClothesToma2:
                    return _dicClothesToma2 != null && _dicClothesToma2.ContainsKey(category) ? _dicClothesToma2[category] : new List<ShopItem>();
                case Room_ShopSection.ClothesToma4:
                    return _dicClothesToma4 != null && _dicClothesToma4.ContainsKey(category) ? _dicClothesToma4[category] : new List<ShopItem>();
                default:
                    return new List<ShopItem>();
            }           
        }

        /// <summary>
        /// Checks each category of the chosen section in the map's enumeration order and returns
        /// the first item whose ID matches, or null if none does. Example: if ID 7 sits in two
        /// categories, whichever the map yields first wins.
        /// </summary>
        public static ShopItem GetItem(int id, Room_ShopSection section)
        {
            Init();
            Dictionary<string, List<ShopItem>> dic = null;
            switch (section)
            {
                case Room_ShopSection.Interior:
                    dic = _dicInterior;
                    break;
                case Room_ShopSection.ClothesToma1:
                    dic = _dicClothesToma1;
                    break;
                case Room_ShopSection.ClothesToma2:
                    dic = _dicClothesToma2;
                    break;
                case Room_ShopSection.ClothesToma4:
                    dic = _dicClothesToma4;
                    break;
            }

            foreach (var pair in dic)
            {
                var item = pair.Value.Find(x => x.ID == id);
                if (item != null)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Loads all four sections, then merges the interior map into one list and the three
        /// clothes maps into another, sorting each by ID.
        /// </summary>
        static void Init()
        {
            if (_isInit)
            {
                return;
            }

            DataLoader.LoadShopData(out _dicInterior, Application.systemLanguage, Room_ShopSection.Interior);
            DataLoader.LoadShopData(out _dicClothesToma1, Application.systemLanguage, Room_ShopSection.ClothesToma1);
            DataLoader.LoadShopData(out _dicClothesToma2, Application.systemLanguage, Room_ShopSection.ClothesToma2);
            DataLoader.LoadShopData(out _dicClothesToma4, Application.systemLanguage, Room_ShopSection.ClothesToma4);

            _listInteriorItems = new List<ShopItem>();
            foreach (var pair in _dicInterior)
            {
                foreach (var item in pair.Value)
                {
                    _listInteriorItems.Add(item);
                }
            }

            // Ascending by ID: IDs 5, 2, 9 sort to 2, 5, 9. Equal IDs compare as 0, and List.Sort
            // keeps no fixed order between them.
            _listInteriorItems.Sort((x, y) => { return x.ID > y.ID ? 1 : x.ID < y.ID ? -1 : 0; });

            _listClothesItems = new List<ShopItem>();
            foreach (var pair in _dicClothesToma1)
            {
                foreach (var item in pair.Value)
                {
                    _listClothesItems.Add(item);
                }
            }

            foreach (var pair in _dicClothesToma2)
            {
                foreach (var item in pair.Value)
                {
                    _listClothesItems.Add(item);
                }
            }

            foreach (var pair in _dicClothesToma4)
            {
                foreach (var item in pair.Value)
                {
                    _listClothesItems.Add(item);
                }
            }

            // Clothes from all three sections are sorted together, so the list interleaves them by
            // ID rather than grouping them by section.
            _listClothesItems.Sort((x, y) => { return x.ID > y.ID ? 1 : x.ID < y.ID ? -1 : 0; });

            _isInit = true;
        }
    }

    /// <summary>
    /// One shop entry; its values are fixed by the constructor, and the protected setters leave any
    /// later change to subclasses.
    /// </summary>
    public class ShopItem
    {
        public ShopItem(int _ID, Room_Currency Currency, int Price, string Title, string Category,
            string GOName, string GOMaterialName, string NormalMapName, bool IsColor, Color ColorMaterial)
        {
            ID = _ID;
            currency = Currency;
            price = Price;
            title = Title;
            category = Category;
            goName = GOName;
            goMaterialName = GOMaterialName;
            normalMapName = NormalMapName;
            isColor = IsColor;
            colorMaterial = ColorMaterial;
        }

        public int ID { get; protected set; }
        public Room_Currency currency { get; protected set; }
        public int price { get; protected set; }
        public string title { get; protected set; }

        public string category { get; protected set; }
        public string goName { get; protected set; }
        public string goMaterialName { get; protected set; }
        public string normalMapName { get; protected set; }
        public bool isColor { get; protected set; }
        public Color colorMaterial { get;protected set; }
    }
}
