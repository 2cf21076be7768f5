/*
 * Builds one LanguageMenuItem per enabled language under listLanguages the first time Start runs,
 * and gives each item a back-reference so a selection calls refresh. refresh pushes TextManager's
 * current language into every item and then sends the main menu back one screen.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class LanguageMenu : MonoBehaviour {

	public GameObject listLanguages = null;
	public GameObject languageItemPrefab = null;
    private bool _isLoaded = false;

 	private List<LanguageMenuItem> options = new List<LanguageMenuItem>();
	
   
	// Use this for initialization
	void Start () {
        // The flag stops a second Start-time build from duplicating the rows.
        if (!_isLoaded)
        {
            loadOptions();
            _isLoaded = true;
        }
	}
		
	// Update is called once per frame
	void Update () {
	
	}

    void OnEnable()
    {
    }

	void loadOptions() {
        Game.LanguageData[] langs = Game.get().languages;

		Vector3 pos = Vector3.zero;

		// options is cleared so it holds only the rows created by this build.
		options.Clear();
        foreach(Game.LanguageData language in langs) {
            if (!language.enabled)
            {
                continue;       // skip hidden items
            }

			GameObject entryObject = Instantiate(languageItemPrefab, pos, Quaternion.identity) as GameObject;
			entryObject.transform.SetParent(listLanguages.transform);
			entryObject.transform.localScale = Vector3.one;

			// assign data to item model
			LanguageMenuItem p = entryObject.GetComponent<LanguageMenuItem>();
            p.language = language;
			p.menu = this;
            p.refresh();
			options.Add(p);
		}
	}

	public void refresh() {
        foreach (LanguageMenuItem p in options) {
            p.activeLanguage = TextManager.get().currentLanguage;
        }

        Game.get().mainMenu.back();
	}
}
