// Stand-in for the AdTapsy ads plugin: ShowInterstitial shows and closes an ad at once (OnAdShown);
// without a started session or with no internet connection it raises OnAdFailedToShow.
using System;
using UnityEngine;

public static class AdTapsy
{
	public static Action OnAdShown, OnAdSkipped, OnAdFailedToShow, OnAdClicked;

	private static string _appId;

	public static void StartSessionAndroid(string appId) { _appId = appId; }

	public static void ShowInterstitial()
	{
		if (_appId == null || Application.internetReachability == NetworkReachability.NotReachable) OnAdFailedToShow?.Invoke();
		else OnAdShown?.Invoke();
	}
}
