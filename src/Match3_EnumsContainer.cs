/*
 * Converts between the match-3 enums and the strings used in map text and sprite names, and
 * between cell types and item types. The parsers lower-case their input and return the enum's Null
 * member for text they do not know. The writers produce strings those parsers read back, using
 * "null" or "0" for values they do not name. The sprite-name helpers build texture names from enum
 * values, sometimes together with a sprite set or a level. One method merges two item bonuses into
 * one, and a Random cell is handed to Match3_Field.GetRandomType to pick an item type.
 */
using Match3;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every method is an extension method, so calls read like
/// cellType.Match3_Cell_Type_To_Match3_Item_Type() or "ice".XMLString_To_Match3_Cell_Block().
/// </summary>
public static class Match3_EnumsContainer
{
    /// <summary>
    /// Maps the six concrete cell types onto the item types of the same name. Empty and Null fall
    /// to default and give Match3_Item_Type.Null, so a cell with no item yields no item.
    /// </summary>
    public static Match3_Item_Type Match3_Cell_Type_To_Match3_Item_Type (this Match3_Cell_Type cellType)
    {
        switch (cellType)
        {
            case Match3_Cell_Type.First: return Match3_Item_Type.First;
            case Match3_Cell_Type.Second: return Match3_Item_Type.Second;
            case Match3_Cell_Type.Third: return Match3_Item_Type.Third;
            case Match3_Cell_Type.Fourth: return Match3_Item_Type.Fourth;
            case Match3_Cell_Type.Fifth: return Match3_Item_Type.Fifth;
            case Match3_Cell_Type.Sixth: return Match3_Item_Type.Sixth;
            case Match3_Cell_Type.Random:
                // First is only the starting value passed by reference. Whatever
                // Match3_Field.GetRandomType leaves in type is returned, so the result for a
                // Random cell depends entirely on that call.
                Match3_Item_Type type = Match3_Item_Type.First;
                Match3_Field.GetRandomType(ref type);
                return type;
            default: return Match3_Item_Type.Null;
        }
    }

    private static Dictionary<string, int> Match3_Item_Types = new Dictionary<string, int> ()
    {
        { "first", (int)Match3_Item_Type.First },
        { "1", (int)Match3_Item_Type.First },

        { "second", (int)Match3_Item_Type.Second },
        { "2", (int)Match3_Item_Type.Second },

        { "third", (int)Match3_Item_Type.Third },
        { "3", (int)Match3_Item_Type.Third },

        { "fourth", (int)Match3_Item_Type.Fourth },
        { "4", (int)Match3_Item_Type.Fourth },

        { "fifth", (int)Match3_Item_Type.Fifth },
        { "5", (int)Match3_Item_Type.Fifth },

        { "sixth", (int)Match3_Item_Type.Sixth },
        { "6", (int)Match3_Item_Type.Sixth },
    };

    /// <summary>
    /// Accepts either the word or its digit, in any case: "Third", "THIRD" and "3" all give Third.
    /// The string must not be null, because ToLower is called on it. Any other text, including "0"
    /// and "random", falls past the switch and returns Null.
    /// </summary>
    public static Match3_Item_Type XMLString_To_Match3_Item_Type (this string s)
    {
        // Lowering the string first means the switch only needs lower-case labels.
        s = s.ToLower();
        switch (s)
        {
            case "first":
            case "1":
                return Match3_Item_Type.First;

            case "second":
            case "2":
                return Match3_Item_Type.Second;

            case "third":
            case "3":
                return Match3_Item_Type.Third;

            case "fourth":
            case "4":
                return Match3_Item_Type.Fourth;

            case "fifth":
            case "5":
                return Match3_Item_Type.Fifth;

            case "sixth":
            case "6":
                return Match3_Item_Type.Sixth;
        }

        return Match3_Item_Type.Null;
    }

    private static Dictionary<string, int> Match3_Bonus_Types = new Dictionary<string, int> ()
    {
        { "bonus1", (int)Match3_Item_Bonus.HorizontalLine },
        { "1", (int)Match3_Item_Bonus.HorizontalLine },

        { "bonus2", (int)Match3_Item_Bonus.VerticalLine },
        { "2", (int)Match3_Item_Bonus.VerticalLine },

        { "bonus3", (int)Match3_Item_Bonus.HorizontalVerticalLines },
        { "3", (int)Match3_Item_Bonus.HorizontalVerticalLines },

        { "bonus4", (int)Match3_Item_Bonus.TypeDetonator },
        { "4", (int)Match3_Item_Bonus.TypeDetonator },
    };

