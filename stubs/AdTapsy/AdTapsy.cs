// Stand-in for the AdTapsy ads plugin: ShowInterstitial shows an ad (OnAdShown) and the player closes
// it at once (OnAdSkipped); a session started for the other platform serves no ads, and without a
// session or with no internet connection it raises OnAdFailedToShow.
using System;
using UnityEngine;

public static class AdTapsy
{
	public static Action OnAdShown, OnAdSkipped, OnAdFailedToShow, OnAdClicked;

	private static string _appId;

	public static void StartSessionAndroid(string appId) { _appId = Application.platform == RuntimePlatform.IPhonePlayer ? null : appId; }

	public static void StartSessionIOS(string appId) { _appId = Application.platform == RuntimePlatform.IPhonePlayer ? appId : null; }

	public static void ShowInterstitial()
	{
		if (_appId == null || Application.internetReachability == NetworkReachability.NotReachable) OnAdFailedToShow?.Invoke();
		else {
			OnAdShown?.Invoke();
			OnAdSkipped?.Invoke();
		}
	}
}
