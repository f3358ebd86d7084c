/*
 * Turns four held on-screen buttons into smoothed vehicle inputs. Press handlers only record which
 * buttons are held. Update ramps steering, throttle and brake toward their targets each frame, and
 * GetInput reports those values with handbrake always zero. Show(true) clears the flags and values
 * so the controls restart from rest.
 */
using UnityEngine;

public class ButtonPlayerInput : PlayerInput 
{
	public GameObject SteerLeftObject;
	public GameObject SteerRightObject;
	public GameObject AccelObject;
	public GameObject BrakeObject;
	
	protected float _steerValue;
	protected float _accelValue;
	protected float _brakeValue;
	protected bool _steerLeftActive;
	protected bool _steerRightActive;
	protected bool _accelActive;
	protected bool _brakeActive;

	protected override void Start () 
	{
		base.Start();
		
		// Each handler gets true on press and false on release, so each flag means its button is
		// currently held.
		UIEventListener.Get(SteerLeftObject).onPress +=  OnSteerLeftPress;
		UIEventListener.Get(SteerRightObject).onPress +=  OnSteerRightPress;
		UIEventListener.Get(AccelObject).onPress +=  OnAccelPress;
		UIEventListener.Get(BrakeObject).onPress +=  OnBrakePress;
	}

	public override void GetInput (out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput)
	{
		throttleInput = 0;
		steerInput = 0;
		brakeInput = 0;
		handbrakeInput = 0;

		brakeInput += _brakeValue;
		steerInput += _steerValue;
		throttleInput += _accelValue;
	}

	protected override void Update()
	{
		base.Update();
		
		// Left wins when both steer buttons are held, and recentering runs at twice the turn rate.
		// Example: at rate 1, holding left for 0.5 s reaches -0.5, and releasing recenters in 0.25
		// s.
		if(_steerLeftActive)
			_steerValue = Mathf.MoveTowards(_steerValue, -1, Time.deltaTime*_local.SSensitivity);
		else if(_steerRightActive)
			_steerValue = Mathf.MoveTowards(_steerValue, 1, Time.deltaTime*_local.SSensitivity);
		else
			_steerValue = Mathf.MoveTowards(_steerValue, 0, Time.deltaTime*2*_local.SSensitivity);
		
		// Throttle reaches full in 0.5 s and brake in 0.8 s; both drop back to zero in 0.25 s.
		if(!_accelActive)
			_accelValue = Mathf.MoveTowards(_accelValue, 0, Time.deltaTime*4);
		else
			_accelValue = Mathf.MoveTowards(_accelValue, 1, Time.deltaTime*2);
		
		if(!_brakeActive)
			_brakeValue = Mathf.MoveTowards(_brakeValue, 0, Time.deltaTime*4);
		else
			_brakeValue = Mathf.MoveTowards(_brakeValue, 1, Time.deltaTime*1.25f);
	}
	
	void OnSteerLeftPress(GameObject go, bool state)
	{
		_steerLeftActive = state;
	}
	
	void OnSteerRightPress(GameObject go, bool state)
	{
		_steerRightActive = state;
	}
	
	void OnAccelPress(GameObject go, bool state)
	{
		_accelActive = state;
	}
	
	void OnBrakePress(GameObject go, bool state)
	{
		_brakeActive = state;
	}
	
	public override void Show(bool show)
	{
		base.Show(show);
		
		if(show)
		{
			_accelValue = 0;
			_accelActive = false;
			_brakeValue = 0;
			_brakeActive = false;
			_steerLeftActive = false;
			_steerRightActive = false;
			_steerValue = 0;
		}
	}
}
