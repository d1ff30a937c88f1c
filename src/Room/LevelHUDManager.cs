/*
 * Keeps the room HUD in step with GameManager: the level label, an experience bar toward the
 * current hero's grow-up level, two arrows with particles, and a rotating sun. Most events are
 * hooked in OnEnable and unhooked in OnDisable. OnExperienceAdd stays hooked from Start to
 * OnDestroy, so experience gained while disabled still charges the sun timer. FixedUpdate
 * alternates the hero icon and level label every 15 seconds and drives the sun from _timeSun and
 * _canGrowUp. The grow-up button opens a yes/no message.
 */
using System.Linq;
using UnityEngine;

namespace Room
{
	public class LevelHUDManager : MonoBehaviour
	{
		#region PUBLIC_VARS

		#endregion

		#region SERIALIZE_PRIVATE_VARS

		[SerializeField] private UILabel _labelLevel;

		[SerializeField] private UIProgressBar _progressLevel;

		[SerializeField] private UISprite _spriteHero;

		[SerializeField] private UISprite _spriteArrowLevelUp;

		[SerializeField] private UISprite _spriteArrowGrowUp;

		[SerializeField] private BoxCollider _colliderButtonSun;

		[SerializeField] private ParticleSystem _particleGrowUpButton;

		[SerializeField] private ParticleSystem _particleSun;

		[SerializeField] private ParticleSystem _particleLightbreath;

		[SerializeField] private UIWidgetRotation _widgetRotationSun;

		#endregion

		#region PRIVATE_VARS
		private bool _canGrowUp = false;
		private float _timeSun = 0;
		/// <summary>
		/// Starts above 15 so the first FixedUpdate toggles the icon and label at once. OnDisable
		/// resets it to 0, so after re-enabling, the first toggle waits the full 15 seconds.
		/// </summary>
		private float _timeLabel = 100;
		#endregion

		#region MONO_BEHAVIOUR_METHODS
		private void Start()
		{
			GameManager.OnExperienceAdd += OnLevelProgressAdd;
		}

		private void OnEnable()
		{
			GameManager.OnHeroLevelChange += OnHeroLevelChange;
			GameManager.OnExperienceChange += OnLevelProgressChange;
			GameManager.OnHeroGrowUp += OnHeroGrowUp;
			GameManager.OnNeedChanged += UpdateParticleGrowUpButton;

			if (GameManager.Instance != null)
			{
				// Events raised while disabled were missed, so the current level, experience and
				// needs are pulled in here.
				OnHeroLevelChange(GameManager.Instance.CurrentLevel);
				UpdateProgressBar(GameManager.Instance.CurrentExperience);
				UpdateParticleGrowUpButton(GameManager.Instance.CurrentFood, GameManager.Instance.CurrentHealth, GameManager.Instance.CurrentSmile);
			}
		}

		private void OnDisable()
		{
			GameManager.OnHeroLevelChange -= OnHeroLevelChange;
			GameManager.OnExperienceChange -= OnLevelProgressChange;
			GameManager.OnHeroGrowUp -= OnHeroGrowUp;
			GameManager.OnNeedChanged -= UpdateParticleGrowUpButton;
			_timeLabel = 0;
			MiniGameHelper.SetUIWidgetAlpha(_spriteHero, 0);
			MiniGameHelper.SetUIWidgetAlpha(_labelLevel, 1);
		}
		
		private void OnDestroy()
		{
			GameManager.OnExperienceAdd -= OnLevelProgressAdd;
		}

