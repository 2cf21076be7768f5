/*
 * Keeps its GameObject active only in debug builds, checked once at Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugItem : MonoBehaviour {

	void Awake () {
		this.gameObject.SetActive(Debug.isDebugBuild);
	}

	void Update () {
	}
}
