using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The vehicle's own script: its parts and accessories, its paint and dirt, its state and its
/// controls.
/// </summary>
public class VehicleInputManager : MonoBehaviour
{
	public AccessoryProperties[] Accessories;
	/// <summary>The models of the wheels, in the order of the vehicle's Wheels.</summary>
	public GameObject[] WheelModels;
	public GameObject[] ExteriorObjects;
	public GameObject[] InteriorObjects;
	public Material BodyMaterial;
	/// <summary>The cameras inside the vehicle: the driver's (0) and the top view; the scene's main chase camera goes between them.</summary>
	public Camera DriverCamera;
	public Camera TopCamera;
	public Transform Seat;
	public GameObject[] Headlights;
	public GameObject HighBeams;
	public GameObject RainDrops;
	public float Suppressant;
	public float Water;

	float[] _baseGears;
	float _dirt = 1f;
	float _capacity;
	float _pumpLPS;
	PlayerInput _input;
	Drivetrain _drive;
	Camera[] _cams;
	int _cam;
	bool _headlights;
	int _beam;
	int _wipers;
	bool _cruise;
	float _cruiseSpeed;
	bool _handbrake;
	bool _rain;
	float _updown = 0.5f, _fwdbck = 0.5f, _leftright = 0.5f;
	Vector3 _seatBase;
	CarController _controller = new CarController();
	Vector3 _lastPos;
	float _distance;
	float _fuelStart;
	float _waypointTime;

	public TrafficWaypoint Waypoint;
	public float WaterCapacity { get { return _capacity; } }
	public float PumpLPS { get { return _pumpLPS; } }
	public float Velocity { get { return GetComponent<Drivetrain>().velo; } }
	public int TravelDistance { get { return Mathf.RoundToInt(_distance); } }
	public AlarmBeacons Beacons { get { return GetComponent<AlarmBeacons>(); } }
	public int ActiveCamera { get { return _cam; } }
	public MonoBehaviour CameraScript { get { return Script(_cams[_cam]); } }
	public MonoBehaviour MainCameraScript { get { return Script(DriverCamera); } }

	static MonoBehaviour Script(Camera c)
	{
		foreach (MonoBehaviour mb in c.GetComponents<MonoBehaviour>())
			if (!(mb is UITweener)) return mb;
		return null;
	}

	/// <summary>Makes the vehicle the player's: its parts, fuel, water and dirt, the controls, the gearbox and the camera.</summary>
	public void Initialize(VehicleProperties vp, PlayerInput input, int camera, int gearbox)
	{
		SetProperties(vp, true);
		_drive = GetComponent<Drivetrain>();
		_drive.automatic = gearbox == (int)GearboxType.eAutomatic;
		_drive.fuelTanks[0].currentFuel = Mathf.Min(vp.Fuel, _drive.fuelTanks[0].tankCapacity);
		_fuelStart = _drive.fuelTanks[0].currentFuel;
		_capacity = vp.WaterCapacity;
		Water = vp.Water;
		Suppressant = vp.Suppressant;
		_pumpLPS = vp.GetPumpPower();
		GamepadPlayerInput pad = FindObjectOfType<GamepadPlayerInput>();
		_input = pad != null ? pad : input;
		// The gamepad's indicator and horn buttons have nothing to drive on this vehicle.
		_input.BindCallbacks(() => { }, () => { }, horn => { });
		Beacons.Initialize();
		Camera chase = Camera.main;
		chase.GetComponent<CameraSmoothFollow>().Target = transform;
		DriverCamera.GetComponent<CameraFreeView>().Target = Seat;
		DriverCamera.GetComponent<CameraFreeView>().Controller = _controller;
		_cams = new[] { DriverCamera, chase, TopCamera };
		TopCamera.GetComponent<CameraTopFollow>().Reset();
		_seatBase = Seat.localPosition;
		SetCamera(camera);
		ResetDistancePosition();
		enabled = true;
	}

