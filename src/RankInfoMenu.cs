using UnityEngine;
using UnityEngine.UI;

public class RankInfoMenu : MonoBehaviour {
	public Text labelRank;
	public Image imageRankIcon;

	// Use this for initialization
	void Start () {	
	}
	
	// Update is called once per frame
	void Update () {	
	}
}
