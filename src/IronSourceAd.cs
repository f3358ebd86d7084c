/// <summary>
/// Rewarded videos from ironSource: a finished video pays through the success callback, a closed one
/// only through the fail callback.
/// </summary>
public class IronSourceAd : AdOffers
{
	const string AppKey = "YOUR_IRONSOURCE_APP_KEY";
	bool _videoOpen;
	bool _rewarded;

	public override void Initialize(string userid, SSTools.CallbackArg onAvailabilityChanged = null)
	{
		base.Initialize(userid, onAvailabilityChanged);
		// The reward event only marks the video as earned; payment waits for the close event, so a
		// video closed before the reward pays nothing.
		IronSourceEvents.onRewardedVideoAdRewardedEvent += () => _rewarded = true;
		IronSourceEvents.onRewardedVideoAdClosedEvent += OnVideoClosed;
		IronSource.Agent.init(AppKey);
		_init = true;
	}

	public override string GetDefaultUserId()
	{
		return IronSource.Agent.getAdvertiserId();
	}

	public override bool IsVideoReady()
	{
		return IronSource.Agent.isRewardedVideoAvailable();
	}

	public bool IsVideoOpen()
	{
		return _videoOpen;
	}

	public override void ShowVideo(SSTools.CallbackArg success, SSTools.Callback fail)
	{
		base.ShowVideo(success, fail);
		// Stays true until the close event, as IsVideoOpen reports.
		_videoOpen = true;
		// Cleared on each show so that a reward from an earlier video cannot pay for this one.
		_rewarded = false;
		IronSource.Agent.showRewardedVideo();
	}

	public override void OnPause(bool pause)
	{
		IronSource.Agent.onApplicationPause(pause);
	}

	void OnVideoClosed()
	{
		_videoOpen = false;
		// At most one callback runs per close: success with the user id when rewarded, otherwise
		// fail.
		if (_rewarded && _onVideoSuccess != null) _onVideoSuccess(_userid);
		else if (!_rewarded && _onVideoFailed != null) _onVideoFailed();
	}
}
