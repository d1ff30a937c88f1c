/*
 * Shows a modal message with a text and up to two buttons, each described by a
 * MessageButtonSettings, scaling the root menu in with a bounce tween and out with an ease-in
 * tween. ShowPopup lays out the buttons, starts a countdown coroutine for each button with a
 * delay, and then starts ShowCoroutine. The tween finish callbacks raise OnManagerShow or
 * OnManagerHide. Button clicks start hiding and then raise static actions shared by every
 * instance, so a listener has to remove itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Room;

public class MessageManager : ManagerBase
{
	/// <summary>
	/// Read-only from outside. The defaults give a hidden button with empty text and no delay,
	/// which is used for any button whose settings are missing from args.
	/// </summary>
	public class MessageButtonSettings
	{
		public MessageButtonSettings(bool isVisible = false, string text = "", float delay = 0)
		{
			IsVisible = isVisible;
			Text = text;
			Delay = delay;
		}

		public bool IsVisible { get; protected set; }
		public string Text    { get; protected set; }
		public float  Delay   { get; protected set; }
	}

	#region SERIALIZE_PRIVATE_VARS
	[SerializeField] private GameObject _rootMenu = null;
	[SerializeField] protected UIButton _buttonOk = null;
	[SerializeField] protected UIButton _buttonCancel = null;
	[SerializeField] protected BoxCollider _colliderButtonOk = null;
	[SerializeField] protected BoxCollider _colliderButtonCancel = null;
	[SerializeField] protected UILabel _labelText = null;
	[SerializeField] protected UILabel _labelButtonOk = null;
	[SerializeField] protected UILabel _labelButtonCancel = null;
	#endregion
	private TweenScale _tweenScalePopup = null;
	/// <summary>
	/// Handles of the countdown coroutines, so a click can stop its own button's countdown.
	/// </summary>
	private Coroutine _delayCoroutineOk;
	private Coroutine _delayCoroutineCancel;


	public static System.Action OnClickButtonOk;
	public static System.Action OnClickButtonCancel;

	public override event ManagerEvent OnManagerShow;
	public override event ManagerEvent OnManagerHide;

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
			// Stops countdowns and a pending ShowCoroutine from an earlier call, so a previous
			// message's timers do not carry over.
			StopAllCoroutines();

			_layer = layer;
			// Argument layout: args[0] is the text, args[1] the OK settings and args[2] the cancel
			// settings. A value of the wrong type throws on the cast and is caught below, which
			// logs it and hides the popup.
			if (args == null) args = new object[0];

			MiniGameHelper.SetUILabelText(_labelText, (args.Length > 0) ? (string)args[0] : string.Empty);

			var settingsOk = (args.Length > 1) ? (MessageButtonSettings)args[1] :
				new MessageButtonSettings();
			var settingsCancel = (args.Length > 2) ? (MessageButtonSettings)args[2] :
				new MessageButtonSettings();

			MiniGameHelper.SetUIWidgetVisible(_buttonOk, settingsOk.IsVisible);
			MiniGameHelper.SetUIWidgetVisible(_buttonCancel, settingsCancel.IsVisible);

			MiniGameHelper.SetUILabelText(_labelButtonOk, settingsOk.Text);
			MiniGameHelper.SetUILabelText(_labelButtonCancel, settingsCancel.Text);

			MiniGameHelper.SetUIButtonState(_buttonOk, _colliderButtonOk, UIButtonColor.State.Normal);
			MiniGameHelper.SetUIButtonState(_buttonCancel, _colliderButtonCancel, UIButtonColor.State.Normal);

			var pos = _buttonOk.transform.localPosition;
			// With both buttons visible they sit at x -155 and 155; otherwise each is centred at
			// 0, the hidden one included.
			_buttonOk.transform.localPosition = new Vector3(settingsOk.IsVisible && settingsCancel.IsVisible ? -155 : 0, pos.y, pos.z);
			pos = _buttonCancel.transform.localPosition;
			_buttonCancel.transform.localPosition = new Vector3(settingsOk.IsVisible && settingsCancel.IsVisible ? 155 : 0, pos.y, pos.z);

			_panel.alpha = 1;

			if (settingsOk.Delay > 0)
			{
				_delayCoroutineOk = StartCoroutine(DelayButtonCoroutine(_buttonOk, _labelButtonOk, _colliderButtonOk, settingsOk.Delay));
			}
			if (settingsCancel.Delay > 0)
			{
				_delayCoroutineCancel = StartCoroutine(DelayButtonCoroutine(_buttonCancel, _labelButtonCancel, _colliderButtonCancel, settingsCancel.Delay));
			}

			StartCoroutine(ShowCoroutine());
		}
		catch (Exception ex)
		{
			Debug.LogError(ex);
			HidePopup();
		}
	}

	public override void HidePopup()
	{
		StopAllCoroutines();
		if (_tweenScalePopup != null)
		{
			Destroy(_tweenScalePopup);
		}
		// The collider goes off at once. Together with the tween being set, this makes isVisible
		// false and blocks a second click during the hide animation.
		_collider.enabled = false;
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
			if (_delayCoroutineOk != null)
			{
				StopCoroutine(_delayCoroutineOk);
			}
			HidePopup();
			if (OnClickButtonOk != null)
			{
				OnClickButtonOk();
			}
		}
	}

	public void ClickButtonCancel()
	{
		if (isVisible)
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
			if (_delayCoroutineCancel != null)
			{
				StopCoroutine(_delayCoroutineCancel);
			}
			HidePopup();
			if (OnClickButtonCancel != null)
			{
				OnClickButtonCancel();
			}
		}
	}

	#region PRIVATE_METHODS
	private IEnumerator ShowCoroutine()
	{
		if (_tweenScalePopup != null)
		{
			Destroy(_tweenScalePopup);
		}
		// Enabled before the wait, but isVisible stays false until the show tween finishes and is
		// destroyed.
		_collider.enabled = true;

		yield return new WaitForEndOfFrame();

		_tweenScalePopup = TweenScale.Begin(_rootMenu, 0.8f, Vector3.one);
		_tweenScalePopup.onFinished.Add(new EventDelegate(OnShowPopupFinished));
		_tweenScalePopup.method = UITweener.Method.BounceIn;
	}

	private IEnumerator DelayButtonCoroutine(UIButton button, UILabel label, BoxCollider collider, float delay)
	{
		if (button != null)
		{
			MiniGameHelper.SetUIButtonState(button, collider, UIButtonColor.State.Disabled);
			if (label != null)
			{
				var baseText = label.text;
				// Example: a delay of 2.5 shows "(3)" on the button. Each fixed step subtracts
				// fixedDeltaTime, and the suffix is rewritten only when the rounded-up value
				// changes, to "(2)" once delay drops to 2 or below, and so on.
				var shownSeconds = Mathf.CeilToInt(delay);
				MiniGameHelper.SetUILabelText(label, baseText + "(" + shownSeconds.ToString() + ")");
				while (delay > 0)
				{
					yield return new WaitForFixedUpdate();
					delay -= Time.fixedDeltaTime;
					var seconds = Mathf.CeilToInt(delay);
					if (shownSeconds != seconds)
					{
						shownSeconds = seconds;
						MiniGameHelper.SetUILabelText(label, baseText + "(" + shownSeconds.ToString() + ")");
					}
				}
				// When the countdown ends, the text read before the countdown is restored before
				// the button is enabled again.
				MiniGameHelper.SetUILabelText(label, baseText);
			}
			else
			{
				// Without a label there is nothing to count down on, so the button is just held
				// disabled for the delay.
				yield return new WaitForSeconds(delay);
			}
			MiniGameHelper.SetUIButtonState(button, collider, UIButtonColor.State.Normal);
		}
	}
	#endregion
}
