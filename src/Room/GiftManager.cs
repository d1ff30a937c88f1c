/*
 * Runs the gift popup. ShowPopup fades the panel in with a list of gifts: the first is the one
 * opened now, and the rest go into the calendar cells. When the fade ends, a two-second coroutine
 * opens the box unless the player has already tapped it, and opening grants the gift and saves
 * progress. The button's normal sprite name, Gift1 or Gift2, serves as the opened flag, and each
 * show resets it to Gift1. HidePopup fades the panel out and stops the pending auto-open.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Room
{
	public class GiftManager : ManagerBase
	{
	    #region Fields&Properties

		public List<CalendarCell> listCells;

		[SerializeField]
        private GameObject _rootStep1, _rootStep2;
        [SerializeField]
        private UIButton _buttonGiftBoxes;
        [SerializeField]
        private UISprite _spriteGift;
        [SerializeField]
        private UIButton _buttonNext;
		private TweenAlpha _tweenAlpha;
		private ParticleSystem _particlesStartNonGrafity;
		private List<Gift> _listGifts;

		public override event ManagerEvent OnManagerShow, OnManagerHide;

		/// <summary>
		/// Calls Init first, then counts as visible only when the panel is fully opaque and no fade
		/// tween exists, so the click handlers ignore taps during either fade.
		/// </summary>
		public override bool isVisible
		{
			get
			{
				Init();
				return (_panel != null) ? _panel.alpha == 1f && _tweenAlpha == null : false;
			}
		}

	    #endregion

	    #region Methods

		public override void ShowPopup (int layer, object[] args = null)
		{
			try
			{
				StopAllCoroutines();
				_layer = layer;
				// args[0] is read as a List<Gift>; with no args the list is empty, which logs a
				// warning and leaves the popup closed. Any exception in this method is logged and
				// the popup is hidden.
				_listGifts = args != null && args.Length > 0 ? args[0] as List<Gift> : new List<Gift>();
				if(_listGifts.Count < 1)
				{
					Debug.LogWarning("Bonuses list is empty");
					return;
				}

				for(int i = 0; i < listCells.Count; i++)
				{
					// Cell i shows gift i + 1, or null when the list is shorter; e.g. three gifts
					// fill the first two cells. Only cell 0 gets true.
					listCells[i].SetGift(_listGifts.Count > i + 1 ? _listGifts[i + 1] : null, i == 0);
				}
				MiniGameHelper.SetGameObjectVisible(_rootStep1);
				MiniGameHelper.SetGameObjectVisible(_rootStep2, false);
				MiniGameHelper.SetUIWidgetVisible(_buttonNext, false);
				MiniGameHelper.SetUIButtonSpritesName(_buttonGiftBoxes, "Gift1");
				MiniGameHelper.SetUISpriteNameOfSprite(_spriteGift, Room_EnumsContainer.Room_BonusType_To_SpriteName128(_listGifts[0].bonus));

                // The previous tween is destroyed before a new fade starts, so its finished
                // callback does not fire as well.
                if (_tweenAlpha != null)
                {
					Destroy(_tweenAlpha);
                }
				_collider.enabled = true;
				_tweenAlpha = TweenAlpha.Begin(_panel.gameObject, 0.7f, 1f);
				_tweenAlpha.onFinished.Add(new EventDelegate(OnShowPopupFinished));
				_tweenAlpha.method = UITweener.Method.EaseIn;
				_particlesStartNonGrafity = MiniGameHelper.InstanceObject<ParticleSystem>(Room_ConstContainer.PARTICLE_STARSNONGRAVITY_PATH, transform);
				if(_particlesStartNonGrafity)
				{
					_particlesStartNonGrafity.Play();
				}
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
			if(_tweenAlpha != null)
			{
				Destroy(_tweenAlpha);
			}
			_tweenAlpha = TweenAlpha.Begin(_panel.gameObject, 0.7f, 0f);
			_tweenAlpha.onFinished.Add(new EventDelegate(OnHidePopupFinished));
			_tweenAlpha.method = UITweener.Method.EaseOut;
			if(_particlesStartNonGrafity)
			{
				_particlesStartNonGrafity.Stop();
			}
		}

		void OnShowPopupFinished ()
		{
			MusicManager.PlayOneShot(Room_AudioClipType.GiftSoundOpenMenu);
			if(_tweenAlpha != null)
			{
				Destroy(_tweenAlpha);
			}
			if(OnManagerShow != null)
			{
				OnManagerShow(this);
			}
			StartCoroutine(OpenGiftCoroutine(2f));
		}

		void OnHidePopupFinished ()
		{
			// Forces alpha to 0 on both the panel and the gift icon, so on the next show the icon
			// stays hidden until OpenBoxes; input through the collider is switched off along with
			// it.
			MiniGameHelper.SetUIWidgetAlpha(_panel, 0f);
			MiniGameHelper.SetUIWidgetAlpha(_spriteGift, 0f);
			_collider.enabled = false;
			if(_tweenAlpha != null)
			{
				Destroy(_tweenAlpha);
			}
			if(OnManagerHide != null)
			{
				OnManagerHide(this);
			}
		}

		void OpenBoxes()
        {
            // Grants the first gift and saves progress straight away, before the Gift2 sprite
            // marks the box as opened.
            _listGifts[0].GetToPlayer();
			DataLoader.SaveProgress(GameManager.Instance.GetCurrentProgressData());
            MiniGameHelper.SetUIButtonSpritesName(_buttonGiftBoxes, "Gift2");
            MiniGameHelper.SetUIWidgetAlpha(_spriteGift, 1f);
            MiniGameHelper.SetUIWidgetVisible(_buttonNext);
			if(_particlesStartNonGrafity)
			{
				_particlesStartNonGrafity.Stop();
			}
			MiniGameHelper.InstanceObject(Room_ConstContainer.PARTICLE_STARS40_PATH, transform);
        }

		public void ClickBoxes()
		{
			// A box already showing Gift2 is not opened again, whether by a tap or by
			// OpenGiftCoroutine.
			if(_buttonGiftBoxes.normalSprite != "Gift2")
			{
				MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
				OpenBoxes();
			}
		}

		public void ClickButtonNext()
		{
			if(isVisible)
			{
				MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
				_rootStep1.SetActive(false);
				_rootStep2.SetActive(true);
			}
		}

		public void ClickButtonClose()
		{
			if(isVisible)
			{
				MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
				HidePopup();
			}
		}
		
		/// <summary>
		/// Runs once per show, after the fade-in; HidePopup and the next ShowPopup stop it through
		/// StopAllCoroutines.
		/// </summary>
		IEnumerator OpenGiftCoroutine(float delay)
        {
			yield return new WaitForSeconds(delay);
			if(_buttonGiftBoxes.normalSprite != "Gift2")
			{
				OpenBoxes();
			}
		}
		
	    #endregion
	}
}
