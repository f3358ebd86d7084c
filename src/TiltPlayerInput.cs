/*
 * Tilt steering plus on-screen accelerator and brake buttons: press events set held flags, Update
 * eases the throttle and brake values toward 1 while held and 0 when released, and GetInput
 * reports them with accelerometer steering.
 */
using UnityEngine;

public class TiltPlayerInput : PlayerInput 
{
	public GameObject AccelObject;
	public GameObject BrakeObject;

	protected float _accelValue;
	protected float _brakeValue;
	protected int _steerIdx;
	protected bool _accelActive;
	protected bool _brakeActive;
	protected float[] _steerVals = new float[10];

	protected override void Start()
	{
		base.Start();
		UIEventListener.Get(AccelObject).onPress += OnAccelPress;
		UIEventListener.Get(BrakeObject).onPress += OnBrakePress;
	}

	public override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput) 
	{
		throttleInput = 0f;
		steerInput = 0f;
		brakeInput = 0f;
		handbrakeInput = 0f;

		// Brake input.
		brakeInput += _brakeValue;

		// Throttle input.
		throttleInput += _accelValue;

		// Accelerometer x is scaled by sensitivity, doubled and clamped; with SSensitivity 1, a
		// tilt of 0.25 steers 0.5, and 0.5 or more saturates.
		steerInput += Mathf.Clamp(_local.SSensitivity * Input.acceleration.x * 2f, -1f, 1f);
	}

	#region Old Input
	protected override void Update()
	{
		base.Update();

		// Throttle input.
		if (!_accelActive)
		{
			_accelValue = Mathf.MoveTowards(_accelValue, 0f, Time.deltaTime * 4f);
		}
		else
		{
			// Throttle reaches full in 0.5 s and releases in 0.25 s.
			_accelValue = Mathf.MoveTowards(_accelValue, 1f, Time.deltaTime * 2f);
		}

		// Brake input.
		if (!_brakeActive)
		{
			_brakeValue = Mathf.MoveTowards(_brakeValue, 0f, Time.deltaTime * 4f);
		}
		else
		{ 
			// Braking builds more slowly, reaching full after 0.8 s.
			_brakeValue = Mathf.MoveTowards(_brakeValue, 1f, Time.deltaTime * 1.25f);
		}
	}

	private void OnAccelPress(GameObject go, bool state)
	{
		_accelActive = state;
	}
	
	private void OnBrakePress(GameObject go, bool state)
	{
		_brakeActive = state;
	}
	#endregion

	/// <summary>
	/// Clearing flags and values on show keeps a press held before hiding from carrying over.
	/// </summary>
	public override void Show(bool show)
	{
		base.Show(show);
		if (show)
		{
			_accelActive = false;
			_accelValue = 0;
			_brakeActive = false;
			_brakeValue = 0;
		}
	}
}
