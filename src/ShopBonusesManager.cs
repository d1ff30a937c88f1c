/*
 * A shop popup that sells match-3 bonuses for coins or crystals, sells coins for crystals, and
 * sells crystal packs through in-app purchases. ShowPopup fades the panel in and pauses a running
 * match-3 game, and HidePopup fades it out, with OnHidePopupFinished resuming the game if it is
 * paused. While the object is enabled, the coin and crystal labels follow GameManager change
 * events. The crystal-pack buttons are priced from Purchaser products on enable and are locked
 * between the Purchaser start and finish events. A failed purchase opens a message popup one layer
 * above, which subscribes to the OK click only while it is shown.
 */
using System;
using UnityEngine;
using CompleteProject;
using Match3;

public class ShopBonusesManager : ManagerBase
{


    [SerializeField]
    private UILabel _labelCoins;
    [SerializeField]
    private UILabel _labelDiamonds;

    [SerializeField]
    private UILabel _labelCostCrystals300;
    [SerializeField]
    private UILabel _labelCostCrystals150;
    [SerializeField]
    private UILabel _labelCostCrystals90;
    [SerializeField]
    private UILabel _labelCostCrystals30;

    [SerializeField]
    private UIButton _buttonCrystals300;
    [SerializeField]
    private UIButton _buttonCrystals150;
    [SerializeField]
    private UIButton _buttonCrystals90;
    [SerializeField]
    private UIButton _buttonCrystals30;

    [SerializeField]
    private BoxCollider _colliderButtonCrystals300;
    [SerializeField]
    private BoxCollider _colliderButtonCrystals150;
    [SerializeField]
    private BoxCollider _colliderButtonCrystals90;
    [SerializeField]
    private BoxCollider _colliderButtonCrystals30;

    [SerializeField]
    private UIScrollView _scrollView;

    /// <summary>
    /// The fade currently running. isVisible counts any non-null tween as still animating, and each
    /// finish callback destroys it.
    /// </summary>
    private TweenAlpha _tweenAlpha;

    #region MANAGER

    public override event ManagerEvent OnManagerShow;
    public override event ManagerEvent OnManagerHide;

    public override bool isVisible
    {
        get
        {
            Init();

            // This is true only when the panel is fully opaque and no fade remains. Unity's
            // overloaded == treats a destroyed tween as null, so the check passes once
            // OnShowPopupFinished has destroyed the fade-in tween. For example, the panel at alpha
            // 0.5 mid-fade gives false.
            return (_panel != null) ? (_panel.alpha == 1f && _tweenAlpha == null) : false;
        }
    }

    #endregion MANAGER

    #region Unity

    /// <summary>
    /// Use this for initialization.
    /// </summary>
    private void Start()
    {
        // Purchase events are subscribed for the object's whole lifetime, not just while it is
        // enabled, and are removed in OnDestroy.
        Purchaser.OnPurchaserStart += OnPurchaseStart;
        Purchaser.OnPurchaserFinish += OnPurchaseFinish;
    }

    private void OnEnable()
    {
        // Currency events are subscribed only while enabled and paired with OnDisable. This keeps
        // a disabled shop from updating its labels.
        GameManager.OnCoinsCountChange += UpdateLabelCoinsCount;
        GameManager.OnCrystalsCountChange += UpdateLabelCrystalsCount;

        // Refreshes the labels at once, because the counts may have changed while the shop was
        // disabled. This is skipped if no GameManager exists yet.
        if (GameManager.Instance != null)
        {
            UpdateLabelCoinsCount(GameManager.Instance.CurrentCoins);
            UpdateLabelCrystalsCount(GameManager.Instance.CurrentCrystals);
        }

        // Each pack button is re-evaluated on every enable, so a store that becomes available
        // later enables its buttons the next time the shop opens.
        UpdatePurchase(CompleteProject.Purchaser.kProductIDCrystals300, _buttonCrystals300, _colliderButtonCrystals300, _labelCostCrystals300);
        UpdatePurchase(CompleteProject.Purchaser.kProductIDCrystals150, _buttonCrystals150, _colliderButtonCrystals150, _labelCostCrystals150);
        UpdatePurchase(CompleteProject.Purchaser.kProductIDCrystals90, _buttonCrystals90, _colliderButtonCrystals90, _labelCostCrystals90);
        UpdatePurchase(CompleteProject.Purchaser.kProductIDCrystals30, _buttonCrystals30, _colliderButtonCrystals30, _labelCostCrystals30);
    }

    private void OnDisable()
    {
        GameManager.OnCoinsCountChange -= UpdateLabelCoinsCount;
        GameManager.OnCrystalsCountChange -= UpdateLabelCrystalsCount;
    }

