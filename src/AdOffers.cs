/// <summary>
/// Base ad-offer provider that stores the user id and the callbacks passed to Initialize, ShowVideo
/// and ShowWall for subclasses to invoke; its readiness checks return false, Tick, OnPause and
/// SetUserId do nothing, and the provider id is fixed.
/// </summary>
public class AdOffers
{
	protected string _userid;
	protected SSTools.CallbackArg _onVideoSuccess;
	protected SSTools.Callback _onVideoFailed;
	protected SSTools.CallbackArg _onWallCompleted;
	protected SSTools.CallbackArg _onAvailabilityChanged;
	
	protected bool _init;
	protected int _totalCredits;
	
	public bool IsInitialized()
	{
		return _init;
	}
	
	public virtual void Initialize(string userid, SSTools.CallbackArg onAvailabilityChanged = null)
	{
		_userid = userid;
		_onAvailabilityChanged = onAvailabilityChanged;
	}
	
	public virtual void UnInitialize()
	{
		// Only the availability callback is cleared; the user id and any video or wall callbacks
		// stay set.
		_onAvailabilityChanged = null;
	}
	
	public virtual bool IsVideoReady()
	{
		return false;
	}
	
	public virtual void ShowVideo(SSTools.CallbackArg success, SSTools.Callback fail)
	{
		_onVideoSuccess = success;
		_onVideoFailed = fail;
	}	
	
	public virtual bool IsWallReady()
	{
		return false;
	}
	
	public virtual void ShowWall(SSTools.CallbackArg onCompleted)
	{
		_onWallCompleted = onCompleted;
	}
	
	public virtual void OnPause(bool pause)
	{
	}
	
	public virtual string GetDefaultUserId()
	{
		return null;
	}

	public virtual void Tick()
	{
	}
	
	public virtual int GetTotalCredits()
	{
		return _totalCredits;
	}
	
	public virtual string GetProviderId()
	{
		return "adxp";
	}
	
	public virtual void SetUserId(string userid)
	{
	}
}
