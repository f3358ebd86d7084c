using UnityEngine;
using Xunit;

/// <summary>Driving the truck and its controls.</summary>
public class DrivingTests
{
	/// <summary>
	/// Looked up on each use, since each test spawns a new truck.
	/// </summary>
	static Drivetrain Drive { get { return Play.Vim.GetComponent<Drivetrain>(); } }

	[Fact]
	public void ThePedalsMoveTheTruckUseFuelAndTheAutomaticGearboxShifts()
	{
		Play.ToWorld();
		Vector3 start = Play.Vim.transform.position;
		Play.Do("hold Buttons/Accel on");
		// 150 frames at full throttle must pass 30 on the HUD speedometer and a gear above 2,
		// which shows that the automatic box has shifted.
		Play.Frames(150);
		Assert.True(int.Parse(Play.Show("HUD/Speed")) > 30);
		Assert.True(Drive.gear > 2);
		Play.Do("hold Buttons/Accel off");
		Play.Do("hold Buttons/Brake on");
		Play.Until(() => Play.Vim.Velocity == 0f, "the brake stops the truck");
		// Both the odometer and the actual displacement must exceed 20, so the truck really moved
		// and did not just spin its wheels.
		Assert.True(Play.Vim.TravelDistance > 20);
		Assert.True(Play.Vim.GetFuelConsumed() > 0f);
		Assert.True((Play.Vim.transform.position - start).magnitude > 20f);
	}

	[Fact]
	public void AnEnabledTurboBurnsItsFuelConsumptionOnTheRoad()
	{
		Play.ToWorld(beforeDriving: () => Play.Local.AddItem(1022));
		Play.Do("hold Buttons/Accel on");
		Play.Frames(150);
		// 20 l/h of the engine and 3 of the turbo, for five seconds at full throttle (the tank's
		// float loses a few percent).
		Assert.InRange(Play.Vim.GetFuelConsumed(), 21.5f / 3600f * 5f, 24.5f / 3600f * 5f);
	}

	[Fact]
	public void AManualGearboxChosenInTheOptionsStaysInItsGear()
	{
		// The gearbox must be chosen before the truck spawns, so that its Drivetrain is built
		// non-automatic; after the same 150 frames that shift the automatic one, it is still in
		// gear 2.
		Play.ToWorld(beforeDriving: () => Play.Local.Gearbox = GearboxType.eManual);
		Assert.False(Drive.automatic);
		Play.Do("hold Buttons/Accel on");
		Play.Frames(150);
		Assert.Equal(2, Drive.gear);
	}

	/// <summary>A look drag of two steps of 22.5 degrees while another finger leaves a button; the degrees the camera turned.</summary>
	static float Look(Transform camera)
	{
		float before = camera.eulerAngles.y;
		// Each 96-pixel move turns the view by 22.5 degrees, so the drag adds up to 45; finger 1
		// ends mid-drag so that a released button cannot break it.
		foreach (Touch[] frame in new[] {
			new[] { new Touch { fingerId = 0, position = new Vector2(640, 400), phase = TouchPhase.Began } },
			new[] { new Touch { fingerId = 0, position = new Vector2(736, 400), phase = TouchPhase.Moved }, new Touch { fingerId = 1, position = new Vector2(100, 100), phase = TouchPhase.Ended } },
			new[] { new Touch { fingerId = 0, position = new Vector2(832, 400), phase = TouchPhase.Moved } },
			new Touch[0] })
		{
			Input.touches = frame;
			Play.Frames(1);
		}
		// The last, empty frame lifts every finger, and twenty more frames let the camera settle.
		// DeltaAngle keeps a turn across 0 positive: 350 to 35 gives 45.
		Play.Frames(20);
		return Mathf.DeltaAngle(before, camera.eulerAngles.y);
	}

