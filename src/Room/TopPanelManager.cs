/*
 * Top bar that shows the coin and crystal counts and opens popups through managerRoom. OnEnable
 * subscribes to static GameManager and ADSManager events and OnDisable removes the same four
 * handlers, so a disabled panel gets no updates. The counts are filled at once only when
 * GameManager.Instance exists; otherwise they wait for the next change event. The ad button is
 * hidden when an ad starts and shown again when it finishes, whatever the result.
 */
using UnityEngine;
using UnityEngine.Advertisements;

namespace Room
{
	public class TopPanelManager : MonoBehaviour
	{
		[SerializeField]
		private UILabel _labelCoins;
		[SerializeField]
		private UILabel _labelDiamonds;
		[SerializeField]
		private UIButton _buttonADS;

		/// <summary>
		/// Link to the RoomManager.
		/// </summary>
		public RoomManager managerRoom;



		private void OnEnable()
		{
			GameManager.OnCoinsCountChange += UpdateLabelCoinsCount;
			GameManager.OnCrystalsCountChange += UpdateLabelCrystalsCount;
			ADSManager.OnShowingStarted += HideButtonADS;
			ADSManager.OnShowingFinished += ShowButtonADS;

			if(GameManager.Instance != null)
			{
				UpdateLabelCoinsCount(GameManager.Instance.CurrentCoins);
				UpdateLabelCrystalsCount(GameManager.Instance.CurrentCrystals);
			}
		}

		private void OnDisable()
		{
			GameManager.OnCoinsCountChange -= UpdateLabelCoinsCount;
			GameManager.OnCrystalsCountChange -= UpdateLabelCrystalsCount;
			ADSManager.OnShowingStarted -= HideButtonADS;
			ADSManager.OnShowingFinished -= ShowButtonADS;
		}

		public void UpdateLabelCoinsCount(int CoinsCount)
		{
			MiniGameHelper.SetUILabelText(_labelCoins, CoinsCount.ToString());
		}

		public void UpdateLabelCrystalsCount(int CrystalsCount)
		{
			MiniGameHelper.SetUILabelText(_labelDiamonds, CrystalsCount.ToString());
		}

		public void ClickButtonSettings()
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);
			managerRoom.ShowPopup(PopupType.Settings, 0);
		}

		public void ClickButtonShop()
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);
			managerRoom.ShowPopup(PopupType.Shop, 0);
		}

		public void ClickButtonDiamonds()
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);
			// The coins and diamonds buttons open the same ShopBonuses popup with the same
			// argument.
			managerRoom.ShowPopup(PopupType.ShopBonuses, 0, new object[]{ true });
		}

		public void ClickButtonCoins()
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);
			managerRoom.ShowPopup(PopupType.ShopBonuses, 0, new object[]{ true });
		}

		public void ClickButtonADS()
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);
			ADSManager.Show();
		}

		/// <summary>
		/// The ShowResult is ignored, so the button comes back for finished, skipped and failed ads
		/// alike.
		/// </summary>
		private void ShowButtonADS(ShowResult result)
		{
			MiniGameHelper.SetUIWidgetVisible(_buttonADS, true);
		}

		private void HideButtonADS()
		{
			MiniGameHelper.SetUIWidgetVisible(_buttonADS, false);
		}
	}
}