	void Update()
	{
		if (_input == null) return;
		float throttle, brake, steer, handbrake;
		_input.GetInput(out throttle, out brake, out steer, out handbrake);
		if (brake > 0f) _cruise = false;
		if (_cruise) throttle = _drive.velo < _cruiseSpeed ? 1f : 0f;
		_drive.throttle = throttle;
		_drive.brake = brake;
		_drive.steering = steer;
		_controller.steerInput = steer;
		_drive.handbrake = _handbrake ? 1f : handbrake;
		_distance += (transform.position - _lastPos).magnitude;
		_lastPos = transform.position;
		if (Time.time >= _waypointTime)
		{
			_waypointTime = Time.time + 0.25f;
			UpdateWaypoint();
		}
		GameMenuHelper hud = GameMenuHelper.Instance;
		hud.Speed.text = Mathf.RoundToInt(_drive.velo * 3.6f) + "";
		hud.Fuel.fillAmount = GetFuelLevel() / _drive.fuelTanks[0].tankCapacity;
	}

	/// <summary>The road waypoint nearest to the vehicle.</summary>
	void UpdateWaypoint()
	{
		float best = float.MaxValue;
		foreach (TrafficWaypoint wp in FindObjectsOfType<TrafficWaypoint>())
		{
			if (wp.GetComponentInParent<IWCell>() == null) continue;
			float d = (wp.Transf.position - transform.position).sqrMagnitude;
			if (d < best)
			{
				best = d;
				Waypoint = wp;
			}
		}
	}

	public float GetFuelLevel()
	{
		return GetComponent<Drivetrain>().fuelTanks[0].currentFuel;
	}

	public float GetFuelConsumed()
	{
		return _fuelStart - GetFuelLevel();
	}

	public void AddFuel(float litres)
	{
		FuelTank tank = GetComponent<Drivetrain>().fuelTanks[0];
		tank.currentFuel = Mathf.Min(tank.tankCapacity, tank.currentFuel + litres);
		_fuelStart += litres;
	}

	public void ResetDistancePosition()
	{
		_lastPos = transform.position;
	}

	public void OnMapShift(Vector3 shift)
	{
		_lastPos += shift;
	}

	public int GetActiveCamera()
	{
		return _cam;
	}

	public int ChangeCamera()
	{
		SetCamera((_cam + 1) % _cams.Length);
		return _cam;
	}

	public void SetCamera(int index)
	{
		_cam = Mathf.Clamp(index, 0, _cams.Length - 1);
		for (int i = 0; i < _cams.Length; i++)
		{
			_cams[i].enabled = i == _cam;
			Script(_cams[i]).enabled = i == _cam;
		}
		CameraSmoothFollow chase = _cams[_cam].GetComponent<CameraSmoothFollow>();
		if (chase) chase.Reset();
		Beacons.SetFirstPersonCamera(_cam == 0);
	}

	public bool ChangeHeadlights()
	{
		_headlights = !_headlights;
		foreach (GameObject l in Headlights) l.SetActive(_headlights);
		HighBeams.SetActive(_headlights && _beam == 1);
		return _headlights;
	}

	public bool IsHeadlamps()
	{
		return _headlights;
	}

	/// <summary>Low (0) or high (1) beam.</summary>
	public int ChangeBeam()
	{
		_beam = 1 - _beam;
		HighBeams.SetActive(_headlights && _beam == 1);
		return _beam;
	}

	/// <summary>Wipers off (0), slow (1), fast (2).</summary>
	public int OnWipers()
	{
		_wipers = (_wipers + 1) % 3;
		return _wipers;
	}

	/// <summary>Holds the present speed, or lets go; the callback hears whether it holds.</summary>
	public void SetCruiseControl(SSTools.CallbackArg callback)
	{
		_cruise = !_cruise && _drive.velo > 1f;
		_cruiseSpeed = _drive.velo;
		callback(_cruise);
	}

	/// <summary>Returns whether the parking brake is now on.</summary>
	public bool ToggleHandBrake()
	{
		_handbrake = !_handbrake;
		return _handbrake;
	}

	public void GetSeatAdjustments(out float updown, out float fwdbck, out float leftright)
	{
		updown = _updown;
		fwdbck = _fwdbck;
		leftright = _leftright;
	}

