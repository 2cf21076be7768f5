/*
 * A selectable language row that checks every frame whether its language code is the one
 * TextManager has active, and shows or hides the check icon to match. select stores the code in
 * Game's gameLanguage and then tells the owning menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageMenuItem : MonoBehaviour {

	public Image iconSelected = null;
	public Text labelLanguage;
	public Game.LanguageData language;
	[HideInInspector]
	public LanguageMenu menu;
    public string activeLanguage = "en";

    private bool _isSelected = false;

    public bool selected { get { return _isSelected; } 
        set { 
			_isSelected = value; 
			iconSelected.gameObject.SetActive(value);
		}
	 }
	
    public string label { set {
			labelLanguage.text = value;
		} 
	}

	void Update() {
		this.refresh();
	}
	
	public void refresh() {
		if (language != null) {
			label = language.name;
            selected = TextManager.get().currentLanguage == language.languageCode;
		}
	}

	public void select() {
		// A row without language data ignores selection.
		if (language == null) {
			return;
		}

		Debug.Log("Selected Language: " + language.name);
		Game.get().gameLanguage = language.languageCode;
		
		if (null != menu) {
			menu.refresh();
		}
	}
}
