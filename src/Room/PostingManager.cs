/*
 * Offers the player a social-network screenshot post after a clothes or interior purchase, a hero
 * level-up or a grow-up, and passes 25 coins to GameManager.ChangeCoinsCount when the post
 * succeeds. Each trigger adds its own Started and Finished handlers to the static OnStarted and
 * OnFinished events, then calls Share; the Finished handler removes that pair again. Share stores
 * the texts and runs SharingCoroutine on the single instance, which raises OnStarted, may take a
 * screenshot and shows a confirmation message. OK posts through VK or Facebook, or first routes
 * the player through a login message and the settings popup back to the same message. isActive
 * stays true from the coroutine's start until the player cancels, the post cannot start or a
 * network reports back, and it makes Share refuse a second share meanwhile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Room
{
	public class PostingManager : MonoBehaviour
	{
		#region Singleton pattern

		/// <summary>
		/// Only the first instance to wake is kept. Share returns false while this is null.
		/// </summary>
		private static PostingManager _instance;

		#endregion

		#region PUBLIC

		// events
		public static Action OnStarted = null;
		/// <summary>
		/// Receives true only when VK or Facebook reported a successful post; cancel and every
		/// failure pass false.
		/// </summary>
		public static Action<bool> OnFinished;

		// status >>
		public static bool isActive { get; protected set; }

		#endregion

		#region PRIVATE

		/// <summary>
		/// These texts are static because the share message can be shown several times in one
		/// share, after the login message or the settings popup closes.
		/// </summary>
		private static string _textMessagePost;
		private static string _textMessagePostButtonOK;
		private static string _textMessagePostButtonCancel;
		private static string _textSocial;
		/// <summary>
		/// When true, the screenshot is taken as the share message appears rather than in the
		/// coroutine. It is cleared then, so showing the message again takes no second screenshot.
		/// </summary>
		private static bool _beforeShowing;

		#endregion

		#region UNITY_METHODS

		private void Awake()
		{
			if (_instance == null)
			{
				_instance = this;
			}
		}

		/// <summary>
		/// Subscribes the static trigger handlers only while this object is enabled.
		/// </summary>
		private void OnEnable()
		{
			GameManager.OnHeroLevelUp += OnHeroLevelUp;
			GameManager.OnHeroGrowUp += OnHeroGrowUp;
			ShopClothesManager.OnNewClothesBuyed += OnNewClothesBuyed;
			ShopInteriorManager.OnNewInteriorBuyed += OnNewInteriorBuyed;
		}

		private void OnDisable()
		{
			GameManager.OnHeroLevelUp -= OnHeroLevelUp;
			GameManager.OnHeroGrowUp -= OnHeroGrowUp;
			ShopClothesManager.OnNewClothesBuyed -= OnNewClothesBuyed;
			ShopInteriorManager.OnNewInteriorBuyed -= OnNewInteriorBuyed;
		}

		/// <summary>
		/// The static events outlive this object, so every handler this class may have left on them
		/// is removed here. Removing one that was never added does nothing. isActive is reset so a
		/// later instance can share again.
		/// </summary>
		private void OnDestroy()
		{
			OnStarted -= OnNewClothesBuyedStarted;
			OnFinished -= OnNewClothesBuyedFinished;

			OnStarted -= OnNewInteriorBuyedStarted;
			OnFinished -= OnNewInteriorBuyedFinished;

			OnStarted -= OnHeroLevelUpStarted;
			OnFinished -= OnHeroLevelUpFinished;

			OnStarted -= OnHeroGrowUpStarted;
			OnFinished -= OnHeroGrowUpFinished;

			RoomManager.OnLastTaskClosed -= OnHeroLevelUpLastTaskClosed;
			RoomManager.OnLastTaskClosed -= OnHeroGrowUpLastTaskClosed;

			VKController.OnSharingComplete -= OnSharingVKFinished;
			FBController.OnSharingComplete -= OnSharingFBFinished;
			MessageManager.OnClickButtonOk -= OnClickMessageLoginButtonOk;
			MessageManager.OnClickButtonCancel -= OnClickMessageLoginButtonCancel;
			MessageManager.OnClickButtonOk -= OnClickMessageShareButtonOk;
			MessageManager.OnClickButtonCancel -= OnClickMessageShareButtonCancel;
			isActive = false;
		}

		#endregion

		#region CALLBACK_METHODS

		/// <summary>
		/// Popup layer used for every popup in a share. Started handlers set it before the share
		/// message shows: 1 for shop purchases, 0 for level-up and grow-up.
		/// </summary>
		public static int _layer;

		/// <summary>
		/// A purchase made while a share is running gets no share offer.
		/// </summary>
		private static void OnNewClothesBuyed(Room_ClothesType Type, int ID)
		{
			if (!isActive)
			{
				OnStarted += OnNewClothesBuyedStarted;
				OnFinished += OnNewClothesBuyedFinished;

				// With isActive already checked, Share can fail here only when no instance exists;
				// calling Finished with false then removes the two handlers just added.
				if (!Share(true, false, LocalizationManager.Instance.GetText("Room_MessageScreenshotNewClothes"), LocalizationManager.Instance.GetText("Room_MessageYes"), LocalizationManager.Instance.GetText("Room_MessageNo"), LocalizationManager.Instance.GetText("Room_MessageScreenshotNewClothesOnSoc")))
				{
					OnNewClothesBuyedFinished(false);
				}
			}
		}
		private static void OnNewClothesBuyedStarted()
		{
			_layer = 1;

			// Blocks the clothes shop popup while the share runs; the Finished handler releases
			// it.
			RoomManager.Instance.SetBlock(PopupType.ShopClothes, true);
		}
		private static void OnNewClothesBuyedFinished(bool b)
		{
			OnStarted -= OnNewClothesBuyedStarted;
			OnFinished -= OnNewClothesBuyedFinished;

			RoomManager.Instance.SetBlock(PopupType.ShopClothes, false);

			if (b)
			{
				GameManager.Instance.ChangeCoinsCount(25, false);
			}
		}

		private static void OnNewInteriorBuyed(Room_InteriorType Type, int ID)
		{
			if (!isActive)
			{
				OnStarted += OnNewInteriorBuyedStarted;
				OnFinished += OnNewInteriorBuyedFinished;

				if (!Share(true, false, LocalizationManager.Instance.GetText("Room_MessageScreenshotNewInterior"), LocalizationManager.Instance.GetText("Room_MessageYes"), LocalizationManager.Instance.GetText("Room_MessageNo"), LocalizationManager.Instance.GetText("Room_MessageScreenshotNewInteriorOnSoc")))
				{
					OnNewInteriorBuyedFinished(false);
				}
			}
		}
		private static void OnNewInteriorBuyedStarted()
		{
			_layer = 1;

			RoomManager.Instance.SetBlock(PopupType.ShopInterior, true);
		}
		private static void OnNewInteriorBuyedFinished(bool b)
		{
			OnStarted -= OnNewInteriorBuyedStarted;
			OnFinished -= OnNewInteriorBuyedFinished;

			RoomManager.Instance.SetBlock(PopupType.ShopInterior, false);

			if (b)
			{
				GameManager.Instance.ChangeCoinsCount(25, false);
			}
		}

		/// <summary>
		/// The offer waits until RoomManager's last task is closed, or runs at once when no task is
		/// open. Unlike purchases, isActive is not checked here; a refused Share is undone in the
		/// last-task handler.
		/// </summary>
		private static void OnHeroLevelUp(int CurrentLevel, int AddLevelsCount)
		{
			RoomManager.OnLastTaskClosed += OnHeroLevelUpLastTaskClosed;

			if (RoomManager.Instance.TasksCount == 0)
			{
				OnHeroLevelUpLastTaskClosed();
			}
		}
		/// <summary>
		/// Unsubscribes first, so one level-up leads to one share attempt.
		/// </summary>
		private static void OnHeroLevelUpLastTaskClosed()
		{
			RoomManager.OnLastTaskClosed -= OnHeroLevelUpLastTaskClosed;

			OnStarted += OnHeroLevelUpStarted;
			OnFinished += OnHeroLevelUpFinished;

			if (!Share(true, false, LocalizationManager.Instance.GetText("Room_MessageScreenshotLevelUp"), LocalizationManager.Instance.GetText("Room_MessageYes"), LocalizationManager.Instance.GetText("Room_MessageNo"), LocalizationManager.Instance.GetText("Room_MessageScreenshotLevelUpOnSoc")))
			{
				OnHeroLevelUpFinished(false);
			}
		}
		/// <summary>
		/// Layer 0, since no shop popup is open for a level-up.
		/// </summary>
		private static void OnHeroLevelUpStarted()
		{
			_layer = 0;
		}
		private static void OnHeroLevelUpFinished(bool b)
		{
			OnStarted -= OnHeroLevelUpStarted;
			OnFinished -= OnHeroLevelUpFinished;

			if (b)
			{
				GameManager.Instance.ChangeCoinsCount(25, false);
			}
		}

		/// <summary>
		/// Follows the same path as a level-up: wait for the last task, then offer the share.
		/// </summary>
		private static void OnHeroGrowUp()
		{
			RoomManager.OnLastTaskClosed += OnHeroGrowUpLastTaskClosed;

			if (RoomManager.Instance.TasksCount == 0)
			{
				OnHeroGrowUpLastTaskClosed();
			}
		}
		/// <summary>
		/// Unsubscribes first so the offer runs once per grow-up.
		/// </summary>
		private static void OnHeroGrowUpLastTaskClosed()
		{
			RoomManager.OnLastTaskClosed -= OnHeroGrowUpLastTaskClosed;

			OnStarted += OnHeroGrowUpStarted;
			OnFinished += OnHeroGrowUpFinished;

			if (!Share(true, false, LocalizationManager.Instance.GetText("Room_MessageScreenshotGrowUp"), LocalizationManager.Instance.GetText("Room_MessageYes"), LocalizationManager.Instance.GetText("Room_MessageNo"), LocalizationManager.Instance.GetText("Room_MessageScreenshotGrowUpOnSoc")))
			{
				OnHeroGrowUpFinished(false);
			}
		}
		private static void OnHeroGrowUpStarted()
		{
			_layer = 0;
		}
		private static void OnHeroGrowUpFinished(bool b)
		{
			OnStarted -= OnHeroGrowUpStarted;
			OnFinished -= OnHeroGrowUpFinished;

			if (b)
			{
				GameManager.Instance.ChangeCoinsCount(25, false);
			}
		}

		#endregion

		/// <summary>
		/// Returns false when no instance exists or a share is already running, whose texts stay;
		/// else stores the texts and starts. Callers then call their own Finished handler with
		/// false to remove the handlers they just added to OnStarted and OnFinished.
		/// </summary>
		public static bool Share(bool createNewScreenshot, bool BeforeShowing, string textMessagePost, string textMessagePostButtonOK, string textMessagePostButtonCancel, string textSocial)
		{
			if (_instance != null && !isActive)
			{
				_textMessagePost = textMessagePost;
				_textMessagePostButtonOK = textMessagePostButtonOK;
				_textMessagePostButtonCancel = textMessagePostButtonCancel;
				_textSocial = textSocial;
				_beforeShowing = BeforeShowing;

				_instance.StartCoroutine(_instance.SharingCoroutine(createNewScreenshot));

				return true;
			}

			return false;
		}

		/// <summary>
		/// Because StartCoroutine runs this up to its first yield at once, isActive is already true
		/// when Share returns. OnStarted runs before the message is shown, so _layer and any shop
		/// block are set in time.
		/// </summary>
		private IEnumerator SharingCoroutine(bool createNewScreenshot)
		{
			isActive = true;

			if (OnStarted != null)
			{
				OnStarted();
			}

			// Skipped when no new screenshot is wanted or when it is deferred to the moment the
			// message appears.
			if (createNewScreenshot && !_beforeShowing)
			{
				yield return StartCoroutine(ScreenshotsManager.MakeScreenshot());
			}

			ShowMessageShare();
		}
		/// <summary>
		/// Prefers VK when both networks are signed in. The posted text is _textSocial, a space and
		/// APPLICATION_PATH.
		/// </summary>
		private void Sharing()
		{
			if (ScreenshotsManager.State == ScreenshotsManager.ScreenshotState.Ready)
			{
				if (VKController.IsAuntificated)
				{
					VKController.OnSharingComplete += OnSharingVKFinished;

					VKController.Instance.PostScreenshot(ScreenshotsManager.Screenshot, _textSocial + " " + Room_ConstContainer.APPLICATION_PATH);

					// Returns with isActive still true; the share ends in the network's completion
					// callback.
					return;
				}
				else
				{
					if (SA_Singleton<SPFacebook>.Instance.IsLoggedIn)
					{
						FBController.OnSharingComplete += OnSharingFBFinished;

						FBController.Instance.PostScreenshot(ScreenshotsManager.Screenshot, _textSocial + " " + Room_ConstContainer.APPLICATION_PATH);

						return;
					}
				}
			}
			else
			{
				Debug.LogWarning("Screenshot is not ready!");
			}

			// Reached when the screenshot is not ready or neither network is signed in: the share
			// ends with false.
			isActive = false;

			if (OnFinished != null)
			{
				OnFinished(false);
			}
		}

		#region MESSAGE_SHARE

		/// <summary>
		/// Settings are ordered message text, OK button, Cancel button. The Show and Hide callbacks
		/// hook the button handlers only while this message is up.
		/// </summary>
		private void ShowMessageShare()
		{
			object[] settings = new object[] { _textMessagePost, new MessageManager.MessageButtonSettings(true, _textMessagePostButtonOK), new MessageManager.MessageButtonSettings(true, _textMessagePostButtonCancel) };
			RoomManager.Instance.ShowPopup(PopupType.Message, _layer, settings, OnMessageShareShow, OnMessageShareHide, false);
		}

		/// <summary>
		/// The login message raises the same MessageManager events, so the share handlers are
		/// attached on show and removed on hide to keep only one set live.
		/// </summary>
		private void OnMessageShareShow(ManagerBase manager)
		{
			if (_beforeShowing)
			{
				_beforeShowing = false;
				StartCoroutine(ScreenshotsManager.MakeScreenshot());
			}

			MessageManager.OnClickButtonOk += OnClickMessageShareButtonOk;
			MessageManager.OnClickButtonCancel += OnClickMessageShareButtonCancel;
		}
		private void OnMessageShareHide(ManagerBase manager)
		{
			MessageManager.OnClickButtonOk -= OnClickMessageShareButtonOk;
			MessageManager.OnClickButtonCancel -= OnClickMessageShareButtonCancel;
		}
		/// <summary>
		/// Without a signed-in network, the player is asked to log in instead of posting.
		/// </summary>
		private void OnClickMessageShareButtonOk()
		{
			if (VKController.IsAuntificated || SA_Singleton<SPFacebook>.Instance.IsLoggedIn)
			{
				Sharing();
			}
			else
			{
				ShowMessageLogin();
			}
		}
		/// <summary>
		/// The only way out of the message loop without posting; it ends the share with false.
		/// </summary>
		private void OnClickMessageShareButtonCancel()
		{
			isActive = false;

			if (OnFinished != null)
			{
				OnFinished(false);
			}
		}

		#endregion

		#region MESSAGE_LOGIN

		/// <summary>
		/// OK opens the settings popup and Cancel reopens the share message, so either way the
		/// player comes back to the share question with isActive still true.
		/// </summary>
		private void ShowMessageLogin()
		{
			object[] settings = new object[] { LocalizationManager.Instance.GetText("Room_MessageNeedLogin"), new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageEnter")), new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageClose")) };
			RoomManager.Instance.ShowPopup(PopupType.Message, _layer, settings, OnMessageLoginShow, OnMessageLoginHide, false);
		}

		private void OnMessageLoginShow(ManagerBase manager)
		{
			MessageManager.OnClickButtonOk += OnClickMessageLoginButtonOk;
			MessageManager.OnClickButtonCancel += OnClickMessageLoginButtonCancel;
		}
		private void OnMessageLoginHide(ManagerBase manager)
		{
			MessageManager.OnClickButtonOk -= OnClickMessageLoginButtonOk;
			MessageManager.OnClickButtonCancel -= OnClickMessageLoginButtonCancel;
		}
		private void OnClickMessageLoginButtonOk()
		{
			RoomManager.Instance.ShowPopup(PopupType.Settings, _layer, null, null, OnSettingPopupHide, false);
		}
		private void OnClickMessageLoginButtonCancel()
		{
			ShowMessageShare();
		}

		#endregion

		/// <summary>
		/// Reopens the share message once settings close, whether or not a login happened.
		/// </summary>
		private void OnSettingPopupHide(ManagerBase manager)
		{
			ShowMessageShare();
		}

		#region POST

		/// <summary>
		/// Unsubscribes before anything else so one post is answered once. The 25-coin gift only
		/// appears in the popup; the coins are passed by the trigger's Finished handler when
		/// OnFinished gets true.
		/// </summary>
		private void OnSharingVKFinished(bool b)
		{
			VKController.OnSharingComplete -= OnSharingVKFinished;

			if (b)
			{
				object[] settings = new object[] { LocalizationManager.Instance.GetText("LevelUpBonuses_TitleShareVK"), new List<Gift>() { new Gift(0, Room_BonusType.Coins, 25) } };
				RoomManager.Instance.ShowPopup(PopupType.LevelUpBonuses, _layer, settings);
			}
			else
			{
				// The second button is set to false with empty text, leaving only OK.
				object[] settings = new object[] {LocalizationManager.Instance.GetText("Room_MessageScreenshotPostVKFail"), new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageOK")), new MessageManager.MessageButtonSettings(false, string.Empty) };
				RoomManager.Instance.ShowPopup(PopupType.Message, _layer, settings);
			}

			isActive = false;

			if (OnFinished != null)
			{
				OnFinished(b);
			}
		}

		/// <summary>
		/// Same flow as the VK callback, with Facebook texts.
		/// </summary>
		private void OnSharingFBFinished(bool b)
		{
			FBController.OnSharingComplete -= OnSharingFBFinished;

			if (b)
			{
				object[] settings = new object[] { LocalizationManager.Instance.GetText("LevelUpBonuses_TitleShareFB"), new List<Gift>() { new Gift(0, Room_BonusType.Coins, 25) } };
				RoomManager.Instance.ShowPopup(PopupType.LevelUpBonuses, _layer, settings);
			}
			else
			{
				object[] settings = new object[] { LocalizationManager.Instance.GetText("Room_MessageScreenshotPostFBFail"), new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageOK")), new MessageManager.MessageButtonSettings(false, string.Empty) };
				RoomManager.Instance.ShowPopup(PopupType.Message, _layer, settings);
			}

			isActive = false;

			if (OnFinished != null)
			{
				OnFinished(b);
			}
		}

		#endregion


	}
}