    /// <summary>
    /// Accepts "bonus1" or "1" through "bonus4" or "4". The "0" that Match3_Item_Bonus_To_XMLString
    /// writes for no bonus matches no case and returns Null, so writing and reading a bonus gives
    /// back the same value.
    /// </summary>
    public static Match3_Item_Bonus XMLString_To_Match3_Item_Bonus (this string s)
    {
        s = s.ToLower();
        switch (s)
        {
            case "bonus1":
            case "1":
                return Match3_Item_Bonus.HorizontalLine;

            case "bonus2":
            case "2":
                return Match3_Item_Bonus.VerticalLine;

            case "bonus3":
            case "3":
                return Match3_Item_Bonus.HorizontalVerticalLines;

            case "bonus4":
            case "4":
                return Match3_Item_Bonus.TypeDetonator;
        }

        return Match3_Item_Bonus.Null;
    }

    /// <summary>
    /// Any pair taken from the three line bonuses gives HorizontalVerticalLines, in either order.
    /// That includes HorizontalLine with HorizontalLine as well as HorizontalLine with
    /// VerticalLine. Every other pair finds no inner match and falls through to the final
    /// comparison.
    /// </summary>
    public static Match3_Item_Bonus Match3_Item_Bonus_Upgrade (this Match3_Item_Bonus bonus1, Match3_Item_Bonus bonus2)
    {
        switch (bonus1)
        {
            case Match3_Item_Bonus.HorizontalLine:
                {
                    switch (bonus2)
                    {
                        case Match3_Item_Bonus.HorizontalLine: return Match3_Item_Bonus.HorizontalVerticalLines;
                        case Match3_Item_Bonus.VerticalLine: return Match3_Item_Bonus.HorizontalVerticalLines;
                        case Match3_Item_Bonus.HorizontalVerticalLines: return Match3_Item_Bonus.HorizontalVerticalLines;
                    }
                }
                // This is break, not return, so a line bonus paired with Null or TypeDetonator
                // goes on to the larger-value rule below.
                break;

            case Match3_Item_Bonus.VerticalLine:
                {
                    switch (bonus2)
                    {
                        case Match3_Item_Bonus.HorizontalLine: return Match3_Item_Bonus.HorizontalVerticalLines;
                        case Match3_Item_Bonus.VerticalLine: return Match3_Item_Bonus.HorizontalVerticalLines;
                        case Match3_Item_Bonus.HorizontalVerticalLines: return Match3_Item_Bonus.HorizontalVerticalLines;
                    }
                }
                break;

            case Match3_Item_Bonus.HorizontalVerticalLines:
                {
                    switch (bonus2)
                    {
                        case Match3_Item_Bonus.HorizontalLine: return Match3_Item_Bonus.HorizontalVerticalLines;
                        case Match3_Item_Bonus.VerticalLine: return Match3_Item_Bonus.HorizontalVerticalLines;
                        case Match3_Item_Bonus.HorizontalVerticalLines: return Match3_Item_Bonus.HorizontalVerticalLines;
                    }
                }
                break;
        }

        // The enum order decides the remaining pairs. HorizontalLine (1) with TypeDetonator (4)
        // gives TypeDetonator, Null with VerticalLine gives VerticalLine, and Null with Null stays
        // Null. Because every rule here is symmetric, swapping the two arguments never changes the
        // result.
        return bonus1 > bonus2 ? bonus1 : bonus2;
    }

    /// <summary>
    /// The default label comes first, but C# still tests the explicit cases before falling back to
    /// it. So only HorizontalLine, Null and out-of-range values get ExplodeBonus1.
    /// </summary>
    public static Room_AudioClipType Match3_Item_Bonus_To_Room_AudioClipType (this Match3_Item_Bonus bonus)
    {
        switch (bonus)
        {
            default: return Room_AudioClipType.ExplodeBonus1;
            case Match3_Item_Bonus.VerticalLine: return Room_AudioClipType.ExplodeBonus2;
            case Match3_Item_Bonus.HorizontalVerticalLines: return Room_AudioClipType.ExplodeBonus3;
            case Match3_Item_Bonus.TypeDetonator: return Room_AudioClipType.ExplodeBonus4;
        }
    }

