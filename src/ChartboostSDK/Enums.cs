/*
 * Chartboost options and error codes, covering how ads treat the status bar and why an ad
 * impression failed to show.
 */
namespace ChartboostSDK {

	public enum CBStatusBarBehavior {
		Ignore,
		RespectButtons,
		Respect
	}
	
	public enum CBImpressionError
	{
		Internal = 0,               // Internal error
		InternetUnavailable = 1,    // Chartboost internet connection unavailable
		TooManyConnections = 2,     // Too many connections by chartboost to carry on with the request
		WrongOrientation = 3,       // Wrong orientation
		FirstSessionInterstitialsDisabled = 4,
		NetworkFailure = 5,     // Unable to reach server
		NoAdFound = 6,     // Chartboost SDK not able to find ad
		/// <summary>
		/// The codes are set explicitly and none is 7, so casting 7 to this type gives an unnamed
		/// value.
		/// </summary>
		ImpressionAlreadyVisible = 8,     // Interstitial Already on screen
		NoHostActivity = 9,     // No Host Activity
		UserCancellation = 10,
		InvalidLocation = 11,     // Invalid Location
		VideoUnAvailable = 12,
		VideoIdMissing = 13,
		ErrorPlayingVideo = 14,
		InvalidResponse = 15,
		AssetsDownloadFailure = 16,
		ErrorCreatingView = 17,
		ErrorDisplayingView = 18,
	}
}
