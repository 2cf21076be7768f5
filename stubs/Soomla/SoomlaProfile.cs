// Stand-in for the Soomla Profile social plugin (Soomla.Profile): a local sign-in. Login stores a
// local UserProfile for the provider; logout, like, status, story, image, invite and the rating
// page raise the ProfileEvents a finished request raises. With no internet connection, login and
// the social actions raise their failed events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Profile
{
	public class Provider
	{
		public static readonly Provider FACEBOOK = new Provider(0, "facebook");
		public static readonly Provider GOOGLE = new Provider(1, "google");
		public static readonly Provider TWITTER = new Provider(2, "twitter");

		private readonly int _id;
		private readonly string _name;

		private Provider(int id, string name) { _id = id; _name = name; }

		public int toInt() { return _id; }

		public override string ToString() { return _name; }
	}

	public enum SocialActionType { UPDATE_STATUS, UPDATE_STORY, UPLOAD_IMAGE, LIKE, INVITE }

	public class UserProfile
	{
		public Provider Provider;
		public string ProfileId, Email, Username, FirstName, LastName, AvatarLink, Location, Gender, Language, Birthday;
	}

	public static class ProfileEvents
	{
		public static Action OnSoomlaProfileInitialized, OnUserRatingEvent;
		public static Action<UserProfile> OnUserProfileUpdated;
		public static Action<Provider, string> OnLoginStarted, OnLoginCancelled, OnLogoutFailed, OnGetFeedFailed;
		public static Action<UserProfile, string> OnLoginFinished;
		public static Action<Provider, string, string> OnLoginFailed;
		public static Action<Provider> OnLogoutStarted, OnLogoutFinished, OnGetFeedStarted;
		public static Action<Provider, SocialActionType, string> OnSocialActionStarted, OnSocialActionFinished, OnSocialActionCancelled;
		public static Action<Provider, SocialActionType, string, string> OnSocialActionFailed;
		public static Action<Provider, List<string>> OnGetFeedFinished;
	}

	public static class SoomlaProfile
	{
		private const string NoConnection = "No internet connection";
		private static readonly Dictionary<Provider, UserProfile> _profiles = new Dictionary<Provider, UserProfile>();

		private static bool offline { get { return Application.internetReachability == NetworkReachability.NotReachable; } }

		public static void Initialize() { ProfileEvents.OnSoomlaProfileInitialized?.Invoke(); }

		public static void Login(Provider provider, string payload = "")
		{
			ProfileEvents.OnLoginStarted?.Invoke(provider, payload);
			if (offline) {
				ProfileEvents.OnLoginFailed?.Invoke(provider, NoConnection, payload);
				return;
			}
			// Builds the profile from the local user name instead of fetching it from the provider
			// as the real plugin does; ProfileId is the provider name, a dash and that user name.
			UserProfile profile = new UserProfile {
				Provider = provider, ProfileId = provider + "-" + Environment.UserName,
				Username = Environment.UserName, FirstName = Environment.UserName, LastName = ""
			};
			_profiles[provider] = profile;
			ProfileEvents.OnUserProfileUpdated?.Invoke(profile);
			ProfileEvents.OnLoginFinished?.Invoke(profile, payload);
		}

		public static void Logout(Provider provider)
		{
			ProfileEvents.OnLogoutStarted?.Invoke(provider);
			_profiles.Remove(provider);
			ProfileEvents.OnLogoutFinished?.Invoke(provider);
		}

		public static bool IsLoggedIn(Provider provider) { return _profiles.ContainsKey(provider); }

		public static UserProfile GetStoredUserProfile(Provider provider)
		{
			UserProfile profile;
			return _profiles.TryGetValue(provider, out profile) ? profile : null;
		}

		/// <summary>
		/// No request is sent and the content arguments of the public callers are ignored; the real
		/// plugin posts them to the provider, while here only the events fire.
		/// </summary>
		private static void socialAction(Provider provider, SocialActionType action, string payload)
		{
			ProfileEvents.OnSocialActionStarted?.Invoke(provider, action, payload);
			if (offline) ProfileEvents.OnSocialActionFailed?.Invoke(provider, action, NoConnection, payload);
			else ProfileEvents.OnSocialActionFinished?.Invoke(provider, action, payload);
		}

		public static void Like(Provider provider, string pageName) { socialAction(provider, SocialActionType.LIKE, ""); }

		public static void UpdateStatus(Provider provider, string status, string payload = "") { socialAction(provider, SocialActionType.UPDATE_STATUS, payload); }

		public static void UpdateStory(Provider provider, string message, string name, string caption, string description, string link, string pictureUrl, string payload = "")
		{
			socialAction(provider, SocialActionType.UPDATE_STORY, payload);
		}

		public static void UploadImage(Provider provider, string message, string fileName, Texture2D image, string payload = "")
		{
			socialAction(provider, SocialActionType.UPLOAD_IMAGE, payload);
		}

		public static void Invite(Provider provider, string inviteMessage, string dialogTitle, string payload = "")
		{
			socialAction(provider, SocialActionType.INVITE, payload);
		}

		/// <summary>
		/// Only raises the event; the real plugin opens the app's store page.
		/// </summary>
		public static void OpenAppRatingPage() { ProfileEvents.OnUserRatingEvent?.Invoke(); }
	}
}
