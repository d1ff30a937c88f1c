// Менеджер потребностей (HUD)
// Отвечает за создание и заполнение прогресс-баров:
// - еда
// - здоровье
// - развлечение
using UnityEngine;
using Room;

/// <summary>
/// While enabled, listens to GameManager need events and redraws the food, health and smile
/// buttons. Its click handlers check level, needs, pending tasks and screenshot state before
/// opening popups or starting a share.
/// </summary>
public class NeedsHUDManager : MonoBehaviour
{
    /// <summary>
    /// Circle colors tint the outer sprite and Round colors tint the filled sprite. High is used at
    /// or above the yellow line, Low at or below the red line, and Middle between them.
    /// </summary>
    public Color colorCircleHigh;
    public Color colorCircleMiddle;
    public Color colorCircleLow;

    public Color colorRoundHigh;
    public Color colorRoundMiddle;
    public Color colorRoundLow;
    

    [SerializeField]
    private UIButton _buttonHealth;
    [SerializeField]
    private UIButton _buttonFood;
    [SerializeField]
    private UIButton _buttonSmile;
    [SerializeField]
    private UIButton _buttonSocial;
    /// <summary>
    /// Passed together with _buttonSocial each time the social button state is changed.
    /// </summary>
    [SerializeField]
    private BoxCollider _colliderButtonSmile;

    [SerializeField]
    private UISprite _spriteButtonHealthCircle;
    [SerializeField]
    private UISprite _spriteButtonHealthRound;

    [SerializeField]
    private UISprite _spriteButtonFoodCircle;
    [SerializeField]
    private UISprite _spriteButtonFoodRound;

    [SerializeField]
    private UISprite _spriteButtonSmileCircle;
    [SerializeField]
    private UISprite _spriteButtonSmileRound;

    /// <summary>
    /// Glow particles that play while a need is at or above the yellow line and stop when it falls
    /// below.
    /// </summary>
    [SerializeField]
    private ParticleSystem _particleLightbreathFood;
    [SerializeField]
    private ParticleSystem _particleLightbreathHealth;
    [SerializeField]
    private ParticleSystem _particleLightbreathSmile;

    /// <summary>
    /// Non-null while a bounce animation on that button exists; the Play methods use this to ignore
    /// repeated clicks mid-animation.
    /// </summary>
    TweenScale _tweenScaleFood;
    TweenScale _tweenScaleHealth;
    TweenScale _tweenScaleSmile;

    void OnEnable()
    {
        // Subscribe first, then draw the current values so the HUD is correct immediately rather
        // than after the next change. If GameManager does not exist yet, the HUD waits for the
        // first event.
        GameManager.OnFoodChanged += UpdateFoodProgress;
        GameManager.OnHealthChanged += UpdateHealthProgress;
        GameManager.OnSmileChanged += UpdateSmileProgress;
        
        if(GameManager.Instance != null)
        {
            UpdateFoodProgress(GameManager.Instance.CurrentFood);
            UpdateHealthProgress(GameManager.Instance.CurrentHealth);
            UpdateSmileProgress(GameManager.Instance.CurrentSmile);
        }
    }

    void OnDisable()
    {
        GameManager.OnFoodChanged -= UpdateFoodProgress;
        GameManager.OnHealthChanged -= UpdateHealthProgress;
        GameManager.OnSmileChanged -= UpdateSmileProgress;
        // Also drops the sharing callbacks, so a post that completes after disabling does not call
        // into this HUD.
        VKController.OnSharingComplete -= OnSharingVKComplete;
        FBController.OnSharingComplete -= OnSharingFBComplete;
    }

