/*
 * Runs the settings popup: a scale tween opens and closes its menu, and its buttons toggle sound
 * and music, start the exit or new-game confirmations, and log in to or out of VK and Facebook.
 * Sound and music flags live in PlayerPrefs behind static properties that raise change events,
 * which also refresh this popup's button sprites. Social controller events fill or clear the name,
 * avatar and connected groups, and are subscribed only while the component is enabled. Most click
 * handlers act only when isVisible is true, that is, after the show tween has finished and before
 * hiding starts.
 */
using UnityEngine;

using Room;

public class SettingsManager : ManagerBase
{
	/// <summary>
	/// Raised only when a set actually changes the stored sound flag.
	/// </summary>
	public static System.Action<bool> OnSoundStateChange;
	public static System.Action<bool> OnMusicStateChange;

	[SerializeField] private GameObject _rootMenu;

	[SerializeField] protected UIButton _buttonMusic;
	[SerializeField] protected UIButton _buttonSound;

	[SerializeField] protected UITexture _textureAvatar;
	[SerializeField] protected UISprite _spriteSoc;
	[SerializeField] protected UILabel _labelName;
	[SerializeField] protected GameObject _groupConnected;
	[SerializeField] protected GameObject _groupDisconnected;
	[SerializeField] protected UIButton _buttonLoginVK;
	[SerializeField] protected UIButton _buttonLoginFB;
	
	[SerializeField] protected BoxCollider _colliderButtonLoginVK;
	[SerializeField] protected BoxCollider _colliderButtonLoginFB;

	/// <summary>
	/// The running show or hide tween; isVisible treats a non-null value as mid-animation.
	/// </summary>
	private TweenScale _tweenScalePopup;

	public override event ManagerBase.ManagerEvent OnManagerShow;
	public override event ManagerBase.ManagerEvent OnManagerHide;

	/// <summary>
	/// Stored as 1 or 0 under the "Sound" key with a default of 1, so sound starts enabled. Setting
	/// the current value writes nothing and raises no event.
	/// </summary>
	public static bool isSoundEnable
	{
		get
		{
			return PlayerPrefs.GetInt("Sound", 1) == 1;
		}
		set
		{
			if ((PlayerPrefs.GetInt("Sound", 1) == 1) != value)
			{
				PlayerPrefs.SetInt("Sound", value ? 1 : 0);
				PlayerPrefs.Save();
				if (OnSoundStateChange != null)
				{
					OnSoundStateChange(value);
				}
			}
		}
	}

	/// <summary>
	/// Same scheme as isSoundEnable, under the "Music" key.
	/// </summary>
	public static bool isMusicEnable
	{
		get
		{
			return PlayerPrefs.GetInt("Music", 1) == 1;
		}
		set
		{
			if ((PlayerPrefs.GetInt("Music", 1) == 1) != value)
			{
				PlayerPrefs.SetInt("Music", value ? 1 : 0);
				PlayerPrefs.Save();
				if (OnMusicStateChange != null)
				{
					OnMusicStateChange(value);
				}
			}
		}
	}

	/// <summary>
	/// Relies on Unity's null check: once the tween destroyed in OnShowPopupFinished is gone it
	/// compares equal to null and the popup counts as visible. HidePopup's new tween makes it not
	/// visible at once, even though the collider stays on until the hide finishes.
	/// </summary>
	public override bool isVisible
	{
		get
		{
			Init();
			return _collider != null ? (_collider.enabled && _tweenScalePopup == null) : false;
		}
	}


	/// <summary>
	/// Every subscription here is undone one-for-one in OnDisable.
	/// </summary>
	private void OnEnable()
	{
		VKController.OnAuthComplete += OnVKAuthComplete;
		VKController.OnAvatarUpdate += OnVKAvatarUpdated;
		VKController.OnSocialLogout += OnSocialLogout;

		SPFacebook.OnAuthCompleteAction += OnFBAuthComplete;
		SPFacebook.OnUserDataRequestCompleteAction += OnFBUserDataRequestCompleteAction;
		FBController.OnAvatarUpdate += OnFBAvatarUpdated;
		SPFacebook.OnLogOut += OnSocialLogout;

		OnSoundStateChange += UpdateSoundSprite;
		OnMusicStateChange += UpdateMusicSprite;

		// Syncs the sprites with the stored flags, since changes made while disabled reached no
		// handler here.
		UpdateSoundSprite(isSoundEnable);
		UpdateMusicSprite(isMusicEnable);

		// If the panel still shows as disconnected but a session already exists, the handlers are
		// replayed directly, VK first. The final SetButtonsLoginActive(false) overrides the true
		// set inside OnVKAuthComplete.
		if (_groupDisconnected.activeSelf)
		{
			if (VKController.IsAuntificated)
			{
				OnVKAuthComplete(true);
				OnVKAvatarUpdated();
				SetButtonsLoginActive(false);
			}
			else if (SPFacebook.Instance.IsLoggedIn)
			{
				// Feeds a constructed result to the user-data handler so it updates the name and
				// groups from the current user info without a new request.
				OnFBUserDataRequestCompleteAction(new FB_Result("true", string.Empty));
				OnFBAvatarUpdated();
				SetButtonsLoginActive(false);
			}
		}
	}

