/*
 * Drives one pet character in the room scene: an Animator plays its idle and action states, touch
 * strokes across GesturePoint triggers select actions, and animation events play sounds and show
 * or hide the prop meshes. Update arms a stroke when a touch starts and moves the trail sphere.
 * GesturePoint.OnGestureEnter appends each touched point to _listPoints, and CheckGesturesList
 * matches that sequence to a crossfade. While the animator sits in Ожидание 1 and _isBusy is
 * false, FixedUpdate counts idle seconds, and GenerateActivity then picks a random trigger
 * weighted by the game's food, health and smile values. Every triggered action sets _isBusy, and
 * only the IdleStart animation event clears it, so the animation clips must fire that event for
 * idle activity to resume.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeroToma4 : HeroBase
{
	
    #region Fields&Properties
	
	[SerializeField]
	private SkinnedMeshRenderer _meshTablet;
	[SerializeField]
	private SkinnedMeshRenderer _meshBall;
	[SerializeField]
	private SkinnedMeshRenderer _meshGolf;
	
	[SerializeField]
	protected AudioClip _clipPoof;
	[SerializeField]
	protected AudioClip _clipPurringDefault;
	[SerializeField]
	protected AudioClip _clipAmaze;
	[SerializeField]
	protected AudioClip _clipBlinking;
	[SerializeField]
	protected AudioClip _clipDance;
	[SerializeField]
	protected AudioClip _clipGolf;
	[SerializeField]
	protected AudioClip _clipHungry;
	[SerializeField]
	protected AudioClip _clipHmm1;
	[SerializeField]
	protected AudioClip _clipHmm2;
	[SerializeField]
	protected AudioClip _clipHmm3;
	[SerializeField]
	protected AudioClip _clipIllness;
	[SerializeField]
	protected AudioClip _clipLaska;
	[SerializeField]
	protected AudioClip _clipMuse;
	[SerializeField]
	protected AudioClip _clipSatiety;
	[SerializeField]
	protected AudioClip _clipTablet;
	[SerializeField]
	protected AudioClip _clipWelcome;
	[SerializeField]
	protected AudioClip _clipWooHoo;
	[SerializeField]
	protected List<AudioClip> _listClipsBall;

	[SerializeField]
	protected List<GesturePoint> _listGesturePoints;
	[SerializeField]
	protected GesturePoint _pointTopLeft;
	[SerializeField]
	protected GesturePoint _pointTop;
	[SerializeField]
	protected GesturePoint _pointTopRight;
	[SerializeField]
	protected GesturePoint _pointCenter;
	[SerializeField]
	protected GesturePoint _pointBotLeft;
	[SerializeField]
	protected GesturePoint _pointBot;
	[SerializeField]
	protected GesturePoint _pointBotRight;
	[SerializeField]
	protected GestureMainSphere gestureMainSphere;

	/// <summary>
	/// Holds the GesturePoints touched in the current stroke, in order; ClearGesturesList empties
	/// it when a stroke ends, fails or is matched.
	/// </summary>
	List<GesturePoint> _listPoints;
    AudioSource _audio;
    /// <summary>
    /// _isBusy blocks idle activity and the Ожидание 2 gesture path while an action plays;
    /// _isGestureActive is true from the press frame of a touch until the list is cleared.
    /// </summary>
    bool _isBusy, _isGestureActive;
	/// <summary>
	/// Seconds spent idle and not busy; each triggered action resets it to zero.
	/// </summary>
	float _animatorTimeNonUse, _timeWithoutActivity;

	/// <summary>
	/// Each set also pushes the value into the animator's float parameter Time, so FixedUpdate's
	/// countdown reaches the Animator every step; the null check skips that push while no Animator
	/// is assigned.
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
			if(_animator != null)
			{
				_animator.SetFloat("Time", _animatorTimeNonUse);
			}
		}
	}
	
    #endregion

    #region MonoBehaviour

	void Start ()
	{
        _animator = GetComponent<Animator>();
		_audio = GetComponent<AudioSource>();
		// Applies the current sound setting once; later changes arrive through OnSoundStateChange,
		// which is subscribed in OnEnable.
		CheckAudioState(SettingsManager.isSoundEnable);
		PlayPurringDefaultSound();
		_listPoints = new List<GesturePoint>();
		// The event is static, so this subscription outlives the object unless it is removed,
		// which OnDestroy does.
		GesturePoint.OnGestureEnter += OnGestureEnter;
		// Each of the three loops restarts itself as a new coroutine at its end, so they keep
		// running after these first delays of 2, 3 and 8 seconds.
		StartCoroutine(BlinkingCoroutine(2f));
		StartCoroutine(EarMovingCoroutine(3f));
		StartCoroutine(IdleCoroutine(8f));
    }
    
    void Update ()
    {
		UICamera.MouseOrTouch touch = UICamera.GetTouch(0);
		// A touch counts only when it is over no UI object or over the UI camera itself, so
		// presses on other widgets never start a stroke.
		if((touch != null) && ((touch.current == null) || (touch.current == Room.RoomManager.Instance.cameraUI.gameObject)))
		{
			// A deltaTime of 0 is taken as the press frame and arms the stroke; later frames of
			// the same touch move the trail sphere to the pointer.
			if(touch.deltaTime == 0)
			{
				_isGestureActive = true;
			}
			else
			{
				gestureMainSphere.SetPosition(Input.mousePosition);
			}
		}
		else if(_isGestureActive)
		{
			// Once the touch ends or moves onto other UI, the stroke in progress is abandoned.
			ClearGesturesList();
		}
    }

    void FixedUpdate ()
	{
		// Counts Time down one fixed step at a time until it goes negative; e.g. 3 with a 0.02
		// step reaches about 0 after 150 steps and stops near -0.02.
		if(_animatorTime >= 0f)
		{
			_animatorTime -= Time.fixedDeltaTime;
		}

		// Idle seconds accumulate only in Ożidanie-free cases: in any state other than Ожидание 1,
		// or while busy, the count pauses without being reset.
		if(!_animator.GetCurrentAnimatorStateInfo(0).IsName("Ожидание 1") || _isBusy)
		{
			return;
		}
		_timeWithoutActivity += Time.fixedDeltaTime;
		// After more than 10 such seconds GenerateActivity picks an action, which also resets the
		// counter.
		if(_timeWithoutActivity > 10f)
		{
			GenerateActivity();
		}
	}

	void OnEnable ()
	{
		SettingsManager.OnSoundStateChange += CheckAudioState;
	}

    void OnDisable()
    {
        SettingsManager.OnSoundStateChange -= CheckAudioState;
    }

	void OnDestroy ()
	{
		GesturePoint.OnGestureEnter -= OnGestureEnter;
	}
    #endregion

    #region Methods

	public override Room_ShopSection GetShopSection ()
	{
		return Room_ShopSection.ClothesToma4;
	}

	public override string GetHeroName ()
	{
		return Room_ConstContainer.TOMA4_NAME_OF_HERO;
	}

	/// <summary>
	/// A point entered while no stroke is armed, or one outside _listGesturePoints, discards the
	/// whole stroke, so a gesture has to stay on the listed points from its start.
	/// </summary>
	void OnGestureEnter (GesturePoint point)
	{
		if(_isGestureActive && _listGesturePoints.Contains(point))
		{
			Debug.Log(point);
			_listPoints.Add(point);
			CheckGesturesList();
		}
		else
		{
			ClearGesturesList();
		}
	}
	
	/// <summary>
	/// Matches from the stroke's first point. Three points can already complete the upward swipe,
	/// but the zigzags need five, so three or four other points are kept while more arrive. Outside
	/// Ожидание 1, and outside a non-busy Ожидание 2, the stroke is dropped as soon as it reaches
	/// three points.
	/// </summary>
	void CheckGesturesList ()
	{
		if(_listPoints.Count < 3)
		{
			return;
		}

		AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);
		if(state.IsName("Ожидание 1") || (state.IsName("Ожидание 2") && !_isBusy))
		{
			// Bot, Center, Top crossfades to Приветствие, or to Болезнь when CurrentFood is below
			// 0.25.
			if((_listPoints[0] == _pointBot) && (_listPoints[1] == _pointCenter) && (_listPoints[2] == _pointTop))
			{
				Object.Instantiate(Resources.Load(Room_ConstContainer.PARTICLE_POOF_PATH), transform.position + new Vector3(0f, 1.2f, 0f), Quaternion.identity);
				_audio.PlayOneShot(_clipPoof);
				SetAnimationTriggerHard(GameManager.Instance.CurrentFood < 0.25f ? "Болезнь" : "Приветствие");
			}
			else if(_listPoints.Count < 5)
			{
				// Fewer than five points that are not the upward swipe keep collecting instead of
				// being cleared.
				return;
			}
			else if((_listPoints[0] == _pointBotLeft) && ((_listPoints[1] == _pointBot) || (_listPoints[1] == _pointCenter)) && (_listPoints[2] == _pointBotRight) && ((_listPoints[3] == _pointBot) || (_listPoints[3] == _pointCenter)) && (_listPoints[4] == _pointBotLeft) || (_listPoints[0] == _pointBotRight) && ((_listPoints[1] == _pointBot) || (_listPoints[1] == _pointCenter)) && (_listPoints[2] == _pointBotLeft) && ((_listPoints[3] == _pointBot) || (_listPoints[3] == _pointCenter)) && (_listPoints[4] == _pointBotRight))
			{
				// && binds tighter than || in this branch's condition, so it reads as a bottom-row
				// zigzag starting from BotLeft or its mirror starting from BotRight, each dip
				// passing Bot or Center; e.g. BotLeft, Center, BotRight, Bot, BotLeft matches. It
				// leads to Танец, or to Болезнь when CurrentSmile is below 0.25.
				Object.Instantiate(Resources.Load(Room_ConstContainer.PARTICLE_POOF_PATH), transform.position + new Vector3(0f, 1.2f, 0f), Quaternion.identity);
				_audio.PlayOneShot(_clipPoof);
				SetAnimationTriggerHard(GameManager.Instance.CurrentSmile < 0.25f ? "Болезнь" : "Танец");
			}
			else if((_listPoints[0] == _pointTopLeft) && ((_listPoints[1] == _pointBot) || (_listPoints[1] == _pointCenter)) && (_listPoints[2] == _pointTopRight) && ((_listPoints[3] == _pointBot) || (_listPoints[3] == _pointCenter)) && (_listPoints[4] == _pointTopLeft) || (_listPoints[0] == _pointTopRight) && ((_listPoints[1] == _pointBot) || (_listPoints[1] == _pointCenter)) && (_listPoints[2] == _pointTopLeft) && ((_listPoints[3] == _pointBot) || (_listPoints[3] == _pointCenter)) && (_listPoints[4] == _pointTopRight))
			{
				// The same zigzag on the top row, with dips still through Bot or Center, leads to
				// Ласка 0, or to Болезнь when CurrentHealth is below 0.25.
				Object.Instantiate(Resources.Load(Room_ConstContainer.PARTICLE_POOF_PATH), transform.position + new Vector3(0f, 1.2f, 0f), Quaternion.identity);
				_audio.PlayOneShot(_clipPoof);
				SetAnimationTriggerHard(GameManager.Instance.CurrentHealth < 0.25f ? "Болезнь" : "Ласка 0");
			}
		}
		// Reached after a match, with five or more points that matched nothing, or outside the
		// idle states, so a stroke is judged once and the next one starts empty.
		ClearGesturesList();
	}

	void ClearGesturesList ()
	{
		_isGestureActive = false;
		_listPoints.Clear();
		// Parks the trail sphere far off screen instead of hiding it.
		gestureMainSphere.SetPosition(new Vector3(-10000f, -10000f, 0f));
	}

	void GenerateActivity ()
	{
		// Integer Random.Range excludes its upper bound, so r100 runs from 0 to 99, and r100 <
		// chance succeeds for exactly chance values out of 100.
		int r100 = Random.Range(0, 100);
		_timeWithoutActivity = 0f;
		// While a match-3 game is playing, the pool depends on the active sprite set: Food swaps
		// Golf for Eat, and any set other than Smile, Health and Food adds Amaze.
		if((Match3.Match3_Manager.Instance != null) && (Match3.Match3_Manager.Instance.GameState == Match3_GameState.Play))
		{
			List<string> listIdle = GameManager.SpriteSet == Match3_Item_Sprite_Set.Smile ? new List<string>() { "Tablet", "Ball", "Golf" } : GameManager.SpriteSet == Match3_Item_Sprite_Set.Health ? new List<string>() { "Tablet", "Ball", "Golf" } : GameManager.SpriteSet == Match3_Item_Sprite_Set.Food ? new List<string>() { "Tablet", "Eat", "Ball" } : new List<string>() { "Tablet", "Ball", "Golf", "Amaze" };
			if(listIdle.Count > 0)
			{
				int index = Random.Range(0, listIdle.Count);
				SetAnimationTrigger(listIdle[index], true);
			}
		}
		else
		{
			bool hungry = GameManager.Instance.CurrentFood < 0.5f;
            bool illness = GameManager.Instance.CurrentHealth < 0.5f;
			bool drunk = GameManager.Instance.CurrentSmile < 0.5f;
			// Each stat below 0.5 counts as a lack, and 3, 2 or 1 lacks give an 80, 55 or 40
			// percent chance of a lack animation. E.g. food 0.3, health 0.4 and smile 0.9 make two
			// lacks, so r100 from 0 to 54 picks among Muse, Hungry and Illness.
			int numberOfLacks = 0 + (hungry ? 1 : 0) + (illness ? 1 : 0) + (drunk ? 1 : 0);
			int chance = numberOfLacks == 3 ? 80 : numberOfLacks == 2 ? 55 : numberOfLacks == 1 ? 40 : 0;
			if((numberOfLacks > 0) && (r100 < chance))
			{
				List<string> listLack = new List<string>() { "Muse" };
				if(hungry)
				{
					listLack.Add("Hungry");
				}
				if(illness)
				{
					listLack.Add("Illness");
				}
				if(drunk)
				{
					listLack.Add("Drunk");
				}
				if(listLack.Count > 0)
				{
					int index = Random.Range(0, listLack.Count);
					SetAnimationTrigger(listLack[index], true);
				}
			}
			else
			{
				// Otherwise a plain idle action is chosen, and Satiety joins the pool only when
				// the character is not hungry.
				List<string> listIdle = new List<string>() { "Amaze", "Laska", "Dance", "Hello", "Muse" };
				if(!hungry)
				{
					listIdle.Add("Satiety");
				}
				if(listIdle.Count > 0)
				{
					int index = Random.Range(0, listIdle.Count);
					SetAnimationTrigger(listIdle[index], true);
				}
			}
		}
	}

	/// <summary>
	/// With b true, the trigger fires and the action counts as started: the idle timer resets and
	/// _isBusy is set. With b false, a pending trigger is only cleared.
	/// </summary>
	void SetAnimationTrigger (string trigger, bool b)
	{
		if(b)
		{
			_timeWithoutActivity = 0f;
			_isBusy = true;
			_animator.SetTrigger(trigger);
		}
		else
		{
			_animator.ResetTrigger(trigger);
		}
	}

	/// <summary>
	/// Used by gestures. CrossFade moves straight to the named state over a 0.25 transition instead
	/// of going through a trigger, and it keeps the same busy and timer bookkeeping.
	/// </summary>
	void SetAnimationTriggerHard (string trigger)
	{
		_timeWithoutActivity = 0f;
		_isBusy = true;
		_animator.CrossFade(trigger, 0.25f);
	}

	/// <summary>
	/// b is the sound-enabled flag; muting leaves the looping purr playing silently rather than
	/// stopping it.
	/// </summary>
	void CheckAudioState(bool b)
    {
		_audio.mute = !b;
    }

	/// <summary>
	/// Takes the string parameter of animation events on this object's clips. The cases play the
	/// matching clip, show or hide the prop meshes, and restart _animatorTime; IdleStart is what
	/// releases _isBusy.
	/// </summary>
	void OnAnimationEvent(string EventName)
	{
		switch(EventName)
		{
			case "Amaze":
				PlayOneShot(ref _clipAmaze);
				break;

			case "Blink":
				PlayOneShot(ref _clipBlinking, 0.15f);
				break;

			case "Dance":
				StartCoroutine(DancingCoroutine());
				break;

			case "Hungry":
				PlayOneShot(ref _clipHungry, 0.8f);
				break;

			case "Hmm1":
				PlayOneShot(ref _clipHmm1);
				break;

			case "Hmm2":
				PlayOneShot(ref _clipHmm2);
				break;

			case "Hmm3":
				PlayOneShot(ref _clipHmm3);
				break;

			case "IdleStart":
				_isBusy = false;
				break;

			case "Illness":
				PlayOneShot(ref _clipIllness, 0.8f);
				break;

			case "Laska":
				PlayOneShot(ref _clipLaska);
				// Starts the animator's Time countdown from 3 seconds; TabletTake, BallTake and
				// BallHide start it from 8.
				_animatorTime = 3f;
				break;

			case "Muse":
				PlayOneShot(ref _clipMuse, 0.4f);
				break;

			case "Welcome":
				PlayOneShot(ref _clipWelcome);
				break;

			case "TabletTake":
				MiniGameHelper.SetGameObjectVisible(_meshTablet.gameObject);
				_animatorTime = 8f;
				break;

			case "TabletClick":
				PlayOneShot(ref _clipTablet);
				break;

			case "TabletHide":
				MiniGameHelper.SetGameObjectVisible(_meshTablet.gameObject, false);
				break;

			case "GolfTake":
				MiniGameHelper.SetGameObjectVisible(_meshGolf.gameObject);
				break;

			case "GolfPunch":
				PlayOneShot(ref _clipGolf);
				break;

			case "GolfHide":
				MiniGameHelper.SetGameObjectVisible(_meshGolf.gameObject, false);
				break;

			case "BallTake":
				MiniGameHelper.SetGameObjectVisible(_meshBall.gameObject);
				_animatorTime = 8f;
				break;
				
			case "BallPunch":
				PlayOneShot(ref _listClipsBall);
				break;

			case "BallHide":
				MiniGameHelper.SetGameObjectVisible(_meshBall.gameObject, false);
				_animatorTime = 8f;
				break;
		}
	}

	/// <summary>
	/// A null clip is skipped, so a clip left unassigned in the Inspector simply plays nothing.
	/// </summary>
	void PlayOneShot (ref AudioClip clip, float volume = 1f)
	{
		if(clip != null)
		{
			_audio.PlayOneShot(clip, volume);
		}
	}

	/// <summary>
	/// Plays one clip picked at random; a null or empty list, or a null entry, plays nothing.
	/// </summary>
	void PlayOneShot (ref List<AudioClip> list, float volume = 1f)
	{
		if((list != null) && (list.Count > 0))
		{
			AudioClip clip = list[Random.Range(0, list.Count)];
			if(clip != null)
			{
				_audio.PlayOneShot(clip);
			}
		}
	}

	/// <summary>
	/// Makes the looping purr the source's main clip at half volume; one-shot sounds play over it.
	/// </summary>
	void PlayPurringDefaultSound ()
	{
		_audio.Stop();
		_audio.clip = _clipPurringDefault;
		_audio.loop = true;
		_audio.volume = 0.5f;
		_audio.Play();
	}

    /// <summary>
    /// Plays the dance sound, then after 0.1 seconds replaces the purr with a single WooHoo and
    /// waits for that clip's full length before restarting the purr.
    /// </summary>
    IEnumerator DancingCoroutine()
    {
		PlayOneShot(ref _clipDance, 0.9f);
		yield return new WaitForSeconds(0.1f);
		_audio.Stop();
		_audio.clip = _clipWooHoo;
		_audio.loop = false;
		_audio.volume = 0.5f;
		_audio.Play();
		yield return new WaitForSeconds(_audio.clip.length);
		PlayPurringDefaultSound();
    }

	/// <summary>
	/// After the first 8 seconds and then every 20, fires Idle2 only if the animator is in Ожидание
	/// 1 at that moment; otherwise that turn is skipped.
	/// </summary>
	IEnumerator IdleCoroutine(float delay)
	{
		yield return new WaitForSeconds(delay);
		AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);
		if(state.IsName("Ожидание 1"))
		{
			_animator.SetTrigger("Idle2");
		}
		StartCoroutine(IdleCoroutine(20f));
	}

	/// <summary>
	/// Blinks at a random interval of 3 to 5 seconds, and only in either idle state.
	/// </summary>
	IEnumerator BlinkingCoroutine(float delay)
	{
		yield return new WaitForSeconds(delay);
		AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);
		if(state.IsName("Ожидание 1") || state.IsName("Ожидание 2"))
		{
			_animator.SetTrigger("Blink");
		}
		StartCoroutine(BlinkingCoroutine(Random.Range(3f, 5f)));
	}

	/// <summary>
	/// Ear movement follows the same pattern with gaps of 7 to 12 seconds.
	/// </summary>
	IEnumerator EarMovingCoroutine(float delay)
	{
		yield return new WaitForSeconds(delay);
		AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);
		if(state.IsName("Ожидание 1") || state.IsName("Ожидание 2"))
		{
			_animator.SetTrigger("EarMove");
		}
		StartCoroutine(EarMovingCoroutine(Random.Range(7f, 12f)));
	}
	
    #endregion
}
