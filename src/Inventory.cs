/*
 * Keeps the player's owned clothes and interior item IDs as lists without duplicates, in the order
 * they were added, along with a count for each Match3_PlayerBonus in which only positive counts
 * are stored.
 */
using UnityEngine;
using System.Collections.Generic;

public class Inventory
{
    #region Fields&Properties
	
	List<int> _listClothesID, _listInteriorID;
	Dictionary<Match3_PlayerBonus, int> _dicPlayerBonuses;

	public int CountClothes
	{
		get
		{
			return _listClothesID == null ? 0 : _listClothesID.Count;
		}
	}

	public int CountInterior
	{
		get
		{
			return _listInteriorID == null ? 0 : _listInteriorID.Count;
		}
	}

    #endregion

    #region MonoBehaviour

    public Inventory()
	{
		_listClothesID = new List<int>();
		_listInteriorID = new List<int>();
		_dicPlayerBonuses = new Dictionary<Match3_PlayerBonus, int>();
	}

    #endregion

    #region Methods

    /// <summary>
    /// Adding an ID that is already owned does nothing, so the list never holds duplicates.
    /// </summary>
    public void AddClothes(int id)
    {
		if(!_listClothesID.Contains(id))
		{
			_listClothesID.Add(id);
		}
    }

	/// <summary>
	/// An out-of-range index returns -1 instead of throwing, so callers can walk the list by index
	/// up to CountClothes.
	/// </summary>
	public int GetClothesID(int index)
	{
		return (index >= 0) && (index < _listClothesID.Count) ? _listClothesID[index] : -1;
	}

	public bool HasClothes (int id)
	{
		return _listClothesID.Contains(id);
	}

	public void AddInterior (int id)
	{
		if(!_listInteriorID.Contains(id))
		{
			_listInteriorID.Add(id);
		}
	}

	public int GetInteriorID(int index)
	{
		return (index >= 0) && (index < _listInteriorID.Count) ? _listInteriorID[index] : -1;
	}

	public bool HasInterior (int id)
	{
		return _listInteriorID.Contains(id);
	}

	/// <summary>
	/// The sign of count is dropped, so -3 adds 3 just as 3 does, and 0 changes nothing.
	/// </summary>
	public void AddPlayerBonus (Match3_PlayerBonus bonus, int count)
    {
		count = Mathf.Abs(count);
		if(count > 0)
		{
			if(_dicPlayerBonuses.ContainsKey(bonus))
			{
				_dicPlayerBonuses[bonus] += count;
			}
			else
			{
				_dicPlayerBonuses.Add(bonus, count);
			}
		}
    }

	/// <summary>
	/// Subtracts the absolute count and removes the entry once it reaches zero or below; e.g. 2
	/// minus 5 removes it, and GetPlayerBonusCount then returns 0. A bonus that is not held stays
	/// absent.
	/// </summary>
	public void DecPlayerBonus (Match3_PlayerBonus bonus, int count)
    {
		count = Mathf.Abs(count);
		if(count > 0)
		{
			if(_dicPlayerBonuses.ContainsKey(bonus))
			{
				_dicPlayerBonuses[bonus] -= count;
				if(_dicPlayerBonuses[bonus] <= 0)
				{
					_dicPlayerBonuses.Remove(bonus);
				}
			}
		}
    }

    public int GetPlayerBonusCount(Match3_PlayerBonus bonus)
    {
        return _dicPlayerBonuses.ContainsKey(bonus) ? _dicPlayerBonuses[bonus] : 0;
    }

    #endregion
}