    private static Dictionary<string, int> Match3_Item_Blocks = new Dictionary<string, int> ()
    {
        { "coloring", (int)Match3_Item_Block.Coloring },
        { "1", (int)Match3_Item_Block.Coloring },
    };

    /// <summary>
    /// Only "coloring" or "1" name an item block. Any other text, including the "null" written by
    /// Match3_Item_Block_To_XMLString, returns Null.
    /// </summary>
    public static Match3_Item_Block XMLString_To_Match3_Item_Block (this string s)
    {
        s = s.ToLower();
        switch (s)
        {
            case "coloring":
            case "1":
                return Match3_Item_Block.Coloring;
        }

        return Match3_Item_Block.Null;
    }

    /// <summary>
    /// Reverses the cell-to-item mapping for the six concrete types. Item Null maps to Cell Empty
    /// rather than Cell Null, so an Empty or Null cell converted to an item and back comes out as
    /// Empty.
    /// </summary>
    public static Match3_Cell_Type Match3_Item_Type_To_Match3_Cell_Type (this Match3_Item_Type itemType)
    {
        switch (itemType)
        {
            case Match3_Item_Type.First: return Match3_Cell_Type.First;
            case Match3_Item_Type.Second: return Match3_Cell_Type.Second;
            case Match3_Item_Type.Third: return Match3_Cell_Type.Third;
            case Match3_Item_Type.Fourth: return Match3_Cell_Type.Fourth;
            case Match3_Item_Type.Fifth: return Match3_Cell_Type.Fifth;
            case Match3_Item_Type.Sixth: return Match3_Cell_Type.Sixth;
            default: return Match3_Cell_Type.Empty;
        }
    }

    private static Dictionary<string, int> Match3_Cell_Types = new Dictionary<string, int> ()
    {
        { "random", (int)Match3_Cell_Type.Random },

        { "empty", (int)Match3_Cell_Type.Empty },
        { "0", (int)Match3_Cell_Type.Empty },

        { "first", (int)Match3_Cell_Type.First },
        { "1", (int)Match3_Cell_Type.First },

        { "second", (int)Match3_Cell_Type.Second },
        { "2", (int)Match3_Cell_Type.Second },

        { "third", (int)Match3_Cell_Type.Third },
        { "3", (int)Match3_Cell_Type.Third },

        { "fourth", (int)Match3_Cell_Type.Fourth },
        { "4", (int)Match3_Cell_Type.Fourth },

        { "fifth", (int)Match3_Cell_Type.Fifth },
        { "5", (int)Match3_Cell_Type.Fifth },

        { "sixth", (int)Match3_Cell_Type.Sixth },
        { "6", (int)Match3_Cell_Type.Sixth },
    };

    /// <summary>
    /// "random" has no digit form, while "0" means Empty. The digits 1 to 6 match the item-type
    /// digits even though this enum numbers those members differently (First is 3 here). Unknown
    /// text returns Null, and so does the "null" written by Match3_Cell_Type_To_XMLString.
    /// </summary>
    public static Match3_Cell_Type XMLString_To_Match3_Cell_Type(this string s)
    {
        s = s.ToLower();
        switch (s)
        {
            case "random":
                return Match3_Cell_Type.Random;

            case "empty":
            case "0":
                return Match3_Cell_Type.Empty;

            case "first":
            case "1":
                return Match3_Cell_Type.First;

            case "second":
            case "2":
                return Match3_Cell_Type.Second;

            case "third":
            case "3":
                return Match3_Cell_Type.Third;

            case "fourth":
            case "4":
                return Match3_Cell_Type.Fourth;

            case "fifth":
            case "5":
                return Match3_Cell_Type.Fifth;

            case "sixth":
            case "6":
                return Match3_Cell_Type.Sixth;
        }

        return Match3_Cell_Type.Null;
    }

    private static Dictionary<string, int> Match3_Cell_Blocks = new Dictionary<string, int> ()
    {
        { "wall", (int)Match3_Cell_Block.Wall },
        { "1", (int)Match3_Cell_Block.Wall },

        { "box", (int)Match3_Cell_Block.Box },
        { "2", (int)Match3_Cell_Block.Box },

        { "ice", (int)Match3_Cell_Block.Ice },
        { "3", (int)Match3_Cell_Block.Ice },

        { "chain", (int)Match3_Cell_Block.Chain },
        { "4", (int)Match3_Cell_Block.Chain },

        { "plant", (int)Match3_Cell_Block.Plant },
        { "5", (int)Match3_Cell_Block.Plant },
    };

