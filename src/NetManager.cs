/*
 * Talks to one game server at Room_ConstContainer.SERVER_URL by posting forms that carry the
 * device's unique identifier and an action: get, set, everydaybonus or everydaybonusreset. A
 * single NetManager survives scene loads. It is either created on demand by Instance or placed in
 * a scene, and Awake destroys any later duplicate; the surviving one loads progress in Start. Each
 * request coroutine polls its WWW every 0.1 s for about 3 s, then reports through the static
 * events and disposes the request. Bonus replies are key=value pairs joined by '&', read by
 * ParseServerResponse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class NetManager : MonoBehaviour
{
	/// <summary>
	/// Codes the server returns in the error field; GetErrorDescription turns them into Russian log
	/// text.
	/// </summary>
	public enum NetErrorType : int
	{
	    NoError = 0,
	    UnknownError = 1,
	    WrongLoginPassword = 2,
	    LoginExist = 3,
	    EmailExist = 4,
	    EmptyArea = 5,
	    WrongSignature = 6,
	    ClientIDNotExist = 7,
	    WrongParams = 8,
	    IncorrectTourneyID = 9	
	}

	public static Action<bool>						OnLoadingStateChanged;              // Изменение состояния загрузки
	public static Action<string> 					OnProgressLoaded;                   // Прогресс игрока успешно загружен
	public static Action<List<Room.Gift>> 			OnBonusesLoadedSuccess;             // Бонусы успешно загружены
	public static Action 							OnBonusesLoadedFail;                // Бонусы загрузить неудалось

	private static NetManager _instance;
	public static NetManager Instance
	{
		get
		{
			if( _instance == null )
			{
				GameObject go = new GameObject(typeof(NetManager).Name);
				_instance = go.AddComponent<NetManager>();
				DontDestroyOnLoad(go);
			}
			return _instance;
		}
	}

	public bool isCoroutineLoadWorking															// Выполняется ли сейчас корутина загрузки
	{
		get;
		protected set;
	}

	public string currentProgress																// Последний успешно полученный прогресс
	{
		get;
		protected set;
	}

	/// <summary>
	/// The first instance wins; a later one, e.g. a scene copy loaded after Instance already
	/// created one, destroys its whole GameObject.
	/// </summary>
	void Awake()
	{
		if( _instance == null )
		{
			_instance = this;
			DontDestroyOnLoad(this.gameObject);
		}
		else
		{
			Destroy(this.gameObject);
		}
	}

	void Start() 
	{
		// Only the kept instance loads progress, so the get request is sent once.
		if( _instance == this )
		{
			StartCoroutine( StartLoadCoroutine() );
		}
	}
		
	/// <summary>
	/// Static, so callers need no instance; with no network at all the save is dropped without a
	/// log.
	/// </summary>
	public static void SaveProgress(string data)																// Сохранить прогресс игрока
	{
		if( Application.internetReachability != NetworkReachability.NotReachable )
		{
			WWWForm form = new WWWForm();
			form.AddField("data", data );
			form.AddField("imei", SystemInfo.deviceUniqueIdentifier);
			form.AddField("action", "set");
			
			// The request starts as soon as it is constructed; the coroutine only waits for it,
			// logs the reply and disposes it, and is skipped while no instance exists.
			WWW w = new WWW( Room_ConstContainer.SERVER_URL , form);
		
			if( _instance != null )
			{
				_instance.StartCoroutine( _instance.StartSaveCoroutine(w) );
			}
		}
	}

	public void GetBonuses()																					// Запрос бонусов
	{
		StartCoroutine( GetBonusesCoroutine() );
	}

	/// <summary>
	/// The reply is not read, and nothing is reported back to callers.
	/// </summary>
	public void ResetBonuses()																						// Сброс подарков, 
	{
		WWWForm form = new WWWForm();
		form.AddField("imei", SystemInfo.deviceUniqueIdentifier);
		form.AddField("action", "everydaybonusreset");
		
		WWW w = new WWW( Room_ConstContainer.SERVER_URL , form);
	}
	
	IEnumerator StartSaveCoroutine(WWW www)
	{
		// Taking 0.1 off 3.0 per wait gives about 30 waits, so the request has roughly three
		// seconds; a reply that arrives after that is treated as a connection error.
		float time = 3.0f;

		while( !www.isDone && time > 0)
		{
			time -= 0.1f;
			yield return new WaitForSeconds(0.1f);
		}

		if( www.isDone )
		{
			Debug.Log("Save progress result: " + www.text);
		}
		else
		{
			Debug.LogWarning("Error connection");
		}
		www.Dispose();
	}
	
	IEnumerator StartLoadCoroutine()
	{
		// Raised as true before the request and as false after the wait, whether or not the load
		// succeeded.
		isCoroutineLoadWorking = true;
		if( OnLoadingStateChanged != null ) OnLoadingStateChanged(isCoroutineLoadWorking);
		
		WWWForm form = new WWWForm();
		form.AddField("imei", SystemInfo.deviceUniqueIdentifier);
		form.AddField("action", "get");

		WWW www = new WWW( Room_ConstContainer.SERVER_URL , form);


		float time = 3.0f;
				
		while( !www.isDone && time > 0 )
		{
			time -= 0.1f;
			yield return new WaitForSeconds(0.1f);
		}

		isCoroutineLoadWorking = false;
		if( OnLoadingStateChanged != null ) OnLoadingStateChanged(isCoroutineLoadWorking);

		// Success needs both completion and an empty error; only then is currentProgress replaced,
		// so on failure it keeps its previous value.
		if( www.isDone && string.IsNullOrEmpty(www.error) )
		{
			currentProgress = www.text;
			if( OnProgressLoaded != null ) OnProgressLoaded(www.text);
		}
		else
		{
			Debug.LogWarning("Error connection");
		}
		www.Dispose();
	}

	IEnumerator GetBonusesCoroutine()																		// Проверка бонусов
	{
		WWWForm form = new WWWForm();
		form.AddField("imei", SystemInfo.deviceUniqueIdentifier);
		form.AddField("action", "everydaybonus");
		
		WWW www = new WWW( Room_ConstContainer.SERVER_URL , form);
		
		
		float time = 3.0f;

		while( !www.isDone && time > 0 )
		{
			time -= 0.1f;
			yield return new WaitForSeconds(0.1f);
		}

		// Only completion is checked here, unlike the load, so the body is parsed even when WWW
		// reports an error.
		if( www.isDone )
		{
			Dictionary<string, string> dic = ParseServerResponse(www.text);
			
			// ok=1 means success; a missing ok or any other value goes to the error branch.
			if( dic != null && dic.ContainsKey("ok") && dic["ok"] == "1" )
			{
				Debug.Log("Correct loading bonuses");
				List<Room.Gift> gifts = new List<Room.Gift>();
				// The first gift gets index 0 and falls back to Coins and a count of 0 when its
				// keys are absent.
				Room.Gift gift = new Room.Gift(0, dic.ContainsKey("bonustype") ? Room_EnumsContainer.String_To_Room_BonusType(dic["bonustype"]) : Room_BonusType.Coins, dic.ContainsKey("bonuscount") ? Convert.ToInt32(dic["bonuscount"]) : 0);
				gifts.Add(gift);

				string bonustype = "nextbonustype";
				string bonuscount = "nextbonuscount";

				int next = 1;

				// Further gifts come from nextbonustype1 with nextbonuscount1, then
				// nextbonustype2, and so on until a type key is missing; e.g. a reply with ok=1,
				// bonuscount=5, nextbonustype1 and nextbonuscount1=10 yields two gifts with
				// indices 0 and 1. Each numbered type needs its count key as well, or the lookup
				// throws.
				while(dic.ContainsKey(bonustype + next.ToString()))
				{
					gift = new Room.Gift(next, Room_EnumsContainer.String_To_Room_BonusType(dic[bonustype + next.ToString()]), Convert.ToInt32(dic[bonuscount + next.ToString()]));
					gifts.Add( gift );
					next += 1;
				}

				if( OnBonusesLoadedSuccess != null )
				{
					OnBonusesLoadedSuccess(gifts);
				}

			}
			else
			{
				// nodata marks a daily gift that was already used; this case and a server error
				// both end in OnBonusesLoadedFail and differ only in the log.
				if( !dic.ContainsKey("nodata") )
				{
					// A code missing from NetErrorType, or UnknownError itself, falls to the
					// default text.
					string error = dic.ContainsKey("error") ? GetErrorDescription( (NetErrorType)Convert.ToInt32(dic["error"]) ) : "Неизвестная ошибка";
					Debug.Log("Loading bonuses error: " + error);
					if( OnBonusesLoadedFail != null ) OnBonusesLoadedFail();
				}
				else
				{
					Debug.Log("Gift was used early");
					if( OnBonusesLoadedFail != null ) OnBonusesLoadedFail();
				}
			}
		}
		else
		{
			Debug.LogWarning("Loading bonuses error: Problems with connection.");
			if( OnBonusesLoadedFail != null ) OnBonusesLoadedFail();
		}
		www.Dispose();
	}

	private Dictionary<string, string> ParseServerResponse(string s)
	{
		Dictionary<string, string> d = new Dictionary<string, string>();
		s = s.Trim();

		// E.g. "ok=1&error=2" becomes {ok: 1, error: 2}; a piece without '=' or with more than one
		// is dropped, an empty reply gives an empty dictionary rather than null, and a repeated
		// key makes Add throw.
		string[] words = s.Split(new char[]{'&'});
		
		foreach(var w in words)
		{
			var arr = w.Split(new char[]{'='});
			
			if( arr.Length == 2 )
			{
				d.Add(arr[0], arr[1]);
			}
		}
		
		return d;
	}
	
	private string GetErrorDescription(NetErrorType type)
	{
		switch (type) 
		{
		case NetErrorType.NoError:				return "Ошибки нет";
		case NetErrorType.WrongLoginPassword:	return "Неправильный логин/пароль";
		case NetErrorType.LoginExist:			return "Пользователь с таким логином уже существует";
		case NetErrorType.EmailExist:			return "Пользователь с таким Email уже существует";
		case NetErrorType.EmptyArea:			return "Заполнены не все поля";
		case NetErrorType.WrongSignature:		return "Неправильная сигнатура";
		case NetErrorType.ClientIDNotExist:		return "Переданный Client ID не существует";
		case NetErrorType.WrongParams:			return "Переданы не все параметры события";
		case NetErrorType.IncorrectTourneyID:	return "Такой турнир не существует";
		default: return "Неизвестная ошибка";
		}
	}
}
