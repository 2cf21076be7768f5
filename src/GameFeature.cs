/*
 * Shows or hides its GameObject depending on whether the stored client version reaches
 * featureLevel. A shared static flag makes every active instance refresh in Update, and it is
 * cleared in LateUpdate, which runs after every Update of the frame.
 */
using UnityEngine;

public class GameFeature:MonoBehaviour {
    public static bool changed = false;
    public GameManager.ClientVersion featureLevel = GameManager.ClientVersion.Incentivized;

    private void Awake() {

    }
    private void Start() {
		refresh ();
    }
    private void Update() {
		if (changed) {
			refresh();
		}
    }
    private void LateUpdate() {
        changed = false; // reset
    }
    public void refresh() {
        bool enable = GameManager.isVersionGreaterOrEqual(featureLevel);
        this.gameObject.SetActive(enable);
    }
}
