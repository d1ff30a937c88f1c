/*
 * Runs a shop menu popup that scales its root up from nothing with a bounce, scales it back down
 * to nothing, and sends its buttons to the room manager's bonus, clothes and interior shops. One
 * tween field holds whichever scale animation is running. Each show or hide replaces it, and its
 * finished callback removes it and raises the matching show or hide event. The collider acts as
 * the open flag: ShowPopup turns it on before animating, and only the end of the hide animation
 * turns it off and zeroes the panel alpha.
 */
using System;
using UnityEngine;

namespace Room
{
	public class ShopPopupManager : ManagerBase
    {
		public RoomManager managerRoom;

		[SerializeField]
		private GameObject _rootMenu;

		/// <summary>
		/// Holds the running scale tween, or nothing between animations; isVisible treats its
		/// absence as the animation having settled.
		/// </summary>
		private TweenScale _tweenScalePopup;

		public override event ManagerEvent OnManagerShow;

		public override event ManagerEvent OnManagerHide;

		public override bool isVisible
		{
			get
			{
				Init();
				// Visible means the collider is on and no scale tween is alive, so buttons ignore
				// clicks while the menu is still bouncing in or shrinking out; with no collider it
				// is never visible.
				return _collider != null ? _collider.enabled && !this._tweenScalePopup : false;
			}
		}

		public override void ShowPopup(int layer, object[] args = null)
		{
		    try
		    {
		        StopAllCoroutines();

		        this._layer = layer;

		        this._panel.alpha = 1f;

		        // Removed at once: TweenScale.Begin below would take up a tween only marked for
		        // destruction, and it would vanish at the end of the frame with its callback.
		        if (this._tweenScalePopup)
		        {
		            DestroyImmediate(this._tweenScalePopup);
		        }

		        // Enabled at once, yet clicks stay ignored until the bounce-in finishes and its
		        // tween is removed.
		        _collider.enabled = true;

		        this._tweenScalePopup = TweenScale.Begin(_rootMenu, 0.8f, Vector3.one);
		        this._tweenScalePopup.onFinished.Add(new EventDelegate(OnShowPopupFinished));
		        this._tweenScalePopup.method = UITweener.Method.BounceIn;
		    }
		    catch (Exception e)
		    {
		        Debug.LogError(e);
		        // On any failure the menu is sent back down rather than left half shown.
		        HidePopup();
		    }
		}

		public override void HidePopup()
		{
			StopAllCoroutines();

            if (this._tweenScalePopup)
		    {
		        Destroy(this._tweenScalePopup);
		    }

			this._tweenScalePopup = TweenScale.Begin(_rootMenu, 0.6f, Vector3.zero);
			this._tweenScalePopup.onFinished.Add(new EventDelegate(OnHidePopupFinished));
			this._tweenScalePopup.method = UITweener.Method.EaseIn;
		}

		private void OnShowPopupFinished()
		{
            if (this._tweenScalePopup)
		    {
		        Destroy(this._tweenScalePopup);
		    }

            if (OnManagerShow != null)
                OnManagerShow(this);
		}

		private void OnHidePopupFinished()
		{
			// Alpha and collider are cleared only once the shrink completes, so the menu stays
			// drawn while it scales down.
			this._panel.alpha = 0f;
			this._collider.enabled = false;

            if (this._tweenScalePopup)
            {
                Destroy(this._tweenScalePopup);
            }

            if (OnManagerHide != null)
                OnManagerHide(this);
		}

		public void ClickButtonPopupClose()
		{
		    if (!isVisible)
		        return;

		    MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
		    HidePopup();
		}

		public void ClickButtonPopupBonuses()
		{
		    if (!isVisible)
				return;

			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
			// This menu hides first, then the bonus shop opens at layer 0 with a single true
			// argument.
			HidePopup();
			this.managerRoom.ShowPopup(PopupType.ShopBonuses, 0, new object[]
			{
				true
			});
		}

		public void ClickButtonPopupClothes()
		{
		    if (!isVisible)
				return;

			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
			HidePopup();
			this.managerRoom.ShowPopup(PopupType.ShopClothes, 0, null);
		}

		public void ClickButtonPopupInterior()
		{
		    if (!isVisible)
				return;

			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
			HidePopup();
			this.managerRoom.ShowPopup(PopupType.ShopInterior, 0, null);
		}
    }
}
