using UnityEngine;
using UnityEngine.UI;

public class MovesLimitInidicator : MonoBehaviour {
	public Text labelCounter;
	[HideInInspector]
	public int movesLeft;
	public Color colorDefault;
	public Color colorCritical;
	public int criticalLimit = 3;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {	
		labelCounter.text = "" + movesLeft;
		labelCounter.color = (movesLeft <= criticalLimit)?colorCritical:colorDefault;
	}
}
