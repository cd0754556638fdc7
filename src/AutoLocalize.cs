using UnityEngine;

using SmartLocalization;

/// <summary>
/// AutoLocalize
/// 
/// use:
/// - put this script in a UI element (eg: Text)
/// </summary>
public class AutoLocalize : MonoBehaviour {
	void Start() {
		LanguageManager languageManager = LanguageManager.Instance;

		// Any system language other than Spanish falls back to English.
		if (languageManager.GetSystemLanguageEnglishName() == "Spanish")
			languageManager.ChangeLanguage("es");
		else
			languageManager.ChangeLanguage("en");
			
		// The GameObject's name is used as the localization key, so renaming the object changes
		// which text is shown.
		GetComponent<UnityEngine.UI.Text>().text = languageManager.GetTextValue(name);
	}
}
