/*
 * Runs the end-of-level win popup. ShowPopup fills the title and a congratulation text chosen by
 * sprite set, shows Post only with a VK or Facebook login, reads level, progress and added
 * progress from args, and fades the panel in. When the fade-in ends, OnShowPopupFinished raises
 * OnManagerShow and starts ShowExperienceCoroutine, which animates the experience bar with a green
 * flash and particles. HidePopup cancels that animation, restores the bar colour and fades out,
 * after which OnHidePopupFinished disables the collider and raises OnManagerHide. Post shares
 * through PostingManager with both buttons locked until OnPostingFinished runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Room;
using UnityEngine;

public class WinPopup : ManagerBase {
    [SerializeField]
    private UISprite _spriteCat;

    [SerializeField]
    private UIProgressBar _progressExperience;

    [SerializeField]
    private UIButton _buttonPost;

    [SerializeField]
    private UIButton _buttonNext;

    [SerializeField]
    private UILabel _labelTop;

    [SerializeField]
    private UILabel _labelCongratulations;

    [SerializeField]
    private ParticleSystem _particleSparks;

    [SerializeField]
    private ParticleSystem _particleSlapstickLeft;

    [SerializeField]
    private ParticleSystem _particleSlapstickRight;

    /// <summary>
    /// Set when a show or hide fade starts and destroyed when it finishes; while it is still set,
    /// isVisible reports false.
    /// </summary>
    private TweenAlpha _tweenAlpha;
    private BoxCollider _colliderButtonPost, _colliderButtonNext;
    /// <summary>
    /// Captured once in Init, so each ShowPopup can put the Next button's x back after an earlier
    /// show without a login moved it to 0.
    /// </summary>
    private Vector3 _buttonNextDefaultLocalPosition;

    /// <summary>
    /// Counted in experience points for the Education sprite set and in percent of the bar
    /// otherwise; only the Education animation drains _addProgress into _startProgress and raises
    /// _newLevel.
    /// </summary>
    private int _startLevel, _newLevel;
    private float _startProgress, _addProgress;

    public override bool isVisible {
        get {
            Init();

            // True only when fully faded in with no fade left; once the tween component is
            // destroyed, Unity's overloaded null check makes the field compare equal to null.
            return _panel != null ? _panel.alpha == 1 && _tweenAlpha == null : false;
        }
    }


    public override event ManagerEvent OnManagerShow;
    public override event ManagerEvent OnManagerHide;


    protected override void Init() {
        // Later calls return here, so the Next button's default position is sampled only the first
        // time.
        if (_isInit) {
            return;
        }

        if (_panel == null) {
            _panel = GetComponent<UIPanel>();
        }
        if (_collider == null) {
            _collider = GetComponent<BoxCollider>();
        }

        _colliderButtonPost = _buttonPost ? _buttonPost.GetComponent<BoxCollider>() : null;
        _colliderButtonNext = _buttonNext ? _buttonNext.GetComponent<BoxCollider>() : null;
        _buttonNextDefaultLocalPosition = _buttonNext ? _buttonNext.transform.localPosition : Vector3.zero;

        _isInit = true;
    }

    public override void ShowPopup(int layer, object[] args = null) {
        try {
            StopAllCoroutines();
            StopExperienceFlash();
            _layer = layer;
            Init();
            // Started on this component, so the StopAllCoroutines in a later ShowPopup or
            // HidePopup also cancels an unfinished screenshot.
            StartCoroutine(ScreenshotsManager.MakeScreenshot());

            MiniGameHelper.SetUILabelText(_labelTop, LocalizationManager.Instance.GetText("MessageWin_Title") + " " + GameManager.Instance.CurrentLevel);

            // A sprite set outside these four leaves the label empty.
            MiniGameHelper.SetUILabelText(_labelCongratulations, 
                GameManager.SpriteSet == Match3_Item_Sprite_Set.Education ? 
                LocalizationManager.Instance.GetText("MessageWin_CongratulationsEducation") : 
                GameManager.SpriteSet == Match3_Item_Sprite_Set.Food ? 
                LocalizationManager.Instance.GetText("MessageWin_CongratulationsFood") : 
                GameManager.SpriteSet == Match3_Item_Sprite_Set.Health ? 
                LocalizationManager.Instance.GetText("MessageWin_CongratulationsHealth") : 
                GameManager.SpriteSet == Match3_Item_Sprite_Set.Smile ? 
                LocalizationManager.Instance.GetText("MessageWin_CongratulationsSmile") : string.Empty);

            //показываем и настраиваем попап
            if (_tweenAlpha != null) {
                // Any fade left from an earlier show or hide is removed before a new one starts.
                Destroy(_tweenAlpha);
            }

            // Stays enabled for the whole display and is disabled only in OnHidePopupFinished,
            // after the fade-out.
            _collider.enabled = true;
            _tweenAlpha = TweenAlpha.Begin(_panel.gameObject, 0.7f, 1f);
            _tweenAlpha.onFinished.Add(new EventDelegate(OnShowPopupFinished));
            _tweenAlpha.method = UITweener.Method.EaseIn;

            // Post is shown and clickable only with a VK or Facebook login; without one, Next
            // moves to local x 0.
            bool isPostEnabled = VKController.IsAuntificated || SA_Singleton<SPFacebook>.Instance.IsLoggedIn;
            MiniGameHelper.SetUIWidgetVisible(_buttonPost, isPostEnabled);
            _colliderButtonPost.enabled = isPostEnabled;
            _buttonPost.SetState(isPostEnabled ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, true);
            _buttonNext.transform.localPosition = new Vector3(isPostEnabled ? _buttonNextDefaultLocalPosition.x : 0, _buttonNextDefaultLocalPosition.y, _buttonNextDefaultLocalPosition.z);

            //расчитываем прогресс
            if (args != null && args.Length > 0) {
                // Unboxing casts: args[0] to args[2] must be boxed ints and args[3] a string, or
                // the cast throws and the catch below hides the popup.
                _startLevel = (int)args[0];
                if (args.Length > 1) {
                    _startProgress = (int)args[1];
                    // Example: Education with 40 of 100 points needed at the start level gives
                    // 0.4; other sets read 40 as percent, also 0.4.
                    _progressExperience.value = GameManager.SpriteSet == Match3_Item_Sprite_Set.Education ? 
                        _startProgress / GameManager.Instance.experience.GetExperienceForCurrentLevel(_startLevel) : 
                        _startProgress * 0.01f;

                    if (args.Length > 2) {
                        _addProgress = (int)args[2];
                        if (args.Length > 3) {
                            MiniGameHelper.SetUISpriteNameOfSprite(_spriteCat, (string)args[3], true);
                        }
                    }
                }
            }
        } catch (Exception e) {
            // Any failure while filling the popup is logged and the popup fades straight back out.
            Debug.LogError(e);
            HidePopup();
        }
    }

    public override void HidePopup() {
        // Cancels the experience animation mid-way; StopExperienceFlash then undoes its colour
        // flash, which the coroutine's own cleanup would otherwise have done.
        StopAllCoroutines();
        StopExperienceFlash();
        _particleSparks.Stop();
        _particleSlapstickLeft.Stop();
        _particleSlapstickRight.Stop();

        //скрываем попап
        if (_tweenAlpha != null) {
            Destroy(_tweenAlpha);
        }

        // Fades alpha to 0 over 0.7 seconds; OnHidePopupFinished runs at the end.
        _tweenAlpha = TweenAlpha.Begin(_panel.gameObject, 0.7f, 0f);
        _tweenAlpha.onFinished.Add(new EventDelegate(OnHidePopupFinished));
        _tweenAlpha.method = UITweener.Method.EaseOut;
    }

    private void OnShowPopupFinished() {
        if (_tweenAlpha != null) {
            Destroy(_tweenAlpha);
        }

        if (OnManagerShow != null) {
            OnManagerShow(this);
        }

        // The bar animation starts only after the fade-in, so it is never seen half transparent.
        StartCoroutine(ShowExperienceCoroutine());
    }

    private void OnHidePopupFinished() {
        _collider.enabled = false;

        if (_tweenAlpha != null) {
            Destroy(_tweenAlpha);
        }

        if (OnManagerHide != null) {
            OnManagerHide(this);
        }
    }

    public void ClickButtonPost() {
        MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);

        // Both buttons stay locked while sharing runs, so Next cannot hide the popup under the
        // share dialog.
        SetButtonState(_buttonPost, _colliderButtonPost, false);
        SetButtonState(_buttonNext, _colliderButtonNext, false);

        string textSocial = GameManager.SpriteSet == Match3_Item_Sprite_Set.Education ? 
            LocalizationManager.Instance.GetText("MessageWin_ScreenshotMatch3EducationOnSoc") : 
            GameManager.SpriteSet == Match3_Item_Sprite_Set.Food ? 
            LocalizationManager.Instance.GetText("MessageWin_ScreenshotMatch3FoodOnSoc") : 
            GameManager.SpriteSet == Match3_Item_Sprite_Set.Health ? 
            LocalizationManager.Instance.GetText("MessageWin_ScreenshotMatch3HealthOnSoc") : 
            GameManager.SpriteSet == Match3_Item_Sprite_Set.Smile ? 
            LocalizationManager.Instance.GetText("MessageWin_ScreenshotMatch3SmileOnSoc") : string.Empty;

        // Removed again in OnPostingFinished, so the handler runs once per click.
        PostingManager.OnFinished += OnPostingFinished;
        // The share dialog is placed one layer above this popup.
        PostingManager._layer = _layer + 1;
        PostingManager.Share(false, false, _labelCongratulations.text, LocalizationManager.Instance.GetText("MessageWin_ButtonPost"), LocalizationManager.Instance.GetText("Room_MessageClose"), textSocial);
    }

    public void ClickButtonNext() {
        MusicManager.PlayOneShot(Room_AudioClipType.ClickButton, 1f);

        // A click during a fade does nothing beyond the sound.
        if (isVisible) {
            HidePopup();
            RoomManager.Instance.SetRoomMode();
        }
    }

    private void SetButtonState(UIButton button, BoxCollider buttonCollider, bool enable) {
        buttonCollider.enabled = enable;
        button.SetState(enable ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, true);
    }

    private void OnPostingFinished(bool b) {
        PostingManager.OnFinished -= OnPostingFinished;

        // A failed share re-enables Post for a retry; a successful one grants 25 coins and leaves
        // Post disabled. Next is re-enabled in both cases.
        if (!b) {
            SetButtonState(_buttonPost, _colliderButtonPost, true);
        }
        else {
            GameManager.Instance.ChangeCoinsCount(25, false);
        }
        SetButtonState(_buttonNext, _colliderButtonNext, true);
    }

    /// <summary>
    /// Ends the bar's green flash of an experience animation that was stopped before its end, and
    /// gives the bar back the colour the flash started from.
    /// </summary>
    private void StopExperienceFlash() {
        TweenColor tw = _progressExperience.foregroundWidget.GetComponent<TweenColor>();
        if (tw != null) {
            tw.enabled = false;
            _progressExperience.foregroundWidget.color = tw.from;
            Destroy(tw);
        }
    }

    private IEnumerator ShowExperienceCoroutine() {
        MusicManager.PlayOneShot(Room_AudioClipType.Win, 1f);

        yield return new WaitForSeconds(0.5f);

        // Colour before the flash, restored after the animation ends.
        Color c = _progressExperience.foregroundWidget.color;
        TweenColor tw = TweenColor.Begin(_progressExperience.foregroundWidget.gameObject, 0.7f, Color.green);
        tw.method = UITweener.Method.EaseInOut;
        // PingPong makes the bar pulse green until the tween is destroyed at the end.
        tw.style = UITweener.Style.PingPong;

        _particleSparks.Play();
        if (GameManager.SpriteSet == Match3_Item_Sprite_Set.Education) {
            _newLevel = _startLevel;
            int scoreCountForUpgrade = GameManager.Instance.experience.GetExperienceForCurrentLevel(_newLevel);

            // Speed is half the total per second, so every gain takes about two seconds: 50 points
            // move at 25 per second.
            float speed = _addProgress * 0.5f;
            while (_addProgress > 0) {
                float add = Time.deltaTime * speed;
                if (add > _addProgress) {
                    add = _addProgress;
                }

                _addProgress -= add;
                _startProgress += add;

                // Example: at 80 of 100 with 50 to add, the bar reaches 100 after 20 points, drops
                // to 0 and continues toward the next level's requirement while the slapstick
                // particles fire.
                if (_startProgress >= scoreCountForUpgrade) {
                    _startProgress -= scoreCountForUpgrade;
                    _newLevel++;
                    scoreCountForUpgrade = GameManager.Instance.experience.GetExperienceForCurrentLevel(_newLevel);

                    _particleSlapstickLeft.Play();
                    _particleSlapstickRight.Play();
                }

                // The value is relative to the current level's requirement, so the bar refills
                // from empty after each level-up.
                _progressExperience.value = _startProgress / scoreCountForUpgrade;
                _particleSparks.transform.position = _progressExperience.thumb.transform.position;

                yield return new WaitForEndOfFrame();
            }
        }
        else {
            // Percent becomes a bar fraction, e.g. 30 gives 0.3 added at 0.15 per second.
            float addFraction = _addProgress * 0.01f;
            float speed = addFraction * 0.5f;

            // Here the bar never wraps; the animation ends early once the bar is full.
            while (addFraction > 0 && _progressExperience.value < 1) {
                float add = Time.deltaTime * speed;
                if (add > addFraction) {
                    add = addFraction;
                }

                addFraction -= add;
                _progressExperience.value += add;
                _particleSparks.transform.position = _progressExperience.thumb.transform.position;

                yield return new WaitForEndOfFrame();
            }
        }

        // Runs only if the animation ends normally; an interrupted run is cleaned up by
        // StopExperienceFlash.
        _particleSparks.Stop();
        Destroy(tw);
        _progressExperience.foregroundWidget.color = c;
    }
}