    public void UpdateFoodProgress(float FoodValue)
    {
        // The need value is written straight into fillAmount, so it is used on the same scale as
        // the sprite fill.
        _spriteButtonFoodRound.fillAmount = FoodValue;

        // The yellow test comes first, so it wins if a value meets both lines; a value strictly
        // between the red and yellow lines gets the Middle colors.
        MiniGameHelper.SetUIWidgetColor(_spriteButtonFoodCircle, FoodValue >= Room_ConstContainer.NEED_YELLOW_LINE ? colorCircleHigh : FoodValue <= Room_ConstContainer.NEED_RED_LINE ? colorCircleLow : colorCircleMiddle);
        MiniGameHelper.SetUIWidgetColor(_spriteButtonFoodRound, FoodValue >= Room_ConstContainer.NEED_YELLOW_LINE ? colorRoundHigh : FoodValue <= Room_ConstContainer.NEED_RED_LINE ? colorRoundLow : colorRoundMiddle);

        if(FoodValue >= Room_ConstContainer.NEED_YELLOW_LINE)
        {
            MiniGameHelper.SetGameObjectVisible(_particleLightbreathFood.gameObject, true);

            _particleLightbreathFood.Play();
        }
        else
        {
            // Below the line the particles stop, but the object stays visible; only the branch
            // above makes it visible.
            _particleLightbreathFood.Stop();
        }
    }

    /// <summary>
    /// Same thresholds, colors and particle rules as food, applied to the health button.
    /// </summary>
    public void UpdateHealthProgress(float HealthValue)
    {
        _spriteButtonHealthRound.fillAmount = HealthValue;

        MiniGameHelper.SetUIWidgetColor(_spriteButtonHealthCircle, HealthValue >= Room_ConstContainer.NEED_YELLOW_LINE ? colorCircleHigh : HealthValue <= Room_ConstContainer.NEED_RED_LINE ? colorCircleLow : colorCircleMiddle);
        MiniGameHelper.SetUIWidgetColor(_spriteButtonHealthRound, HealthValue >= Room_ConstContainer.NEED_YELLOW_LINE ? colorRoundHigh : HealthValue <= Room_ConstContainer.NEED_RED_LINE ? colorRoundLow : colorRoundMiddle);

        if(HealthValue >= Room_ConstContainer.NEED_YELLOW_LINE)
        {
            MiniGameHelper.SetGameObjectVisible(_particleLightbreathHealth.gameObject, true);
            
            _particleLightbreathHealth.Play();
        }
        else
        {
            _particleLightbreathHealth.Stop();
        }
    }

    /// <summary>
    /// Same thresholds, colors and particle rules as food, applied to the smile button.
    /// </summary>
    public void UpdateSmileProgress(float SmileValue)
    {
        _spriteButtonSmileRound.fillAmount = SmileValue;

        MiniGameHelper.SetUIWidgetColor(_spriteButtonSmileCircle, SmileValue >= Room_ConstContainer.NEED_YELLOW_LINE ? colorCircleHigh : SmileValue <= Room_ConstContainer.NEED_RED_LINE ? colorCircleLow : colorCircleMiddle);
        MiniGameHelper.SetUIWidgetColor(_spriteButtonSmileRound, SmileValue >= Room_ConstContainer.NEED_YELLOW_LINE ? colorRoundHigh : SmileValue <= Room_ConstContainer.NEED_RED_LINE ? colorRoundLow : colorRoundMiddle);

        if(SmileValue >= Room_ConstContainer.NEED_YELLOW_LINE)
        {
            MiniGameHelper.SetGameObjectVisible(_particleLightbreathSmile.gameObject, true);
            
            _particleLightbreathSmile.Play();
        }
        else
        {
            _particleLightbreathSmile.Stop();
        }
    }

    /// <summary>
    /// Two-step bounce: scale to 1.2 over one second, then Step2 scales back to 1, then Stop
    /// destroys the tween. After Destroy, Unity compares the field as null, so the next call can
    /// start the animation again.
    /// </summary>
    [ContextMenu ("FoodButtonAnimation")]
    public void PlayFoodButtonAnimation()
    {
        if(_tweenScaleFood == null)
        {
            _tweenScaleFood = TweenScale.Begin (_buttonFood.gameObject, 1f, new Vector3(1.2f, 1.2f, 1f));
            _tweenScaleFood.style = UITweener.Style.Once;
            _tweenScaleFood.method = UITweener.Method.BounceOut;
            _tweenScaleFood.onFinished.Add (new EventDelegate (PlayFoodButtonAnimationStep2));
        }
    }

