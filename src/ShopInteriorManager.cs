/*
 * Runs the interior shop popup, where the player picks wall, floor, carpet or window items,
 * previews them in the room and pays in coins or crystals. Showing fades the panel in, hides the
 * main room panel, tilts the room camera 5 degrees about X and moves the hero out of view; the end
 * of the fade-out reverses each of these. Step 1 lists the categories. Choosing one loads its item
 * list and the room's current item into shared fields and switches to step 2, where left and right
 * cycle through previews. Paying or going back decides whether the preview is kept or the earlier
 * item is restored.
 */
using System;
using System.Collections.Generic;
using Room;
using UnityEngine;

public class ShopInteriorManager : ManagerBase
{
	/// <summary>
	/// Raised after a paid purchase with the section and the bought item's ID; free or already
	/// owned items do not raise it.
	/// </summary>
	public static Action<Room_InteriorType, int> OnNewInteriorBuyed;

	[SerializeField]
	private UIWidget _widgetBlock;

	[SerializeField]
	private GameObject _rootStep1;

	[SerializeField]
	private GameObject _rootStep2;

	[SerializeField]
	private UILabel _labelTop;

	[SerializeField]
	private UILabel _labelCoins;

	[SerializeField]
	private UILabel _labelDiamonds;

	[SerializeField]
	private UILabel _labelName;

	[SerializeField]
	private UILabel _labelPrice;

	[SerializeField]
	private UILabel _labelPriceOK;

	[SerializeField]
	private UISprite _spriteCurrency;

    private TweenAlpha _tweenAlpha;
    
    private TweenRotation _tweenCameraRotation;

	/// <summary>
	/// Category chosen in step 1, passed to RoomObject so that previews and purchases go to the
	/// right slot.
	/// </summary>
	private Room_InteriorType _section;

	private List<ShopItem> _listWall;

	private List<ShopItem> _listFloor;

	private List<ShopItem> _listCarpet;

	private List<ShopItem> _listWindow;

	/// <summary>
	/// Points at one of the four category lists once a category is chosen; while it is null, left
	/// and right do nothing.
	/// </summary>
	private List<ShopItem> _currentList;

	/// <summary>
	/// Item in the room when the category was opened, or the item just equipped or bought; Back
	/// restores it when the preview differs.
	/// </summary>
	private ShopItem _defaultShopItem;

	private ShopItem _currentShopItem;

	/// <summary>
	/// Captured at Start and returned to on hide; the open rotation adds 5 degrees of X pitch to
	/// it.
	/// </summary>
	private Quaternion _startCameraLocalRotation;

	private Quaternion _finishCameraLocalRotation;

	public override event ManagerEvent OnManagerShow;

	public override bool isVisible
	{
		get
		{
			Init();
			// Visible only at full alpha with no fade tween alive, so buttons are ignored during
			// fades.
			return _panel != null ? _panel.alpha == 1f && !_tweenAlpha : false;
		}
	}

	private void Start()
	{
		Vector3 localEulerAngles = RoomManager.Instance.cameraRoom.transform.localRotation.eulerAngles;
		_startCameraLocalRotation = RoomManager.Instance.cameraRoom.transform.localRotation;
		// For a camera at Euler (20, 180, 0), the open rotation is (25, 180, 0).
		_finishCameraLocalRotation = Quaternion.Euler(localEulerAngles.x + 5f, localEulerAngles.y, localEulerAngles.z);
		// Each category is fetched once; the window section uses the Curtain category.
		_listWall = ShopDataManager.GetCategory(Room_ShopSection.Interior, "Wall");
		_listFloor = ShopDataManager.GetCategory(Room_ShopSection.Interior, "Floor");
		_listCarpet = ShopDataManager.GetCategory(Room_ShopSection.Interior, "Carpet");
		_listWindow = ShopDataManager.GetCategory(Room_ShopSection.Interior, "Curtain");
	}

	private void OnEnable()
	{
		// Keeps the currency labels in step with changes, and refreshes them at once because no
		// event fires for the current totals.
		GameManager.OnCoinsCountChange += UpdateLabelCoinsCount;
		GameManager.OnCrystalsCountChange += UpdateLabelCrystalsCount;

		if (GameManager.Instance != null)
		{
			UpdateLabelCoinsCount(GameManager.Instance.CurrentCoins);
			UpdateLabelCrystalsCount(GameManager.Instance.CurrentCrystals);
		}
	}

