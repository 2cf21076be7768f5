// Stand-in for the Facebook SDK calls (FB, FBResult, Facebook.HttpMethod): FB.IsLoggedIn follows
// the Facebook sign-in of the Soomla stand-in, and FB.API answers its callback at once: a new
// object id without error, or an error when not signed in or without an internet connection.
using System;
using System.Collections.Generic;
using Soomla.Profile;
using UnityEngine;

namespace Facebook
{
	public enum HttpMethod { POST }
}

public class FBResult
{
	public string Text;
	public string Error;
}

public static class FB
{
	private static int _lastId;

	public static bool IsLoggedIn { get { return SoomlaProfile.IsLoggedIn(Provider.FACEBOOK); } }

	public static void API(string query, Facebook.HttpMethod method, Action<FBResult> callback, Dictionary<string, string> formData = null)
	{
		FBResult result = new FBResult();
		if (!IsLoggedIn) result.Error = "Not logged in";
		else if (Application.internetReachability == NetworkReachability.NotReachable) result.Error = "No internet connection";
		else result.Text = "{\"id\":\"" + (++_lastId) + "\"}";
		Debug.Log("FB.API " + method + " " + query + " -> " + (result.Error ?? result.Text));
		if (callback != null) callback(result);
	}
}
