/*
 * Fills the attached UILabel with the localized text for key on Start. While enabled, it refreshes
 * whenever LocalizationManager raises OnLanguageChanged.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LocalizationLabel : MonoBehaviour {
	public string key;
	[SerializeField]
	private UILabel _label;

	void Start() {
		Init();
		UpdateLabel();		
	}
	
	/// <summary>
	/// The handler is removed in OnDisable, so inactive labels are skipped and the static event
	/// keeps no reference to disabled components.
	/// </summary>
	void OnEnable() {
		LocalizationManager.OnLanguageChanged += UpdateLabel;		
	}

	void OnDisable() {
		LocalizationManager.OnLanguageChanged -= UpdateLabel;
	}

	/// <summary>
	/// The language argument is ignored and the text is read again from the manager; the default
	/// value lets Start call it with no argument.
	/// </summary>
	void UpdateLabel(SystemLanguage language = SystemLanguage.Unknown) {
		MiniGameHelper.SetUILabelText(this._label, LocalizationManager.Instance.GetText(key));
	}

	void Init() {
		if(_label == null) {
			_label = GetComponent<UILabel>();
		}
	}
}