	[Fact]
	public void TheCameraButtonCyclesTheCameras()
	{
		Play.ToWorld();
		Assert.Equal("1", Play.Show("HUD/CameraPanel/DriverCamera/Label"));
		// The range allows for the turn coming in a little under the dragged 45 degrees.
		Assert.InRange(Look(Play.Vim.DriverCamera.transform), 40f, 46f);
		Play.Do("press HUD/CameraPanel/DriverCamera");
		Assert.Equal("2", Play.Show("HUD/CameraPanel/DriverCamera/Label"));
		Assert.True(Camera.main.enabled);
		Assert.InRange(Look(Camera.main.transform), 40f, 46f);
		Assert.False(Play.Vim.DriverCamera.enabled);
		Play.Do("press HUD/CameraPanel/DriverCamera");
		// The rest offset is read on the third camera before moving; the rise is checked while
		// accelerating.
		Vector3 rest = Play.Vim.TopCamera.transform.localPosition;
		Play.Do("hold Buttons/Accel on");
		Play.Frames(60);
		Assert.True(Play.Vim.TopCamera.transform.localPosition.y > rest.y, "the top camera rises with the speed");
		// After these presses, braking to a stop must bring the top camera exactly back to its
		// rest offset, and the next press returns the label to 1.
		for (int i = 0; i < 3; i++) Play.Do("press HUD/CameraPanel/DriverCamera");
		Play.Frames(5);
		Play.Do("hold Buttons/Accel off");
		Play.Do("hold Buttons/Brake on");
		Play.Frames(200);
		Assert.Equal(rest, Play.Vim.TopCamera.transform.localPosition);
		Play.Do("press HUD/CameraPanel/DriverCamera");
		Assert.Equal("1", Play.Show("HUD/CameraPanel/DriverCamera/Label"));
		Assert.True(Play.Vim.DriverCamera.enabled);
	}

	[Fact]
	public void LightsWipersBeaconsCruiseAndTheParkingBrake()
	{
		Play.ToWorld();
		Play.Do("press HUD/Headlights");
		Assert.True(Play.Vim.IsHeadlamps());
		// The beam label switches between its two texts on each press.
		Assert.Equal("低", Play.Show("HUD/HeadlightBeam/Label"));
		Play.Do("press HUD/HeadlightBeam");
		Assert.Equal("高", Play.Show("HUD/HeadlightBeam/Label"));
		Play.Do("press HUD/Wipers");
		// The wipers button takes a different colour on each of the two presses, one for each
		// wiper state.
		Assert.Equal(SSTools.darkgreen, GameMenuHelper.Instance.Wipers.defaultColor);
		Play.Do("press HUD/Wipers");
		Assert.Equal(Color.blue, GameMenuHelper.Instance.Wipers.defaultColor);

		Play.Do("press HUD/BeaconsBtn");
		Assert.True(Play.Vim.Beacons.IsActive);
		// The blue light's intensity changes within ten frames, so the beacons animate rather than
		// stay lit.
		float before = Play.Vim.Beacons.BlueLight.intensity;
		Play.Frames(10);
		Assert.NotEqual(before, Play.Vim.Beacons.BlueLight.intensity);

		Play.Do("hold Buttons/Accel on");
		Play.Frames(60);
		Play.Do("hold Buttons/Accel off");
		Play.Do("press HUD/CruiseControl");
		Assert.Equal(Color.blue, GameMenuHelper.Instance.CruiseControl.defaultColor);
		// With the throttle released, cruise control must keep the speed within 0.3 over 90
		// frames.
		float speed = Play.Vim.Velocity;
		Play.Frames(90);
		Assert.InRange(Play.Vim.Velocity, speed - 0.3f, speed + 0.3f);

		Play.Do("press HUD/ParkingBrakePanel/ParkingBrake");
		Assert.Equal(Color.red, Play.Find("HUD/ParkingBrakePanel/ParkingBrake/Label").color);
		Play.Until(() => Play.Vim.Velocity == 0f, "the parking brake stops the truck");
	}

