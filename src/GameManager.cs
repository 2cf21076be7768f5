/*
 * Keeps the client id and version level in PlayerPrefs and registers the client over HTTP.
 * Registration sends the platform, the game version and any existing id, parses the JSON reply,
 * stores client_id and payload, then refreshes the features that depend on the version. Version
 * checks compare the numeric values of the enum.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using Extensions;

public class GameManager:MonoBehaviour{
    /// <summary>
    /// The comparison helpers use these numbers, so Incentivized outranks Standard by value.
    /// </summary>
    public enum ClientVersion {
        Clean = 0,
        Standard = 1,
        Incentivized = 127,
		IncentivizedPlus = 142
    }
    public ClientVersion defaultClientVersion;
    public static ClientVersion defaultVersion = ClientVersion.Standard;
    public string registrationUrl = string.Empty;

    private static string CLIENT_STORAGE_KEY = "CLIENT_UUID";
    private static string CLIENT_VERSION_KEY = "CLIENT_VERSION";

    public static string clientID {
        get { 
            return PlayerPrefs.GetString(CLIENT_STORAGE_KEY, null);
        }
    }
    public static ClientVersion clientVersion {
        // Falls back to defaultVersion when nothing is stored; Awake replaces that default with
        // the inspector value.
        get { return (ClientVersion)PlayerPrefs.GetInt(CLIENT_VERSION_KEY,(int)defaultVersion); }
    }

    public static bool isVersionGreaterOrEqual(ClientVersion ver) {
        return clientVersion >= ver;
    }
    public static bool isVersionGreater(ClientVersion ver) {
        return clientVersion > ver;
    }
    public static bool isVersionLessOrEqual(ClientVersion ver) {
        return clientVersion <= ver;
    }
    public static bool isVersionLess(ClientVersion ver) {
        return clientVersion < ver;
    }

    /// <summary>
    /// GetString returns the null default when the key is absent, so an id is present only after a
    /// registration reply has stored one.
    /// </summary>
    public static bool isRegistered { get { return (null != clientID); } }

    private void Awake() {
        defaultVersion = defaultClientVersion;
        loadVersionData ();
    }
    private void Start() {

    }

    public void removeClientCredentials() {
        PlayerPrefs.DeleteKey (CLIENT_STORAGE_KEY);
    }

	public void registerClient(bool force=false){
        // force re-registers even when an id exists, and that id is then sent along with the
        // request.
        if (!isRegistered ||force) {
            StartCoroutine (_runClientRegistration());
        }
	}
	private IEnumerator _runClientRegistration(){
        string OS = UnityEngine.Application.platform.ToString();
        Dictionary<string,string> prms = new Dictionary<string, string> {
            {"os",OS},
            {"version",Game.get().versionString}
        };
        if (clientID != null && string.Empty != clientID) {
            prms["client"] = clientID;
        }
        
        // Joins with & when the URL already carries a query string.
        string url = this.registrationUrl + ( this.registrationUrl.Contains("?") ? "&" : "?" ) + prms.ToQueryString();

        Debug.Log( "URL: " + url );
        
        WWW www = new WWW(url);
        yield return www;

        if (www.text != null) {
            Debug.Log( "Server Response: " + www.text );
            
            JSONNode data = JSON.Parse( www.text );
            if ( null != data ){
                Debug.Log( "JSON Data: " + data.ToString() );
                _setupClientFromResponse( data );
            } else {
                Debug.Log( "Failed to parse JSON response" );
            }
        }
        www.Dispose();
    }
    
    private void _setupClientFromResponse( JSONNode data ){
        // store client id
        string id = data["client_id"];
        if (id != null) {
            PlayerPrefs.SetString (CLIENT_STORAGE_KEY,id );
        }
        // store version data
        int vdata = data["payload"].AsInt;
        // Stores the version only when the reply contains payload, so an absent field keeps the
        // previous level.
        if ((string)data["payload"] != null) {
            PlayerPrefs.SetInt(CLIENT_VERSION_KEY, vdata );
        }
        loadVersionData();
    }
    
    private void loadVersionData() {
        GameFeature.changed = true;
        // FindObjectsOfTypeAll also returns inactive objects, which run no Update and would miss
        // the flag, so a hidden feature can become visible here.
        foreach (GameFeature feature in Resources.FindObjectsOfTypeAll(typeof(GameFeature))) feature.refresh();
        AppPromotionIndicator.changed = true;
    }
}