    private void OnDestroy()
    {
        Purchaser.OnPurchaserStart -= OnPurchaseStart;
        Purchaser.OnPurchaserFinish -= OnPurchaseFinish;
    }

    #endregion Unity

    #region Public

    public override void ShowPopup(int layer, object[] args = null)
    {
        try
        {
            StopAllCoroutines();

            _layer = layer;

            // The game is paused only if it is playing. OnHidePopupFinished resumes it on close,
            // which also affects a game that was already paused.
            if (Match3_Manager.Instance.GameState == Match3_GameState.Play)
            {
                Match3_Manager.Instance.Pause();
            }

            // Replaces any fade still in progress, for example when reopening while a hide is
            // running.
            if (_tweenAlpha != null)
            {
                Destroy(_tweenAlpha);
            }

            // The collider is turned on at the start of showing, and turned off only when the
            // fade-out completes.
            _collider.enabled = true;

            // Fades the panel to full opacity over 0.7 seconds. OnShowPopupFinished runs when it
            // ends.
            _tweenAlpha = TweenAlpha.Begin(_panel.gameObject, 0.7f, 1f);

            _tweenAlpha.onFinished.Add(new EventDelegate(OnShowPopupFinished));
            _tweenAlpha.method = UITweener.Method.EaseIn;

            // When present, args[0] is cast to bool, and true resets the scroll. A non-bool first
            // argument throws, which the catch below turns into a hide.
            if (args != null && args.Length > 0 && (bool)args[0])
            {
                ResetScrollPosition();
            }
        }
        catch (Exception ex)
        {
            // Any failure while showing is logged and the popup fades back out.
            Debug.LogError(ex);
            HidePopup();
        }
    }

    public override void HidePopup()
    {
        StopAllCoroutines();

        if (_tweenAlpha != null)
        {
            Destroy(_tweenAlpha);
        }

        // Fades to zero over 0.7 seconds. Disabling the collider and resuming the game wait for
        // OnHidePopupFinished.
        _tweenAlpha = TweenAlpha.Begin(_panel.gameObject, 0.7f, 0f);

        _tweenAlpha.onFinished.Add(new EventDelegate(OnHidePopupFinished));
        _tweenAlpha.method = UITweener.Method.EaseOut;
    }

    public void ResetScrollPosition()
    {
        _scrollView.ResetPosition();
    }

    public void SetScrollPositionCoins()
    {
        // Moves by 800 minus the current local y, so the view always ends at local y 800. For
        // example, y 200 moves by +600, and y 1000 moves by -200.
        _scrollView.MoveRelative(new Vector3(0, -(_scrollView.transform.localPosition.y - 800), 0));
    }

    #endregion Public

    #region Private

    private void OnShowPopupFinished()
    {
        if (_tweenAlpha != null)
        {
            Destroy(_tweenAlpha);
        }

        if (OnManagerShow != null)
        {
            OnManagerShow(this);
        }
    }

    private void OnHidePopupFinished()
    {
        // Forces alpha to exactly 0 and disables the collider so the hidden panel no longer
        // receives clicks. Listeners are notified before the game resumes.
        _panel.alpha = 0f;
        _collider.enabled = false;

        if (_tweenAlpha != null)
        {
            Destroy(_tweenAlpha);
        }

        if (OnManagerHide != null)
        {
            OnManagerHide(this);
        }

        if (Match3_Manager.Instance.GameState == Match3_GameState.Pause)
        {
            Match3_Manager.Instance.Play();
        }
    }

    private void UpdateLabelCoinsCount(Int32 CoinsCount)
    {
        MiniGameHelper.SetUILabelText(_labelCoins, CoinsCount.ToString());
    }

    private void UpdateLabelCrystalsCount(Int32 CrystalsCount)
    {
        MiniGameHelper.SetUILabelText(_labelDiamonds, CrystalsCount.ToString());
    }

    private void UpdatePurchase(String name, UIButton button, BoxCollider boxCollider, UILabel labelButton)
    {
        // A null product leaves the button disabled and the cost label empty. Otherwise the label
        // shows the localized price followed by the ISO code, such as "0.99 USD".
        UnityEngine.Purchasing.Product product = Purchaser.Instance.GetProduct(name);

        MiniGameHelper.SetUIButtonState(button, boxCollider, product != null ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled);
        MiniGameHelper.SetUILabelText(labelButton, product != null ? product.metadata.localizedPriceString + " " + product.metadata.isoCurrencyCode : String.Empty);
    }

    #endregion Private

    #region Event Handlers

