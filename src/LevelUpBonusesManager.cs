/*
 * Shows a level-up popup with a message and up to three gift icons with counts, scaling the root
 * menu in with a bounce tween and out with an ease-in tween. ShowPopup fills the widgets, turns on
 * the panel and collider, and starts ShowCoroutine. The tween finish callbacks destroy the tween
 * and raise OnManagerShow or OnManagerHide. While _tweenScalePopup is alive the popup reports
 * itself as not visible, so ClickButtonOk ignores clicks during either animation. Once a click is
 * accepted, it starts hiding before raising OnClickButtonOk.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Room;

public class LevelUpBonusesManager : ManagerBase
{
	#region SERIALIZE_PRIVATE_VARS
	[SerializeField] private GameObject _rootMenu = null;

	[SerializeField] protected UIButton _buttonOk = null;

	[SerializeField] protected UILabel _labelText = null;
	[SerializeField] protected UILabel _labelButtonOk = null;

	[SerializeField] protected UIWidget _widgetBonus1 = null;
	[SerializeField] protected UISprite _spriteBonus1 = null;
	[SerializeField] protected UILabel _labelBonus1 = null;

	[SerializeField] protected UIWidget _widgetBonus2 = null;
	[SerializeField] protected UISprite _spriteBonus2 = null;
	[SerializeField] protected UILabel _labelBonus2 = null;

	[SerializeField] protected UIWidget _widgetBonus3 = null;
	[SerializeField] protected UISprite _spriteBonus3 = null;
	[SerializeField] protected UILabel _labelBonus3 = null;
	#endregion
	/// <summary>
	/// Set for the whole show or hide animation. After Destroy, Unity's overloaded == makes it
	/// compare equal to null, which is what lets isVisible turn true again.
	/// </summary>
	private TweenScale _tweenScalePopup = null;

	public override event ManagerEvent OnManagerShow;
	public override event ManagerEvent OnManagerHide;

	public event ManagerEvent OnClickButtonOk;
	public event ManagerEvent OnClickButtonCancel;

	public override bool isVisible
	{
		get
		{
			Init();
			return _collider != null && _collider.enabled && _tweenScalePopup == null;
		}
	}

	public override void ShowPopup(int layer, object[] args = null)
	{
		try
		{
			StopAllCoroutines();

			_layer = layer;

			// Argument layout: args[0] is the message text and args[1] the gift list. A value of
			// another type becomes null through the as casts, and any exception is logged and
			// turns into HidePopup.
			MiniGameHelper.SetUILabelText(_labelText, (args.Length > 0) ? args[0] as string : string.Empty);

			var listGifts = (args.Length > 1) ? args[1] as List<Gift> : null;

			Gift gift1 = listGifts != null && listGifts.Count > 0 ? listGifts[0] : null;
			Gift gift2 = listGifts != null && listGifts.Count > 1 ? listGifts[1] : null;
			Gift gift3 = listGifts != null && listGifts.Count > 2 ? listGifts[2] : null;

			// Gifts past the third are ignored, and empty slots get alpha 0 below.
			var numPresents = (gift1 != null ? 1 : 0) + (gift2 != null ? 1 : 0) + (gift3 != null ? 1 : 0);

			MiniGameHelper.SetUIWidgetAlpha(_widgetBonus1, gift1 == null ? 0 : 1);
			MiniGameHelper.SetUIWidgetAlpha(_widgetBonus2, gift2 == null ? 0 : 1);
			MiniGameHelper.SetUIWidgetAlpha(_widgetBonus3, gift3 == null ? 0 : 1);

			if (gift1 != null)
			{
				MiniGameHelper.SetUISpriteNameOfSprite(_spriteBonus1,
					Room_EnumsContainer.Room_BonusType_To_SpriteName128(gift1.bonus),
					true);
				MiniGameHelper.SetUILabelText(_labelBonus1, gift1.count.ToString());
				var pos = _widgetBonus1.transform.localPosition;
				// Slots are centred by count. Three gifts put slot 1 at x -190 and slot 2 at 0,
				// while slot 3 keeps its own position. Two gifts put them at -95 and 95, and one
				// gift sits at 0.
				pos = new Vector3(numPresents == 3 ? -190 : (numPresents == 2 ? -95 : 0), pos.y, pos.z);
				_widgetBonus1.transform.localPosition = pos;
			}
			if (gift2 != null)
			{
				MiniGameHelper.SetUISpriteNameOfSprite(_spriteBonus2,
					Room_EnumsContainer.Room_BonusType_To_SpriteName128(gift2.bonus),
					true);
				MiniGameHelper.SetUILabelText(_labelBonus2, gift2.count.ToString());
				var pos = _widgetBonus2.transform.localPosition;
				pos = new Vector3(numPresents == 3 ? 0 : (numPresents == 2 ? 95 : 0), pos.y, pos.z);
				_widgetBonus2.transform.localPosition = pos;
			}
			if (gift3 != null)
			{
				MiniGameHelper.SetUISpriteNameOfSprite(_spriteBonus3,
					Room_EnumsContainer.Room_BonusType_To_SpriteName128(gift3.bonus),
					true);
				MiniGameHelper.SetUILabelText(_labelBonus3, gift3.count.ToString());
			}

			_panel.alpha = 1;
			_collider.enabled = true;
			
			// StopAllCoroutines above cancels a pending ShowCoroutine from an earlier call, so
			// only this one starts the tween.
			StartCoroutine(ShowCoroutine());
		}
		catch (System.Exception ex)
		{
			Debug.LogError(ex);
			HidePopup();
		}
	}

	private IEnumerator ShowCoroutine()
	{
		if (_tweenScalePopup != null)
		{
			Destroy(_tweenScalePopup);
		}

		// The tween starts only after the end of the current frame, by which time the Destroy call
		// above has taken effect.
		yield return new WaitForEndOfFrame();

		_tweenScalePopup = TweenScale.Begin(_rootMenu, 0.8f, Vector3.one);
		_tweenScalePopup.onFinished.Add(new EventDelegate(OnShowPopupFinished));
		_tweenScalePopup.method = UITweener.Method.BounceIn;
	}

	public override void HidePopup()
	{
		StopAllCoroutines();
		if (_tweenScalePopup != null)
		{
			Destroy(_tweenScalePopup);
		}
		// isVisible goes false at once because the tween is set, but the collider stays enabled
		// until OnHidePopupFinished clears it along with the panel alpha.
		_tweenScalePopup = TweenScale.Begin(_rootMenu, 0.6f, Vector3.zero);
		_tweenScalePopup.onFinished.Add(new EventDelegate(OnHidePopupFinished));
		_tweenScalePopup.method = UITweener.Method.EaseIn;
	}

	private void OnShowPopupFinished()
	{
		if (_tweenScalePopup != null)
		{
			Destroy(_tweenScalePopup);
		}

		if (OnManagerShow != null)
		{
			OnManagerShow(this);
		}
	}

	private void OnHidePopupFinished()
	{
		_panel.alpha = 0;
		_collider.enabled = false;
		if (_tweenScalePopup != null)
		{
			Destroy(_tweenScalePopup);
		}

		if (OnManagerHide != null)
		{
			OnManagerHide(this);
		}
	}

	public void ClickButtonOk()
	{
		if (isVisible)
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
			// Hiding starts before OnClickButtonOk is raised, so a handler sees the popup already
			// closing.
			HidePopup();
			if (OnClickButtonOk != null)
			{
				OnClickButtonOk(this);
			}
		}
	}
}
