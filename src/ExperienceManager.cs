/*
 * Loads the level table once and precomputes cumulative experience. Entry i of
 * _listNeedGlobalExperience is the sum of needExperience over the first i levels; for needs of 100
 * and 200 the list is [0, 100, 300]. Lookups index by list position, and out-of-range requests
 * return 0, return 1000000, or are clamped, depending on the method.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExperienceManager {
	private List<LevelData> _listLevelsData;
	private List<int> _listNeedGlobalExperience;
	
	public ExperienceManager() {
		DataLoader.LoadLevelData(out _listLevelsData);

		_listNeedGlobalExperience = new List<int>();
		int summa = 0;
		// The leading 0 makes this list one entry longer than the level list, so index i is the
		// total needed before level i.
		_listNeedGlobalExperience.Add(0);
		foreach(LevelData data in _listLevelsData) {
			summa += data.needExperience;
			_listNeedGlobalExperience.Add(summa);
		}
	}

	public int GetExperienceForCurrentLevel(int level) {
		return _listLevelsData.Count > level ? _listLevelsData[level].needExperience : 0;
	}

	public int GetGlobalExperienceForCurrentLevel(int level) {
		// Past the end of the table it returns 1000000 instead of throwing.
		return _listNeedGlobalExperience.Count > level ? _listNeedGlobalExperience[level] : 1000000;
	}

	public LevelData GetLevelData(int level) {
		// Out-of-range levels are clamped to the first or last entry. An empty level list would
		// still throw here.
		level = Mathf.Clamp(level, 0, _listLevelsData.Count - 1);
		return _listLevelsData[level];
	}

	/// <summary>
	/// True for the last level in the table and any level beyond it.
	/// </summary>
	public bool IsHighLevel(int level) {
		return level >= _listLevelsData.Count - 1;
	}
}

public class LevelData {
	public readonly int number;
	public readonly string path;
	public readonly int needExperience;
	public List<string> listLevelUpGames;
	public List<string> listNeedsGames;
	public List<Room.Gift> listTakeLevelGifts;

	/// <summary>
	/// Null lists are replaced with empty ones, so callers can iterate without null checks.
	/// </summary>
	public LevelData(int Number, string Path = "", int NeedExperience = 0, List<string> ListLevelUpGames = null, List<string> ListNeedsGames = null, List<Room.Gift> ListTakeLevelGifts = null) {
		number = Number;
		path = Path;
		needExperience = NeedExperience;
		listLevelUpGames = ListLevelUpGames == null ? new List<string>() : ListLevelUpGames;
		listNeedsGames = ListNeedsGames == null ? new List<string>() : ListNeedsGames;
		listTakeLevelGifts = ListTakeLevelGifts == null ? new List<Room.Gift>() : ListTakeLevelGifts;
	}
}