    /// <summary>
    /// Accepts a word or the digits 1 to 5 in enum order. "0", "null" and any unknown text give
    /// Null. The input must not be null, because ToLower is called on it.
    /// </summary>
    public static Match3_Cell_Block XMLString_To_Match3_Cell_Block(this string s)
    {
        s = s.ToLower();
        switch (s)
        {
            case "wall":
            case "1":
                return Match3_Cell_Block.Wall;

            case "box":
            case "2":
                return Match3_Cell_Block.Box;

            case "ice":
            case "3":
                return Match3_Cell_Block.Ice;

            case "chain":
            case "4":
                return Match3_Cell_Block.Chain;

            case "plant":
            case "5":
                return Match3_Cell_Block.Plant;
        }

        return Match3_Cell_Block.Null;
    }

    /// <summary>
    /// All four declared sets have a name here, so "Cat" is returned only for an int outside 0 to 3
    /// cast to the enum.
    /// </summary>
    public static string Match3_Item_Sprite_Set_To_Sprite_Name (this Match3_Item_Sprite_Set set)
    {
        switch (set)
        {
            case Match3_Item_Sprite_Set.Education: return "cat_education";
            case Match3_Item_Sprite_Set.Food: return "cat_eat";
            case Match3_Item_Sprite_Set.Health: return "cat_health";
            case Match3_Item_Sprite_Set.Smile: return "cat_game";
            default: return "Cat";
        }
    }

    /// <summary>
    /// Writes words rather than digits, and XMLString_To_Match3_Cell_Type reads every result back
    /// to the same value. Null and out-of-range values become "null", which parses to Null.
    /// </summary>
    public static string Match3_Cell_Type_To_XMLString (this Match3_Cell_Type cellType)
    {
        switch (cellType)
        {
            case Match3_Cell_Type.First: return "first";
            case Match3_Cell_Type.Second: return "second";
            case Match3_Cell_Type.Third: return "third";
            case Match3_Cell_Type.Fourth: return "fourth";
            case Match3_Cell_Type.Fifth: return "fifth";
            case Match3_Cell_Type.Sixth: return "sixth";
            case Match3_Cell_Type.Random: return "random";
            case Match3_Cell_Type.Empty: return "empty";
            default: return "null";
        }
    }

    /// <summary>
    /// Unlike the other writers, this one uses digits. TypeDetonator becomes "4" and Null becomes
    /// "0", and XMLString_To_Match3_Item_Bonus turns these back into TypeDetonator and Null.
    /// </summary>
    public static string Match3_Item_Bonus_To_XMLString (this Match3_Item_Bonus bonus)
    {
        switch (bonus)
        {
            case Match3_Item_Bonus.HorizontalLine: return "1";
            case Match3_Item_Bonus.VerticalLine: return "2";
            case Match3_Item_Bonus.HorizontalVerticalLines: return "3";
            case Match3_Item_Bonus.TypeDetonator: return "4";
            default: return "0";
        }
    }

    /// <summary>
    /// Writes the word form that XMLString_To_Match3_Cell_Block parses. Null becomes "null", which
    /// parses back to Null.
    /// </summary>
    public static string Match3_Cell_Block_To_XMLString (this Match3_Cell_Block cellBlock)
    {
        switch (cellBlock)
        {
            case Match3_Cell_Block.Wall: return "wall";
            case Match3_Cell_Block.Box: return "box";
            case Match3_Cell_Block.Ice: return "ice";
            case Match3_Cell_Block.Chain: return "chain";
            case Match3_Cell_Block.Plant: return "plant";
            default: return "null";
        }
    }

    /// <summary>
    /// Only Coloring has a word. Every other value becomes "null", which the item-block parser
    /// turns back into Null.
    /// </summary>
    public static string Match3_Item_Block_To_XMLString (this Match3_Item_Block itemBlock)
    {
        switch (itemBlock)
        {
            case Match3_Item_Block.Coloring: return "coloring";
            default: return "null";
        }
    }

