/*
 * Drives the main menu: it routes button clicks to scene loading, quitting, settings toggles, the
 * support link and the two social logins. While enabled it listens to static events from
 * SettingsManager, VKController, SPFacebook and NetManager. On enable it also applies the current
 * state of each, so the buttons are correct even if no event has fired yet. A successful login
 * from either provider hides both login buttons. A running network load disables the Play button.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuManager : MonoBehaviour
{
    [SerializeField]
    UIWidget _widgetBottom;

    [SerializeField]
    UIButton _buttonPlay;
    [SerializeField]
    UIButton _buttonExit;
    [SerializeField]
    UIButton _buttonMusic;
    [SerializeField]
    UIButton _buttonSound;
    [SerializeField]
    UIButton _buttonTech;
    [SerializeField]
    UIButton _buttonLoginVK;
    [SerializeField]
    UIButton _buttonLoginFB;

    void Start()
    {
        // GetInt returns 0 when the "VK" key is absent, so an automatic login happens only when a
        // positive value has been stored.
        if (PlayerPrefs.GetInt("VK", 0) > 0)
        {
            VKController.Instance.Login();
        }
    }

    void OnEnable()
    {
        // Both auth events use the same method name; the compiler binds each one to whichever
        // OnAuthorizationCompleted overload matches that event's delegate type.
        SettingsManager.OnSoundStateChange += OnSoundStateChange;
        SettingsManager.OnMusicStateChange += OnMusicStateChange;
        VKController.OnAuthComplete += OnAuthorizationCompleted;
        SPFacebook.OnAuthCompleteAction += OnAuthorizationCompleted;
        NetManager.OnLoadingStateChanged += OnLoadingStateChanged;

        // Subscribing only catches future changes, so the current sound, music, login and loading
        // states are pushed through the same handlers right away.
        OnSoundStateChange(SettingsManager.isSoundEnable);
        OnMusicStateChange(SettingsManager.isMusicEnable);

        if (VKController.IsAuntificated)
        {
            OnAuthorizationCompleted(true);
        }
        else if (SPFacebook.Instance.IsLoggedIn)
        {
            OnAuthorizationCompleted(true);
        }

        // With no NetManager instance the Play button keeps its current state.
        if (NetManager.Instance != null)
        {
            OnLoadingStateChanged(NetManager.Instance.isCoroutineLoadWorking);
        }
    }

    /// <summary>
    /// These are static events, so without unsubscribing they would keep calling into a disabled or
    /// destroyed menu.
    /// </summary>
    void OnDisable()
    {
        SettingsManager.OnSoundStateChange -= OnSoundStateChange;
        SettingsManager.OnMusicStateChange -= OnMusicStateChange;
        VKController.OnAuthComplete -= OnAuthorizationCompleted;
        SPFacebook.OnAuthCompleteAction -= OnAuthorizationCompleted;
        NetManager.OnLoadingStateChanged -= OnLoadingStateChanged;
    }

    public void ClickButtonPlay()
    {
        MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);

        // The loaded progress goes into the static DataLoader.LoadedProgressData; if loading
        // fails, default progress is written there instead, so the tutorial check below always has
        // data.
        if (!DataLoader.LoadProgress(out DataLoader.LoadedProgressData))
        {
            DataLoader.LoadDefaultProgress(out DataLoader.LoadedProgressData);
        }

        if (DataLoader.LoadedProgressData.tutorial1Finished)
        {
            SceneManager.LoadScene(Room_ConstContainer.SCENE_ROOM_NAME);
        }
        else
        {
            SceneManager.LoadScene(Room_ConstContainer.SCENE_TUTORIAL1_NAME);
        }
    }

    public void ClickButtonConnectVK()
    {
        MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);

        VKController.Instance.Login();
    }

    public void ClickButtonConnectFacebook()
    {
        MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);

        FBController.Instance.Login();
    }

    public void ClickButtonExit()
    {
        MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);

        Application.Quit();
    }

    public void ClickButtonMusic()
    {
        MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);

        SettingsManager.isMusicEnable = !SettingsManager.isMusicEnable;
    }

    public void ClickButtonSound()
    {
        SettingsManager.isSoundEnable = !SettingsManager.isSoundEnable;

        MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);
    }

    public void ClickButtonTech()
    {
        MusicManager.PlayOneShot(Room_AudioClipType.ClickButton);

        Application.OpenURL(Room_ConstContainer.APPLICATION_SUPPORT_PATH);
    }

    void OnSoundStateChange(bool b)
    {
        MiniGameHelper.SetUIButtonSpritesName(_buttonSound, b ? "ButtonSoundOn" : "ButtonSoundOff");
    }

    void OnMusicStateChange(bool b)
    {
        MiniGameHelper.SetUIButtonSpritesName(_buttonMusic, b ? "ButtonMusicOn" : "ButtonMusicOff");
    }

    /// <summary>
    /// Only success changes anything: false leaves both login buttons as they are, and success with
    /// either provider hides both.
    /// </summary>
    void OnAuthorizationCompleted(bool b)
    {
        if (b)
        {
            MiniGameHelper.SetUIWidgetVisible(_buttonLoginVK, false);
            MiniGameHelper.SetUIWidgetVisible(_buttonLoginFB, false);
        }
    }

    void OnAuthorizationCompleted(FB_LoginResult result)
    {
        // A login counts as successful only when it both succeeded and was not canceled.
        OnAuthorizationCompleted(result.IsSucceeded == true && result.IsCanceled == false);
    }

    void OnLoadingStateChanged(bool b)
    {
        if (_buttonPlay != null)
        {
            // b is true while loading runs, so Play is Disabled then and Normal otherwise; the
            // BoxCollider is passed along with the state.
            MiniGameHelper.SetUIButtonState(_buttonPlay, _buttonPlay.GetComponent<BoxCollider>(), b ? UIButtonColor.State.Disabled : UIButtonColor.State.Normal);
        }
    }
}
