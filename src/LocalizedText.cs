using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LocalizedText : MonoBehaviour {
	public string textID;
	public string languageFile;
	public bool useLanguageFile;

	private static bool _languageLoaded = false;

	void Awake() {
		if( ! _languageLoaded) {
			_languageLoaded = true;
		}
		Game.loadPreferredLanguage();
		loadText();
	}
	void loadText() {
		if(useLanguageFile) {
			string langFull = languageFile + "_" +TextManager.get().currentLanguage;
			refreshText(langFull);
		} else {
			refreshText();
		}
	}
	void OnEnable() { 
		// HACK: localized text is probably instantiated on level start,
		// so then load it now in OnEnable where the language was already loaded by the Game
		loadText();
	}
	public void refreshText(string lang = null) {
		// using textID (refered to the local textID property in unity editor)
		TextManager tm = TextManager.GetInstance();
		if(textID != string.Empty) {
			Text checktext = GetComponent<Text>();
			if(null == checktext) {
				// possibly was immediately deleted...
				return;
			}
			string txt = (null != lang) ? tm.GetText(textID, lang) : tm.GetText(textID);
			checktext.text = txt;
		}
	}
}
