/*
 * Popup shown before a match-3 level: it shows the level number, an optional set picture and three
 * bonus slots drawn from the player's inventory, and on OK loads the level with the chosen set.
 * ShowPopup fades the panel in and raises OnManagerShow when the fade ends; HidePopup fades it
 * out, then disables the collider and raises OnManagerHide. The slots live in the static
 * GameManager.PlayerBonus1 to PlayerBonus3. UpdatePlayerBonuses rewrites them so each holds a
 * distinct owned bonus with empty slots last. A slot click cycles that slot to the next free owned
 * bonus or, when none is left, opens ShopBonuses and recomputes the slots once it closes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Room;

public class StartGamePopup : ManagerBase
{
	[SerializeField]
	private UILabel _labelLevel;
	[SerializeField]
	private UISprite _spriteCat;

	[SerializeField]
	private UIButton _buttonBonus1;
	[SerializeField]
	private UIButton _buttonBonus2;
	[SerializeField]
	private UIButton _buttonBonus3;
	[SerializeField]
	private UISprite _spriteBonus1;
	[SerializeField]
	private UISprite _spriteBonus2;
	[SerializeField]
	private UISprite _spriteBonus3;

	[SerializeField]
	private UILabel _labelBonus1;
	[SerializeField]
	private UILabel _labelBonus2;
	[SerializeField]
	private UILabel _labelBonus3;

	/// <summary>
	/// Live fade tween. It is destroyed but not nulled when a fade ends, and isVisible relies on
	/// Unity's object equality making a destroyed component compare equal to null.
	/// </summary>
	private TweenAlpha _tweenAlpha;

	private Match3_Item_Sprite_Set _currentSet;




	public override event ManagerEvent OnManagerShow;

	public override event ManagerEvent OnManagerHide;

	/// <summary>
	/// True only when the panel alpha is exactly 1 and no fade tween remains, so OK and Cancel are
	/// ignored during either fade.
	/// </summary>
	public override bool isVisible
	{
		get
		{
			Init();
			return (_panel != null ? (_panel.alpha == 1f && _tweenAlpha == null) : false);
		}
	}

	public override void ShowPopup(int layer, object[] args = null)
	{
		try
		{
			// Stopping coroutines and destroying the old tween keeps a running hide fade from
			// finishing later and disabling the collider or raising OnManagerHide on a popup being
			// shown.
			StopAllCoroutines();

			_layer = layer;

			if (_tweenAlpha != null)
				Destroy(_tweenAlpha);

			_collider.enabled = true;
			_tweenAlpha = TweenAlpha.Begin(_panel.gameObject, 0.7f, 1f);
			_tweenAlpha.onFinished.Add(new EventDelegate(OnShowPopupFinished));
			_tweenAlpha.method = UITweener.Method.EaseIn;

			// For a localised title T and CurrentLevel 7, the label reads "T 7".
			MiniGameHelper.SetUILabelText(_labelLevel, LocalizationManager.Instance.GetText ("Match3Start_Title") + " " + GameManager.Instance.CurrentLevel);

			if(args != null && args.Length > 0)
			{
				// args[0] is unboxed as int; a value of another type throws, and the catch below
				// logs it and hides the popup. With no args the picture is hidden and _currentSet
				// keeps the value from the previous show.
				_currentSet = (Match3_Item_Sprite_Set)((int)args[0]);

				MiniGameHelper.SetUISpriteNameOfSprite(_spriteCat, _currentSet.Match3_Item_Sprite_Set_To_Sprite_Name(), true);
				MiniGameHelper.SetUIWidgetAlpha(_spriteCat, 1f);
			}
			else
			{
				MiniGameHelper.SetUIWidgetAlpha(_spriteCat, 0f);
			}

			UpdatePlayerBonuses();
		}
		catch(Exception ex)
		{
			Debug.LogError(ex);
			HidePopup();
		}
	}

	public override void HidePopup()
	{
		StopAllCoroutines();

		if (_tweenAlpha != null)
			Destroy(_tweenAlpha);

		_tweenAlpha = TweenAlpha.Begin(_panel.gameObject, 0.7f, 0f);
		_tweenAlpha.onFinished.Add(new EventDelegate(OnHidePopupFinished));
		_tweenAlpha.method = UITweener.Method.EaseOut;
	}

	private void OnShowPopupFinished()
	{
		if (_tweenAlpha != null)
			Destroy(_tweenAlpha);

		if (OnManagerShow != null)
			OnManagerShow(this);
	}

	private void OnHidePopupFinished()
	{
		_collider.enabled = false;

		if (_tweenAlpha != null)
			Destroy(_tweenAlpha);

		if (OnManagerHide != null)
			OnManagerHide(this);
	}

	/// <summary>
	/// Worked case: owned Bonus2 and Bonus4, slots Bonus2, Bonus2, Bonus3. Slot 1 is owned but
	/// repeated, so it becomes the first owned bonus outside Bonus2 and Bonus3, which is Bonus4.
	/// Slot 2 keeps Bonus2. Slot 3 is not owned and nothing owned is left, so it becomes None,
	/// giving Bonus4, Bonus2, None.
	/// </summary>
	private void UpdatePlayerBonuses()
	{
		Match3_PlayerBonus bonus1, bonus2, bonus3;
		bonus1 = GameManager.PlayerBonus1;
		bonus2 = GameManager.PlayerBonus2;
		bonus3 = GameManager.PlayerBonus3;

		// Order matters: each check compares against the other slots as already rewritten, so slot
		// 2 is tested against the new slot 1.
		CheckPlayerBonus(ref bonus1, bonus2, bonus3);
		CheckPlayerBonus(ref bonus2, bonus1, bonus3);
		CheckPlayerBonus(ref bonus3, bonus2, bonus1);

		// Packs non-empty slots forward, so None, None, Bonus3 becomes Bonus3, None, None.
		if(bonus1 == Match3_PlayerBonus.None)
		{
			if(bonus2 != Match3_PlayerBonus.None)
			{
				bonus1 = bonus2;
				bonus2 = Match3_PlayerBonus.None;
			}
			else if(bonus3 != Match3_PlayerBonus.None)
			{
				bonus1 = bonus3;
				bonus3 = Match3_PlayerBonus.None;
			}
		}

		if(bonus2 == Match3_PlayerBonus.None && bonus3 != Match3_PlayerBonus.None)
		{
			bonus2 = bonus3;
			bonus3 = Match3_PlayerBonus.None;
		}

		// Empty slots show the plus_64 sprite.
		MiniGameHelper.SetUISpriteNameOfSprite(_spriteBonus1, (bonus1 != Match3_PlayerBonus.None ? bonus1.Match3_PlayerBonus_To_SpriteName128() : "plus_64"), true);
		MiniGameHelper.SetUISpriteNameOfSprite(_spriteBonus2, (bonus2 != Match3_PlayerBonus.None ? bonus2.Match3_PlayerBonus_To_SpriteName128() : "plus_64"), true);
		MiniGameHelper.SetUISpriteNameOfSprite(_spriteBonus3, (bonus3 != Match3_PlayerBonus.None ? bonus3.Match3_PlayerBonus_To_SpriteName128() : "plus_64"), true);
		GameManager.PlayerBonus1 = bonus1;
		GameManager.PlayerBonus2 = bonus2;
		GameManager.PlayerBonus3 = bonus3;

		// A count label is hidden when its count is zero or less.
		int bonusCount = GameManager.Instance.inventory.GetPlayerBonusCount(GameManager.PlayerBonus1);
		MiniGameHelper.SetUILabelText(_labelBonus1, bonusCount.ToString ());
		MiniGameHelper.SetUIWidgetVisible(_labelBonus1, (bonusCount > 0));

		bonusCount = GameManager.Instance.inventory.GetPlayerBonusCount(GameManager.PlayerBonus2);
		MiniGameHelper.SetUILabelText(_labelBonus2, bonusCount.ToString ());
		MiniGameHelper.SetUIWidgetVisible(_labelBonus2, (bonusCount > 0));

		bonusCount = GameManager.Instance.inventory.GetPlayerBonusCount(GameManager.PlayerBonus3);
		MiniGameHelper.SetUILabelText(_labelBonus3, bonusCount.ToString ());
		MiniGameHelper.SetUIWidgetVisible(_labelBonus3, (bonusCount > 0));
	}

	/// <summary>
	/// Keeps bonus when it is owned and no other slot holds it. Otherwise it is replaced with the
	/// first owned bonus, in Bonus1 to Bonus5 order, that no other slot holds, or None.
	/// </summary>
	private void CheckPlayerBonus(ref Match3_PlayerBonus bonus, params Match3_PlayerBonus[] otherBonuses)
	{
		Inventory inventory = GameManager.Instance.inventory;

		if(inventory.GetPlayerBonusCount(bonus) > 0)
		{
			bool doQuit = true;
			if(otherBonuses != null)
			{
				for(int i = 0; i < otherBonuses.Length; i++)
				{
					if(otherBonuses[i] == bonus)
						doQuit = false;
				}
			}
			if(doQuit)
				return;
		}

		List<Match3_PlayerBonus> availableBonuses = new List<Match3_PlayerBonus>()
		{
			Match3_PlayerBonus.Bonus1, Match3_PlayerBonus.Bonus2, Match3_PlayerBonus.Bonus3, Match3_PlayerBonus.Bonus4, Match3_PlayerBonus.Bonus5
		};

		// Walks backward so RemoveAt does not skip the element that slides into the freed index.
		for(int i = availableBonuses.Count - 1; i >= 0; i--)
		{
			if(inventory.GetPlayerBonusCount(availableBonuses[i]) <= 0)
				availableBonuses.RemoveAt(i);
		}

		if(otherBonuses != null)
		{
			for(int i = 0; i < otherBonuses.Length; i++)
				availableBonuses.Remove(otherBonuses[i]);
		}

		bonus = (availableBonuses.Count > 0 ? availableBonuses[0] : Match3_PlayerBonus.None);
	}

	/// <summary>
	/// Cycles bonus through the owned bonuses no other slot holds, in Bonus1 to Bonus5 order. With
	/// Bonus1, Bonus3 and Bonus5 owned and Bonus3 in another slot, the list is Bonus1, Bonus5:
	/// Bonus1 moves to Bonus5, Bonus5 wraps to Bonus1, and a bonus not in the list, None included,
	/// goes to Bonus1. A single candidate is taken as is; no candidates gives None.
	/// </summary>
	private void SetNextPlayerBonus(ref Match3_PlayerBonus bonus, params Match3_PlayerBonus[] otherBonuses)
	{
		Inventory inventory = GameManager.Instance.inventory;

		List<Match3_PlayerBonus> availableBonuses = new List<Match3_PlayerBonus>();
		if(inventory.GetPlayerBonusCount(Match3_PlayerBonus.Bonus1) > 0)
			availableBonuses.Add(Match3_PlayerBonus.Bonus1);
		if(inventory.GetPlayerBonusCount(Match3_PlayerBonus.Bonus2) > 0)
			availableBonuses.Add(Match3_PlayerBonus.Bonus2);
		if(inventory.GetPlayerBonusCount(Match3_PlayerBonus.Bonus3) > 0)
			availableBonuses.Add(Match3_PlayerBonus.Bonus3);
		if(inventory.GetPlayerBonusCount(Match3_PlayerBonus.Bonus4) > 0)
			availableBonuses.Add(Match3_PlayerBonus.Bonus4);
		if(inventory.GetPlayerBonusCount(Match3_PlayerBonus.Bonus5) > 0)
			availableBonuses.Add(Match3_PlayerBonus.Bonus5);

		if(otherBonuses != null)
		{
			for(int i = 0; i < otherBonuses.Length; i++)
				availableBonuses.Remove(otherBonuses[i]);
		}

		if(availableBonuses.Count == 0)
		{
			bonus = Match3_PlayerBonus.None;
			return;
		}
		else if(availableBonuses.Count == 1)
		{
			bonus = availableBonuses[0];
			return;
		}

		int bonusIndex = availableBonuses.IndexOf(bonus);
		if(bonusIndex < 0)
		{
			bonus = availableBonuses[0];
			return;
		}

		bonusIndex += 1;
		if(bonusIndex >= availableBonuses.Count)
			bonusIndex = 0;

		bonus = availableBonuses[bonusIndex];
	}

	/// <summary>
	/// Ignored until the show fade has finished; loads the level with _currentSet before starting
	/// the hide fade.
	/// </summary>
	public void ClickButtonOK()
	{
		if(!isVisible)
			return;

		MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);
		GameManager.Instance.LoadMatch3(_currentSet);
		HidePopup();
	}

	public void CleckButtonCancel()
	{
		if(!isVisible)
			return;

		MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);
		HidePopup();
	}

	public void ClickButtonBonus1()
	{
		MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);
		// GameManager.PlayerBonus1 is passed by ref, so the slot is changed in place; the other
		// two slots are passed by value only to exclude their bonuses.
		SetNextPlayerBonus(ref GameManager.PlayerBonus1, GameManager.PlayerBonus2, GameManager.PlayerBonus3);

		int bonusCount = GameManager.Instance.inventory.GetPlayerBonusCount(GameManager.PlayerBonus1);
		MiniGameHelper.SetUILabelText(_labelBonus1, bonusCount.ToString ());
		MiniGameHelper.SetUIWidgetVisible(_labelBonus1, (bonusCount > 0));

		// None here means no free owned bonus is left, so the ShopBonuses popup opens one layer
		// above this one and OnShopBonusesClosed refreshes the slots when it closes.
		if(GameManager.PlayerBonus1 != Match3_PlayerBonus.None)
		{
			MiniGameHelper.SetUISpriteNameOfSprite(_spriteBonus1, GameManager.PlayerBonus1.Match3_PlayerBonus_To_SpriteName128(), (GameManager.PlayerBonus1 != Match3_PlayerBonus.None));
		}
		else
		{
			RoomManager.Instance.ShowPopup(PopupType.ShopBonuses, _layer + 1, new object[]{ true }, null, OnShopBonusesClosed);
		}
	}

	public void ClickButtonBonus2()
	{
		MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);
		SetNextPlayerBonus(ref GameManager.PlayerBonus2, GameManager.PlayerBonus1, GameManager.PlayerBonus3);

		int bonusCount = GameManager.Instance.inventory.GetPlayerBonusCount(GameManager.PlayerBonus2);
		MiniGameHelper.SetUILabelText(_labelBonus2, bonusCount.ToString ());
		MiniGameHelper.SetUIWidgetVisible(_labelBonus2, (bonusCount > 0));

		if(GameManager.PlayerBonus2 != Match3_PlayerBonus.None)
		{
			MiniGameHelper.SetUISpriteNameOfSprite(_spriteBonus2, GameManager.PlayerBonus2.Match3_PlayerBonus_To_SpriteName128(), (GameManager.PlayerBonus2 != Match3_PlayerBonus.None));
		}
		else
		{
			RoomManager.Instance.ShowPopup(PopupType.ShopBonuses, _layer + 1, new object[]{ true }, null, OnShopBonusesClosed);
		}
	}

	public void ClickButtonBonus3()
	{
		MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);
		SetNextPlayerBonus(ref GameManager.PlayerBonus3, GameManager.PlayerBonus1, GameManager.PlayerBonus2);

		int bonusCount = GameManager.Instance.inventory.GetPlayerBonusCount(GameManager.PlayerBonus3);
		MiniGameHelper.SetUILabelText(_labelBonus3, bonusCount.ToString ());
		MiniGameHelper.SetUIWidgetVisible(_labelBonus3, (bonusCount > 0));

		if(GameManager.PlayerBonus3 != Match3_PlayerBonus.None)
		{
			MiniGameHelper.SetUISpriteNameOfSprite(_spriteBonus3, GameManager.PlayerBonus3.Match3_PlayerBonus_To_SpriteName128(), (GameManager.PlayerBonus3 != Match3_PlayerBonus.None));
		}
		else
		{
			RoomManager.Instance.ShowPopup(PopupType.ShopBonuses, _layer + 1, new object[]{ true }, null, OnShopBonusesClosed);
		}
	}

	private void OnShopBonusesClosed(ManagerBase manager)
	{
		UpdatePlayerBonuses();
	}
}
