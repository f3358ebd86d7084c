// Stand-in for the ad services: Unity Ads (UnityEngine.Advertisements), Google Mobile Ads banners
// (GoogleMobileAds.Api) and the ironSource SDK. Videos are always ready and play for a few seconds
// of game time, then report that they finished; banners load on the next frame.
using System;

namespace UnityEngine.Advertisements
{
	/// <summary>
	/// Fakes ads with timers. Show and showRewardedVideo report success through vp_Timer after
	/// VideoLength seconds, and a banner's load event fires on a zero-delay timer. The request
	/// builders ignore their arguments.
	/// </summary>
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public const float VideoLength = 3f;
		public static string version = "stand-in";
		public static bool isSupported = true;
		public static bool debugMode;
		public static bool isInitialized;
		public static bool isShowing;

		public static void Initialize(string gameId, bool testMode)
		{
			isInitialized = true;
			debugMode = testMode;
		}

		public static bool IsReady(string placement) { return isInitialized && !isShowing; }

		public static void Show(string placement, ShowOptions options)
		{
			isShowing = true;
			vp_Timer.In(VideoLength, () =>
			{
				isShowing = false;
				if (options != null && options.resultCallback != null) options.resultCallback(ShowResult.Finished);
			}, 1, 0f);
		}
	}
}

namespace GoogleMobileAds.Api
{
	public enum AdPosition { Top, Bottom }
	public enum Gender { Unknown, Male, Female }

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize();
	}

	public class AdRequest
	{
		public class Builder
		{
			public Builder AddKeyword(string keyword) { return this; }
			public Builder SetGender(Gender gender) { return this; }
			public Builder TagForChildDirectedTreatment(bool tag) { return this; }
			public Builder AddExtra(string key, string value) { return this; }
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class BannerView
	{
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<EventArgs> OnAdClosed;
		public bool Visible { get; private set; }

		/// <summary>
		/// The ad unit, size and position are ignored, unlike the real BannerView, which places a
		/// banner of that size at that position.
		/// </summary>
		public BannerView(string adUnitId, AdSize size, AdPosition position) { }

		public void LoadAd(AdRequest request)
		{
			vp_Timer.In(0f, () => { if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty); }, 1, 0f);
		}

		public void Show() { Visible = true; }
		public void Hide() { Visible = false; }
		public void Destroy()
		{
			Visible = false;
			if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
		}
	}
}

/// <summary>The ironSource SDK's agent: rewarded videos that report rewarded, then closed.</summary>
public class IronSource
{
	public static readonly IronSource Agent = new IronSource();
	bool initialized, showing;

	public void init(string appKey) { initialized = true; }
	public string getAdvertiserId() { return UnityEngine.SystemInfo.deviceUniqueIdentifier; }
	public bool isRewardedVideoAvailable() { return initialized && !showing; }
	public void onApplicationPause(bool paused) { }

	public void showRewardedVideo()
	{
		showing = true;
		vp_Timer.In(UnityEngine.Advertisements.Advertisement.VideoLength, () =>
		{
			showing = false;
			if (IronSourceEvents.onRewardedVideoAdRewardedEvent != null) IronSourceEvents.onRewardedVideoAdRewardedEvent();
			if (IronSourceEvents.onRewardedVideoAdClosedEvent != null) IronSourceEvents.onRewardedVideoAdClosedEvent();
		}, 1, 0f);
	}
}

public static class IronSourceEvents
{
	public static Action onRewardedVideoAdRewardedEvent;
	public static Action onRewardedVideoAdClosedEvent;
}
