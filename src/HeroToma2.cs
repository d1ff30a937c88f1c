/*
 * Drives an animated pet character in a Unity scene through its Animator and its AudioSource.
 * Update watches the first touch and starts or ends a gesture. The static
 * GesturePoint.OnGestureEnter event collects the touched points, and CheckGesturesList matches
 * them against swipe patterns, then cross-fades into an action or a refusal, depending on the
 * GameManager stats. FixedUpdate counts down the animator "Time" float and the idle time, and
 * calls GenerateActivity once the hero has sat idle too long. Animation events call
 * OnAnimationEvent, which plays sounds, shows or hides props and clears _isBusy. Start must run
 * first, because it fetches the Animator and the AudioSource that every other method uses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Match3;

public class HeroToma2 : HeroBase
{
	/// <summary>
	/// Prop meshes that stay hidden until the Take animation events show them and the Hide events
	/// hide them again.
	/// </summary>
	[SerializeField] SkinnedMeshRenderer _meshTablet;
	[SerializeField] SkinnedMeshRenderer _meshBall;

	[SerializeField] SkinnedMeshRenderer _meshGolf;

	#region Audio variables
	[SerializeField] protected AudioClip _clipPoof;
	[SerializeField] protected AudioClip _clipPurringDefault;
	[SerializeField] protected AudioClip _clipBlinking;
	[SerializeField] protected AudioClip _clipEating;
	[SerializeField] protected List<AudioClip> _listClipNo1;
	[SerializeField] protected List<AudioClip> _listClipNo2;
	[SerializeField] protected List<AudioClip> _listClipLaughing1;
	[SerializeField] protected List<AudioClip> _listClipLaughing2;
	[SerializeField] protected AudioClip _clipScratch;
	[SerializeField] protected AudioClip _clipJumpOn;
	[SerializeField] protected AudioClip _clipJumpOff;
	[SerializeField] protected AudioClip _clipSleeping;
	[SerializeField] protected AudioClip _clipTablet;
	[SerializeField] protected AudioClip _clipGolf;
	[SerializeField] protected AudioClip _clipUnkind;
	[SerializeField] protected List<AudioClip> _listClipsBall;
	#endregion

	#region Gesture variables
	/// <summary>
	/// Only points in this list can extend a gesture; entering any other point clears the gesture.
	/// </summary>
	[SerializeField] protected List<GesturePoint> _listGesturePoints;

	[SerializeField] protected GesturePoint _pointTopLeft;
	[SerializeField] protected GesturePoint _pointTop;
	[SerializeField] protected GesturePoint _pointTopRight;

	[SerializeField] protected GesturePoint _pointCenter;

	[SerializeField] protected GesturePoint _pointBotLeft;
	[SerializeField] protected GesturePoint _pointBot;
	[SerializeField] protected GesturePoint _pointBotRight;

	[SerializeField] protected GestureMainSphere gestureMainSphere;
	#endregion

	/// <summary>
	/// Points entered during the current gesture, in order; it is emptied by ClearGesturesList.
	/// </summary>
	List<GesturePoint> _listPoints;
	
	AudioSource _audio;

	/// <summary>
	/// Set by SetAnimationTrigger and SetAnimationTriggerHard; only the "IdleStart" animation event
	/// clears it. While it is set, idle activity is not generated and "Ожидание 2" ignores
	/// gestures.
	/// </summary>
	bool _isBusy;
	bool _isGestureActive;
	float _animatorTimeNonUse;
	float _timeWithoutActivity;

	/// <summary>
	/// The setter copies every value into the Animator float "Time" so the animator sees the
	/// remaining time; the null check skips this while _animator is unassigned.
	/// </summary>
	float _animatorTime
	{
		get
		{
			return _animatorTimeNonUse;
		}
		set
		{
			_animatorTimeNonUse = value;
			if (_animator != null)
			{
				_animator.SetFloat("Time", _animatorTimeNonUse);
			}
		}
	}
	
	#region Unity default functions
	
	/// <summary>
	/// _audio must be fetched before CheckAudioState and PlayPurringDefaultSound use it. The
	/// handler subscribed to the static event is removed in OnDestroy. Each of the three coroutines
	/// reschedules itself, with first delays of 2, 3 and 8 s.
	/// </summary>
	void Start()
	{
		_animator = GetComponent<Animator>();
		_audio = GetComponent<AudioSource>();
		this.CheckAudioState(SettingsManager.isSoundEnable);
		PlayPurringDefaultSound();
		_listPoints = new List<GesturePoint>();
		GesturePoint.OnGestureEnter += OnGestureEnter;
		StartCoroutine(BlinkingCoroutine(2f));
		StartCoroutine(EarMovingCoroutine(3f));
		StartCoroutine(IdleCoroutine(8f));
	}

	void Update()
	{
		UICamera.MouseOrTouch touch = UICamera.GetTouch(0, false);

		if (touch != null)
		{
			// Only a touch over nothing or over the UI camera object counts as a gesture; any
			// other touch falls through as if there were none.
			if (touch.current == null || touch.current == Room.RoomManager.Instance.cameraUI.gameObject)
			{
				// A zero deltaTime starts a gesture; on later frames the sphere follows the
				// pointer instead.
				if (touch.deltaTime == 0)
				{
					_isGestureActive = true;
				}
				else
				{
					gestureMainSphere.SetPosition(Input.mousePosition);
				}

				// Returning keeps the gesture alive while the touch lasts; once no qualifying
				// touch remains, an active gesture is cleared below.
				return;
			}
		}


		if (_isGestureActive == true)
		{
			ClearGesturesList();
		}
	}

	void FixedUpdate()
	{
		// The countdown halts once the value drops below zero; for example 2 s at a 0.02 s step
		// takes about 101 steps and stops near -0.02.
		if (_animatorTime >= 0)
		{
			_animatorTime -= Time.fixedDeltaTime;
		}

		AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);
		// Idle time builds up only in "Ожидание 1" while not busy; past 10 s GenerateActivity runs
		// and resets the counter to 0.
		if (state.IsName("Ожидание 1") == true && _isBusy == false)
		{
			_timeWithoutActivity += Time.fixedDeltaTime;
			if (_timeWithoutActivity > 10)
			{
				GenerateActivity();
			}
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

	#endregion

	public override Room_ShopSection GetShopSection()
	{
		return Room_ShopSection.ClothesToma2;
	}
	
	public override string GetHeroName()
	{
		return Room_ConstContainer.TOMA2_NAME_OF_HERO;
	}

	/// <summary>
	/// Any point while no gesture is active, or any point outside _listGesturePoints, discards the
	/// whole gesture.
	/// </summary>
	void OnGestureEnter(GesturePoint point)
	{
		if (_isGestureActive == true && _listGesturePoints.Contains(point) == true)
		{
			_listPoints.Add(point);
			CheckGesturesList();
		}
		else
		{
			ClearGesturesList();
		}
	}

	void CheckGesturesList()
	{
		// With fewer than three points no pattern can match yet, so the list is kept.
		if (_listPoints.Count < 3)
		{
			return;
		}
		
		AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);
		// "Ожидание 1" accepts gestures even while busy, but "Ожидание 2" accepts them only when
		// not busy; in any other state the list is cleared.
		if (state.IsName("Ожидание 1") == true || 
		    (state.IsName("Ожидание 2") == true && _isBusy == false))
		{
			// The upward swipe Bot, Center, Top is tested first and on the first three points
			// only, so a list that starts this way always ends here.
			if (_listPoints[0] == _pointBot &&
			    _listPoints[1] == _pointCenter &&
			    _listPoints[2] == _pointTop)
			{
				Instantiate(Resources.Load(Room_ConstContainer.PARTICLE_POOF_PATH), transform.position + new Vector3(0, 1.2f, 0), Quaternion.identity);
				_audio.PlayOneShot(_clipPoof);
				// A stat below 0.25 picks one of two refusal states at 50/50; otherwise the action
				// state plays. The food stat gates this swipe, the smile stat the bottom zigzag,
				// the health stat the top zigzag.
				SetAnimationTriggerHard(
					GameManager.Instance.CurrentFood < 0.25f 
					? 
					(Random.Range(0, 2) == 0 ? "Отказ" : "Отказ от действия") 
					: "Прыжок");
			}
			else if (_listPoints.Count >= 5)
			{
				// A five-point zigzag along the bottom row in either direction; each middle point
				// may be Bot or Center.
				if (_listPoints[0] == _pointBotLeft &&
				    (_listPoints[1] == _pointBot || _listPoints[1] == _pointCenter) &&
				    _listPoints[2] == _pointBotRight &&
				    (_listPoints[3] == _pointBot || _listPoints[3] == _pointCenter) &&
				    _listPoints[4] == _pointBotLeft
				    
				    ||
				    _listPoints[0] == _pointBotRight &&
				    (_listPoints[1] == _pointBot || _listPoints[1] == _pointCenter) &&
				    _listPoints[2] == _pointBotLeft &&
				    (_listPoints[3] == _pointBot || _listPoints[3] == _pointCenter) &&
				    _listPoints[4] == _pointBotRight)
				{
					Instantiate(Resources.Load(Room_ConstContainer.PARTICLE_POOF_PATH), transform.position + new Vector3(0, 1.2f, 0), Quaternion.identity);
					_audio.PlayOneShot(_clipPoof);
					SetAnimationTriggerHard(
						GameManager.Instance.CurrentSmile < 0.25f 
						? 
						(Random.Range(0, 2) == 0 ? "Отказ" : "Отказ от действия") 
						: "Ласкаться");
				}
				else if (_listPoints[0] == _pointTopLeft &&
				         (_listPoints[1] == _pointBot || _listPoints[1] == _pointCenter) &&
				         _listPoints[2] == _pointTopRight &&
				         (_listPoints[3] == _pointBot || _listPoints[3] == _pointCenter) &&
				         _listPoints[4] == _pointTopLeft
				         
				         ||
				         _listPoints[0] == _pointTopRight &&
				         (_listPoints[1] == _pointBot || _listPoints[1] == _pointCenter) &&
				         _listPoints[2] == _pointTopLeft &&
				         (_listPoints[3] == _pointBot || _listPoints[3] == _pointCenter) &&
				         _listPoints[4] == _pointTopRight)
				{
					Instantiate(Resources.Load(Room_ConstContainer.PARTICLE_POOF_PATH), transform.position + new Vector3(0, 1.2f, 0), Quaternion.identity);
					_audio.PlayOneShot(_clipPoof);
					SetAnimationTriggerHard(
						GameManager.Instance.CurrentHealth < 0.25f 
						? 
						(Random.Range(0, 2) == 0 ? "Отказ" : "Отказ от действия") 
						: "Ласкаться");
				}
			}
			else
			{
				// Three or four points that are not the upward swipe keep waiting for more points;
				// five or more that match nothing fall through and are cleared.
				return;
			}
		}

		ClearGesturesList();
	}

	void ClearGesturesList()
	{
		_isGestureActive = false;
		_listPoints.Clear();
		// Moves the sphere far off screen to hide it.
		gestureMainSphere.SetPosition(new Vector3(-10000, -10000, 0));
	}

	void GenerateActivity()
	{
		// n is drawn before the Match3 branch but used only by the needs-based choice below.
		int n = Random.Range(0, 100);
		_timeWithoutActivity = 0;
		
		// During a Match3 game in Play state, the choice depends only on the sprite set, and the
		// method returns before any needs are checked.
		if (Match3_Manager.Instance != null &&
		    Match3_Manager.Instance.GameState == Match3_GameState.Play)
		{
			List<string> list;
			
			if (GameManager.SpriteSet == Match3_Item_Sprite_Set.Smile)
			{
				list = new List<string>
				{
					"Tablet", "Ball", "Jump"
				};
			}
			else if (GameManager.SpriteSet == Match3_Item_Sprite_Set.Health)
			{
				list = new List<string>
				{
					"Tablet", "Ball", "Laugh1"
				};
			}
			else if (GameManager.SpriteSet == Match3_Item_Sprite_Set.Food)
			{
				list = new List<string>
				{
					"Eat", "Ball", "Laugh2"
				};
			}
			else
			{
				list = new List<string>
				{
					"Golf", "Laugh1", "Laugh2", "Amaze"
				};
			}

			if (list.Count > 0)
			{
				int id = Random.Range(0, list.Count);
				SetAnimationTrigger(list[id]);
				return;
			}
		}
		
		bool isHungry = GameManager.Instance.CurrentFood < 0.5f;
		bool isIllness = GameManager.Instance.CurrentHealth < 0.5f;
		bool isUnkind = GameManager.Instance.CurrentSmile < 0.5f;

		int countKind = 0;
		if (isHungry == true) countKind++;
		if (isIllness == true) countKind++;
		if (isUnkind == true) countKind++;

		// Each stat below 0.5 counts as a need. Three needs give 80, two give 55, one gives 40.
		// For example, hungry and ill gives 55, so n = 30 picks from No1, No2, Angry, Hungry and
		// Illness at one in five each.
		int chance = (countKind == 3 ? 80 : (countKind == 2 ? 55 : (countKind == 1 ? 40 : 0)));
		if (countKind > 0 && n < chance)
		{
			List<string> list = new List<string>
			{
				"No1",
				"No2",
				"Angry"
			};
			
			if (isHungry == true) list.Add("Hungry");
			if (isIllness == true) list.Add("Illness");
			
			if (list.Count > 0)
			{
				int id = Random.Range(0, list.Count);
				SetAnimationTrigger(list[id]);
			}
		}
		else
		{
			List<string> list = new List<string>
			{
				"Amaze",
				"Laska",
				"Laugh1",
				"Laugh2",
				"Jump",
				"Looking",
				"Sleep"
			};
			
			// Eat joins the seven calm choices only when not hungry, making one in eight.
			if (isHungry == false) list.Add("Eat");
			
			if (list.Count > 0)
			{
				int id = Random.Range(0, list.Count);
				SetAnimationTrigger(list[id]);
			}
		}
	}
	
	/// <summary>
	/// Passing false resets the trigger without touching the busy flag or the idle timer.
	/// </summary>
	void SetAnimationTrigger(string trigger, bool b = true)
	{
		if (b == true)
		{
			_timeWithoutActivity = 0;
			_isBusy = true;
			_animator.SetTrigger(trigger);
		}
		else
		{
			_animator.ResetTrigger(trigger);
		}
	}
	
	/// <summary>
	/// Enters the named state directly over 0.25 s instead of setting a trigger, while also marking
	/// the hero busy.
	/// </summary>
	void SetAnimationTriggerHard(string trigger)
	{
		_timeWithoutActivity = 0;
		_isBusy = true;
		_animator.CrossFade(trigger, 0.25f);
	}

	void CheckAudioState(bool b)
	{
		// Muting rather than stopping lets the looping purr carry on silently.
		_audio.mute = !b;
	}
	
	/// <summary>
	/// Event names that no case matches are ignored. Some cases set _animatorTime so the animator
	/// knows how long the current action lasts.
	/// </summary>
	void OnAnimationEvent(string EventName)
	{
		switch (EventName)
		{
			case "Angry":
				PlayOneShot(ref _clipUnkind, 1f);
				_animatorTime = 4f;
				break;
			case "Blink":
				PlayOneShot(ref _clipBlinking, 0.15f);
				break;
			case "Scratch":
				PlayOneShot(ref _clipScratch, 0.4f);
				break;
			case "No1":
				PlayOneShot(ref _listClipNo1, 0.4f);
				break;
			case "No2":
				PlayOneShot(ref _listClipNo2, 0.4f);
				break;
			case "Laugh1":
				PlayOneShot(ref _listClipLaughing1, 0.4f);
				break;
			case "Laugh2":
				PlayOneShot(ref _listClipLaughing2, 0.4f);
				break;
			case "Laska":
				_animatorTime = 2f;
				break;
			case "JumpOn":
				PlayOneShot(ref _clipJumpOn, 0.6f);
				break;
			case "JumpOff":
				PlayOneShot(ref _clipJumpOff, 0.7f);
				break;
			case "IdleStart":
				_isBusy = false;
				break;
			case "EatingStart":
				StartCoroutine(EatingCoroutine());
				break;
			case "SleepingStart":
				StartCoroutine(SleepingCoroutine());
				break;
			case "TabletTake":
				MiniGameHelper.SetGameObjectVisible(_meshTablet.gameObject, true);
				_animatorTime = 8f;
				break;
			case "TabletClick":
				PlayOneShot(ref _clipTablet, 1f);
				break;
			case "TabletHide":
				MiniGameHelper.SetGameObjectVisible(_meshTablet.gameObject, false);
				break;
			case "GolfTake":
				MiniGameHelper.SetGameObjectVisible(_meshGolf.gameObject, true);
				break;
			case "GolfPunch":
				PlayOneShot(ref _clipGolf, 1f);
				break;
			case "GolfHide":
				MiniGameHelper.SetGameObjectVisible(_meshGolf.gameObject, false);
				break;
			case "BallTake":
				MiniGameHelper.SetGameObjectVisible(_meshBall.gameObject, true);
				_animatorTime = 8f;
				break;
			case "BallPunch":
				PlayOneShot(ref _listClipsBall, 1f);
				break;
			case "BallHide":
				MiniGameHelper.SetGameObjectVisible(_meshBall.gameObject, false);
				_animatorTime = 8f;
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
	/// Picks one clip at random; a null or empty list, or a null entry, plays nothing.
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
	
	void PlayPurringDefaultSound()
	{
		// Replaces whatever clip the source holds with the looping purr at half volume; the
		// one-shots play over it.
		_audio.Stop();
		_audio.clip = _clipPurringDefault;
		_audio.loop = true;
		_audio.volume = 0.5f;
		_audio.Play();
	}
	
	IEnumerator EatingCoroutine()
	{
		_audio.Stop();
		_audio.clip = _clipEating;
		_audio.loop = false;
		_audio.volume = 1f;
		_audio.Play();
		// The eating sound plays once at full volume, and the animator time matches its length
		// before purring resumes.
		_animatorTime = _audio.clip.length;
		yield return new WaitForSeconds(_audio.clip.length);
		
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
		// Waits 0.3 s less than the clip length, so the cross-fade back to "Ожидание 1" starts
		// before the sound ends.
		yield return new WaitForSeconds(_audio.clip.length - 0.3f);
		_animator.CrossFade ("Ожидание 1", 0.25f);
		
		PlayPurringDefaultSound();
	}
	
	IEnumerator IdleCoroutine (float delay)
	{
		// Triggers Idle2 only from "Ожидание 1", first after 8 s and then every 20 s, each time by
		// starting a fresh coroutine.
		yield return new WaitForSeconds(delay);
		AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);
		if (state.IsName("Ожидание 1") == true)
		{
			_animator.SetTrigger("Idle2");
		}
		
		StartCoroutine(IdleCoroutine(20f));
	}
	
	IEnumerator BlinkingCoroutine(float delay)
	{
		// Blinks only in the two idle states, first after 2 s and then at random intervals of 3 to
		// 5 s.
		yield return new WaitForSeconds(delay);
		AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);
		if (state.IsName("Ожидание 1") == true || state.IsName("Ожидание 2") == true)
		{
			_animator.SetTrigger("Blink");
		}
		
		StartCoroutine(BlinkingCoroutine(Random.Range(3f, 5f)));
	}
	
	IEnumerator EarMovingCoroutine(float delay)
	{
		yield return new WaitForSeconds(delay);
		AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);
		if (state.IsName("Ожидание 1") == true || state.IsName("Ожидание 2") == true)
		{
			// Moves the left or the right ear at 50/50, then waits 7 to 12 s before the next
			// check.
			_animator.SetTrigger(Random.Range(0, 2) == 0 ? "EarLeftMove" : "EarRightMove");
		}
		
		StartCoroutine(EarMovingCoroutine(Random.Range(7f, 12f)));
	}
}
