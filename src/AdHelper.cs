/*
 * Keeps one AdHelper: Start records the scene's instance, and Instance, when none is recorded,
 * adds one to a new GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdHelper : MonoBehaviour {

	public AdHelper ()
	{
	}

	#region singleton
	
	private static AdHelper instance = null;
    private void Start()
    {
        instance = this;
    }
	public static AdHelper Instance {
		
		get {
			if (null == instance) {
				var gobj = new GameObject("AdHelper");
				instance = (AdHelper)gobj.AddComponent(typeof(AdHelper));
			}
			return(instance);
		}
	}
	
	#endregion 
}