	private void OnDisable()
	{
		GameManager.OnCoinsCountChange -= UpdateLabelCoinsCount;
		GameManager.OnCrystalsCountChange -= UpdateLabelCrystalsCount;
	}

	public override event ManagerBase.ManagerEvent OnManagerHide;

	public override void ShowPopup(int layer, object[] args = null)
	{
	    try
	    {
	        StopAllCoroutines();
	        _layer = layer;
	        Init();
	        // The main panel is set back to alpha 1 in OnHidePopupFinished.
	        RoomManager.Instance.panelMain.alpha = 0f;
	        // The hero is pushed 10000 units along X to move it out of view; OnHidePopupFinished
	        // subtracts the same offset. While the collider is on, the popup is shown or still
	        // hiding and the hero is already out of view.
	        if (!_collider.enabled)
	            HeroBase.Instance.transform.localPosition += new Vector3(10000f, 0f, 0f);
	        // Opening always starts on the category step.
	        MiniGameHelper.SetGameObjectVisible(_rootStep1, true);
	        MiniGameHelper.SetGameObjectVisible(_rootStep2, false);

	        // Any fade or camera tween from an earlier show or hide is removed before new ones
	        // start.
	        if (_tweenAlpha != null)
	            Destroy(_tweenAlpha);

	        if (_tweenCameraRotation != null)
	            Destroy(_tweenCameraRotation);

	        _collider.enabled = true;

	        _tweenAlpha = TweenAlpha.Begin(this._panel.gameObject, 0.7f, 1f);
	        _tweenAlpha.onFinished.Add(new EventDelegate(OnShowPopupFinished));
	        _tweenAlpha.method = UITweener.Method.EaseIn;

	        // The camera tween runs 0.5 s against the fade's 0.7 s, so the tilt ends first; only
	        // the fade carries the finished callback.
	        _tweenCameraRotation = TweenRotation.Begin(RoomManager.Instance.cameraRoom.gameObject, 0.5f,
	            _finishCameraLocalRotation);
	    }
	    catch (Exception e)
	    {
	        Debug.LogError(e);
            HidePopup();
	    }
	}

	public override void HidePopup()
	{
		StopAllCoroutines();

        if (_tweenAlpha != null)
            Destroy(_tweenAlpha);

        if (_tweenCameraRotation != null)
            Destroy(_tweenCameraRotation);

		_tweenAlpha = TweenAlpha.Begin(this._panel.gameObject, 0.7f, 0f);
		_tweenAlpha.onFinished.Add(new EventDelegate(OnHidePopupFinished));
		_tweenAlpha.method = UITweener.Method.EaseOut;

        _tweenCameraRotation = TweenRotation.Begin(RoomManager.Instance.cameraRoom.gameObject, 0.5f, 
            this._startCameraLocalRotation);
	}

	public void UpdateLabelCoinsCount(int CoinsCount)
	{
		MiniGameHelper.SetUILabelText(_labelCoins, CoinsCount.ToString());
	}

    public void UpdateLabelCrystalsCount(int CrystalsCount)
    {
        MiniGameHelper.SetUILabelText(_labelDiamonds, CrystalsCount.ToString());
    }

	private void OnShowPopupFinished()
	{
        if (_tweenAlpha != null)
            Destroy(_tweenAlpha);

        if (_tweenCameraRotation != null)
            Destroy(_tweenCameraRotation);

        if (OnManagerShow != null)
            OnManagerShow(this);
	}

	private void OnHidePopupFinished()
	{
		// The collider goes off only here, which tells the next ShowPopup to move the hero away
		// again.
		this._panel.alpha = 0f;
		this._collider.enabled = false;

        if (_tweenAlpha != null)
            Destroy(_tweenAlpha);

        if (_tweenCameraRotation != null)
            Destroy(_tweenCameraRotation);

        if (OnManagerHide != null)
            OnManagerHide(this);

		// Restores what ShowPopup changed: the main panel's alpha and the hero's 10000 unit X
		// offset.
		RoomManager.Instance.panelMain.alpha = 1f;
		HeroBase.Instance.transform.localPosition -= new Vector3(10000f, 0f, 0f);
	}