    /// <summary>
    /// Bonus1 to Bonus4 use the same sprite names as the four item bonuses in
    /// Match3_Item_Bonus_To_SpriteName, so "Upgrade_3" serves both Bonus3 and
    /// HorizontalVerticalLines. Bonus5 uses the coloring sprite, and None gives an empty string.
    /// </summary>
    public static string Match3_PlayerBonus_To_SpriteName (this Match3_PlayerBonus bonus)
    {
        switch (bonus)
        {
            case Match3_PlayerBonus.Bonus1: return "Upgrade_1";
            case Match3_PlayerBonus.Bonus2: return "Upgrade_2";
            case Match3_PlayerBonus.Bonus3: return "Upgrade_3";
            case Match3_PlayerBonus.Bonus4: return "Upgrade_4";
            case Match3_PlayerBonus.Bonus5: return "Bonus_Coloring";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// Same mapping as Match3_PlayerBonus_To_SpriteName, with "_128" appended to each name. None
    /// still gives an empty string.
    /// </summary>
    public static string Match3_PlayerBonus_To_SpriteName128 (this Match3_PlayerBonus bonus)
    {
        switch (bonus)
        {
            case Match3_PlayerBonus.Bonus1: return "Upgrade_1_128";
            case Match3_PlayerBonus.Bonus2: return "Upgrade_2_128";
            case Match3_PlayerBonus.Bonus3: return "Upgrade_3_128";
            case Match3_PlayerBonus.Bonus4: return "Upgrade_4_128";
            case Match3_PlayerBonus.Bonus5: return "Bonus_Coloring_128";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// The name is the set's prefix followed by the type's position from 1 to 6. Food gives
    /// Item_Food, Smile gives Item_Toy, Health gives Item_Medicine and Education gives
    /// Item_Education, so Third with Health gives "Item_Medicine3". A Null type skips the switch
    /// and, like an unknown set, returns an empty string.
    /// </summary>
    public static string Match3_Item_Type_To_SpriteName (this Match3_Item_Type type, Match3_Item_Sprite_Set spriteSet)
    {
        switch (type)
        {
            case Match3_Item_Type.First:
                switch (spriteSet)
                {
                    case Match3_Item_Sprite_Set.Food: return "Item_Food1";
                    case Match3_Item_Sprite_Set.Smile: return "Item_Toy1";
                    case Match3_Item_Sprite_Set.Health: return "Item_Medicine1";
                    case Match3_Item_Sprite_Set.Education: return "Item_Education1";
                    default: return string.Empty;
                }

            case Match3_Item_Type.Second:
                switch (spriteSet)
                {
                    case Match3_Item_Sprite_Set.Food: return "Item_Food2";
                    case Match3_Item_Sprite_Set.Smile: return "Item_Toy2";
                    case Match3_Item_Sprite_Set.Health: return "Item_Medicine2";
                    case Match3_Item_Sprite_Set.Education: return "Item_Education2";
                    default: return string.Empty;
                }

            case Match3_Item_Type.Third:
                switch (spriteSet)
                {
                    case Match3_Item_Sprite_Set.Food: return "Item_Food3";
                    case Match3_Item_Sprite_Set.Smile: return "Item_Toy3";
                    case Match3_Item_Sprite_Set.Health: return "Item_Medicine3";
                    case Match3_Item_Sprite_Set.Education: return "Item_Education3";
                    default: return string.Empty;
                }

            case Match3_Item_Type.Fourth:
                switch (spriteSet)
                {
                    case Match3_Item_Sprite_Set.Food: return "Item_Food4";
                    case Match3_Item_Sprite_Set.Smile: return "Item_Toy4";
                    case Match3_Item_Sprite_Set.Health: return "Item_Medicine4";
                    case Match3_Item_Sprite_Set.Education: return "Item_Education4";
                    default: return string.Empty;
                }

            case Match3_Item_Type.Fifth:
                switch (spriteSet)
                {
                    case Match3_Item_Sprite_Set.Food: return "Item_Food5";
                    case Match3_Item_Sprite_Set.Smile: return "Item_Toy5";
                    case Match3_Item_Sprite_Set.Health: return "Item_Medicine5";
                    case Match3_Item_Sprite_Set.Education: return "Item_Education5";
                    default: return string.Empty;
                }

            case Match3_Item_Type.Sixth:
                switch (spriteSet)
                {
                    case Match3_Item_Sprite_Set.Food: return "Item_Food6";
                    case Match3_Item_Sprite_Set.Smile: return "Item_Toy6";
                    case Match3_Item_Sprite_Set.Health: return "Item_Medicine6";
                    case Match3_Item_Sprite_Set.Education: return "Item_Education6";
                    default: return string.Empty;
                }
        }

        return string.Empty;
    }

    /// <summary>
    /// These names match the first four player-bonus sprites. Null gives an empty string.
    /// </summary>
    public static string Match3_Item_Bonus_To_SpriteName (this Match3_Item_Bonus bonus)
    {
        switch (bonus)
        {
            case Match3_Item_Bonus.HorizontalLine: return "Upgrade_1";
            case Match3_Item_Bonus.VerticalLine: return "Upgrade_2";
            case Match3_Item_Bonus.HorizontalVerticalLines: return "Upgrade_3";
            case Match3_Item_Bonus.TypeDetonator: return "Upgrade_4";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// Box, Chain and Ice append the level, so Ice at level 2 is "Block_Ice2" and the default level
    /// 0 gives "Block_Box0". Wall and Plant ignore the level.
    /// </summary>
    public static string Match3_Cell_Block_To_SpriteName (this Match3_Cell_Block block, int level = 0)
    {
        switch (block)
        {
            case Match3_Cell_Block.Wall: return "Block_Wall";
            case Match3_Cell_Block.Box: return "Block_Box" + level.ToString();
            case Match3_Cell_Block.Chain: return "Block_Chain" + level.ToString();
            case Match3_Cell_Block.Ice: return "Block_Ice" + level.ToString();
            case Match3_Cell_Block.Plant: return "Block_Plant";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// Coloring is the only item block with a sprite. Null gives an empty string.
    /// </summary>
    public static string Match3_Item_Block_To_SpriteName (this Match3_Item_Block block)
    {
        switch (block)
        {
            case Match3_Item_Block.Coloring: return "Block_Coloring";
            default: return string.Empty;
        }
    }
}

/// <summary>
/// Null is 0, so a default-initialised value means no item. First to Sixth are 1 to 6, the same
/// digits the parsers accept.
/// </summary>
public enum Match3_Item_Type { Null, First, Second, Third, Fourth, Fifth, Sixth }

/// <summary>
/// Ordered from weakest to strongest: the upgrade rule returns the larger of two values.
/// </summary>
public enum Match3_Item_Bonus { Null, HorizontalLine, VerticalLine, HorizontalVerticalLines, TypeDetonator }

/// <summary>
/// Coloring is 1, the same digit XMLString_To_Match3_Item_Block accepts.
/// </summary>
public enum Match3_Item_Block { Null, Coloring }

/// <summary>
/// Stay is 0, so it is the default value of any field of this type.
/// </summary>
public enum Match3_Item_State { Stay, Move, Hide }

/// <summary>
/// The set of pictures the items of a round use; it is boxed and unboxed as int.
/// </summary>
public enum Match3_Item_Sprite_Set : int { Food, Education, Smile, Health }

/// <summary>
/// Empty and Random come before the six concrete types, so First is 3 here but 1 in
/// Match3_Item_Type. Casting between the two enums by number would therefore mismatch, and the
/// converter methods match them by name instead.
/// </summary>
public enum Match3_Cell_Type { Null, Empty, Random, First, Second, Third, Fourth, Fifth, Sixth }

/// <summary>
/// Wall to Plant are 1 to 5, the same digits the block parser accepts.
/// </summary>
public enum Match3_Cell_Block { Null, Wall, Box, Ice, Chain, Plant }

/// <summary>
/// Listed clockwise starting from Top, which is 0.
/// </summary>
public enum Match3_Direction { Top, Right, Bottom, Left }

/// <summary>
/// None is the state before the first round, so the first switch to Play is a change.
/// </summary>
public enum Match3_GameState { None, Play, Pause, Dead }

/// <summary>
/// The numbers are the map files' gametype attribute.
/// </summary>
public enum Match3_GameType { Step = 0, Time = 1 }

/// <summary>
/// None is 0, and Bonus1 to Bonus5 are 1 to 5. Each of Bonus1 to Bonus5 has a sprite in both
/// player-bonus sprite-name methods.
/// </summary>
public enum Match3_PlayerBonus { None, Bonus1, Bonus2, Bonus3, Bonus4, Bonus5 }
