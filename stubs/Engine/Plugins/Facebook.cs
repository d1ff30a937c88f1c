// Stand-in for the Facebook plugin the game calls (SPFacebook with its FB_* results and the
// SA_Singleton / SA_StatusBar helpers): a sign-in stand-in. Init and Login complete at once for a
// stand-in user ("Test User"), LoadUserData gives that user, the profile image is a blank 100x100
// texture delivered on the next frame, PostImage prints the caption and image size and reports success.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

/// <summary>A MonoBehaviour made on first use on its own kept GameObject; made again if destroyed.</summary>
public class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T _instance;

    public static T Instance
    {
        get
        {
            if ((UnityEngine.Object)_instance == null)
            {
                GameObject go = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<T>();
            }
            return _instance;
        }
    }
}

public static class SA_StatusBar
{
    public static string text { get; set; }
}

public enum FB_ProfileImageSize { square }

public class FB_Result
{
    public string RawData { get; }
    public string Error { get; }
    public bool IsSucceeded { get { return string.IsNullOrEmpty(Error); } }
    public FB_Result(string rawData, string error) { RawData = rawData; Error = error; }
}

public class FB_LoginResult : FB_Result
{
    public bool IsCanceled { get; }
    public FB_LoginResult(string rawData, string error, bool isCanceled) : base(rawData, error) { IsCanceled = isCanceled; }
}

public class FB_UserInfo
{
    readonly Dictionary<FB_ProfileImageSize, Texture2D> _images = new Dictionary<FB_ProfileImageSize, Texture2D>();

    public string FirstName { get; }
    public string LastName { get; }
    public event Action<FB_UserInfo> OnProfileImageLoaded;

    internal FB_UserInfo(string firstName, string lastName) { FirstName = firstName; LastName = lastName; }

    /// <summary>Null until LoadProfileImage has delivered that size.</summary>
    public Texture2D GetProfileImage(FB_ProfileImageSize size) { return _images.TryGetValue(size, out Texture2D t) ? t : null; }

    /// <summary>Like a download, the picture arrives on the next frame (the game subscribes right after calling this).</summary>
    public void LoadProfileImage(FB_ProfileImageSize size) { SPFacebook.Instance.StartCoroutine(Deliver(size)); }

    IEnumerator Deliver(FB_ProfileImageSize size)
    {
        yield return null;
        _images[size] = new Texture2D(100, 100) { name = FirstName + " " + LastName + " " + size };
        if (OnProfileImageLoaded != null) OnProfileImageLoaded(this);
    }
}

public class SPFacebook : SA_Singleton<SPFacebook>
{
    const string UserId = "1", UserFirstName = "Test", UserLastName = "User";
    static int _posts;

    public static event Action OnInitCompleteAction;
    public static event Action<FB_LoginResult> OnAuthCompleteAction;
    public static event Action<FB_Result> OnUserDataRequestCompleteAction;
    public static event Action<FB_Result> OnPostingCompleteAction;
    public static event Action OnLogOut;

    public bool IsInited { get; private set; }
    public bool IsLoggedIn { get; private set; }
    /// <summary>Null until LoadUserData has answered.</summary>
    public FB_UserInfo userInfo { get; private set; }

    public void Init()
    {
        IsInited = true;
        Debug.Log("Facebook stand-in: initialised");
        if (OnInitCompleteAction != null) OnInitCompleteAction();
    }

    public void Login(params string[] scopes)
    {
        FB_LoginResult result;
        if (!IsInited) result = new FB_LoginResult(null, "Facebook is not initialised", false);
        else
        {
            IsLoggedIn = true;
            Debug.Log("Facebook stand-in: logged in as " + UserFirstName + " " + UserLastName);
            result = new FB_LoginResult(JsonSerializer.Serialize(new Dictionary<string, object> { ["user_id"] = UserId, ["access_token"] = "stand-in-token" }), null, false);
        }
        if (OnAuthCompleteAction != null) OnAuthCompleteAction(result);
    }

    public void Logout()
    {
        IsLoggedIn = false;
        Debug.Log("Facebook stand-in: logged out");
        if (OnLogOut != null) OnLogOut();
    }

    public void LoadUserData()
    {
        FB_Result result;
        if (!IsLoggedIn) result = new FB_Result(null, "not logged in");
        else
        {
            userInfo = new FB_UserInfo(UserFirstName, UserLastName);
            result = new FB_Result(JsonSerializer.Serialize(new Dictionary<string, object> { ["id"] = UserId, ["first_name"] = UserFirstName, ["last_name"] = UserLastName }), null);
        }
        if (OnUserDataRequestCompleteAction != null) OnUserDataRequestCompleteAction(result);
    }

    public void PostImage(string caption, Texture2D image)
    {
        FB_Result result;
        if (!IsLoggedIn)
        {
            Debug.Log("Facebook stand-in: post refused, not logged in");
            result = new FB_Result(null, "not logged in");
        }
        else
        {
            Debug.Log("Facebook post: \"" + caption + "\" with " + (image != null ? "a " + image.width + "x" + image.height + " image" : "no image"));
            result = new FB_Result(JsonSerializer.Serialize(new Dictionary<string, object> { ["id"] = UserId + "_" + ++_posts }), null);
        }
        if (OnPostingCompleteAction != null) OnPostingCompleteAction(result);
    }
}