    public void ClickButonBack()
    {
        // The click sound always plays. The popup is hidden only when fully shown, so presses
        // during a fade are ignored.
        MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);

        if (isVisible)
        {
            HidePopup();
        }
    }

    public void ClickButtonBonus1()
    {
        ClickButtonBonus(Match3_PlayerBonus.Bonus1, 1, 200, Room_Currency.Coins);
    }

    public void ClickButtonBonus2()
    {
        ClickButtonBonus(Match3_PlayerBonus.Bonus2, 1, 200, Room_Currency.Coins);
    }

    public void ClickButtonBonus3()
    {
        ClickButtonBonus(Match3_PlayerBonus.Bonus3, 1, 500, Room_Currency.Coins);
    }

    public void ClickButtonBonus4()
    {
        ClickButtonBonus(Match3_PlayerBonus.Bonus4, 1, 10, Room_Currency.Crystals);
    }

    /// <summary>
    /// Bonus purchase. For example, Bonus3 costs 500 coins: with 600 coins the balance drops to
    /// 100, one Bonus3 is added to the inventory, and progress is saved. With 450 coins nothing is
    /// deducted and the message opens.
    /// </summary>
    private void ClickButtonBonus(Match3_PlayerBonus Bonus, Int32 Count, Int32 Price, Room_Currency currency)
    {
        // Only the balance in the chosen currency is compared. A price equal to the balance is
        // allowed.
        if ((currency == Room_Currency.Crystals && GameManager.Instance.CurrentCrystals >= Price) ||
            (currency == Room_Currency.Coins && GameManager.Instance.CurrentCoins >= Price))
        {
            MusicManager.PlayOneShot(Room_AudioClipType.CashBox);

            if (currency == Room_Currency.Coins)
            {
                GameManager.Instance.ChangeCoinsCount(-(Int32)Price);
            }
            else if (currency == Room_Currency.Crystals)
            {
                GameManager.Instance.ChangeCrystalsCount(-(Int32)Price);
            }

            GameManager.Instance.inventory.AddPlayerBonus(Bonus, Count);

            // Slots the new bonus into the running game before progress is saved.
            UpdateBonus(Bonus);

            DataLoader.SaveProgress(GameManager.Instance.GetCurrentProgressData());
        }
        else
        {
            MusicManager.PlayOneShot(Room_AudioClipType.CashBoxFail);

            // Message arguments are the text, then the first button's settings, then the second
            // button's settings.
            object[] args = {
                LocalizationManager.Instance.GetText(currency == Room_Currency.Coins ? "Room_MessageNoCoins" : "Room_MessageNoCrystals"),
                new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageRefill")),
                new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageOK"))
            };

            // Opens at one layer above the shop. The show and hide callbacks keep the OK handler
            // subscribed only while this message is up.
            Room.RoomManager.Instance.ShowPopup(Room.PopupType.Message, _layer + 1, args, OnMessageNoCoinsShow, OnMessageNoCoinsHide);
        }
    }


    private void OnMessageNoCoinsShow(ManagerBase manager)
    {
        MessageManager.OnClickButtonOk += OnMessageNoCoinsClickButtonOk;
    }

    private void OnMessageNoCoinsHide(ManagerBase manager)
    {
        MessageManager.OnClickButtonOk -= OnMessageNoCoinsClickButtonOk;
    }

    private void OnMessageNoCoinsClickButtonOk()
    {
        // OK on the bonus failure message scrolls the shop to the fixed position set by
        // SetScrollPositionCoins.
        SetScrollPositionCoins();
    }

    public void ClickButton15000Coins()
    {
        ClickButtonCoins(15000, 300);
    }

    public void ClickButton4500Coins()
    {
        ClickButtonCoins(4500, 100);
    }

    public void ClickButton2000Coins()
    {
        ClickButtonCoins(2000, 50);
    }

    public void ClickButton500Coins()
    {
        ClickButtonCoins(500, 20);
    }

    public void ClickButton100Coins()
    {
        ClickButtonCoins(100, 5);
    }

    /// <summary>
    /// Sells coins for crystals. For example, ClickButton4500Coins spends 100 crystals for 4500
    /// coins. With 80 crystals nothing changes and the no-crystals message opens.
    /// </summary>
    private void ClickButtonCoins(Int32 CoinsCount, Int32 PriceInCrystals)
    {
        if (GameManager.Instance.CurrentCrystals >= PriceInCrystals)
        {
            MusicManager.PlayOneShot(Room_AudioClipType.CashBox);
            
            // Crystals are deducted before coins are added, and progress is saved only after both
            // changes.
            GameManager.Instance.ChangeCrystalsCount(-(Int32)PriceInCrystals);
            GameManager.Instance.ChangeCoinsCount(CoinsCount);

            DataLoader.SaveProgress(GameManager.Instance.GetCurrentProgressData());
        }
        else
        {
            MusicManager.PlayOneShot(Room_AudioClipType.CashBoxFail);

            object[] args = {
                LocalizationManager.Instance.GetText("Room_MessageNoCrystals"),
                new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageRefill")),
                new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageOK"))
            };

            Room.RoomManager.Instance.ShowPopup(Room.PopupType.Message, _layer + 1, args, OnMessageNoCrystalsShow, OnMessageNoCrystalsHide);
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
        // OK on this message returns the scroll to its start, unlike the bonus failure message.
        ResetScrollPosition();
    }

    public void ClickButtonCrystals300()
    {
        ClickButtonCrystals(CompleteProject.Purchaser.kProductIDCrystals300);
    }

    public void ClickButtonCrystals150()
    {
        ClickButtonCrystals(CompleteProject.Purchaser.kProductIDCrystals150);
    }

    public void ClickButtonCrystals90()
    {
        ClickButtonCrystals(CompleteProject.Purchaser.kProductIDCrystals90);
    }

    public void ClickButtonCrystals30()
    {
        ClickButtonCrystals(CompleteProject.Purchaser.kProductIDCrystals30);
    }

    private void ClickButtonCrystals(String productID)
    {
        MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);

        // A product missing from Purchaser leads to the connection-error message instead of a
        // purchase. Its second button setting is passed false with empty text.
        if (Purchaser.Instance.GetProduct(productID) != null)
        {
            Purchaser.Instance.BuyProductID(productID);
        }
        else
        {
            object[] args = {
                LocalizationManager.Instance.GetText("ShopBonuses_MessageErrorConnection"),
                new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("ShopBonuses_MessageButtonOKText")),
                new MessageManager.MessageButtonSettings(false, String.Empty)
            };

            Room.RoomManager.Instance.ShowPopup(Room.PopupType.Message, _layer + 1, args);
        }
    }

    private void UpdateBonus(Match3_PlayerBonus bonus)
    {
        // This acts only while the match-3 game is paused and the bonus is not already in any of
        // the three slots. For example, with slot 1 taken and slot 2 empty, the bonus goes to slot
        // 2. With all slots taken, no slot changes, but the sprites are still refreshed.
        if (Match3_Manager.Instance.GameState == Match3_GameState.Pause &&
            GameManager.PlayerBonus1 != bonus && GameManager.PlayerBonus2 != bonus && GameManager.PlayerBonus3 != bonus)
        {
            if (GameManager.PlayerBonus1 == Match3_PlayerBonus.None)
            {
                GameManager.PlayerBonus1 = bonus;
            }
            else if (GameManager.PlayerBonus2 == Match3_PlayerBonus.None)
            {
                GameManager.PlayerBonus2 = bonus;
            }
            else if (GameManager.PlayerBonus3 == Match3_PlayerBonus.None)
            {
                GameManager.PlayerBonus3 = bonus;
            }

            Match3_Manager.Instance.bonusesManager.UpdateSprites();
        }
    }

    private void OnPurchaseStart()
    {
        // All four pack buttons are disabled together so none can be pressed while a purchase is
        // in progress.
        MiniGameHelper.SetUIButtonState(_buttonCrystals30, _colliderButtonCrystals30, UIButtonColor.State.Disabled);
        MiniGameHelper.SetUIButtonState(_buttonCrystals90, _colliderButtonCrystals90, UIButtonColor.State.Disabled);
        MiniGameHelper.SetUIButtonState(_buttonCrystals150, _colliderButtonCrystals150, UIButtonColor.State.Disabled);
        MiniGameHelper.SetUIButtonState(_buttonCrystals300, _colliderButtonCrystals300, UIButtonColor.State.Disabled);
    }

    private void OnPurchaseFinish()
    {
        // All four pack buttons are set back to Normal when the purchase ends, whatever their
        // state was before.
        MiniGameHelper.SetUIButtonState(_buttonCrystals30, _colliderButtonCrystals30, UIButtonColor.State.Normal);
        MiniGameHelper.SetUIButtonState(_buttonCrystals90, _colliderButtonCrystals90, UIButtonColor.State.Normal);
        MiniGameHelper.SetUIButtonState(_buttonCrystals150, _colliderButtonCrystals150, UIButtonColor.State.Normal);
        MiniGameHelper.SetUIButtonState(_buttonCrystals300, _colliderButtonCrystals300, UIButtonColor.State.Normal);
    }

    #endregion Event Handlers
}
