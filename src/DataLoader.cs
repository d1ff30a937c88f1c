/*
 * Saves player progress as an XML document that is DES-encrypted with the shared Key and IV,
 * Base64-encoded, written to the local progress file and passed to NetManager. Loading reverses
 * those steps for both the local file and the server string, parses each copy with
 * ParseProgressDataXML, and keeps the one with the later dateSave. The class also reads read-only
 * XML TextAssets from Resources: the level table, the localization dictionary for RU or EN, and
 * shop items grouped by category. Element names written by SaveProgress must match the names
 * ParseProgressDataXML looks up, or the saved data will not load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using System.Text;
using System.IO;
using UnityEngine;
using System.Xml;
using System.Security.Cryptography;
using Room;

public static class DataLoader {
	/// <summary>
	/// Key and IV bytes come from Encoding.Default and are shared by SaveProgress and both load
	/// paths. Data saved with one pair only decrypts with the same pair; any other pair makes the
	/// load throw and return false. DES takes 8-byte values, and setting alg.Key or alg.IV to
	/// another length throws.
	/// </summary>
	static byte[] Key = Encoding.Default.GetBytes("KEY_HERE");
	static byte[] IV = Encoding.Default.GetBytes("IV__HERE");
	
	public static ProgressData LoadedProgressData;
	
	/// <summary>
	/// Writes every field of data under a single body root. Numbers, floats, the bool and the date
	/// use ToString() with the current culture, and ParseProgressDataXML reads them back with the
	/// current culture too, so saving and loading must run under the same culture settings.
	/// </summary>
	public static void SaveProgress(ProgressData data) {
		try {						
			XmlDocument progressXmlDocument = new XmlDocument();
			progressXmlDocument.AppendChild(progressXmlDocument.CreateXmlDeclaration("1.0", "utf-8", string.Empty));
			XmlNode xmlNodeBody = progressXmlDocument.CreateElement("body");
			progressXmlDocument.AppendChild(xmlNodeBody);

			MiniGameHelper.AddNode(ref progressXmlDocument, "nameOfHero", data.nameOfHero, xmlNodeBody);
			MiniGameHelper.AddNode(ref progressXmlDocument, "coins", data.currentCoins.ToString(), xmlNodeBody);
			MiniGameHelper.AddNode(ref progressXmlDocument, "coinsSpentOnClothes", data.currentCoinsSpentOnClothes.ToString(), xmlNodeBody);
			MiniGameHelper.AddNode(ref progressXmlDocument, "crystals", data.currentDiamonds.ToString(), xmlNodeBody);
			MiniGameHelper.AddNode(ref progressXmlDocument, "crystalsSpentOnClothes", data.currentDiamondsSpentOnClothes.ToString(), xmlNodeBody);
			MiniGameHelper.AddNode(ref progressXmlDocument, "level", data.currentLevel.ToString(), xmlNodeBody);
			MiniGameHelper.AddNode(ref progressXmlDocument, "levelProgress", data.currentProgressLevel.ToString(), xmlNodeBody);
			MiniGameHelper.AddNode(ref progressXmlDocument, "health", data.currentHealth.ToString(), xmlNodeBody);			
			MiniGameHelper.AddNode(ref progressXmlDocument, "food", data.currentFood.ToString(), xmlNodeBody);
			MiniGameHelper.AddNode(ref progressXmlDocument, "smile", data.currentSmile.ToString(), xmlNodeBody);
			// LoadProgress compares this value to choose between the local and server copies, so
			// it should reflect when the progress was produced.
			MiniGameHelper.AddNode(ref progressXmlDocument, "dateSave", data.dateSave.ToString(), xmlNodeBody);							
			MiniGameHelper.AddNode(ref progressXmlDocument, "lastMapLevelUpDoneName", data.lastMapLevelUpDoneName, xmlNodeBody);
			MiniGameHelper.AddNode(ref progressXmlDocument, "tutorial_1_finished", data.tutorial1Finished.ToString(), xmlNodeBody);

			// AddNode returns the created node, so hero, room and inventory act as parent elements
			// with empty text for the nested values below.
			XmlNode xmlNodeHero = MiniGameHelper.AddNode(ref progressXmlDocument, "hero", string.Empty, xmlNodeBody);			
			MiniGameHelper.AddNode(ref progressXmlDocument, "currentHatID", data.currentHeroHatID.ToString(), xmlNodeHero);
			MiniGameHelper.AddNode(ref progressXmlDocument, "currentGlassesID", data.currentHeroGlassesID.ToString(), xmlNodeHero);
			MiniGameHelper.AddNode(ref progressXmlDocument, "currentMouthID", data.currentHeroMouthID.ToString(), xmlNodeHero);
			MiniGameHelper.AddNode(ref progressXmlDocument, "currentClothesID", data.currentHeroClothesID.ToString(), xmlNodeHero);

			XmlNode xmlNodeRoom = MiniGameHelper.AddNode(ref progressXmlDocument, "room", string.Empty, xmlNodeBody);
			MiniGameHelper.AddNode(ref progressXmlDocument, "currentWallID", data.currentRoomWallID.ToString(), xmlNodeRoom);
			MiniGameHelper.AddNode(ref progressXmlDocument, "currentFloorID", data.currentRoomFloorID.ToString(), xmlNodeRoom);
			MiniGameHelper.AddNode(ref progressXmlDocument, "currentCarpetID", data.currentRoomCarpetID.ToString(), xmlNodeRoom);
			MiniGameHelper.AddNode(ref progressXmlDocument, "currentWindowID", data.currentRoomWindowID.ToString(), xmlNodeRoom);

			XmlNode xmlNodeInventory = MiniGameHelper.AddNode(ref progressXmlDocument, "inventory", string.Empty, xmlNodeBody);
			// One itemClothes element is written per ID, in list order; the parser appends them
			// back in document order. An empty list writes no elements.
			for(int i = 0; i < data.listInventoryClothesID.Count; i++) {
				MiniGameHelper.AddNode(ref progressXmlDocument, "itemClothes", data.listInventoryClothesID[i].ToString(), xmlNodeInventory);
			}
			for(int i = 0; i < data.listInventoryInteriorID.Count; i++) {
				MiniGameHelper.AddNode(ref progressXmlDocument, "itemInterior", data.listInventoryInteriorID[i].ToString(), xmlNodeInventory);
			}

			// Every Bonus1 to Bonus5 element is always written, with "0" when listBonuses has no
			// entry for that bonus, because ParseProgressDataXML requires all five. If listBonuses
			// holds duplicates, Find uses only the first match.
			ProgressDataBonuses bonusData;
			bonusData = data.listBonuses.Find(x => x.bonus == Match3_PlayerBonus.Bonus1);
			MiniGameHelper.AddNode(ref progressXmlDocument, "Bonus1", bonusData != null ? bonusData.count.ToString() : "0", xmlNodeInventory);

			bonusData = data.listBonuses.Find(x => x.bonus == Match3_PlayerBonus.Bonus2);
			MiniGameHelper.AddNode(ref progressXmlDocument, "Bonus2", bonusData != null ? bonusData.count.ToString() : "0", xmlNodeInventory);

			bonusData = data.listBonuses.Find(x => x.bonus == Match3_PlayerBonus.Bonus3);
			MiniGameHelper.AddNode(ref progressXmlDocument, "Bonus3", bonusData != null ? bonusData.count.ToString() : "0", xmlNodeInventory);

			bonusData = data.listBonuses.Find(x => x.bonus == Match3_PlayerBonus.Bonus4);
			MiniGameHelper.AddNode(ref progressXmlDocument, "Bonus4", bonusData != null ? bonusData.count.ToString() : "0", xmlNodeInventory);

			bonusData = data.listBonuses.Find(x => x.bonus == Match3_PlayerBonus.Bonus5);
			MiniGameHelper.AddNode(ref progressXmlDocument, "Bonus5", bonusData != null ? bonusData.count.ToString() : "0", xmlNodeInventory);


			// The XML text is encrypted and then Base64-encoded, so both the file and the server
			// get a plain ASCII string.
			DESCryptoServiceProvider alg = new DESCryptoServiceProvider();
			alg.Key = Key;
			alg.IV = IV;
	
			string encryptedstring = Convert.ToBase64String(MiniGameHelper.Encrypt(progressXmlDocument.OuterXml, alg));

			// Opening with Truncate or Create and closing again leaves an existing or new empty
			// file before WriteAllText writes the string.
			FileStream fs = File.Open(Room_ConstContainer.FILE_PROGRESS_PATH, File.Exists(Room_ConstContainer.FILE_PROGRESS_PATH) ? FileMode.Truncate : FileMode.Create);
			fs.Close();
			File.WriteAllText(Room_ConstContainer.FILE_PROGRESS_PATH, encryptedstring);
			Debug.Log("Save progress");
			// The server copy uses the same string format, because LoadServerData decodes
			// NetManager.Instance.currentProgress with the same Base64 and DES steps.
			NetManager.SaveProgress(encryptedstring);			
		}
		catch(Exception ex) {
			Debug.LogWarning("Save exception: " + ex.Message);
		}
	}
	
	/// <summary>
	/// Tries both sources every time. If both load, the copy with the strictly later dateSave wins
	/// and a tie goes to the server copy; for example, local 10:05 against server 10:00 picks
	/// local. If neither loads, data stays null and the method returns false.
	/// </summary>
	public static bool LoadProgress(out ProgressData data) {
		data = null;		
		ProgressData localData;
		bool localLoadSuccess = LoadLocalProgress(out localData);

		ProgressData serverData = null;
		bool serverLoadSuccess = LoadServerData(out serverData);

		if(localLoadSuccess && serverLoadSuccess) {
			Debug.Log("Loading local progress file success & loading server progress file success!");
			data = localData.dateSave > serverData.dateSave ? localData : serverData;
		}
		else if(serverLoadSuccess) {
			Debug.Log("Loading server progress file success!");
			data = serverData;
		}
		else if(localLoadSuccess) {
			Debug.Log("Loading local progress file success!");
			data = localData;
		}
		return localLoadSuccess || serverLoadSuccess;
	}

	/// <summary>
	/// Returns false with null data when the server string is empty, is not valid Base64, fails to
	/// decrypt, or fails to parse. No exception escapes.
	/// </summary>
	static bool LoadServerData(out ProgressData data) {
		try {
			// A null currentProgress throws here, and the catch below turns that into a false
			// result.
			if(NetManager.Instance.currentProgress.Length > 0) {
				DESCryptoServiceProvider alg = new DESCryptoServiceProvider();
				alg.Key = Key;
				alg.IV = IV;
				string decryptedstring = MiniGameHelper.Decrypt(Convert.FromBase64String(NetManager.Instance.currentProgress), alg);
				
				return ParseProgressDataXML(decryptedstring, out data);
			}
			else {
				Debug.LogWarning("Server progress data has incorrect length");
				data = null;
				return false;
			}
		}
		catch(Exception ex) {
			Debug.LogWarning("Server progress data parcing expection.\n" + ex);
			data = null;
			return false;
		}
	}

	/// <summary>
	/// Mirrors LoadServerData but reads the progress file. A missing file returns false without
	/// throwing.
	/// </summary>
	public static bool LoadLocalProgress(out ProgressData data) {
		try {
			if(File.Exists(Room_ConstContainer.FILE_PROGRESS_PATH)) {
				DESCryptoServiceProvider alg = new DESCryptoServiceProvider();
				alg.Key = Key;
				alg.IV = IV;
				string decryptedstring = MiniGameHelper.Decrypt(Convert.FromBase64String(File.ReadAllText(Room_ConstContainer.FILE_PROGRESS_PATH)), alg);
				
				return ParseProgressDataXML(decryptedstring, out data);
			}
			else {
				Debug.LogWarning("Local progress data has incorrect length");
				data = null;
				return false;
			}
		}
		catch(Exception ex) {
			Debug.LogWarning("Local progress data parcing expection.\n" + ex);
			data = null;
			return false;
		}
	}

	/// <summary>
	/// Builds a new-game state. isNewGame is set only here, and health, food and smile are set to
	/// 0.5, which replaces the ProgressData field initializers. The inventory and bonus lists stay
	/// empty, so a first save writes no items and zero for every bonus.
	/// </summary>
	public static void LoadDefaultProgress(out ProgressData data) {
		data = new ProgressData();
		
		data.isNewGame = true;
		
		data.currentCoins = 500;
		data.currentDiamonds = 15;
		data.currentLevel = 1;
		data.currentProgressLevel = 0;
		data.currentHealth = 0.5f;
		data.currentFood = 0.5f;
		data.currentSmile = 0.5f;
		data.dateSave = DateTime.Now;		
		data.lastMapLevelUpDoneName = string.Empty;

		data.currentHeroHatID = 100;
		data.currentHeroGlassesID = -1;
		data.currentHeroMouthID = 140;
		data.currentHeroClothesID = 160;

		data.currentRoomWallID = 1;
		data.currentRoomFloorID = 101;
		data.currentRoomCarpetID = 201;
		data.currentRoomWindowID = 301;
	}
	
	/// <summary>
	/// Reads level elements from the level XML resource in document order. ExperienceManager
	/// indexes this list by position, not by number. A missing resource or missing levels node
	/// throws, and this method does not catch it.
	/// </summary>
	public static void LoadLevelData(out List<LevelData> list) {
		list = new List<LevelData>();		
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml((Resources.Load(Room_ConstContainer.XML_LEVELDATA_PATH) as TextAsset).text);
		XmlNode xmlNodeBody = xmlDoc.SelectSingleNode("//levels");
		XmlNodeList xmlNodeList = xmlNodeBody.SelectNodes("level");
		foreach(XmlNode node in xmlNodeList) {
			int number;
			string path;
			int levelUpExperience;
			List<string> listLevelUpGames;
			List<string> listNeedGames;
			List<Gift> listTakeLevelGifts;
			
			// Levels without a number attribute are skipped entirely, so later levels shift down
			// one position in the list.
			if(node.Attributes["number"] != null) {
				number = Convert.ToInt32(node.Attributes["number"].InnerText);
			}
			else {
				continue;
			}

			if(node.Attributes["path"] != null) {
				path = node.Attributes["path"].InnerText;
			}
			else {
				path = string.Empty;
			}

			// A missing needexp counts as 0, which adds nothing to ExperienceManager's running
			// totals.
			if(node.Attributes["needexp"] != null) {
				levelUpExperience = Convert.ToInt32(node.Attributes["needexp"].InnerText);
			}
			else {
				levelUpExperience = 0;
			}

			listLevelUpGames = new List<string>();
			listNeedGames = new List<string>();
			listTakeLevelGifts = new List<Gift>();
			
			// levelsNeeds and levelsLevelUp are optional wrappers of name elements; when one is
			// absent its list stays empty.
			XmlNode xmlNodeNeeds = node.SelectSingleNode("levelsNeeds");
			XmlNode xmlNodeLevelUp = node.SelectSingleNode("levelsLevelUp");
			XmlNodeList xmlNodeListLevelUp = node.SelectNodes("levelTakeBonus");

			if(xmlNodeNeeds != null) {
				foreach(XmlNode gameName in xmlNodeNeeds.SelectNodes("name")) {
					listNeedGames.Add(gameName.InnerText);
				}
			}
			if(xmlNodeLevelUp != null) {
				foreach(XmlNode gameName in xmlNodeLevelUp.SelectNodes("name")) {
					listLevelUpGames.Add(gameName.InnerText);
				}
			}
			if(xmlNodeListLevelUp != null) {
				foreach(XmlNode gift in xmlNodeListLevelUp) {
					// A gift without a bonustype defaults to Coins, and one without a count
					// defaults to 0. Every gift is created with id 0.
					Room_BonusType bonusType = gift.Attributes["bonustype"] != null ? Room_EnumsContainer.String_To_Room_BonusType(gift.Attributes["bonustype"].InnerText) : Room_BonusType.Coins;
					int count = gift.Attributes["count"] != null ? Convert.ToInt32(gift.Attributes["count"].InnerText) : 0;					
					listTakeLevelGifts.Add(new Gift(0, bonusType, count));
				}
			}
			list.Add(new LevelData(number, path, levelUpExperience, listLevelUpGames, listNeedGames, listTakeLevelGifts));
		}
	}

	/// <summary>
	/// Any language whose abbreviation is not "RU" falls back to "EN". Each text element must have
	/// an id attribute and a child named after the language, or it throws. A repeated id throws
	/// from Dictionary.Add. Literal backslash-n pairs in the XML become real line breaks.
	/// </summary>
	public static void LoadLocalization(out Dictionary<string, string> dic, SystemLanguage language) {
		string lang = Room_EnumsContainer.ToAbbreviation(language);
		if(lang != "RU") lang = "EN";
		
		dic = new Dictionary<string, string>();
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml((Resources.Load(Room_ConstContainer.XML_LOCALIZATION_PATH) as TextAsset).text);
		XmlNode xmlNodeBody = xmlDoc.SelectSingleNode("//body");
		XmlNodeList xmlNodeList = xmlNodeBody.SelectNodes("text");
		foreach(XmlNode node in xmlNodeList) {
			dic.Add(node.Attributes["id"].InnerText, node.SelectSingleNode(lang).InnerText.Replace("\\n", "\n"));
		}		
	}
	
	/// <summary>
	/// Builds one list per category attribute; items without a category collect under the
	/// empty-string key. Missing attributes keep the defaults above: id -1, price 0, Coins, and
	/// empty names.
	/// </summary>
	public static void LoadShopData(out Dictionary<string, List<ShopItem>> dic, SystemLanguage language, Room_ShopSection section) {
		string lang = Room_EnumsContainer.ToAbbreviation(language);
		if(lang != "RU") lang = "EN";

		dic = new Dictionary<string,List<ShopItem>>();
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml((Resources.Load(Room_EnumsContainer.Room_ShopSection_To_XMLPath(section)) as TextAsset).text);
		XmlNode xmlNodeBody = xmlDoc.SelectSingleNode("//items");
		XmlNodeList xmlNodeList = xmlNodeBody.SelectNodes("item");
		foreach(XmlNode node in xmlNodeList) {
			Room_Currency currency = Room_Currency.Coins;
			int price = 0;
			int id = -1;
			string categoryName = string.Empty;
			string title = string.Empty;
			string goName = string.Empty;
			string normalMapName = string.Empty;
			string materialName = string.Empty;
			bool isRecolorableItem = false;
			Color color = Color.white;

			if(node.Attributes["id"] != null) {
				id = Convert.ToInt32(node.Attributes["id"].InnerText);
			}
			if(node.Attributes["currency"] != null) {
				// Only the exact text "1" selects Crystals; any other value, or no attribute,
				// means Coins.
				currency = node.Attributes["currency"].InnerText == "1" ? Room_Currency.Crystals : Room_Currency.Coins;
			}
			if(node.Attributes["cost"] != null) {
				price = Convert.ToInt32(node.Attributes["cost"].InnerText);
			}
			if(node.Attributes["category"] != null) {
				categoryName = node.Attributes["category"].InnerText;
			}
			if(node.Attributes["goname"] != null) {
				goName = node.Attributes["goname"].InnerText;
			}
			if(node.Attributes["material"] != null) {
				materialName = node.Attributes["material"].InnerText;
			}
			if(node.Attributes["normalmap"] != null) {
				normalMapName = node.Attributes["normalmap"].InnerText;
			}
			XmlNode colorNode = node.SelectSingleNode("color");
			if(colorNode != null) {
				// Color components are parsed with InvariantCulture, so the XML must use "." as
				// the decimal separator, for example "0.5". Having a color node at all is what
				// marks the item as recolorable.
				color = new Color(Convert.ToSingle(colorNode.SelectSingleNode("r").InnerText, CultureInfo.InvariantCulture), Convert.ToSingle(colorNode.SelectSingleNode("g").InnerText, CultureInfo.InvariantCulture), Convert.ToSingle(colorNode.SelectSingleNode("b").InnerText, CultureInfo.InvariantCulture));
				isRecolorableItem = true;
			}
			XmlNode titleNode = node.SelectSingleNode("title");
			if(titleNode != null) {
				// A title with no child for the chosen language leaves the title empty instead of
				// throwing.
				if(titleNode.SelectSingleNode(lang) != null) {
					title = titleNode.SelectSingleNode(lang).InnerText;
				}
			}
			ShopItem shopItem = new ShopItem(id, currency, price, title, categoryName, goName, materialName, normalMapName, isRecolorableItem, color);
			// Items are appended, so each category list keeps the order of the XML document.
			if(dic.ContainsKey(categoryName)) {
				dic[categoryName].Add(shopItem);
			}
			else {
				dic.Add(categoryName, new List<ShopItem>() {shopItem});
			}
		}
	}
	
	/// <summary>
	/// Only nameOfHero, coinsSpentOnClothes, crystalsSpentOnClothes and tutorial_1_finished are
	/// optional. Any other missing element throws a null reference, which is caught so the method
	/// returns false with null data.
	/// </summary>
	static bool ParseProgressDataXML(string s, out ProgressData data) {
		try {
			data = new ProgressData();
			
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(s);
			XmlNode xmlNodeBody = xmlDoc.SelectSingleNode("//body");

			XmlNode element = xmlNodeBody.SelectSingleNode("nameOfHero");
			// A save without a hero name gets the same default that ProgressData uses.
			data.nameOfHero = element != null ? element.InnerText : Room_ConstContainer.TOMA1_NAME_OF_HERO;

			data.currentCoins = Convert.ToInt32(xmlNodeBody.SelectSingleNode("coins").InnerText);
			element = xmlNodeBody.SelectSingleNode("coinsSpentOnClothes");
			data.currentCoinsSpentOnClothes = element != null ? Convert.ToInt32(element.InnerText) : 0;

			data.currentDiamonds = Convert.ToInt32(xmlNodeBody.SelectSingleNode("crystals").InnerText);
			element = xmlNodeBody.SelectSingleNode("crystalsSpentOnClothes");
			data.currentDiamondsSpentOnClothes = element != null ? Convert.ToInt32(element.InnerText) : 0;

			data.currentLevel = Convert.ToInt32(xmlNodeBody.SelectSingleNode("level").InnerText);
			data.currentProgressLevel = Convert.ToInt32(xmlNodeBody.SelectSingleNode("levelProgress").InnerText);
			data.currentHealth = Convert.ToSingle(xmlNodeBody.SelectSingleNode("health").InnerText);			
			data.currentFood = Convert.ToSingle(xmlNodeBody.SelectSingleNode("food").InnerText);
			data.currentSmile = Convert.ToSingle(xmlNodeBody.SelectSingleNode("smile").InnerText);
			// DateTime.Parse uses the current culture, matching the ToString() call in
			// SaveProgress.
			data.dateSave = DateTime.Parse(xmlNodeBody.SelectSingleNode("dateSave").InnerText);
			data.lastMapLevelUpDoneName = xmlNodeBody.SelectSingleNode("lastMapLevelUpDoneName").InnerText;			
			element = xmlNodeBody.SelectSingleNode("tutorial_1_finished");
			// When the element is absent, tutorial1Finished keeps the false value set by the
			// constructor.
			if(element != null) {
				data.tutorial1Finished = Convert.ToBoolean(element.InnerText);
			}

			XmlNode xmlNodeHero = xmlNodeBody.SelectSingleNode("hero");
			data.currentHeroHatID = Convert.ToInt32(xmlNodeHero.SelectSingleNode("currentHatID").InnerText);
			data.currentHeroGlassesID = Convert.ToInt32(xmlNodeHero.SelectSingleNode("currentGlassesID").InnerText);
			data.currentHeroMouthID = Convert.ToInt32(xmlNodeHero.SelectSingleNode("currentMouthID").InnerText);
			data.currentHeroClothesID = Convert.ToInt32(xmlNodeHero.SelectSingleNode("currentClothesID").InnerText);

			XmlNode xmlNodeRoom = xmlNodeBody.SelectSingleNode("room");
			data.currentRoomWallID = Convert.ToInt32(xmlNodeRoom.SelectSingleNode("currentWallID").InnerText);
			data.currentRoomFloorID = Convert.ToInt32(xmlNodeRoom.SelectSingleNode("currentFloorID").InnerText);
			data.currentRoomCarpetID = Convert.ToInt32(xmlNodeRoom.SelectSingleNode("currentCarpetID").InnerText);
			data.currentRoomWindowID = Convert.ToInt32(xmlNodeRoom.SelectSingleNode("currentWindowID").InnerText);

			XmlNode xmlNodeInventory = xmlNodeBody.SelectSingleNode("inventory");
			XmlNodeList itemClothesIDsNode = xmlNodeInventory.SelectNodes("itemClothes");
			// The new ProgressData already holds empty lists, so these loops start from empty and
			// only append.
			foreach(XmlNode node in itemClothesIDsNode) {
				data.listInventoryClothesID.Add(Convert.ToInt32(node.InnerText));
			}
			XmlNodeList itemsInteriorIDsNode = xmlNodeInventory.SelectNodes("itemInterior");
			foreach(XmlNode node in itemsInteriorIDsNode) {
				data.listInventoryInteriorID.Add(Convert.ToInt32(node.InnerText));
			}

			// listBonuses always ends with exactly five entries in Bonus1 to Bonus5 order, because
			// any missing Bonus element fails the whole parse.
			data.listBonuses.Add(new ProgressDataBonuses() {bonus = Match3_PlayerBonus.Bonus1, count = Convert.ToInt32(xmlNodeInventory.SelectSingleNode("Bonus1").InnerText)});
			data.listBonuses.Add(new ProgressDataBonuses() {bonus = Match3_PlayerBonus.Bonus2, count = Convert.ToInt32(xmlNodeInventory.SelectSingleNode("Bonus2").InnerText)});
			data.listBonuses.Add(new ProgressDataBonuses() {bonus = Match3_PlayerBonus.Bonus3, count = Convert.ToInt32(xmlNodeInventory.SelectSingleNode("Bonus3").InnerText)});
			data.listBonuses.Add(new ProgressDataBonuses() {bonus = Match3_PlayerBonus.Bonus4, count = Convert.ToInt32(xmlNodeInventory.SelectSingleNode("Bonus4").InnerText)});
			data.listBonuses.Add(new ProgressDataBonuses() {bonus = Match3_PlayerBonus.Bonus5, count = Convert.ToInt32(xmlNodeInventory.SelectSingleNode("Bonus5").InnerText)});
			return true;
		}
		catch(Exception ex) {
			data = null;
			Debug.LogWarning("Progress data parcing expection.\n" + ex);
			return false;
		}
	}
}