	private void OnDisable()
	{
		VKController.OnAuthComplete -= OnVKAuthComplete;
		VKController.OnAvatarUpdate -= OnVKAvatarUpdated;
		VKController.OnSocialLogout -= OnSocialLogout;

		SPFacebook.OnAuthCompleteAction -= OnFBAuthComplete;
		SPFacebook.OnUserDataRequestCompleteAction -= OnFBUserDataRequestCompleteAction;
		FBController.OnAvatarUpdate -= OnFBAvatarUpdated;
		SPFacebook.OnLogOut -= OnSocialLogout;

		OnSoundStateChange -= UpdateSoundSprite;
		OnMusicStateChange -= UpdateMusicSprite;
	}

	/// <summary>
	/// The layer is stored so follow-up messages can open one layer above. The collider is enabled
	/// at once, but isVisible stays false until the bounce tween ends. Any exception is logged and
	/// turned into a hide.
	/// </summary>
	public override void ShowPopup(int layer, System.Object[] args = null)
	{
		try
		{
			StopAllCoroutines();

			_layer = layer;

			_panel.alpha = 1.0f;

			if (_tweenScalePopup != null)
			{
				Destroy(_tweenScalePopup);
			}

			_collider.enabled = true;
			_tweenScalePopup = TweenScale.Begin(_rootMenu, 0.8f, Vector3.one);
			_tweenScalePopup.onFinished.Add(new EventDelegate(OnShowPopupFinished));
			_tweenScalePopup.method = UITweener.Method.BounceIn;
		}
		catch (System.Exception exception)
		{
			Debug.LogError(exception);
			HidePopup();
		}
	}

	/// <summary>
	/// The collider stays enabled until the shrink ends, but the new tween makes isVisible false
	/// straight away, so further clicks are ignored.
	/// </summary>
	public override void HidePopup()
	{
		StopAllCoroutines();

		if (_tweenScalePopup != null)
		{
			Destroy(_tweenScalePopup);
		}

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

	/// <summary>
	/// Only after the shrink ends is the panel made transparent and input disabled; listeners then
	/// learn that the popup is hidden.
	/// </summary>
	private void OnHidePopupFinished()
	{
		_panel.alpha = 0.0f;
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

	/// <summary>
	/// A false result clears the name and shows the disconnected group. The login buttons are
	/// re-enabled either way so another attempt can start.
	/// </summary>
	private void OnVKAuthComplete(bool result)
	{
		Debug.Log("Update VK NAME");

		string userNameString = result ? LocalizationManager.Instance.GetText("Settings_LabelUserName") + " " + VKController.Instance.userName + " " + VKController.Instance.userSurname : string.Empty;
		MiniGameHelper.SetUILabelText(_labelName, userNameString);
		MiniGameHelper.SetGameObjectVisible(_groupConnected, result);
		MiniGameHelper.SetGameObjectVisible(_groupDisconnected, !result);

		SetButtonsLoginActive(true);
	}

	/// <summary>
	/// Only re-enables the login buttons; the name and groups come from the user-data and avatar
	/// callbacks.
	/// </summary>
	private void OnFBAuthComplete(FB_Result result)
	{
		SetButtonsLoginActive(true);
	}

	private void OnVKAvatarUpdated()
	{
		Debug.Log("Update VK AVATAR");

		MiniGameHelper.SetUIWidgetVisible(_spriteSoc, true);
		MiniGameHelper.SetUISpriteNameOfSprite(_spriteSoc, "IconVK", true);
		// The texture is shown only when an avatar has loaded.
		MiniGameHelper.SetUITexture(_textureAvatar, VKController.Instance.avatar, VKController.Instance.avatar != null);
	}

	private void OnFBAvatarUpdated()
	{
		Debug.Log("Update FB AVATAR");
		MiniGameHelper.SetUIWidgetVisible(_spriteSoc, true);
		MiniGameHelper.SetUISpriteNameOfSprite(_spriteSoc, "IconFacebook", true);
		Texture image = SPFacebook.Instance.userInfo.GetProfileImage(FB_ProfileImageSize.square);
		MiniGameHelper.SetUITexture(_textureAvatar, image, image != null);
	}

	private void OnFBUserDataRequestCompleteAction(FB_Result result)
	{
		Debug.Log("Update FB NAME");
		
		string userNameString = result.IsSucceeded ? LocalizationManager.Instance.GetText("Settings_LabelUserName") + " " + SPFacebook.Instance.userInfo.FirstName + " " + SPFacebook.Instance.userInfo.LastName : string.Empty;
		MiniGameHelper.SetUILabelText(_labelName, userNameString);
		MiniGameHelper.SetGameObjectVisible(_groupConnected, result.IsSucceeded);
		MiniGameHelper.SetGameObjectVisible(_groupDisconnected, !result.IsSucceeded);
	}

	/// <summary>
	/// Shared by both services' logout events; it restores the disconnected layout and re-enables
	/// the login buttons.
	/// </summary>
	private void OnSocialLogout()
	{
		MiniGameHelper.SetUILabelText(_labelName, string.Empty);
		MiniGameHelper.SetUIWidgetVisible(_spriteSoc, false);
		MiniGameHelper.SetUITexture(_textureAvatar, null, false);
		MiniGameHelper.SetGameObjectVisible(_groupConnected, false);
		MiniGameHelper.SetGameObjectVisible(_groupDisconnected, true);
		
		SetButtonsLoginActive(true);
	}

	public void ClickButtonClose()
	{
		if (isVisible)
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1.0f);
			HidePopup();
		}
	}

