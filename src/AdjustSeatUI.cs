/*
 * Runs a seat-adjustment panel over a vehicle. Show loads the current seat values into three
 * sliders, switches to camera 0 with the main camera script off and fades the panel in; each
 * slider then reapplies all three values. Continue runs the callback, and Hide restores the camera
 * and handbrake before fading out.
 */
using UnityEngine;

public class AdjustSeatUI : MonoBehaviour 
{
	public UISlider LeftRight;
	public UISlider UpDown;
	public UISlider FwdBck;
	
	private bool _done;
	private SSTools.Callback _completedCallback;
	
	private VehicleInputManager _vim;
	
	private float _updown;
	private float _fwdbck;
	private float _leftright;
	
	private int _activeCamera;
	private bool _handbrake;
	
	public void OnContinue()
	{
		if (_done) return;
		
		if (_completedCallback != null)
			_completedCallback();
			
		Hide();
	}
	
	public void OnReset()
	{
		if (_done) return;
		// Puts all three axes at the slider midpoint 0.5 and applies them together.
		_updown = _fwdbck = _leftright = 0.5f;
		
		LeftRight.value = _leftright;
		UpDown.value = _updown;
		FwdBck.value = _fwdbck;
		
		_vim.AdjustSeat(_updown, _fwdbck, _leftright);
	}
		
	private void Hide()
	{	
		TweenAlpha ta = GetComponent<TweenAlpha>();
		// Deactivation waits until the fade-out finishes; Show clears this handler so it cannot
		// cut off a later fade-in.
		ta.SetOnFinished(() => 
			{
				gameObject.SetActive(false);				
			});
		
		ta.PlayReverse();	
		
		_vim.SetCamera(_activeCamera);
		_vim.MainCameraScript.enabled = true;
		if (!_handbrake)
		{
			_vim.ToggleHandBrake();
		}
		
		// _vim is released only after the restores above, and _done blocks button and slider calls
		// until the next Show.
		_vim = null;
		_done = true;
	}
	
	public void Show(VehicleInputManager vim, SSTools.Callback completed)
	{
		_done = false;
		_vim = vim;	
		
		_vim.GetSeatAdjustments(out _updown, out _fwdbck, out _leftright);
		_vim.AdjustSeat(_updown, _fwdbck, _leftright);
		
		_completedCallback = completed;
		
		LeftRight.value = _leftright;
		UpDown.value = _updown;
		FwdBck.value = _fwdbck;
		
		_activeCamera = _vim.GetActiveCamera();
		
		_vim.SetCamera(0);
		_vim.MainCameraScript.enabled = false;
		
		gameObject.SetActive(true);	
		
		TweenAlpha ta = GetComponent<TweenAlpha>();			
		ta.onFinished.Clear();
		ta.value = 0;			
		ta.PlayForward();
		
		// ToggleHandBrake is called once and its result is negated into _handbrake. When that is
		// true, a second toggle cancels the first; otherwise the single toggle remains, and Hide
		// undoes it.
		_handbrake = !_vim.ToggleHandBrake();
		if (_handbrake)
		{
			_vim.ToggleHandBrake();
		}
	}
	
	public void OnSliderUpDown()
	{
		// Sliders can fire while the panel is inactive, for example when values are set from code,
		// or while it fades out; _vim is null after Hide.
		if (!gameObject.activeSelf || _done) return;
		_updown = UIProgressBar.current.value;
		_vim.AdjustSeat(_updown, _fwdbck, _leftright);
	}
	
	public void OnSliderFwdBck()
	{
		if (!gameObject.activeSelf || _done) return;
		_fwdbck = UIProgressBar.current.value;
		_vim.AdjustSeat(_updown, _fwdbck, _leftright);
	}

	public void OnSliderLeftRight()
	{
		if (!gameObject.activeSelf || _done) return;
		_leftright = UIProgressBar.current.value;
		_vim.AdjustSeat(_updown, _fwdbck, _leftright);
	}	
}
