// Stand-in for the vehicle physics library: the drivetrain as a plain kinematic model (throttle
// pushes with the gear's ratio, as far as the engine's power can at the speed, up to the gear's top
// speed, brakes and rolling drag slow down, the steering turns with speed, the engine burns fuel
// from the first tank), and the axles' springs.
using UnityEngine;

public class FuelTank : MonoBehaviour
{
	public float tankCapacity = 100f;
	public float currentFuel = 100f;
}

public class Axles : MonoBehaviour
{
	public float frontSpring, rearSpring;
}

public class Drivetrain : MonoBehaviour
{
	public bool canStall;
	/// <summary>Reverse, neutral, then the forward gears.</summary>
	public float[] gearRatios = { -4f, 0f, 4f, 2.4f, 1.5f, 1f };
	public FuelTank[] fuelTanks = new FuelTank[0];
	public bool automatic = true;
	/// <summary>Index into gearRatios; 2 is first gear.</summary>
	public int gear = 2;
	public float throttle, brake, steering, handbrake;
	/// <summary>Metres per second per unit of ratio at full throttle.</summary>
	public float acceleration = 1.2f;
	public float topSpeedTopGear = 30f;
	public float turnRate = 30f;
	/// <summary>Peak engine power in horsepower; it pushes the body's mass (the Rigidbody's).</summary>
	public float maxPower = 300f;
	/// <summary>Litres per second at full throttle.</summary>
	public float fuelPerSecond = 0.01f;
	/// <summary>Speed in metres per second.</summary>
	public float velo;

	float TopSpeed(int g)
	{
		return topSpeedTopGear * gearRatios[gearRatios.Length - 1] / Mathf.Abs(gearRatios[g]);
	}

	void Update()
	{
		float dt = Time.deltaTime;
		bool fuel = fuelTanks.Length == 0 || fuelTanks[0].currentFuel > 0f;
		float push = fuel && gearRatios[gear] != 0f ? throttle * acceleration * Mathf.Abs(gearRatios[gear]) : 0f;
		push = Mathf.Min(push, maxPower * 745.7f / (GetComponent<Rigidbody>().mass * Mathf.Max(velo, 1f)));
		if (velo >= TopSpeed(gear)) push = 0f;
		velo += push * dt;
		velo = Mathf.MoveTowards(velo, 0f, (brake * 8f + handbrake * 12f + 0.3f) * dt);
		if (automatic)
		{
			if (gear < gearRatios.Length - 1 && velo > TopSpeed(gear) * 0.9f) gear++;
			else if (gear > 2 && velo < TopSpeed(gear - 1) * 0.6f) gear--;
		}
		if (fuelTanks.Length > 0)
			fuelTanks[0].currentFuel = Mathf.Max(0f, fuelTanks[0].currentFuel - throttle * fuelPerSecond * dt);
		transform.Rotate(new Vector3(0, steering * turnRate * Mathf.Min(1f, velo / 5f) * dt, 0));
		transform.position += transform.forward * velo * dt;
	}
}
