/*
 * Holds one localization dictionary for the current language behind a persistent singleton. The
 * dictionary loads lazily on the first GetText call and reloads whenever currentLanguage is set,
 * which then raises OnLanguageChanged so listeners can refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalizationManager : MonoBehaviour {
	public static System.Action<SystemLanguage> OnLanguageChanged;
	private static LocalizationManager _instance;
	public static LocalizationManager Instance {
		get {
			if(_instance == null) {
				// AddComponent runs Awake right away, and Awake stores the new component in
				// _instance, so later calls return it.
				return new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
			}
			return _instance;
		}
	}
	
	private Dictionary<string, string> _dicLocalization;
	
	private SystemLanguage _currentLanguage = SystemLanguage.Unknown;
	public SystemLanguage currentLanguage {
		get {
			return _currentLanguage;
		}
		// Setting the language always reloads and notifies, even when the value has not changed.
		set {
			_currentLanguage = value;
			LoadLocalization();
			if(OnLanguageChanged != null) OnLanguageChanged(_currentLanguage);
		}
	}
	
	void Awake() {
		if(_instance == null) {
			_instance = this;
			// The starting language comes from the device; unsupported languages become EN inside
			// DataLoader.LoadLocalization.
			_currentLanguage = Application.systemLanguage;
			DontDestroyOnLoad(_instance);
		}
		else if(_instance != this) {
			// Only the duplicate component is destroyed, not its GameObject.
			Destroy(this);
		}
	}

	public string GetText(string key) {
		if(_dicLocalization == null) LoadLocalization();
		
		// Unknown keys give an empty string instead of throwing.
		return _dicLocalization.ContainsKey(key) ? _dicLocalization[key] : string.Empty;
	}
	
	void LoadLocalization() {
		DataLoader.LoadLocalization(out _dicLocalization, _currentLanguage);
	}
}