	protected override void Init()
	{
		// Guarded so base initialisation runs once, although isVisible and ShowPopup both call it.
		if (_isInit)
			return;

		base.Init();
		_isInit = true;
	}

	private void SetStep(int i)
	{
		// Any value other than 1 selects step 2.
		bool isStep1 = i == 1;
		_rootStep1.SetActive(isStep1);
		_rootStep2.SetActive(!isStep1);
	}

	public void ClickButtonBack()
	{
		if (!isVisible)
			return;

		MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);

		// From step 2, Back returns to the categories and puts the default item back if another
		// was being previewed; from step 1 it closes the shop.
		if (_rootStep2.activeInHierarchy)
		{
			SetStep(1);

			if (_currentShopItem != _defaultShopItem)
				RoomObject.Instance.SetCurrent(_defaultShopItem, _section);
		}
		else
		{
			HidePopup();
		}
	}

	public void ClickButtonCoins()
	{
		if (!isVisible)
			return;

		MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
		// The bonus shop opens one layer above this popup with a single true argument.
		RoomManager.Instance.ShowPopup(PopupType.ShopBonuses, this._layer + 1, new object[1]
		{
			true
		});
	}

	public void ClickButtonDiamonds()
	{
		if (!isVisible)
			return;

		MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
		RoomManager.Instance.ShowPopup(PopupType.ShopBonuses, _layer + 1, new object[1]
		{
			true
		});
	}

	public void ClickButtonWallpaper()
	{
		if (!isVisible)
			return;

		MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
		this.ClickButtonInteriorType(Room_InteriorType.Wall, ref _listWall, RoomObject.Instance.CurrentWall);
	}

	public void ClickButtonFloor()
	{
		if (!isVisible)
			return;

		MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
		this.ClickButtonInteriorType(Room_InteriorType.Floor, ref _listFloor, RoomObject.Instance.CurrentFloor);
	}

	public void ClickButtonCarpets()
	{
		if (!isVisible)
			return;

		MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
		this.ClickButtonInteriorType(Room_InteriorType.Carpet, ref _listCarpet, RoomObject.Instance.CurrentCarpet);
	}

	public void ClickButtonWindow()
	{
		if (!isVisible)
			return;

		MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
		this.ClickButtonInteriorType(Room_InteriorType.Window, ref _listWindow, RoomObject.Instance.CurrentCurtain);
	}

	private void ClickButtonInteriorType(Room_InteriorType Section, ref List<ShopItem> listItems, ShopItem currentItem)
	{
		this._section = Section;
		this._currentList = listItems;
		// The room's current item becomes both the default to fall back to and the first preview.
		this._currentShopItem = this._defaultShopItem = currentItem;
		this.SetCurrentShopItem(this._currentShopItem);
		this.SetStep(2);
	}

	public void ClickButtonLeft()
	{
		MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);

		if (_currentList == null)
			return;

		if (_currentShopItem == null)
			return;

		// The outgoing item's goName goes to HideClothes before the next item is previewed.
		HeroBase.Instance.HideClothes(_currentShopItem.goName);
		// Wraps around, so index 0 moves to the last item. An item missing from the list gives
		// IndexOf -1, so -2 also lands on the last item.
		int index = _currentList.IndexOf(_currentShopItem) - 1;

		if (index < 0)
			index = _currentList.Count - 1;

		_currentShopItem = _currentList[index];
		SetCurrentShopItem(_currentShopItem);
	}

	public void ClickButtonRight()
	{
		MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);

		if (_currentList == null)
			return;

		if (_currentShopItem == null)
			return;

		HeroBase.Instance.HideClothes(_currentShopItem.goName);
		// With 4 items, index 3 moves to 0. A missing item gives IndexOf -1, which moves to index
		// 0.
		int index = _currentList.IndexOf(_currentShopItem) + 1;

		if (index >= _currentList.Count)
			index = 0;

		_currentShopItem = _currentList[index];
		SetCurrentShopItem(_currentShopItem);
	}

	public void ClickButtonPay()
	{
		// If nothing changed, this acts as Back. Free or owned items are equipped without charge,
		// affordable items are charged, equipped and recorded, and otherwise a message offers a
		// refill.
		if (_currentShopItem == _defaultShopItem)
		{
			ClickButtonBack();
		}
		else if (_currentShopItem.price <= 0 || GameManager.Instance.inventory.HasInterior(_currentShopItem.ID))
		{
			_defaultShopItem = _currentShopItem;
			RoomObject.Instance.SetCurrent(_currentShopItem, _section);
			ClickButtonBack();
		}
		else if (_currentShopItem.currency == Room_Currency.Coins && GameManager.Instance.CurrentCoins >= _currentShopItem.price || 
                  _currentShopItem.currency == Room_Currency.Crystals && GameManager.Instance.CurrentCrystals >= _currentShopItem.price)
		{
			MusicManager.PlayOneShot(Room_AudioClipType.CashBox);

			if (_currentShopItem.currency == Room_Currency.Coins)
				GameManager.Instance.ChangeCoinsCount(-_currentShopItem.price);
			else if (_currentShopItem.currency == Room_Currency.Crystals)
				GameManager.Instance.ChangeCrystalsCount(-_currentShopItem.price);

			// Making the item the default keeps it when Back is pressed next; SetCurrentShopItem
			// then swaps the price for the owned label.
			_defaultShopItem = _currentShopItem;
			RoomObject.Instance.SetCurrent(_currentShopItem, _section);
			GameManager.Instance.inventory.AddInterior(_currentShopItem.ID);
			SetCurrentShopItem(_currentShopItem);

			if (OnNewInteriorBuyed != null)
				OnNewInteriorBuyed(_section, _currentShopItem.ID);
		}
		else
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
			object[] messageArgs = new object[3]
			{
				LocalizationManager.Instance.GetText(_currentShopItem.currency == Room_Currency.Coins ? 
                    "Room_MessageNoCoins" : "Room_MessageNoCrystals"),
				new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageRefill")),
				new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageOK"))
			};
			// Subscribes to the message's OK event only while the message is shown, so the static
			// handler does not outlast it.
			RoomManager.Instance.ShowPopup(PopupType.Message, _layer + 1, messageArgs, OnMessageNoCrystalsShow, OnMessageNoCrystalsHide);
		}
	}

	private void OnMessageNoCrystalsShow(ManagerBase manager)
	{
		MessageManager.OnClickButtonOk += OnMessageNoCrystalsClickButtonOk;
	}

	private void OnMessageNoCrystalsHide(ManagerBase manager)
	{
		MessageManager.OnClickButtonOk -= OnMessageNoCrystalsClickButtonOk;
	}

	private void OnMessageNoCrystalsClickButtonOk()
	{
		// The block widget covers this shop while the bonus shop is open, and OnShopBonusesHide
		// clears it.
		this.SetBlock(true);
		RoomManager.Instance.ShowPopup(PopupType.ShopBonuses, _layer + 1, new object[1]
		{
			true
		}, null, OnShopBonusesHide);
	}

	private void OnShopBonusesHide(ManagerBase manager)
	{
		this.SetBlock(false);
	}

	public override void SetBlock(bool b)
	{
		MiniGameHelper.SetUIWidgetVisible(_widgetBlock, b);
	}

	private void SetCurrentShopItem(ShopItem item)
	{
		if (item == null)
			return;

		RoomObject.Instance.ShowElement(item, _section);
		// Price, label and currency icon show only for unowned items with a positive price;
		// otherwise the OK label shows. The sprite name is set even when the icon is hidden.
		bool need = item.price > 0 && !GameManager.Instance.inventory.HasInterior(item.ID);
		MiniGameHelper.SetUIWidgetVisible(_labelPriceOK, !need);
		MiniGameHelper.SetUIWidgetVisible(_labelPrice, need);
		MiniGameHelper.SetUIWidgetVisible(_spriteCurrency, need);
		MiniGameHelper.SetUISpriteNameOfSprite(_spriteCurrency, item.currency == Room_Currency.Coins ? "Coin64" : "Crystal64");
		MiniGameHelper.SetUILabelText(_labelPrice, item.price.ToString());
		MiniGameHelper.SetUILabelText(_labelName, item.title);
	}
}