	public void ClickButtonExit()
	{
		if (isVisible)
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1.0f);

			object[] args = new object[]
			{
				LocalizationManager.Instance.GetText("Room_MessageExit"),
				new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageYes"), 0.0f),
				new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageNo"), 0.0f)
			};
			// Layer _layer + 1 is above the settings, so the message opens at once on top of them.
			RoomManager.Instance.ShowPopup(PopupType.Message, _layer + 1, args, OnMessageExitShow, OnMessageExitHide);
		}
	}

	/// <summary>
	/// Listening to OK only between the message's show and hide keeps OK clicks on other messages
	/// from quitting.
	/// </summary>
	private void OnMessageExitShow(ManagerBase manager)
	{
		MessageManager.OnClickButtonOk += OnMessageExitClickYes;
	}

	private void OnMessageExitHide(ManagerBase manager)
	{
		MessageManager.OnClickButtonOk -= OnMessageExitClickYes;
	}

	private void OnMessageExitClickYes()
	{
		Application.Quit();
	}

	public void ClickButtonMusic()
	{
		if (isVisible)
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1.0f);
			// Goes through the property, so the change is saved and OnMusicStateChange updates the
			// sprite.
			isMusicEnable = !isMusicEnable;
		}
	}

	public void ClickButtonSound()
	{
		if (isVisible)
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1.0f);
			isSoundEnable = !isSoundEnable;
		}
	}

	public void ClickButtonSupport()
	{
		MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1.0f);
		Application.OpenURL("https://solrenix.com/support");
	}

	public void ClickButtonStartNewGame()
	{
		if (isVisible)
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1.0f);

			object[] args = new object[]
			{
				LocalizationManager.Instance.GetText("Room_MessageNewGame"),
				new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageYes"), 4.0f),
				new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageNo"), 0.0f)
			};
			RoomManager.Instance.ShowPopup(PopupType.Message, _layer + 1, args, OnMessageStartNewGameShow, OnMessageStartNewGameHide);
		}
	}

	private void OnMessageStartNewGameShow(ManagerBase manager)
	{
		MessageManager.OnClickButtonOk += OnMessageStartNewGameClickYes;
	}

	private void OnMessageStartNewGameHide(ManagerBase manager)
	{
		MessageManager.OnClickButtonOk -= OnMessageStartNewGameClickYes;
	}

	/// <summary>
	/// Unsubscribes before starting the new game. The later hide callback removes it again, which
	/// does nothing because removing an absent delegate is a no-op.
	/// </summary>
	private void OnMessageStartNewGameClickYes()
	{
		MessageManager.OnClickButtonOk -= OnMessageStartNewGameClickYes;
		GameManager.Instance.StartNewGame();
	}
	
	public void ClickButtonConnectVK()
	{
		if (isVisible)
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1.0f);
			VKController.Instance.Login();
		}
	}
	
	public void ClickButtonConnectFacebook()
	{
		if (isVisible)
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1.0f);
			FBController.Instance.Login();
		}
	}
	
	/// <summary>
	/// Logs out of both services; their logout events reach OnSocialLogout, which resets the panel.
	/// </summary>
	public void ClickButtonDisconnect()
	{
		if (isVisible)
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1.0f);
			VKController.Instance.Logout();
			FBController.Instance.Logout();
		}
	}

	private void UpdateSoundSprite(bool b)
	{
		MiniGameHelper.SetUIButtonSpritesName(_buttonSound, b ? "ButtonSoundOn" : "ButtonSoundOff");
	}

	private void UpdateMusicSprite(bool b)
	{
		MiniGameHelper.SetUIButtonSpritesName(_buttonMusic, b ? "ButtonMusicOn" : "ButtonMusicOff");
	}

	/// <summary>
	/// Button state and collider change together through the helper: true gives Normal, false gives
	/// Disabled.
	/// </summary>
	private void SetButtonsLoginActive(bool b)
	{
		MiniGameHelper.SetUIButtonState(_buttonLoginVK, _colliderButtonLoginVK, b ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled);
		MiniGameHelper.SetUIButtonState(_buttonLoginFB, _colliderButtonLoginFB, b ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled);
	}
}