	[Fact]
	public void AdjustingTheSeatUsesTheDriverCameraAndContinueRestoresTheView()
	{
		Play.ToWorld();
		Play.Do("press HUD/CameraPanel/DriverCamera");
		Play.Do("press HUD/AdjustSeatBtn");
		// Adjusting the seat switches to camera 0 and hides the exit button, even though the press
		// before it chose camera 1.
		Assert.Equal(0, Play.Vim.GetActiveCamera());
		Assert.Null(GameObject.Find("HUD/ExitButton"));
		Vector3 seat = Play.Vim.Seat.localPosition;
		Play.Do("slide HUD/AdjustSeat/UpDown 1");
		// A slider value of 1 raises the seat by 0.2, checked to three decimals.
		Assert.Equal(seat.y + 0.2f, Play.Vim.Seat.localPosition.y, 3);
		Play.Do("press HUD/AdjustSeat/Continue");
		Assert.Equal(1, Play.Vim.GetActiveCamera());
		Assert.NotNull(GameObject.Find("HUD/ExitButton"));
	}

	[Fact]
	public void TheTrucksStateIsSavedOnLeavingAndRestoredAtTheNextSpawn()
	{
		Play.ToWorld();
		// x 60 lies in the next world cell, which the respawn below relies on.
		Play.Do("place " + Play.Vim.name + " 60 1 -2");
		Play.Frames(20);
		Play.Vim.Water = 1234f;
		Play.Vim.Dirt = 0.5f;
		// Fuel is taken straight out of tank 0, so that the saved level differs from the starting
		// level.
		float fuel = Play.Vim.GetFuelLevel() - 10f;
		Play.Vim.GetComponent<Drivetrain>().fuelTanks[0].currentFuel = fuel;
		Play.Do("press HUD/ExitButton");
		Play.Do("press HUD/QuitConfirm/Yes");
		Play.Until(() => MenuGameManager.Instance != null, "back in the menu", 1000);
		VehicleProperties vp = Play.Data.GetVehicle(1);
		// Leaving in the field keeps the truck out of the depot with its water kept in the data.
		Assert.False(vp.InDepot);
		Assert.Equal(1234f, vp.Water);

		Play.Restart();
		// Drive spawns the saved truck instead of a new one from ToWorld.
		Play.Drive();
		Assert.Equal("1_0", IWPlayer.Instance.Cell.GetKey());
		// The truck comes back in cell 1_0 with x reduced by one cell width, so the world is
		// shifted to keep that cell at the origin.
		Assert.Equal(60f - IWCell.Size, Play.Vim.transform.position.x, 0);
		Assert.Equal(fuel, Play.Vim.GetFuelLevel(), 1);
		Assert.Equal(1234f, Play.Vim.Water);
		Assert.Equal(0.5f, Play.Vim.Dirt);
	}

	[Fact]
	public void TiltSteersAndANamedGamepadTakesOverTheControls()
	{
		Play.ToWorld(beforeDriving: () => Play.Local.InputMode = InputMode.eTilt);
		Assert.NotNull(GameObject.Find("UI/Tilt"));
		// A sideways tilt of 0.5 must turn the truck's heading within 60 frames.
		Input.acceleration = new Vector3(0.5f, 0, 0);
		try
		{
			Play.Do("hold Tilt/Accel on");
			Play.Frames(60);
			Assert.True(Play.Vim.transform.eulerAngles.y > 1f);
		}
		finally
		{
			// Reset here so that a failed assertion cannot leave the tilt for later tests.
			Input.acceleration = Vector3.zero;
		}

		// A named joystick makes the game use the gamepad: the on-screen buttons are gone and the
		// throttle axis alone moves the truck.
		Input.JoystickNames = new[] { "Pad" };
		Input.Axes["ThrottleAxis"] = 1f;
		try
		{
			Play.ToWorld();
			Assert.Null(GameObject.Find("UI/Buttons"));
			Assert.True(Play.Game.IsGamepad());
			Play.Frames(60);
			Assert.True(Play.Vim.Velocity > 1f);
		}
		finally
		{
			Input.JoystickNames = new string[0];
			Input.Axes.Clear();
		}
	}
}
