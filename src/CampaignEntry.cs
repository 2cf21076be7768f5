/*
 * Calls the OnSelected delegate when this object's collider is clicked and released, and does
 * nothing if no delegate is assigned.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class CampaignEntry : MonoBehaviour {

	public delegate void Action();

	public Action OnSelected;

	void Start () {
	}

	void Update () {
	}

	void OnMouseUpAsButton() {
		if (OnSelected != null) {
			OnSelected();
		}
	}
}
