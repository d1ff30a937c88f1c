/*
 * Drives one room character: it picks idle animations and sounds, and it turns a two-point swipe
 * into a reaction. FixedUpdate counts how long the animator sits in the "Ожидание" state while not
 * busy, and after 10 seconds GenerateActivity fires a trigger chosen from match-3 progress or the
 * stats on GameManager. Touch input in Update and the static GesturePoint.OnGestureEnter event
 * together build an ordered list of touched points, which CheckGesturesList reads. Animation
 * events come back through OnAnimationEvent to start the sound coroutines and to clear _isBusy,
 * which every trigger sets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Match3;

public class HeroToma1 : HeroBase
{
	[SerializeField] protected AudioClip _clipPoof;
	[SerializeField] protected AudioClip _clipPurringDefault;
	[SerializeField] protected AudioClip _clipBlinking;
	[SerializeField] protected AudioClip _clipEating;
	[SerializeField] protected AudioClip _clipLaughing;
	[SerializeField] protected AudioClip _clipCrying;
	[SerializeField] protected AudioClip _clipSleeping;
	[SerializeField] protected AudioClip _clipNah;
	[SerializeField] protected List<AudioClip> _listClipsNo;
	[SerializeField] protected List<AudioClip> _listClipsExhale;
	/// <summary>
	/// Configured gesture points; only the first two entries are compared, and their order decides
	/// the reaction.
	/// </summary>
	[SerializeField] protected List<GesturePoint> _listGesturePoints;
	[SerializeField] protected GestureMainSphere gestureMainSphere;

	/// <summary>
	/// Points touched so far in the current swipe, in the order they were entered.
	/// </summary>
	List<GesturePoint> _listPoints;
	AudioSource _audio;
	bool _isBusy;
	bool _isGestureActive;
	private float _animatorTimeNonUse;
	/// <summary>
	/// Setting this also pushes the value to the animator's "Time" float, so the animator can
	/// follow the time left on the current clip.
	/// </summary>
	private float _animatorTime
	{
		get { return _animatorTimeNonUse; }
		set 
		{
			_animatorTimeNonUse = value;
			if (_animator != null)
			{
				_animator.SetFloat("Time", _animatorTimeNonUse);
			}
		}
	}
	
	// ==================================================================================
	float _timeWithoutActivity;

	void Start()
	{
		_animator = GetComponent<Animator>();
		_audio = GetComponent<AudioSource>();

		CheckAudioState(SettingsManager.isSoundEnable);
		PlayPurringDefaultSound();

		_listPoints = new List<GesturePoint>();
		// Static event, removed only in OnDestroy, so points are still collected while the
		// component is disabled.
		GesturePoint.OnGestureEnter += OnGestureEnter;

		// Starts a self-rescheduling chain: the first ear move comes after 3 seconds, then every 7
		// to 12 seconds.
		StartCoroutine(EarMovingCoroutine(3f));
	}

	void Update()
	{
		UICamera.MouseOrTouch touch = UICamera.GetTouch(0, false);
		// Only a touch on empty space or on the UI camera counts; a touch over any other UI object
		// ends the gesture.
		if (touch != null && (touch.current == null || touch.current == Room.RoomManager.Instance.cameraUI.gameObject ))
		{
			// A zero deltaTime marks the gesture as active; after that, the sphere follows the
			// pointer.
			if (touch.deltaTime == 0)
			{
				_isGestureActive = true; 
			}
			else
			{
				gestureMainSphere.SetPosition(Input.mousePosition);
			}
		}
		else if (_isGestureActive)
		{
			ClearGesturesList();
		}
	}
	
	void FixedUpdate()
	{
		// Counts down from a clip length and stops once it goes below zero, for example 1.0 to
		// about -0.02 at a 0.02 step.
		if (_animatorTime >= 0)
		{
			_animatorTime -= Time.fixedDeltaTime;
		}

		// Idle time builds up only in "Ожидание" and only while no triggered animation is running.
		if (!_animator.GetCurrentAnimatorStateInfo(0).IsName("Ожидание") || _isBusy)
		{
			return;
		}

		_timeWithoutActivity += Time.fixedDeltaTime;

		if (_timeWithoutActivity > 10f)
		{
			GenerateActivity();
		}
	}

	void OnEnable()
	{
		SettingsManager.OnSoundStateChange += CheckAudioState;
	}


	void OnDisable()
	{
		SettingsManager.OnSoundStateChange -= CheckAudioState;
	}


	void OnDestroy()
	{
		GesturePoint.OnGestureEnter -= OnGestureEnter;
	}


	// ==================================================================================
	public override Room_ShopSection GetShopSection()
	{
		return Room_ShopSection.ClothesToma1;
	}


	public override string GetHeroName()
	{
		return Room_ConstContainer.TOMA1_NAME_OF_HERO;
	}

	public void Smile()
	{
		SetAnimationTrigger("Smile", true);
	}

	// ==================================================================================
	void OnGestureEnter(GesturePoint point)
	{
		// A point that is not configured, or that arrives with no active gesture, cancels the
		// swipe.
		if (_isGestureActive && _listGesturePoints.Contains(point))
		{
			_listPoints.Add(point);
			CheckGesturesList();
		}
		else
		{
			ClearGesturesList();
		}
	}
	

	// --------------------------------
	void CheckGesturesList()
	{
		// Nothing is decided until two points are collected; the list is then always cleared, even
		// when the character is busy or neither order matches.
		if (_listPoints.Count < 2)
		{
			return;
		}


		AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);

		if (state.IsName("Ожидание") && !_isBusy)
		{
			GesturePoint firstPoint = _listPoints[0];
			GesturePoint secondPoint = _listPoints[1];

			bool isFirstMatch = (firstPoint == _listGesturePoints[0]);
			bool isSecondMatch = (secondPoint == _listGesturePoints[1]);

			// Configured first point then second gives the "Улыбка начало" reaction; the reverse
			// order gives "Плач".
			if (isFirstMatch && isSecondMatch)
			{
				Instantiate(Resources.Load(Room_ConstContainer.PARTICLE_POOF_PATH), transform.position + new Vector3(0, 1.2f, 0), Quaternion.identity);
				_audio.PlayOneShot(_clipPoof);

				SetAnimationTriggerHard("Улыбка начало");
			}
			else
			{
				isFirstMatch = (firstPoint == _listGesturePoints[1]);
				isSecondMatch = (secondPoint == _listGesturePoints[0]);

				if (isFirstMatch && isSecondMatch)
				{
					Instantiate(Resources.Load(Room_ConstContainer.PARTICLE_POOF_PATH), transform.position + new Vector3(0, 1.2f, 0), Quaternion.identity);
					_audio.PlayOneShot(_clipPoof);

					SetAnimationTriggerHard("Плач");
				}
			}
		}

		ClearGesturesList();
	}


	void ClearGesturesList()
	{
		_isGestureActive = false;

		_listPoints.Clear();
		// Moves the sphere far off screen instead of hiding it.
		gestureMainSphere.SetPosition(new Vector3(-10000, -10000, 0));
	}


	// --------------------------------
	void GenerateActivity()
	{
		// The roll is taken up front; only the mood branch below uses it.
		int firstRoll = Random.Range(0, 100);
		_timeWithoutActivity = 0f;

		if (Match3_Manager.Instance != null && Match3_Manager.Instance.GameState == Match3_GameState.Play)
		{
			List<string> list = new List<string>();

			// Near the end of a level (5 or fewer steps, or under 15 seconds) only "Eyes Moving"
			// is offered; otherwise "Smile" plus one trigger that depends on the sprite set.
			if ((Match3_Manager.Instance.GameType == Match3_GameType.Step && Match3_Manager.Instance.Steps <= 5)
				|| (Match3_Manager.Instance.GameType == Match3_GameType.Time && Match3_Manager.Instance.TimeGame < 15f))
			{
				list.Add("Eyes Moving");
			}
			else
			{
				list.Add("Smile");

				if (GameManager.SpriteSet == Match3_Item_Sprite_Set.Food)
				{
					list.Add("Eat");
				}
				else if (GameManager.SpriteSet == Match3_Item_Sprite_Set.Smile || GameManager.SpriteSet == Match3_Item_Sprite_Set.Education)
				{
					list.Add("Eyes Moving");
				}
				else if (GameManager.SpriteSet == Match3_Item_Sprite_Set.Health)
				{
					list.Add("No2");
				}
			}


			if (list.Count > 0)
			{
				int n = Random.Range(0, list.Count);
				SetAnimationTrigger(list[n], true);
				return;
			}
		}

		bool isHungry = GameManager.Instance.CurrentFood < 0.5f;
		bool isIllness = GameManager.Instance.CurrentHealth < 0.5f;
		bool isUnkind = GameManager.Instance.CurrentSmile < 0.5f;

		// Each stat below 0.5 adds one. For example, hungry and ill gives count 2 and chance 55,
		// so rolls 0 to 54 pick from Cry, No, Eat, Cry, where Cry has a 2 in 4 weight.
		int count = 0 + (isHungry ? 1 : 0) + (isIllness ? 1 : 0) + (isUnkind ? 1 : 0);

		int chance = (count == 3 ? 80 : (count == 2 ? 55 : (count == 1 ? 40 : 0)));

		if (count > 0 && firstRoll < chance)
		{
			List<string> list = new List<string> { "Cry", "No" };

			if (isHungry)
			{
				list.Add("Eat");
			}

			if (isIllness)
			{
				list.Add("Cry");
			}

			if (list.Count > 0)
			{
				int n = Random.Range(0, list.Count);
				SetAnimationTrigger(list[n], true);
			}
		}
		else
		{
			List<string> list = new List<string> { "Eyes Moving", "Sleep", "Smile", "No2" };

			if (list.Count > 0)
			{
				int n = Random.Range(0, list.Count);
				SetAnimationTrigger(list[n], true);
			}
		}
	}


	void SetAnimationTrigger(string trigger, bool b)
	{
		if (b)
		{
			// Resetting idle time and setting busy here means no new activity starts until the
			// "IdleStart" event.
			_timeWithoutActivity = 0f;
			_isBusy = true;
			_animator.SetTrigger(trigger);
		}
		else
		{
			_animator.ResetTrigger(trigger);
		}
	}


	void SetAnimationTriggerHard(string trigger)
	{
		_timeWithoutActivity = 0f;
		_isBusy = true;
		// Jumps straight to the named state with a 0.25 normalized transition, bypassing the
		// animator's trigger transitions.
		_animator.CrossFade(trigger, 0.25f);
	}


	/// <summary>
	/// Called once from Start with the current setting, and again whenever the setting changes
	/// while enabled.
	/// </summary>
	void CheckAudioState(bool b)
	{
		_audio.mute = !b;
	}

	// ==================================================================================
	void OnAnimationEvent(string EventName)
	{
		switch (EventName)
		{
			case "Blink":
				PlayOneShot(ref _clipBlinking, 0.15f);
				break;

			case "CryingStart":
				StartCoroutine(CryingCoroutine());
				break;

			case "EatingStart":
				StartCoroutine(EatingCoroutine());
				break;

			case "IdleStart":
				_isBusy = false;
				break;

			case "LaughingStart":
				StartCoroutine(LaughingCoroutine());
				break;

			case "LookingStart":
				StartCoroutine(EyesMovingCoroutine());
				break;

			case "SleepingStart":
				StartCoroutine(SleepingCoroutine());
				break;

			case "No1":
				PlayOneShot(ref _listClipsNo, 0.4f);
				break;

			case "No2":
				PlayOneShot(ref _clipNah, 0.4f);
				break;
		}
	}


	void PlayOneShot(ref AudioClip clip, float volume = 1f)
	{
		if (clip != null)
		{
			_audio.PlayOneShot(clip, volume);
		}
	}


	/// <summary>
	/// Plays one random clip from the list and skips null entries.
	/// </summary>
	void PlayOneShot(ref List<AudioClip> list, float volume = 1f)
	{
		if (list != null && list.Count > 0)
		{
			AudioClip clip = list[Random.Range(0, list.Count)];
			if (clip != null)
			{
				_audio.PlayOneShot(clip, volume);
			}
		}
	}

	/// <summary>
	/// The looping base sound; each one-shot coroutine below replaces it and then calls this again.
	/// </summary>
	void PlayPurringDefaultSound()
	{
		_audio.Stop();
		_audio.clip = _clipPurringDefault;
		_audio.loop = true;
		_audio.volume = 0.5f;
		_audio.Play();
	}

	// ==================================================================================
	IEnumerator EarMovingCoroutine(float delay)
	{
		yield return new WaitForSeconds(delay);

		AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);

		if (state.IsName("Ожидание"))
		{
			_animator.SetTrigger("EarMove");
		}

		// Each run starts a fresh coroutine instead of looping, with a new random delay.
		StartCoroutine(EarMovingCoroutine(Random.Range(7f, 12f)));
	}


	// ==================================================================================
	IEnumerator EatingCoroutine()
	{
		_audio.Stop();
		_audio.clip = _clipEating;
		_audio.loop = false;
		_audio.volume = 1f;
		_audio.Play();
		// Gives the animator the clip's full length, which FixedUpdate then counts down.
		_animatorTime = _audio.clip.length;

	
		yield return new WaitForSeconds(_audio.clip.length);

		PlayPurringDefaultSound();
	}


	IEnumerator CryingCoroutine()
	{
		_audio.Stop();
		_audio.clip = _clipCrying;
		_audio.loop = false;
		_audio.volume = 0.75f;
		_audio.Play();
		_animatorTime = _audio.clip.length;

		
		yield return new WaitForSeconds(_audio.clip.length);

		PlayPurringDefaultSound();
	}


	IEnumerator LaughingCoroutine()
	{
		_audio.Stop();
		_audio.clip = _clipLaughing;
		_audio.loop = false;
		_audio.volume = 0.7f;
		_audio.Play();
		_animatorTime = _audio.clip.length;

		
		yield return new WaitForSeconds(_audio.clip.length);

		// After laughing, crossfades out through "Улыбка конец".
		_animator.CrossFade("Улыбка конец", 0.25f);
		PlayPurringDefaultSound();
	}


	IEnumerator SleepingCoroutine()
	{
		_audio.Stop();
		_audio.clip = _clipSleeping;
		_audio.loop = false;
		_audio.volume = 1f;
		_audio.Play();
		_animatorTime = _audio.clip.length;

		
		yield return new WaitForSeconds(_audio.clip.length);

		// After sleeping, crossfades straight back to "Ожидание".
		_animator.CrossFade("Ожидание", 0.25f);
		PlayPurringDefaultSound();
	}


	IEnumerator EyesMovingCoroutine()
	{
		if (_listClipsExhale != null && _listClipsExhale.Count > 0)
		{
			AudioClip clip = _listClipsExhale[Random.Range(0, _listClipsExhale.Count)];
		
			if (clip != null)
			{
				// Delays the clip so that it ends about 1.2 seconds after the event; for example,
				// a 0.5 second clip waits 0.7 seconds. As a one-shot, it plays over the purring
				// loop.
				yield return new WaitForSeconds(1.2f - clip.length);
				_audio.PlayOneShot(clip);
			}
		}
	}
}
