/*
 * Reads throttle, brake and steering from named gamepad axes, and turns direction and horn button
 * presses into the actions bound through BindCallbacks.
 */
using UnityEngine;

public class GamepadPlayerInput: PlayerInput {
	bool _brake;
	bool _throttle;

	public GamepadPlayerInput() {
	}

	public override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput){
		throttleInput = 0;
		steerInput = 0;
		brakeInput = 0;
		handbrakeInput = 0;

		float val = Input.GetAxisRaw("ThrottleAxis");

		// Until the axis has once moved more than 0.1 from zero its flag stays false and the
		// output stays 0; after that the flag is never cleared.
		if (Mathf.Abs(val) > 0.1f){
			_throttle = true;
		}

		// Maps a raw axis of -1 to 1 onto 0 to 1: -1 gives 0, 0 gives 0.5 and 1 gives 1.
		val++;

		if (_throttle){
			throttleInput = Mathf.Lerp(0, 1, val / 2);
		}

		val = Input.GetAxisRaw("BrakeAxis");

		if (Mathf.Abs(val) > 0.1f){
			_brake = true;
		}

		val++;

		if (_brake){
			brakeInput = Mathf.Lerp(0, 1, val / 2);
		}

		steerInput += Input.GetAxisRaw("SteeringAxis");

		// Dead zone: any steering value below 0.2 in either direction is treated as centred.
		if (Mathf.Abs(steerInput) < 0.2f) {
			steerInput = 0;
		}
	}

	public override void BindCallbacks(SSTools.Callback dirleft, SSTools.Callback dirright, SSTools.CallbackArg horn) {
		base.BindCallbacks(dirleft, dirright, horn);
	}

	protected override void Update(){
		base.Update();
		if (Input.GetButtonDown("DirLeft")){
			_DirLeftAction();
		}
		if (Input.GetButtonDown("DirRight")){
			_DirRightAction();
		}
		if (Input.GetButtonDown("Horn")){
			_HornAction(true);
		}
		if (Input.GetButtonUp("Horn")){
			_HornAction(false);
		}
	}

}
