/*
 * Extension methods that turn bonus types into sprite names, shop sections into XML resource names
 * and system languages into two-letter codes. A parser from text to bonus type follows, then the
 * enums the room code shares. Every lookup has a fallback: an empty string for unmatched enum
 * values, Coins for unknown text, and "EN" for unlisted languages.
 */
using UnityEngine;

public static class Room_EnumsContainer
{
	/// <summary>
	/// The 64 and 128 variants list the same cases and must be kept in step when a bonus type is
	/// added.
	/// </summary>
	public static string Room_BonusType_To_SpriteName64(this Room_BonusType bonus)
	{
		switch(bonus)
		{
		case Room_BonusType.Bonus1:
			return "Upgrade_1";
		case Room_BonusType.Bonus2:
			return "Upgrade_2";
		case Room_BonusType.Bonus3:
			return "Upgrade_3";
		case Room_BonusType.Bonus4:
			return "Upgrade_4";
		case Room_BonusType.Bonus5:
			return "Bonus_Coloring";
		case Room_BonusType.Coins:
			return "GiftCoins";
		case Room_BonusType.Crystals:
			return "Crystal64";
		default:
			return string.Empty;
		}
	}

	public static string Room_BonusType_To_SpriteName128(this Room_BonusType bonus)
	{
		switch(bonus)
		{
		case Room_BonusType.Bonus1:
			return "Upgrade_1_128";
		case Room_BonusType.Bonus2:
			return "Upgrade_2_128";
		case Room_BonusType.Bonus3:
			return "Upgrade_3_128";
		case Room_BonusType.Bonus4:
			return "Upgrade_4_128";
		case Room_BonusType.Bonus5:
			return "Bonus_Coloring_128";
		case Room_BonusType.Coins:
			return "GiftCoins_128";
		case Room_BonusType.Crystals:
			return "Crystal128";
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// The digit codes match the enum's integer values; for example, "1" gives Crystals, whose
	/// value is 1. Only lowercase and capitalised names are known, and anything else, such as
	/// "COINS", "7" or null, gives Coins.
	/// </summary>
	public static Room_BonusType String_To_Room_BonusType(string s)
	{
		switch(s)
		{
		case "1":
		case "crystals":
		case "Crystals":
			return Room_BonusType.Crystals;
		case "2":
		case "bonus1":
		case "Bonus1":
			return Room_BonusType.Bonus1;
		case "3":
		case "bonus2":
		case "Bonus2":
			return Room_BonusType.Bonus2;
		case "4":
		case "bonus3":
		case "Bonus3":
			return Room_BonusType.Bonus3;
		case "5":
		case "bonus4":
		case "Bonus4":
			return Room_BonusType.Bonus4;
		case "6":
		case "bonus5":
		case "Bonus5":
			return Room_BonusType.Bonus5;
		case "0":
		case "coins":
		case "Coins":
		default:
			return Room_BonusType.Coins;
		}
	}

	public static string Room_ShopSection_To_XMLPath(this Room_ShopSection section)
	{
		switch(section)
		{
		case Room_ShopSection.Interior:
			return Room_ConstContainer.XML_SHOP_INTERIOR_PATH;
		case Room_ShopSection.ClothesToma1:
			return Room_ConstContainer.XML_SHOP_CLOTHESTOMA1_PATH;
		case Room_ShopSection.ClothesToma2:
			return Room_ConstContainer.XML_SHOP_CLOTHESTOMA2_PATH;
		case Room_ShopSection.ClothesToma4:
			return Room_ConstContainer.XML_SHOP_CLOTHESTOMA4_PATH;
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Russian, Belarusian and Ukrainian map to "RU"; every other language maps to "EN".
	/// </summary>
	public static string ToAbbreviation(this SystemLanguage language)
	{
		switch(language)
		{
		case SystemLanguage.Russian:
		case SystemLanguage.Belarusian:
		case SystemLanguage.Ukrainian:
			return "RU";
		default:
			return "EN";
		}
	}
}

public enum Room_AudioClipType { ClickButton, CashBox, CashBox2, CashBoxFail, GiftSoundOpenMenu, ExplodeBonus1, ExplodeBonus2, ExplodeBonus3, ExplodeBonus4, FailSound, Lose, Win, CrashBox }

/// <summary>
/// Reordering these members breaks the match between their integer values and the digit codes read
/// by String_To_Room_BonusType.
/// </summary>
public enum Room_BonusType { Coins, Crystals, Bonus1, Bonus2, Bonus3, Bonus4, Bonus5 }

public enum Room_ClothesType { Hats, Glasses, Mouth, Clothes }

public enum Room_Currency { Coins, Crystals }

public enum Room_InteriorType { Wall, Floor, Carpet, Window }

public enum Room_ShopSection { Interior, ClothesToma1, ClothesToma2, ClothesToma4 }

namespace Room
{
	public enum PopupType { Gift, LevelUpBonuses, Lose, Message, Settings, Shop, ShopBonuses, ShopClothes, ShopInterior, StartGame, Win }
}
