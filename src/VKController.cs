/*
 * Wraps the VK plugin: login, loading the user's name and avatar, logout, and sharing a screenshot
 * with text, with each outcome reported through static events. One instance is kept across scenes
 * and is loaded from a prefab when Instance is first read. After login, OnAuth sets
 * IsAuntificated, stores a "VK" flag of 1 in PlayerPrefs and calls users.get. OnUserInfoUpload
 * then fills the name and starts the avatar download, and Logout clears all of it and writes 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.playGenesis.VkUnityPlugin;
using UnityEngine;

public class VKController : MonoBehaviour
{
	#region PROPERTIES

	public static bool IsAuntificated{get;protected set;}
	public static Action<bool>	OnAuthComplete;
	public static Action		OnSocialLogout;
	public static Action<bool>	OnSharingComplete;
	public static Action		OnAvatarUpdate;

	private static VKController _instance;
	/// <summary>
	/// Returns the _instance that the prefab's own Awake sets during Instantiate, or null when the
	/// prefab is missing.
	/// </summary>
	public static VKController Instance
	{
		get
		{
			if( _instance == null )
			{
				UnityEngine.Object obj = Resources.Load(Room_ConstContainer.VKCONTROLLER_PREFAB_PATH);
				
				if( obj == null )
				{
					Debug.LogWarning("VKController prefab not exist on path: Room/Prefabs/VKController");
					return null;
				}

				GameObject client = Instantiate(obj) as GameObject;
				client.name = "VKController";

				return _instance;
			}
			else return _instance;
		}
	}

	public string userName{get;protected set;}
	public string userSurname{get;protected set;}
	public Texture avatar{get;protected set;}

	VkApi _vkapi;
	#endregion

	#region START & INITIALIZATION	
	void Awake ()
	{
		if( _instance == null )
		{
			_instance = this;
			_vkapi = VkApi.VkApiInstance;
			DontDestroyOnLoad(this.gameObject);
		}
		else if( _instance != this )
		{
			Destroy(this.gameObject);
		}
	}

	void Start()
	{
		_vkapi = VkApi.VkApiInstance;
	}
	#endregion

	#region API METHODS
	public void Login()
	{
		_vkapi = VkApi.VkApiInstance;

		// An existing session skips the plugin's login and goes straight to fetching user info.
		if (_vkapi.IsUserLoggedIn)
		{
			OnAuth();
			return;
		}
		
		
		// Taken off first, so a login after a logout answers once.
		_vkapi.LoggedIn-= OnAuth;
		_vkapi.LoggedIn+= OnAuth;
		_vkapi.Login ();
	}

	public void Logout()
	{
		Debug.Log("VK LOGOUT");
		PlayerPrefs.SetInt("VK", 0);
		PlayerPrefs.Save();

		_vkapi.Logout();
		// Clearing the token and the plugin's flag makes the next Login go through the full login
		// flow.
		VkApi.CurrentToken.access_token = string.Empty;
		_vkapi.IsUserLoggedIn = false;
		IsAuntificated = false;
		userName = userSurname = string.Empty;
		avatar = null;
		if( OnSocialLogout != null ) OnSocialLogout();
	}


	public void PostScreenshot(byte[] texture, string text)
	{
		// When no user is logged in nothing happens, and OnSharingComplete does not fire.
		if (_vkapi.IsUserLoggedIn)
		{
			var attachments = new List<ShareImage>();
			var image = new ShareImage ()
			{
				data = texture,
				imageName = "Screenshot.png",
				imagetype = ImageType.Png
			};
			attachments.Add(image);
			var share = new VKShare(OnShareFinished, text, attachments, "http://vk.com/pet_game_community");
			share.Share ();
		}
	}
	#endregion

	#region PRIVATE METHODS
	private void OnShareFinished (VKRequest resp)
	{
		// A response whose error object has no error_code is counted as success.
		bool result = resp.error == null || resp.error.error_code == null;
		Debug.Log (result ? "Sharing VK is succesfull" : "Sharing VK error\n" + resp.error);

		if( OnSharingComplete != null )
			OnSharingComplete (result);
	}

	void OnAuth ()
	{
		PlayerPrefs.SetInt("VK", 1);
		PlayerPrefs.Save();

		IsAuntificated = true;
		string req = "users.get?user_ids=" + VkApi.CurrentToken.user_id + "&fields=photo_100";
		_vkapi.Call(new VKRequest{url = req, CallBackFunction = OnUserInfoUpload});
	}

	void OnUserInfoUpload(VKRequest resp)
	{
		if (resp.error != null)
		{
			Debug.Log("Upload VK user Info error\n" + resp.error);
		}
		else
		{
			var data = com.playGenesis.VkUnityPlugin.MiniJSON.Json.Deserialize(resp.response) as Dictionary<string,object>;
			// Expects the users.get shape: a top-level "response" list whose first entry is the
			// user; an empty list leaves the name unchanged and starts no avatar load.
			var users = (List<object>)data["response"];
			if (users.Count >0)
			{
				var user = VKUser.Deserialize(users[0]);
				userName = user.first_name;
				userSurname = user.last_name;
				StartCoroutine(LoadAvatarCoroutine(user.photo_100));
			}
			IsAuntificated = true;
		}
		// OnAuth already set IsAuntificated, so this reports true even when the info request
		// failed.
		if( OnAuthComplete  != null ) OnAuthComplete(IsAuntificated);
	}

	IEnumerator LoadAvatarCoroutine(string url)
	{
		WWW www =new WWW (url);
		yield return www;
		// On failure the previous avatar stays, and OnAvatarUpdate does not fire.
		if (www.isDone && string.IsNullOrEmpty(www.error))
		{
			avatar =www.texture;
			if( OnAvatarUpdate != null ) OnAvatarUpdate();
		}
		else
		{
			Debug.LogWarning("Upload VK avatar error\n" + www.error);
		}
		yield break;
	}		
	#endregion
}
