using UnityEngine;

/// <summary>
/// Base of the driving controls (buttons, tilt, gamepad): gives throttle, brake, steering and
/// handbrake each frame, and raises the indicator and horn actions bound to it.
/// </summary>
public class PlayerInput : MonoBehaviour
{
	protected LocalPlayer _local;
	protected SSTools.Callback _DirLeftAction;
	protected SSTools.Callback _DirRightAction;
	protected SSTools.CallbackArg _HornAction;

	protected virtual void Start()
	{
		_local = LocalPlayer.Instance();
	}

	protected virtual void Update()
	{
	}

	public virtual void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput)
	{
		throttleInput = brakeInput = steerInput = handbrakeInput = 0f;
	}

	public virtual void Show(bool show)
	{
		gameObject.SetActive(show);
	}

	public virtual void BindCallbacks(SSTools.Callback dirleft, SSTools.Callback dirright, SSTools.CallbackArg horn)
	{
		_DirLeftAction = dirleft;
		_DirRightAction = dirright;
		_HornAction = horn;
	}
}
