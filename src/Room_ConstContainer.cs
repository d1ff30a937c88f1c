/*
 * Central store of the constants the room game reads: service addresses, growth levels, need decay
 * rates and the red and yellow need thresholds. It also holds Resources paths for XML data,
 * textures, prefabs and particles, along with scene names and the save file location.
 * GetHeroPrefabPath turns a hero name into one of the prefab paths.
 */
using UnityEngine;

public static class Room_ConstContainer
{
	public const string APPLICATION_PATH = "https://studio.example/r.php?app=tomamatch3";
	public const string APPLICATION_SUPPORT_PATH = "https://studio.example/support";
	public const string VK_COMMUNITY_PATH = "http://vk.com/examplecommunity";

	public const string SERVER_URL = "http://admin.studio.example/api/game-server-tamagochi/v1/";

	public const int LEVEL_GROW_UP_TOMA1 = 5;
	public const int LEVEL_GROW_UP_TOMA2 = 15;

	/// <summary>
	/// Per-minute decreases of the three needs; at 0.0027, the food need falls by 0.162 over 60
	/// minutes.
	/// </summary>
	public const float NEED_FOR_FOOD_DECREASE_INMINUTE = 0.0027f;
	public const float NEED_FOR_HEALTH_DECREASE_INMINUTE = 0.0008f;
	public const float NEED_FOR_SMILE_DECREASE_INMINUTE = 0.0013f;

	/// <summary>
	/// One-off decreases of the same needs, named for a level up.
	/// </summary>
	public const float NEED_FOR_FOOD_DECREASE_ONLEVELUP = 0.5f;
	public const float NEED_FOR_HEALTH_DECREASE_ONLEVELUP = 0.15f;
	public const float NEED_FOR_SMILE_DECREASE_ONLEVELUP = 0.25f;

	/// <summary>
	/// The red line sits below the yellow line, 0.25 against 0.75.
	/// </summary>
	public const float NEED_RED_LINE = 0.25f;
	public const float NEED_YELLOW_LINE = 0.75f;



	/// <summary>
	/// Resource names without extension; Room_ShopSection_To_XMLPath picks among the four shop
	/// entries.
	/// </summary>
	public const string XML_LEVELDATA_PATH = "LevelData";
	public const string XML_GIFTSDATA_PATH = "GiftsData";
	public const string XML_LOCALIZATION_PATH = "Localization";
	public const string XML_SHOP_INTERIOR_PATH = "ShopInterior";
	public const string XML_SHOP_CLOTHESTOMA1_PATH = "ShopClothesToma1";
	public const string XML_SHOP_CLOTHESTOMA2_PATH = "ShopClothesToma2";
	public const string XML_SHOP_CLOTHESTOMA4_PATH = "ShopClothesToma4";



	public const string TOMA1_NAME_OF_HERO = "Toma1";
	public const string TOMA2_NAME_OF_HERO = "Toma2";
	public const string TOMA4_NAME_OF_HERO = "Toma4";

	/// <summary>
	/// Each folder path ends with a slash because RoomObject appends the texture name straight to
	/// it.
	/// </summary>
	public const string WALLPAPERS_TEXTURES_PATH = "Room/Textures/Wallpapers/";
	public const string FLOOR_TEXTURES_PATH = "Room/Textures/Floors/";
	public const string CARPET_TEXTURES_PATH = "Room/Textures/Carpets/";
	public const string CURTAIN_TEXTURES_PATH = "Room/Textures/Curtains/";

	/// <summary>
	/// Static readonly rather than const because Application.persistentDataPath is only known at
	/// run time.
	/// </summary>
	public static readonly string FILE_PROGRESS_PATH = Application.persistentDataPath + "/m3yt9.tam";

	/// <summary>
	/// Switch cases need constants, hence the hero name constants; any other name, null included,
	/// falls back to the Toma1 prefab.
	/// </summary>
	public static string GetHeroPrefabPath(string nameOfHero)
	{
		switch(nameOfHero)
		{
		case TOMA4_NAME_OF_HERO:
			return TOMA4_PREFAB_PATH;
		case TOMA2_NAME_OF_HERO:
			return TOMA2_PREFAB_PATH;
		default:
			return TOMA1_PREFAB_PATH;
		}
	}

	public const string GAMEMANAGER_PREFAB_PATH = "Room/Prefabs/GameManager";
	public const string MUSICMANAGER_PREFAB_PATH = "Room/Prefabs/MusicManager";
	public const string VKCONTROLLER_PREFAB_PATH = "Room/Prefabs/VKController";
	public const string FBCONTROLLER_PREFAB_PATH = "Room/Prefabs/FBController";

	public const string ROOM_PREFAB_PATH = "Room/Prefabs/Room";
	public const string TOMA1_PREFAB_PATH = "Room/Prefabs/Toma1";
	public const string TOMA2_PREFAB_PATH = "Room/Prefabs/Toma2";
	public const string TOMA4_PREFAB_PATH = "Room/Prefabs/Toma4";

	public const string PARTICLE_GROWUP_PATH = "Particles/Prefabs/Room_GrowUp";
	public const string PARTICLE_POOF_PATH = "Particles/Prefabs/Room_Poof";
	public const string PARTICLE_STARSNONGRAVITY_PATH = "Particles/Prefabs/StarsNonGravity";
	public const string PARTICLE_STARS40_PATH = "Particles/Prefabs/Stars40";

	public const string SCENE_MAINMENU_NAME = "MainMenu";
	public const string SCENE_TUTORIAL1_NAME = "Tutorial_1";
	public const string SCENE_ROOM_NAME = "Match3_Room";
}
