/*
 * Holds one player's progress as the in-memory form of what DataLoader writes to and reads from
 * XML. The constructor creates empty inventory and bonus lists so the parser can append to them
 * directly. Field initializers apply wherever the parser finds no optional element, and
 * LoadDefaultProgress overrides several of them for a new game. ProgressDataBonuses pairs a bonus
 * kind with its count.
 */
using System;
using System.Collections.Generic;

public class ProgressData {	
	/// <summary>
	/// Set only by LoadDefaultProgress and never saved, so loaded progress always has false here.
	/// </summary>
	public bool isNewGame;
	
	public string nameOfHero = Room_ConstContainer.TOMA1_NAME_OF_HERO;
	public int currentCoins;
	public int currentCoinsSpentOnClothes;
	public int currentDiamonds;
	public int currentDiamondsSpentOnClothes;
	public int currentLevel = 1;
	public int currentProgressLevel;
	public float currentHealth = 0.9f;
	public float currentFood = 0.2f;
	public float currentSmile = 0.7f;
	public DateTime dateSave;
	public string lastMapLevelUpDoneName = string.Empty;
	public bool tutorial1Finished;
	
	public int currentHeroHatID;
	public int currentHeroGlassesID;
	public int currentHeroMouthID;
	public int currentHeroClothesID;
	
	public int currentRoomWallID;
	public int currentRoomFloorID;
	public int currentRoomCarpetID;
	public int currentRoomWindowID;
	
	public List<int> listInventoryClothesID;
	public List<int> listInventoryInteriorID;
	/// <summary>
	/// Normally holds at most one entry per bonus; SaveProgress reads only the first match for each
	/// bonus.
	/// </summary>
	public List<ProgressDataBonuses> listBonuses;
	
	public ProgressData() {
		Init();
	}
	
	void Init() {
		listInventoryClothesID = new List<int>();
		listInventoryInteriorID = new List<int>();
		listBonuses = new List<ProgressDataBonuses>();
	}	
}

public class ProgressDataBonuses {
	public Match3_PlayerBonus bonus;
	public int count;
}