    private void PlayFoodButtonAnimationStep2()
    {
        // Reassigns the field to the tween returned for the shrink step, so Stop destroys the
        // component that is actually running.
        _tweenScaleFood = TweenScale.Begin (_buttonFood.gameObject, 1f, new Vector3(1f, 1f, 1f));
        _tweenScaleFood.style = UITweener.Style.Once;
        _tweenScaleFood.method = UITweener.Method.BounceOut;
        _tweenScaleFood.onFinished.Add (new EventDelegate (StopFoodButtonAnimation));
    }

    public void StopFoodButtonAnimation()
    {
        // Destroying the component mid-tween stops the scale where it currently is.
        if(_tweenScaleFood != null)
        {
            Destroy(_tweenScaleFood);
        }
    }

    /// <summary>
    /// Same two-step bounce as food, applied to the health button.
    /// </summary>
    [ContextMenu ("HealthButtonAnimation")]
    public void PlayHealthButtonAnimation()
    {
        if(_tweenScaleHealth == null)
        {
            _tweenScaleHealth = TweenScale.Begin (_buttonHealth.gameObject, 1f, new Vector3(1.2f, 1.2f, 1f));
            _tweenScaleHealth.style = UITweener.Style.Once;
            _tweenScaleHealth.method = UITweener.Method.BounceOut;
            _tweenScaleHealth.onFinished.Add (new EventDelegate (PlayHealthButtonAnimationStep2));
        }
    }
    
    private void PlayHealthButtonAnimationStep2()
    {
        _tweenScaleHealth = TweenScale.Begin (_buttonHealth.gameObject, 1f, new Vector3(1f, 1f, 1f));
        _tweenScaleHealth.style = UITweener.Style.Once;
        _tweenScaleHealth.method = UITweener.Method.BounceOut;
        _tweenScaleHealth.onFinished.Add (new EventDelegate (StopHealthButtonAnimation));
    }
    
    public void StopHealthButtonAnimation()
    {
        if(_tweenScaleHealth != null)
        {
            Destroy(_tweenScaleHealth);
        }
    }

    /// <summary>
    /// Same two-step bounce as food, applied to the smile button.
    /// </summary>
    [ContextMenu ("SmileButtonAnimation")]
    public void PlaySmileButtonAnimation()
    {
        if(_tweenScaleSmile == null)
        {
            _tweenScaleSmile = TweenScale.Begin (_buttonSmile.gameObject, 1f, new Vector3(1.2f, 1.2f, 1f));
            _tweenScaleSmile.style = UITweener.Style.Once;
            _tweenScaleSmile.method = UITweener.Method.BounceOut;
            _tweenScaleSmile.onFinished.Add (new EventDelegate (PlaySmileButtonAnimationStep2));
        }
    }
    
    private void PlaySmileButtonAnimationStep2()
    {
        _tweenScaleSmile = TweenScale.Begin (_buttonSmile.gameObject, 1f, new Vector3(1f, 1f, 1f));
        _tweenScaleSmile.style = UITweener.Style.Once;
        _tweenScaleSmile.method = UITweener.Method.BounceOut;
        _tweenScaleSmile.onFinished.Add (new EventDelegate (StopSmileButtonAnimation));
    }
    
    public void StopSmileButtonAnimation()
    {
        if(_tweenScaleSmile != null)
        {
            Destroy(_tweenScaleSmile);
        }
    }
    
    /// <summary>
    /// Checks run in a fixed order and only the first match acts: the max-level message, then the
    /// first need below the yellow line gets its button bounced, then the Education start popup.
    /// With food at or above the line and both health and smile below it, only the health button
    /// bounces.
    /// </summary>
    public void ClickButtonPlayMatch3()
    {
        MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);

