/*
 * Runs a two-step clothing shop popup. Step 1 shows one centered button per non-empty category of
 * the hero's shop section. Step 2 cycles through that category's items, previews each on the hero,
 * and lets the player buy or equip one. ShowPopup loads the four category lists, fades the panel
 * in and tilts the room camera. HidePopup reverses both, and the finish callbacks clean up the
 * tweens and raise the show/hide events. _defaultShopItem remembers what the hero wore when step 2
 * opened, or what was last bought or equipped, so Back can undo an unbought preview.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Room
{
	public class ShopClothesManager : ManagerBase
	{
		/// <summary>
		/// Raised only after a paid purchase in ClickButtonPay, with the section and item ID; free
		/// or already owned items are equipped without raising it.
		/// </summary>
		public static Action<Room_ClothesType, int> OnNewClothesBuyed	= null;

		////////////////////////////////

		[SerializeField]
		private UIWidget			_widgetBlock		= null;

		[SerializeField]
		private GameObject			_rootStep1			= null;
		[SerializeField]
		private UIButton			_buttonHats			= null;
		[SerializeField]
		private UIButton			_buttonGlasses		= null;
		[SerializeField]
		private UIButton			_buttonMouth		= null;
		[SerializeField]
		private UIButton			_buttonClothes		= null;

		[SerializeField]
		private GameObject			_rootStep2			= null;
		[SerializeField]
		private UILabel				_labelTop			= null;
		[SerializeField]
		private UILabel				_labelCoins			= null;
		[SerializeField]
		private UILabel				_labelDiamonds		= null;
		[SerializeField]
		private UIWidget			_widgetBottom		= null;
		[SerializeField]
		private UILabel				_labelName			= null;
		[SerializeField]
		private UILabel				_labelPrice			= null;
		[SerializeField]
		private UILabel				_labelPriceOK		= null;
		[SerializeField]
		private UISprite			_spriteCurrency		= null;

		/// <summary>
		/// Non-null only while a fade runs; isVisible reports false during a fade, so the click
		/// handlers that check it ignore input mid-animation.
		/// </summary>
		private TweenAlpha			_tweenAlpha			= null;
		private TweenRotation		_tweenCameraRotation= null;

		/// <summary>
		/// Category picked in step 1; passed to SetCurrent and OnNewClothesBuyed.
		/// </summary>
		private Room_ClothesType	_section;
		private List<ShopItem>		_listHats			= null;
		private List<ShopItem>		_listGlasses		= null;
		private List<ShopItem>		_listMouth			= null;
		private List<ShopItem>		_listClothes		= null;
		/// <summary>
		/// Refers to one of the four category lists and is not a copy.
		/// </summary>
		private List<ShopItem>		_currentList		= null;
		/// <summary>
		/// Item restored by Back; when it equals _currentShopItem there is nothing to buy or
		/// revert.
		/// </summary>
		private ShopItem			_defaultShopItem	= null;	
		private ShopItem			_currentShopItem	= null;

		private Coroutine			_sharingCoroutine	= null;

		/// <summary>
		/// Captured once in Start; HidePopup tweens back to this rotation.
		/// </summary>
		private Quaternion			_startCameraLocalRotation;
		private Quaternion			_finishCameraLocalRotation;

		////////////////////////////////

		public override event ManagerEvent OnManagerShow;
		public override event ManagerEvent OnManagerHide;

		////////////////////////////////

		public override bool isVisible
		{
			get
			{
				Init();
				// Visible means fully faded in with no fade pending, not merely alpha above zero.
				return _panel != null ? (_panel.alpha == 1f && _tweenAlpha == null) : false;
			}
		}

		////////////////////////////////
		// MonoBehaviour

		private void Start()
		{
			var eulerAngles = RoomManager.Instance.cameraRoom.transform.localRotation.eulerAngles;
			_startCameraLocalRotation	= RoomManager.Instance.cameraRoom.transform.localRotation;
			// Adds 5 degrees of pitch, e.g. a camera at x = 10 tilts to x = 15 while the shop is
			// open.
			_finishCameraLocalRotation	= Quaternion.Euler(eulerAngles.x+5f, eulerAngles.y, eulerAngles.z);
		}
		
		private void OnEnable()
		{
			GameManager.OnCoinsCountChange			+= UpdateLabelCoinsCount;
			GameManager.OnCrystalsCountChange		+= UpdateLabelCrystalsCount;

			// The labels are refreshed right away because the counts may have changed while the
			// component was disabled.
			if (GameManager.Instance != null)
			{
				UpdateLabelCoinsCount(GameManager.Instance.CurrentCoins);
				UpdateLabelCrystalsCount(GameManager.Instance.CurrentCrystals);
			}
		}

		private void OnDisable()
		{
			// Removes the static handlers so GameManager does not call into a disabled or
			// destroyed object.
			GameManager.OnCoinsCountChange			-= UpdateLabelCoinsCount;
			GameManager.OnCrystalsCountChange		-= UpdateLabelCrystalsCount;
		}

		////////////////////////////////
		// Implementation

		public override void ShowPopup(int layer, object[] args = null)
		{
			try
			{
				StopAllCoroutines();

				_layer = layer;

				Room_ShopSection section = HeroBase.Instance.GetShopSection();

				// UpdateStep1Buttons reads Count on all four lists, so each GetCategory result
				// must be non-null.
				_listHats		= ShopDataManager.GetCategory(section, "Hat");
				_listMouth		= ShopDataManager.GetCategory(section, "Mouth");
				_listGlasses	= ShopDataManager.GetCategory(section, "Glasses");
				_listClothes	= ShopDataManager.GetCategory(section, "Clothes");

				UpdateStep1Buttons();

				// The main room panel stays hidden while the shop is open; OnHidePopupFinished
				// sets it back to 1.
				RoomManager.Instance.panelMain.alpha = 0f;

				_rootStep1.SetActive(true);
				_rootStep2.SetActive(false);

				// Drops any fade or camera tween left over from an interrupted show or hide before
				// starting new ones.
				if (_tweenAlpha != null)
					Destroy(_tweenAlpha);

				if (_tweenCameraRotation != null)
					Destroy(_tweenCameraRotation);

				// Enabled at the start of showing and disabled only when the hide fade completes.
				_collider.enabled = true;

				// The fade takes 0.7 s and the camera tilt 0.5 s, so the tilt ends first.
				_tweenAlpha = TweenAlpha.Begin(_panel.gameObject, 0.7f, 1f);
				_tweenAlpha.onFinished.Add(new EventDelegate(OnShowPopupFinished));
				_tweenAlpha.method = UITweener.Method.EaseIn;

				_tweenCameraRotation = TweenRotation.Begin(RoomManager.Instance.cameraRoom.gameObject, 0.5f, _finishCameraLocalRotation);
			}
			catch (Exception ex)
			{
				// On any failure, the error is logged and the popup fades back out.
				Debug.LogError(ex);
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

			// The collider stays enabled until this fade completes, in OnHidePopupFinished.
			_tweenAlpha = TweenAlpha.Begin(_panel.gameObject, 0.7f, 0f);
			_tweenAlpha.onFinished.Add(new EventDelegate(OnHidePopupFinished));
			_tweenAlpha.method = UITweener.Method.EaseOut;

			_tweenCameraRotation = TweenRotation.Begin(RoomManager.Instance.cameraRoom.gameObject, 0.5f, _startCameraLocalRotation);
		}

		public void UpdateLabelCoinsCount(int CoinsCount)
		{
			MiniGameHelper.SetUILabelText(_labelCoins, CoinsCount.ToString());
		}

		public void UpdateLabelCrystalsCount(int CrystalsCount)
		{
			MiniGameHelper.SetUILabelText(_labelDiamonds, CrystalsCount.ToString());
		}

		////////////////////////////////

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
			// Forces alpha to exactly 0 once the fade-out ends.
			_panel.alpha = 0f;

			_collider.enabled = false;

			if (_tweenAlpha != null)
				Destroy(_tweenAlpha);

			if (_tweenCameraRotation != null)
				Destroy(_tweenCameraRotation);

			if (OnManagerHide != null)
				OnManagerHide(this);

			RoomManager.Instance.panelMain.alpha = 1f;
		}

		/// <summary>
		/// Any value other than 1 or 2 leaves both roots unchanged.
		/// </summary>
		private void SetStep(int i)
		{
			switch (i)
			{
				case 1:
				{
					_rootStep1.SetActive(true);
					_rootStep2.SetActive(false);
				}
				break;

				case 2:
				{
					_rootStep1.SetActive(false);
					_rootStep2.SetActive(true);
				}
				break;
			}
		}

		////////////////////////////////
		// Step 1

		public void ClickButtonBack()
		{
			if (isVisible == false)
				return;
			
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);

			// In step 2, Back returns to step 1 and undoes the preview by hiding the previewed
			// item and re-applying the default. In step 1, Back closes the popup.
			if (_rootStep2.activeInHierarchy)
			{
				SetStep(1);

				if (_currentShopItem != _defaultShopItem)
				{
					if (_currentShopItem != null)
						HeroBase.Instance.HideClothes(_currentShopItem.goName);

					if (_defaultShopItem != null)
						HeroBase.Instance.SetCurrent(_defaultShopItem, _section);
				}
			}
			else
			{
				HidePopup();
			}
		}

		public void ClickButtonCoins()
		{
			if (isVisible == false)
				return;
			
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);

			// The coin and diamond buttons both open the bonus shop one layer above this popup,
			// with the same argument.
			RoomManager.Instance.ShowPopup(PopupType.ShopBonuses, _layer + 1, new object[] {true});
		}

		public void ClickButtonDiamonds()
		{
			if (isVisible == false)
				return;
			
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);

			RoomManager.Instance.ShowPopup(PopupType.ShopBonuses, _layer + 1, new object[] {true});
		}

		public void ClickButtonHats()
		{
			if (isVisible == false)
				return;
			
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);

			ClickButtonClothesType(Room_ClothesType.Hats, ref _listHats, HeroBase.Instance.currentHat);
		}

		public void ClickButtonGlasses()
		{
			if (isVisible == false)
				return;
			
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);

			ClickButtonClothesType(Room_ClothesType.Glasses, ref _listGlasses, HeroBase.Instance.currentGlasses);
		}

		public void ClickButtonMouth()
		{
			if (isVisible == false)
				return;
			
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);

			ClickButtonClothesType(Room_ClothesType.Mouth, ref _listMouth, HeroBase.Instance.currentMouth);
		}

		public void ClickButtonClothes()
		{
			if (isVisible == false)
				return;
			
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);

			ClickButtonClothesType(Room_ClothesType.Clothes, ref _listClothes, HeroBase.Instance.currentClothes);
		}

		private void ClickButtonClothesType(Room_ClothesType Section, ref List<ShopItem> listItems, ShopItem currentItem)
		{
			_section = Section;
			_currentList = listItems;
			// Previewing starts from the item the hero currently wears. If that is null,
			// SetCurrentShopItem does nothing and the step 2 labels keep their previous text.
			_currentShopItem = _defaultShopItem = currentItem;
			SetCurrentShopItem(_currentShopItem);

			SetStep(2);
		}

		////////////////////////////////
		// Step 2

		public void ClickButtonLeft()
		{
			// Left and Right are not gated by isVisible, and the click sound plays before the
			// null-list check.
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);

			if (_currentList == null)
				return;

			int index = 0;

			if (_currentShopItem != null)
			{
				HeroBase.Instance.HideClothes(_currentShopItem.goName);
				// The index wraps to the end. For example, with 4 items and the current one at
				// index 0, -1 becomes 3. An item not in the list gives IndexOf -1, which becomes
				// -2 and then wraps to 3.
				index = _currentList.IndexOf(_currentShopItem)-1;
				if (index < 0)
					index = _currentList.Count - 1;
			}
			
			_currentShopItem = _currentList[index];

			SetCurrentShopItem(_currentShopItem);
		}

		public void ClickButtonRight()
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);

			if (_currentList == null)
				return;

			int index = 0;

			if (_currentShopItem != null)
			{
				HeroBase.Instance.HideClothes(_currentShopItem.goName);
				// The index wraps to the start. For example, with 4 items, index 3 becomes 4 and
				// then 0. An item not in the list gives IndexOf -1, which becomes index 0.
				index = _currentList.IndexOf(_currentShopItem)+1;
				if (index >= _currentList.Count)
					index = 0;
			}
			
			_currentShopItem = _currentList[index];

			SetCurrentShopItem(_currentShopItem);
		}

		public void ClickButtonPay()
		{
			// Three cases: nothing changed, so just go back; the item is free or owned, so equip
			// it and make it the default so Back keeps it; otherwise it must be paid for in its
			// own currency.
			if (_currentShopItem == _defaultShopItem)
			{
				ClickButtonBack();
			}
			else if (_currentShopItem.price <= 0 || GameManager.Instance.inventory.HasClothes(_currentShopItem.ID))
			{
				_defaultShopItem = _currentShopItem;
				HeroBase.Instance.SetCurrent(_currentShopItem, _section);
				ClickButtonBack();
			}
			else
			{
				// The balance of the item's currency must cover the price, e.g. 60 coins for a
				// 50-coin item, which deducts 50 and leaves 10.
				if ((_currentShopItem.currency == Room_Currency.Coins && GameManager.Instance.CurrentCoins >= _currentShopItem.price) ||
					(_currentShopItem.currency == Room_Currency.Crystals && GameManager.Instance.CurrentCrystals >= _currentShopItem.price))
				{
					MusicManager.PlayOneShot(Room_AudioClipType.CashBox, 1f);

					if (_currentShopItem.currency == Room_Currency.Coins)
					{
						GameManager.Instance.ChangeCoinsCount(-_currentShopItem.price, true);
					}
					else if (_currentShopItem.currency == Room_Currency.Crystals)
					{
						GameManager.Instance.ChangeCrystalsCount(-_currentShopItem.price, true);
					}

					// The default is updated so a later Back keeps the purchase, and the view
					// stays on step 2.
					_defaultShopItem = _currentShopItem;
					HeroBase.Instance.SetCurrent(_currentShopItem, _section);

					// The item is added to the inventory before SetCurrentShopItem, so the
					// refreshed labels show it as owned and hide the price.
					GameManager.Instance.inventory.AddClothes(_currentShopItem.ID);

					SetCurrentShopItem(_currentShopItem);

					if (OnNewClothesBuyed != null)
						OnNewClothesBuyed(_section, _currentShopItem.ID);
				}
				else
				{
					MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);

					// Shows a message whose text depends on the currency, with Refill and OK
					// buttons.
					object[] args = new object[] {LocalizationManager.Instance.GetText(_currentShopItem.currency == Room_Currency.Coins ? "Room_MessageNoCoins" : "Room_MessageNoCrystals"),
												  new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageRefill")),
												  new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageOK"))};
					
					// The show and hide callbacks keep the OK handler subscribed only while the
					// message is on screen.
					RoomManager.Instance.ShowPopup(PopupType.Message, _layer + 1, args, OnMessageNoCrystalsShow, OnMessageNoCrystalsHide);
				}
			}
		}

		private void OnMessageNoCrystalsShow(ManagerBase manager)
		{
			MessageManager.OnClickButtonOk			+= OnMessageNoCrystalsClickButtonOk;
		}

		private void OnMessageNoCrystalsHide(ManagerBase manager)
		{
			MessageManager.OnClickButtonOk			-= OnMessageNoCrystalsClickButtonOk;
		}

		private void OnMessageNoCrystalsClickButtonOk()
		{
			// This popup stays blocked while the bonus shop opened from the message is shown, and
			// OnShopBonusesHide unblocks it.
			SetBlock(true);

			RoomManager.Instance.ShowPopup(PopupType.ShopBonuses, _layer + 1, new object[] {true}, null, OnShopBonusesHide);
		}

		private void OnShopBonusesHide(ManagerBase manager)
		{
			SetBlock(false);
		}

		////////////////////////////////
		
		public override void SetBlock(bool b)
		{
			// Toggles the visibility of the overlay widget used to block input.
			MiniGameHelper.SetUIWidgetVisible(_widgetBlock, b);
		}

		////////////////////////////////

		private void SetCurrentShopItem(ShopItem item)
		{
			if (item == null)
				return;
			
			HeroBase.Instance.ShowClothes(item);

			// The price is shown only when the item costs more than 0 and is not owned. For
			// example, a price of 0 shows the OK label instead.
			bool showPrice = item.price > 0 && GameManager.Instance.inventory.HasClothes(item.ID) == false;

			MiniGameHelper.SetUIWidgetVisible(_labelPriceOK, showPrice == false);
			MiniGameHelper.SetUIWidgetVisible(_labelPrice, showPrice);
			MiniGameHelper.SetUIWidgetVisible(_spriteCurrency, showPrice);

			// Any currency other than coins gets the crystal sprite.
			MiniGameHelper.SetUISpriteNameOfSprite(_spriteCurrency, item.currency == Room_Currency.Coins ? "Coin64" : "Crystal64");
			MiniGameHelper.SetUILabelText(_labelPrice, item.price.ToString());
			MiniGameHelper.SetUILabelText(_labelName, item.title);
		}

		////////////////////////////////

		private void UpdateStep1Buttons()
		{
			bool existsHats		= _listHats.Count > 0;
			bool existsGlasses	= _listGlasses.Count > 0;
			bool existsMouth	= _listMouth.Count > 0;
			bool existsClothes	= _listClothes.Count > 0;

			MiniGameHelper.SetUIWidgetVisible(_buttonHats, existsHats);
			MiniGameHelper.SetUIWidgetVisible(_buttonGlasses, existsGlasses);
			MiniGameHelper.SetUIWidgetVisible(_buttonMouth, existsMouth);
			MiniGameHelper.SetUIWidgetVisible(_buttonClothes, existsClothes);

			int count  = 0;
			count += existsHats ? 1 : 0;
			count += existsGlasses ? 1 : 0;
			count += existsMouth ? 1 : 0;
			count += existsClothes ? 1 : 0;

			if (count > 0)
			{
				// Buttons are spaced 180 apart and centered by starting at -180 × (count − 1) / 2.
				// For example, 3 buttons sit at -180, 0 and 180, and 4 buttons at -270, -90, 90
				// and 270.
				int step = 180;
				float x = 0f;

				if (count == 1)
					x = 0f;
				else if (count == 2)
					x = -step * 0.5f;
				else if (count == 3)
					x = -step * 1f;
				else 
					x = -step * 1.5f;

				// Slots are filled in the fixed order Hats, Glasses, Mouth, Clothes, skipping
				// hidden buttons so there are no gaps.
				if (existsHats)
				{
					_buttonHats.transform.localPosition = new Vector3(x, 0f, 0f); 
					x += step;
				}

				if (existsGlasses)
				{
					_buttonGlasses.transform.localPosition = new Vector3(x, 0f, 0f); 
					x += step;
				}

				if (existsMouth)
				{
					_buttonMouth.transform.localPosition = new Vector3(x, 0f, 0f); 
					x += step;
				}

				if (existsClothes)
				{
					_buttonClothes.transform.localPosition = new Vector3(x, 0f, 0f); 
					x += step;
				}
			}
		}
	}
}
