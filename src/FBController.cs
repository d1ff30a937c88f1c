/*
 * Keeps a single Facebook wrapper object alive across scenes and runs the SPFacebook flow of init,
 * login, user data and then profile image. The Instance getter instantiates a prefab whose Awake
 * registers itself, and Start subscribes to SPFacebook's static events and starts init. A
 * PlayerPrefs "FB" flag remembers a past login, so finishing init logs in again. Results reach
 * other code through the static OnSharingComplete and OnAvatarUpdate events.
 */
using System;
using UnityEngine;

public class FBController : MonoBehaviour
{
    private static FBController _instance;

    public static System.Action<bool> OnSharingComplete;
    public static System.Action OnAvatarUpdate;

    public static FBController Instance {
		get { 
            // The getter never assigns _instance itself; it relies on the spawned prefab's Awake
            // setting it during Instantiate, and returns null if that did not happen.
            if (!_instance) {
                GameObject _fbc = Resources.Load(Room_ConstContainer.FBCONTROLLER_PREFAB_PATH) as GameObject;

                if (!_fbc) {
                    Debug.LogWarning("FBController prefab not exist on path: Room/Prefabs/FBController");
                    return null;
                }

                _fbc = Instantiate(_fbc);
                _fbc.name = "FBController";
            }

            return _instance;
        }
	}

    SPFacebook _fbapi;

    private void Awake()
    {
        // Any later copy destroys itself, so only the first keeps _fbapi and survives scene loads.
        if (_instance == null)
        {
            _instance = this;
            _fbapi = SPFacebook.Instance;
            DontDestroyOnLoad(this.gameObject);
        }
        
        else if (_instance != this)
        {
            //Destroy this gameobject, This keeps our singleton pattern
            Destroy(this.gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
        SPFacebook.OnInitCompleteAction += OnInitCompleteAction;
        SPFacebook.OnAuthCompleteAction += OnAuthCompleteAction;
        SPFacebook.OnUserDataRequestCompleteAction += OnUserDataRequestCompleteAction;
        SPFacebook.OnPostingCompleteAction += OnPostingCompleteAction;

        _fbapi = SPFacebook.Instance;
        if (!_fbapi.IsInited)
        {
            Debug.Log("Trying to Init FB");
            _fbapi.Init();
        }
    }

     void OnDestroy() {
        // Only the registered instance unsubscribes and clears the singleton, which lets the
        // getter build a fresh one later.
        if (_instance == this) {            
            SPFacebook.OnInitCompleteAction -= OnInitCompleteAction;
            SPFacebook.OnAuthCompleteAction -= OnAuthCompleteAction;
            SPFacebook.OnUserDataRequestCompleteAction -= OnUserDataRequestCompleteAction;
            SPFacebook.OnPostingCompleteAction -= OnPostingCompleteAction;

            _instance = null;
        }
    }

    /// <summary>
    /// Each branch advances one step: init completion calls Login again when the flag is set, and a
    /// finished login leads to LoadUserData.
    /// </summary>
    public void Login()
    {
        if (!_fbapi.IsInited)
        {
            _fbapi.Init();
        }
        else if (_fbapi.IsLoggedIn)
        {
            _fbapi.LoadUserData();
        }
        else
        {
            _fbapi.Login();
        }
    }

    public void Logout()
    {
        Debug.Log("FB LOGOUT");
        // Clearing the flag stops OnInitCompleteAction from logging in automatically on the next
        // start.
        PlayerPrefs.SetInt("FB", 0);
        PlayerPrefs.Save();
        _fbapi.Logout();
    }

    public void PostScreenshot(byte[] texture, string text)
    {
        if (_fbapi.IsLoggedIn)
        {
            // The 2x2 size is only a starting size; LoadImage resizes the texture to the encoded
            // image.
            Texture2D screenShot = new Texture2D(2, 2);
            screenShot.LoadImage(texture);
            _fbapi.PostImage(text, screenShot);
        }
    }

    void OnAuthCompleteAction(FB_LoginResult result)
    {
        Debug.Log("LOGIN FB: " + (result.IsSucceeded && !result.IsCanceled));
        // The cancel flag is not saved here; it is saved only by a later PlayerPrefs.Save.
        if (result.IsCanceled) {
             PlayerPrefs.SetInt("FB", 0);
        }
        // Success is judged by IsLoggedIn rather than by the result.
        if (_fbapi.IsLoggedIn)
        {
            PlayerPrefs.SetInt("FB", 1);
            PlayerPrefs.Save();
            _fbapi.LoadUserData();
        }
        else
        {
            Debug.Log("Failed to log in");
        }
    }

    void OnUserDataRequestCompleteAction(FB_Result result)
    {
        Debug.Log("LOADED FB USER DATA: " + result.IsSucceeded);
        if (result.IsSucceeded)
        {
            _fbapi.userInfo.LoadProfileImage(FB_ProfileImageSize.square);
            _fbapi.userInfo.OnProfileImageLoaded += OnUserDataUpdate;
            
        }
        else
        {
            SA_StatusBar.text = "Opps, user data load failed, something was wrong";
		    Debug.Log("Opps, user data load failed, something was wrong");
        }
    }

    void OnInitCompleteAction()
    {
        
        Debug.Log("FB Init sucsessfull. FB Flag = " + PlayerPrefs.GetInt("FB", 0));
        // A value of 1 means a login was recorded earlier.
        if (PlayerPrefs.GetInt("FB", 0) > 0) {
            Login();
        }
    }

    void OnUserDataUpdate(FB_UserInfo result)
    {
        if (OnAvatarUpdate != null)
        {
            OnAvatarUpdate();
        }
    }

    /// <summary>
    /// Only the success flag is passed on, and it is dropped if nothing is subscribed.
    /// </summary>
    void OnPostingCompleteAction(FB_Result result)
    {
        if (OnSharingComplete != null)
        {
            OnSharingComplete(result.IsSucceeded);
        }
    }
}