        if(GameManager.Instance.experience.IsHighLevel(GameManager.Instance.CurrentLevel))
        {
            // Message popup parameters: the text, a shown OK button, and a second button marked
            // hidden with empty text.
            object[] paramArray = new object[3];
            paramArray[0] = LocalizationManager.Instance.GetText("Room_MessageMaxHeroLevel");
            paramArray[1] = new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageOK"));
            paramArray[2] = new MessageManager.MessageButtonSettings(false, string.Empty);
            
            RoomManager.Instance.ShowPopup(PopupType.Message, 0, paramArray, null, null, false);
        }
        else
        if(GameManager.Instance.CurrentFood < Room_ConstContainer.NEED_YELLOW_LINE)
        {
            PlayFoodButtonAnimation();
        }
        else if(GameManager.Instance.CurrentHealth < Room_ConstContainer.NEED_YELLOW_LINE)
        {
            PlayHealthButtonAnimation();
        }
        else if(GameManager.Instance.CurrentSmile < Room_ConstContainer.NEED_YELLOW_LINE)
        {
            PlaySmileButtonAnimation();
        }
        else
		if(RoomManager.Instance.TasksCount == 0 && ScreenshotsManager.State != ScreenshotsManager.ScreenshotState.Preparing)
        {
            // Reached only when RoomManager reports no tasks and no screenshot is being prepared.
            RoomManager.Instance.ShowPopup(PopupType.StartGame, 0, new object[] { Match3_Item_Sprite_Set.Education }, null, null, false);
        }
    }

    /// <summary>
    /// Unlike the main play button, each need-specific button skips the level and need checks and
    /// opens the start popup with its own sprite set.
    /// </summary>
    public void ClickButtonPlayMatch3Food()
    {
        MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
        
        if(RoomManager.Instance.TasksCount == 0 && ScreenshotsManager.State != ScreenshotsManager.ScreenshotState.Preparing)
        {
            RoomManager.Instance.ShowPopup(PopupType.StartGame, 0, new object[] { Match3_Item_Sprite_Set.Food }, null, null, false);
        }
    }
    
    public void ClickButtonPlayMatch3Health()
    {
        MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
        
        if(RoomManager.Instance.TasksCount == 0 && ScreenshotsManager.State != ScreenshotsManager.ScreenshotState.Preparing)
        {
            RoomManager.Instance.ShowPopup(PopupType.StartGame, 0, new object[] { Match3_Item_Sprite_Set.Health }, null, null, false);
        }
    }

    public void ClickButtonPlayMatch3Smile()
    {
        MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
        
        if(RoomManager.Instance.TasksCount == 0 && ScreenshotsManager.State != ScreenshotsManager.ScreenshotState.Preparing)
        {
            RoomManager.Instance.ShowPopup(PopupType.StartGame, 0, new object[] { Match3_Item_Sprite_Set.Smile }, null, null, false);
        }
    }
    
    public void ClickButtonSocial()
    {
        MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
        
        // The same guard as the play buttons also blocks a new share while a screenshot is being
        // prepared.
        if(RoomManager.Instance.TasksCount == 0 && ScreenshotsManager.State != ScreenshotsManager.ScreenshotState.Preparing)
        {
	       if(VKController.IsAuntificated || SA_Singleton<SPFacebook>.Instance.IsLoggedIn)
	       {
	            // The share button stays disabled until a sharing callback, or a share that cannot
	            // start, turns it back on.
	            MiniGameHelper.SetUIButtonState(_buttonSocial, _colliderButtonSmile, UIButtonColor.State.Disabled);
	            // Capture and posting run as a coroutine; every path in TakeScreenShot and the
	            // sharing handlers sets the button back to Normal.
	            StartCoroutine(TakeScreenShot());
	       }
	       else
	       {
	            // When neither network is logged in, both message buttons are shown, and the show
	            // and hide callbacks connect the OK button to opening Settings.
	            object[] paramArray = new object[3];
	            paramArray[0] = LocalizationManager.Instance.GetText("Room_MessageNeedLogin");
	            paramArray[1] = new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageEnter"));
	            paramArray[2] = new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageClose"));
	            
	            RoomManager.Instance.ShowPopup(PopupType.Message, 0, paramArray, OnMessagePopupShow, OnMessagePopupHide, false);
	       }
        }
    }
    
    /// <summary>
    /// Subscribes only while this message popup is visible, so OK clicks in other message popups do
    /// not open Settings.
    /// </summary>
    void OnMessagePopupShow(ManagerBase manager)
    {
        MessageManager.OnClickButtonOk += OnClickMessageButtonLogin;
    }
    
    void OnMessagePopupHide(ManagerBase manager)
    {
        MessageManager.OnClickButtonOk -= OnClickMessageButtonLogin;
    }

    void OnClickMessageButtonLogin()
    {
        RoomManager.Instance.ShowPopup(PopupType.Settings, 0, null, null, null, false);
    }

    /// <summary>
    /// Waits for MakeScreenshot to finish before reading State. VK is tried before Facebook when
    /// both are logged in, and each completion handler is subscribed before its post starts.
    /// </summary>
    System.Collections.IEnumerator TakeScreenShot()
    {
        yield return StartCoroutine (ScreenshotsManager.MakeScreenshot());

        if(ScreenshotsManager.State == ScreenshotsManager.ScreenshotState.Ready)
        {
           if(VKController.IsAuntificated)
           {
                VKController.OnSharingComplete += OnSharingVKComplete;
                VKController.Instance.PostScreenshot(ScreenshotsManager.Screenshot, LocalizationManager.Instance.GetText("Room_MessageScreenshot") + " " + Room_ConstContainer.APPLICATION_PATH);
           }
           else if(SA_Singleton<SPFacebook>.Instance.IsLoggedIn)
           {
                FBController.OnSharingComplete += OnSharingFBComplete;
                FBController.Instance.PostScreenshot(ScreenshotsManager.Screenshot, LocalizationManager.Instance.GetText("Room_MessageScreenshot") + " " + Room_ConstContainer.APPLICATION_PATH);
           }
           else
           {
                // If login was lost during capture, no post starts and no callback will come, so
                // the button is re-enabled here.
                MiniGameHelper.SetUIButtonState(_buttonSocial, _colliderButtonSmile, UIButtonColor.State.Normal);
           }
        }
        else
        {
            Debug.LogWarning("Screenshot is not ready!");
            MiniGameHelper.SetUIButtonState(_buttonSocial, _colliderButtonSmile, UIButtonColor.State.Normal);
        }
    }
    
    void OnSharingVKComplete(bool result)
    {
        // Unsubscribe first, so the handler runs once per post and the next share attaches a fresh
        // one.
        VKController.OnSharingComplete -= OnSharingVKComplete;
        MiniGameHelper.SetUIButtonState(_buttonSocial, _colliderButtonSmile, UIButtonColor.State.Normal);
        
        object[] paramArray = new object[3];
        // The result picks the success or failure message key; the popup shows only an OK button.
        paramArray[0] = LocalizationManager.Instance.GetText(result ? "Room_MessageScreenshotPostVKSucsess" : "Room_MessageScreenshotPostVKFail");
        paramArray[1] = new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageOK"));
        paramArray[2] = new MessageManager.MessageButtonSettings(false, string.Empty);
        
        RoomManager.Instance.ShowPopup(PopupType.Message, 0, paramArray, null, null, false);
    }
    
    void OnSharingFBComplete(bool result)
    {
        // Mirrors the VK handler for Facebook posts: unsubscribe, re-enable the button, then
        // report the result.
        FBController.OnSharingComplete -= OnSharingFBComplete;
        MiniGameHelper.SetUIButtonState(_buttonSocial, _colliderButtonSmile, UIButtonColor.State.Normal);
        
        object[] paramArray = new object[3];
        paramArray[0] = LocalizationManager.Instance.GetText(result ? "Room_MessageScreenshotPostFBSucsess" : "Room_MessageScreenshotPostFBFail");
        paramArray[1] = new MessageManager.MessageButtonSettings(true, LocalizationManager.Instance.GetText("Room_MessageOK"));
        paramArray[2] = new MessageManager.MessageButtonSettings(false, string.Empty);
        
        RoomManager.Instance.ShowPopup(PopupType.Message, 0, paramArray, null, null, false);
    }
}