	/// <summary>Moves the driver's seat (0..1 each, 0.5 the middle) up to 20 cm each way.</summary>
	public void AdjustSeat(float updown, float fwdbck, float leftright)
	{
		_updown = updown;
		_fwdbck = fwdbck;
		_leftright = leftright;
		Seat.localPosition = _seatBase + new Vector3(leftright - 0.5f, updown - 0.5f, fwdbck - 0.5f) * 0.4f;
		DriverCamera.transform.localPosition = Seat.localPosition;
	}

	public void StartRain(bool rain)
	{
		_rain = rain;
		RainDrops.SetActive(rain);
	}

	public void PauseRain()
	{
		RainDrops.SetActive(false);
	}

	public void ResumeRain()
	{
		RainDrops.SetActive(_rain);
	}

	/// <summary>Where the vehicle is, in the world as it is placed now.</summary>
	public IDictionary SerializeState()
	{
		Dictionary<string, object> d = new Dictionary<string, object>();
		d.Add("x", transform.position.x);
		d.Add("y", transform.position.y);
		d.Add("z", transform.position.z);
		d.Add("heading", transform.eulerAngles.y);
		return d;
	}

	public void DeserializeState(IDictionary state)
	{
		if (state == null || !state.Contains("x")) return;
		transform.position = new Vector3(SSTools.GetDictFloat("x", state), SSTools.GetDictFloat("y", state), SSTools.GetDictFloat("z", state));
		transform.rotation = Quaternion.Euler(0, SSTools.GetDictFloat("heading", state), 0);
	}

	/// <summary>1 is clean; the body's "_Dirt" shows the rest.</summary>
	public float Dirt
	{
		get { return _dirt; }
		set
		{
			_dirt = Mathf.Clamp01(value);
			BodyMaterial.SetFloat("_Dirt", 1f - _dirt);
		}
	}

	public void SetPaint(PaintProperties p)
	{
		SSTools.CopyMaterial(BodyMaterial, p.Mat);
	}

	/// <summary>Shows the model of the wheel with the id.</summary>
	public void SetWheel(VehicleProperties vp, int id)
	{
		for (int i = 0; i < WheelModels.Length; i++)
			WheelModels[i].SetActive(vp.Wheels[i].ID == id);
	}

	/// <summary>
	/// Fits what the player chose for this vehicle: paint (the custom paint in its colour), the
	/// accessories, the wheel, the dirt, and the engine with the enabled upgrades' power and fuel
	/// consumption, their gearbox and fuel tank.
	/// </summary>
	public void SetProperties(VehicleProperties vp, bool driving)
	{
		PaintProperties paint = vp.GetPaint() ?? vp.Paints[0];
		if (paint == vp.CustomPaint) paint.Mat.color = vp.CustomColor;
		SetPaint(paint);
		foreach (AccessoryProperties a in Accessories)
			a.Show(a.ID == vp.GetAccessory(a.Type));
		SetWheel(vp, vp.ActiveWheel);
		Dirt = vp.Dirt;

		Drivetrain dt = GetComponent<Drivetrain>();
		int power, rpm;
		Ralrevia.EngineData.GetMaxPower(vp.GetTorqueCurve(), out power, out rpm);
		dt.maxPower = power;
		float consumption = vp.Engine.FuelConsumption;
		if (_baseGears == null) _baseGears = dt.gearRatios;
		dt.gearRatios = _baseGears;
		float tank = vp.Tank;
		foreach (UpgradeProperties u in vp.Upgrades)
		{
			if (!vp.IsUpgradeEnabled(u)) continue;
			if (u.Engine != null) consumption += u.Engine.FuelConsumption;
			if (u.Gearbox != null) dt.gearRatios = u.Gearbox.Gears;
			tank += u.FuelTank;
		}
		dt.fuelPerSecond = consumption / 3600f;
		dt.fuelTanks[0].tankCapacity = tank;
	}

	/// <summary>Springs for the body's mass, the front and rear ones scaled by their factors.</summary>
	public void SetSuspensionProperties(float mass, float front, float rear)
	{
		Axles axles = GetComponent<Axles>();
		axles.frontSpring = mass * front * 5f;
		axles.rearSpring = mass * rear * 5f;
	}
}