		private void FixedUpdate()
		{
			_timeLabel += Time.fixedDeltaTime;
			if (_timeLabel > 15)
			{
				_timeLabel = 0;
				// With no hero or a HeroToma4 there is no next-form icon, so only the label is
				// brought back. Other heroes swap icon and label on each toggle.
				if (HeroBase.Instance == null || HeroBase.Instance is HeroToma4)
				{
					if (_spriteHero.alpha > 0.5f)
					{
						StartCoroutine(MiniGameHelper.UIWidgetHideCoroutine(_spriteHero, 1, 0));
					}

					if (_labelLevel.alpha < 0.5f)
					{
						StartCoroutine(MiniGameHelper.UIWidgetShowCoroutine(_labelLevel, 1, 0));
					}
				}
				else
				{

					if (_spriteHero.alpha > 0.5f)
					{
						StartCoroutine(MiniGameHelper.UIWidgetHideCoroutine(_spriteHero, 1, 0));
					}
					else
					{
						StartCoroutine(MiniGameHelper.UIWidgetShowCoroutine(_spriteHero, 1, 0));
					}

					if (_labelLevel.alpha > 0.5f)
					{
						StartCoroutine(MiniGameHelper.UIWidgetHideCoroutine(_labelLevel, 1, 0));
					}
					else
					{
						StartCoroutine(MiniGameHelper.UIWidgetShowCoroutine(_labelLevel, 1, 0));
					}
				}
			}

			// The sun runs down from 30 seconds after an experience gain; while growing up is
			// possible it stays at full speed, 90, and it slows to 5 once that ends.
			if (_timeSun > 0 || _canGrowUp || _widgetRotationSun.speed > 5)
			{
				// Example: after a gain sets _timeSun to 30, speed falls from 90 to 5 and emission
				// from 20 to 0 over 30 seconds, reaching 47.5 and 10 halfway. The speed > 5 test
				// keeps one more pass running, so the speed settles at exactly 5 once _canGrowUp
				// turns false.
				_timeSun -= Time.deltaTime;
				if (_timeSun < 0) _timeSun = 0;
				_widgetRotationSun.speed = Mathf.Lerp(5, 90, _canGrowUp ? 1 : _timeSun / 30);
				_particleSun.emissionRate = (int)Mathf.Lerp(0, 20, _timeSun / 30);
			}
		}
		#endregion

		#region UI_CALLBACKS
		private void OnHeroLevelChange(int CurrentLevel)
		{
			UpdateLevelLabel(CurrentLevel);
			OnHeroGrowUp();
		}

		private void OnHeroGrowUp()
		{
			_canGrowUp = false;
			// The icon shows the next form: HeroToma1 gets IconToma2 and HeroToma2 gets IconToma4.
			// For other heroes the name stays empty.
			string spriteName = string.Empty;
			if (HeroBase.Instance != null)
			{
				bool isToma1 = HeroBase.Instance is HeroToma1;
				bool isToma2 = HeroBase.Instance is HeroToma2;
				if (isToma1)
				{
					spriteName = "IconToma2";
				}
				else if (isToma2)
				{
					spriteName = "IconToma4";
				}
				// && binds tighter than ||, so each level threshold is checked only against its
				// own hero type.
				if (GameManager.Instance.CurrentLevel >= Room_ConstContainer.LEVEL_GROW_UP_TOMA1 && isToma1 ||
					GameManager.Instance.CurrentLevel >= Room_ConstContainer.LEVEL_GROW_UP_TOMA2 && isToma2)
				{
					_canGrowUp = true;
				}
			}
			MiniGameHelper.SetUISpriteNameOfSprite(_spriteHero, spriteName, spriteName != string.Empty);

			if (_canGrowUp)
			{
				MiniGameHelper.SetGameObjectVisible(_particleLightbreath.gameObject, true);
				_particleLightbreath.Play();
				MiniGameHelper.SetUIWidgetVisible(_spriteArrowGrowUp, true);
			}
			else
			{
				_particleLightbreath.Stop();
				MiniGameHelper.SetUIWidgetVisible(_spriteArrowGrowUp, false);
			}
			// The bar's maximum depends on the hero type, so it is recomputed after a grow-up or
			// level change.
			UpdateProgressBar(GameManager.Instance.CurrentExperience);
		}

		private void OnLevelProgressChange(int CurrentProgressLevel)
		{
			UpdateProgressBar(CurrentProgressLevel);
		}

