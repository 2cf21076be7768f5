/*
 * Loads localization files from Resources/Languages, caches each one as a key-to-text Hashtable
 * and answers lookups with fallback. A singleton is created on demand and survives scene loads,
 * and a scene instance's Awake replaces it. LoadBestLanguage picks the language from the system
 * language through langCodeMapping, or uses languageDebug in the editor. GetText searches the
 * requested table and then the fallback table, and finally returns the fallback argument,
 * "[MISSING]" in the editor or an empty string. SetText and SaveLanguage let tools edit a table
 * and write it back as key/value line pairs.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

using UnityEngine;
using UnityEngine.UI;

public class TextManager : MonoBehaviour
{
    // Conversion from language code to filename language code @see device language setting for language code identifier
    public static Dictionary<string, string> langCodeMapping = new Dictionary<string, string>
    {
        {"English", "en"},
        {"German", "de"},
        {"Russian", "ru"},
        {"Belarusian", "ru"},
    };

    /// <summary>
    /// Holds the singleton. Awake sets it, or Instance creates it on first access.
    /// </summary>
    private static TextManager instance;
    // If this language can not be loaded, use this instead
    public string languageFallback = "en";
    // Use this language in the editor for testing
    public string languageDebug = "en";
    public string langFileEnding = ".txt";
    // Latest loaded localization file
    private string activeLanguage = "en";
    public string currentLanguage { get { return activeLanguage; }}
    private Hashtable activeLanguageTable;
    // Already loaded localization files
    private Dictionary<string, Hashtable> loadedLanguages = new Dictionary<string, Hashtable>();

    private static TextManager Instance
    {
        get
        {
            if (instance == null)
            {
                // The created GameObject is marked DontDestroyOnLoad, so the same instance
                // survives scene changes.
                GameObject go = new GameObject("Default TextManager");
                DontDestroyOnLoad(go);
                instance = (TextManager)go.AddComponent(typeof(TextManager));
            }

            return instance;
        }
    }

    public static TextManager GetInstance()
    {
        return TextManager.Instance;
    }

    public static TextManager get()
    {
        return TextManager.Instance;
    }

    void Awake()
    {
        // The most recently awoken TextManager replaces any earlier instance.
        instance = this;
    }

    private TextManager() { }

    public string getSystemLanguage()
    {
        return Application.systemLanguage.ToString();
    }

    public string getLanguageCodeFromLanguage(string lang)
    {
        // Keys are names from Application.systemLanguage. For example, "Belarusian" maps to "ru",
        // while an unmapped name such as "French" returns languageFallback.
        if (langCodeMapping.ContainsKey(lang)){
            return langCodeMapping[lang];
        }

        return languageFallback;
    }

    public void LoadBestLanguage()
    {
        string lang = getBestLanguage();
        // In the editor, languageDebug always overrides the device language.
        if (Application.isEditor) {
            lang = languageDebug;
        }

        setLanguage(lang);
    }

    public string getBestLanguage()
    {
        // Load specific language by device settings
        string lang = getSystemLanguage();
        Debug.Log("System Language: "+lang);
        lang = getLanguageCodeFromLanguage(lang);
        Debug.Log("Language Code: "+lang);

        return lang;
    }

	public bool LoadLanguage(string filename = "en") {
        // Loading is skipped for any cached table, including empty tables added by
        // getOrCreateLanguageTable.
        if (loadedLanguages.ContainsKey(filename)){
            return true;
        }

        string path = "Languages/" + filename;
        // Resources.Load paths take no file extension, so filename must not include one.
        TextAsset langFile = (TextAsset)Resources.Load(path, typeof(TextAsset));
        if (langFile == null) {
            Debug.Log(path + " file not found.");
            return false;
        }

        Hashtable table = new Hashtable();

        System.IO.StringReader reader = new System.IO.StringReader(langFile.text);
        // The file is read as alternating lines, a key and then its value, and reading stops at
        // the first missing line. For example, the lines TITLE, Hello, BYE give {TITLE: Hello},
        // and the unpaired BYE is dropped.
        while (true)
        {
            string key = reader.ReadLine();
            string value = reader.ReadLine();
            if (key != null && value != null)
            {
                // For a duplicate key, the first value is kept and the later one is only logged.
                if (!table.ContainsKey(key))
                {
                    table.Add(key, value);
                }
                else
                {
                    Debug.Log("WARNING: Duplicate key in Localization file: " + filename);
                }
            }
            else break;
        }
        reader.Close();

        loadedLanguages[filename] = table;

        return true;
    }

    public bool SaveLanguage(string filename) {
        // Fallback is turned off so a missing table is never saved under another language's name.
        Hashtable table = getLanguageTable(filename, false);
        if (table == null){
            return false; // not found
        }

        string path = Application.dataPath + "/Resources/Languages/" + filename + langFileEnding;
        using (StreamWriter writer = new StreamWriter(path))
        {
            foreach (string key in table.Keys)
            {
                string value = (string)table[key];
                // Keys with null or empty values are left out of the file.
                if (value != null && string.Empty != value) {
                    writer.WriteLine(key);
                    writer.WriteLine(value);
                }

            }
        }

        return true;
    }


    private Hashtable getLanguageTable(string lang, bool useFallback = true) {
        if (LoadLanguage(lang)){
            return loadedLanguages[lang];
        }
        else if (lang != languageFallback && useFallback) {
            // This fallback runs at most once. When the fallback language itself fails, lang
            // equals languageFallback and the result is null.
            return getLanguageTable(languageFallback);
        }

        return null;
    }


    private Hashtable getOrCreateLanguageTable(string lang) {
        Hashtable table = getLanguageTable(lang, false);
        if (table == null){    // Create it
            table = new Hashtable();
            // The new empty table is cached, so SetText can fill a language that has no file yet.
            loadedLanguages[lang] = table;
        }

        return table;
    }

    public string setLanguage(string lang){
        if (LoadLanguage(lang)) {
            activeLanguage = lang;
        } else {
            // If the requested file cannot be loaded, activeLanguage becomes languageFallback, and
            // that fallback is not loaded at this point.
            activeLanguage = languageFallback;
        }

        return activeLanguage;
    }

 
    public string GetText(string key){
        return GetText(key, activeLanguage, null);
    }

    public string GetText(string key, params string[] variables){
        string t = GetText(key, activeLanguage, null);
        for (int i = 0; i<variables.Length; i++) {
            // Each '%' is replaced in turn by the next variable. For example, "Level % of %" with
            // ("3", "10") gives "Level 3 of 10". Extra variables are ignored once no '%' is left.
            int findIndex = t.IndexOf('%');
            if (findIndex >= 0) {
                t = t.Remove(findIndex, 1);
                t = t.Insert(findIndex, variables[i]);
            }
            else {
                break;
            }
        }

        return t;
    }

    // Returns the text in the language code specified. If not found returns the fallback language text
    public string GetText(string key, string lang, string fallback = null)
    {
        Hashtable table = getLanguageTable(lang);
        if (table == null || !table.ContainsKey(key)) {
            // A key missing from a non-fallback language is looked up again in the fallback
            // language.
            if (lang != languageFallback) {        // could not load this language ? Use fallback language
                return GetText(key, languageFallback, fallback);
            } 
            else {      // Fallback language not found either -> return fallback text or [MISSING]
                return (fallback != null) ? fallback : Application.isEditor ? "[MISSING]" : string.Empty;
            }
        }

        string text = (string)table[key];
        // Files store line breaks as the two characters backslash and n, which become real
        // newlines here.
        text = text.Replace("\\n", Environment.NewLine);

        return text;
    }

    public string GetText(string key, Dictionary<string,object> vars, string marker = "%") {
        string t = GetText(key);

        foreach (string varKey in vars.Keys){
            // Each key is wrapped in the marker. For example, "Got %count% coins" with {count: 5}
            // becomes "Got 5 coins".
            t = t.Replace(marker + varKey + marker, string.Empty + vars[varKey]);
        }

        return t;
    }


    public bool SetText(string key, string text, string lang)
    {
        if (lang == null){
            return false;
        }
    
        Hashtable table = getOrCreateLanguageTable(lang);
        if (table == null) {
            return false;
        } else {
            // Real newlines are turned back into backslash-n, the reverse of GetText, so each
            // value stays on one line when saved.
            text = text.Replace(Environment.NewLine, "\\n");
            table[key] = text;
            return true;
        }
    }

}