		private void OnLevelProgressAdd(int GlobalExperience, int ExperienceAdd)
		{
			_timeSun = 30;
		}

		public void UpdateLevelLabel(int CurrentLevel)
		{
			MiniGameHelper.SetUILabelText(_labelLevel, CurrentLevel.ToString());
		}

		public void UpdateProgressBar(int CurrentProgressLevel)
		{
			// The maximum is the global experience the experience table reports for the hero's
			// grow-up level, or 100000 with no hero or another hero type.
			var maxValue = HeroBase.Instance == null ? 100000 :
				HeroBase.Instance is HeroToma1 ? GameManager.Instance.experience.GetGlobalExperienceForCurrentLevel(Room_ConstContainer.LEVEL_GROW_UP_TOMA1):
				HeroBase.Instance is HeroToma2 ? GameManager.Instance.experience.GetGlobalExperienceForCurrentLevel(Room_ConstContainer.LEVEL_GROW_UP_TOMA2):
				100000;

			var resultProgress = (float)CurrentProgressLevel / maxValue;
			// Example: 25000 experience against 100000 gives 0.25. The 0.03 floor keeps a sliver
			// of the bar showing at zero experience.
			_progressLevel.value = Mathf.Clamp(resultProgress, 0.03f, 1);
		}

		private void UpdateParticleGrowUpButton(float FoodValue, float HealthValue, float SmileValue)
		{
			float MinValue = Mathf.Min(FoodValue, HealthValue, SmileValue);
			// The level-up arrow and particles show only when the lowest of food, health and smile
			// is at least NEED_YELLOW_LINE and IsHighLevel is false for the current level.
			if (MinValue < Room_ConstContainer.NEED_YELLOW_LINE || GameManager.Instance.experience.IsHighLevel(GameManager.Instance.CurrentLevel))
			{
				if (_particleGrowUpButton != null && _particleGrowUpButton.isPlaying)
				{
					_particleGrowUpButton.Stop();
				}
				MiniGameHelper.SetUIWidgetVisible(_spriteArrowLevelUp, false);
			}
			else
			{
				if (_particleGrowUpButton != null && !_particleGrowUpButton.isPlaying)
				{
					MiniGameHelper.SetGameObjectVisible(_particleGrowUpButton.gameObject, true);
					_particleGrowUpButton.Play();
				}
				MiniGameHelper.SetUIWidgetVisible(_spriteArrowLevelUp, true);
			}
		}

		public void ClickButtonHeroGrowUp()
		{
			MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
			if (_canGrowUp)
			{
				object[] param = new object[]
				{
				LocalizationManager.Instance.GetText("Room_MessageHeroGrowUp"),
				new MessageManager.MessageButtonSettings(true,
				LocalizationManager.Instance.GetText("Room_MessageYes")),
				new MessageManager.MessageButtonSettings(true,
				LocalizationManager.Instance.GetText("Room_MessageNo"))
				};
				RoomManager.Instance.ShowPopup(PopupType.Message, 0, param,
					OnMessageHeroGrowUpShow,
					OnMessageHeroGrowUpHide, false);
			}
			else if (_timeSun < 15)
			{
				_timeSun = Mathf.Clamp(_timeSun + 2, 0, 15);
			}
		}

		private void OnMessageHeroGrowUpShow(ManagerBase manager)
		{
			// These two callbacks go to RoomManager.ShowPopup with the message. One adds and the
			// other removes this handler on MessageManager's static OK action. MessageManager
			// raises that action after starting its hide but before the hide tween finishes, so a
			// Yes click made while the handler is attached reaches HeroGrowUp.
			MessageManager.OnClickButtonOk += OnMessageHeroGrowUpClickButtonYes;
		}

		private void OnMessageHeroGrowUpHide(ManagerBase manager)
		{
			MessageManager.OnClickButtonOk -= OnMessageHeroGrowUpClickButtonYes;
		}

		private void OnMessageHeroGrowUpClickButtonYes()
		{
			GameManager.Instance.HeroGrowUp();
		}
		#endregion

	}
}
